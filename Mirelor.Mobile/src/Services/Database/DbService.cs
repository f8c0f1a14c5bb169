/*
 * Generic async access to one SQLite table per entity type T, using the sqlite-net connection held
 * in App._connection. Most methods await the matching connection call with ConfigureAwait(false)
 * and return its result. GetAsync(id) and InsertAsync swallow exceptions and return null or 0,
 * while the others let exceptions reach the caller. Table creation and DeleteAllAsync take a
 * static lock.
 */
using Mirelor.Mobile.Helpers;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Mirelor.Mobile.Services.Database
{
    /// <summary>
    /// DbService
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DbService<T>: IDisposable, IDbService<T> where T : class, new()
    {
        /// <summary>
        /// Shared app connection, so every DbService&lt;T&gt; works through the same connection; if
        /// reading it throws, the error is logged and this field stays null.
        /// </summary>
        public SQLiteAsyncConnection _connection;
        /// <summary>
        /// Static in a generic class, so each closed type T has its own lock: clearing one table
        /// never waits on another table's lock.
        /// </summary>
        private static readonly AsyncLock Mutex = new AsyncLock();

        /// <summary>
        /// Constructor
        /// </summary>
        public DbService()
        {
            try
            {
                _connection = App._connection;
            }
            catch (Exception e)
            {
                ErrorHelper.Write(e);
            }
        }

        /// <summary>
        /// Init
        /// </summary>
        private async void Init()
        {
            try
            {
                // The lock keeps table creation for T from running alongside DeleteAllAsync on the
                // same T.
                using (var releaser = await Mutex.LockAsync().ConfigureAwait(false))
                    await _connection.CreateTableAsync<T>().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                ErrorHelper.Write(e);
            }
        }

        /// <summary>
        /// Count
        /// </summary>
        /// <returns>int</returns>
        public async Task<int> CountAsync()
        {
            return await _connection.Table<T>().CountAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Get All
        /// </summary>
        /// <returns>List<T></returns>
        public async Task<List<T>> GetAsync()
        {
            return await _connection.Table<T>().ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Get by condition
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="predicate"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public async Task<List<T>> GetAsync<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null)
        {
            // Conditions and order are built into the SQL query. When orderBy is null TValue
            // cannot be inferred, so callers write e.g. GetAsync<string>(p => ...); with both null
            // every row comes back in no set order.
            var query = _connection.Table<T>();
            if (predicate != null)
            {
                query = query.Where(predicate);
            }
            if (orderBy != null)
            {
                query = query.OrderBy(orderBy);
            }
            return await query.ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Get
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Task<T></returns>
        public async Task<T> GetAsync(string id)
        {
            try
            {
                // Primary-key lookup; a missing row or any other error is swallowed and becomes
                // null, which the services use as an "is it stored" test.
                return await _connection.GetAsync<T>(id).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Get 
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public async Task<T> GetAsync(Expression<Func<T, bool>> predicate)
        {
            // No catch here: if nothing matches, the exception reaches the caller.
            return await _connection.GetAsync<T>(predicate).ConfigureAwait(false);
        }

        /// <summary>
        /// Insert
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Task<int></returns>
        public async Task<int> InsertAsync(T entity)
        {
            try
            {
                // A failed insert, for example one with a duplicate key, is swallowed and reported
                // as 0 rows.
                return await _connection.InsertAsync(entity).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Insert Or Replace
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Task<int></returns>
        public async Task<int> InsertOrReplaceAsync(T entity)
        {
            // The primary key decides whether this inserts a new row or overwrites the existing
            // one.
            return await _connection.InsertOrReplaceAsync(entity).ConfigureAwait(false);
        }

        /// <summary>
        /// Insert All
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>int</returns>
        public async Task<int> InsertAllAsync(List<T> entity)
        {
            return await _connection.InsertAllAsync(entity).ConfigureAwait(false);
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Task<int></returns>
        public async Task<int> UpdateAsync(T entity)
        {
            // Matches the row by primary key and returns the number of rows changed, which is 0
            // when no row has that key.
            return await _connection.UpdateAsync(entity).ConfigureAwait(false);
        }

        /// <summary>
        /// Update All
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Task<int></returns>
        public async Task<int> UpdateAllAsync(List<T> entity)
        {
            return await _connection.UpdateAllAsync(entity).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Task<int></returns>
        public async Task<int> DeleteAsync(T entity)
        {
            return await _connection.DeleteAsync(entity).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete All
        /// </summary>
        public async Task<int> DeleteAllAsync()
        {
            // Uses the same lock as table creation, so the table is not emptied while it is being
            // created.
            using (var releaser = await Mutex.LockAsync().ConfigureAwait(false))
            {
                return await _connection.DeleteAllAsync<T>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {

        }
    }
}
