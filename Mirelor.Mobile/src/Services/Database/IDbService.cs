/*
 * Generic asynchronous data-access contract for a class with a parameterless constructor: count,
 * queries by id or by predicate, and single or batch inserts, updates and deletes, each write
 * returning an int.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Mirelor.Mobile.Services.Database
{
    public interface IDbService<T> where T : class, new()
    {
        Task<int> CountAsync();
        Task<List<T>> GetAsync();
        /// <summary>
        /// Both predicate and orderBy default to null; TValue is the type of the ordering key.
        /// </summary>
        Task<List<T>> GetAsync<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null);
        Task<T> GetAsync(string id);
        Task<T> GetAsync(Expression<Func<T, bool>> predicate);
        Task<int> InsertAsync(T entity);
        Task<int> InsertOrReplaceAsync(T entity);
        Task<int> InsertAllAsync(List<T> entity);
        Task<int> UpdateAsync(T entity);
        Task<int> UpdateAllAsync(List<T> entity);
        Task<int> DeleteAsync(T entity);
        Task<int> DeleteAllAsync();
    }
}
