using System;
using SQLite;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Helpers;

namespace Mirelor.Mobile.Android2.DependencyServices
{

    /// <summary>
    /// Both connections open the same Mirelor.db3 in the personal folder. The true argument stores
    /// DateTime values as ticks.
    /// </summary>
    public class SqLiteAndriod : ISQLite
    {
        public SqLiteAndriod() { }

        public SQLiteAsyncConnection GetAsyncConnection()

        {

            // Each call opens a new connection. Any failure returns null, so callers must check
            // for it.
            SQLiteAsyncConnection connection; try { string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); // Documents folder 

            var path = System.IO.Path.Combine(documentsPath, GlobalConstants.DbName);

            // Create the connection 

            connection = new SQLiteAsyncConnection(path, true);

            // Return the database connection  

            return connection;

            } catch (Exception exc)
            {
                return null;
            }

        }

        /// <summary>
        /// Unlike the async version, exceptions here reach the caller.
        /// </summary>
        public SQLiteConnection GetConnection()
        {

            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); // Documents folder 

            var path = System.IO.Path.Combine(documentsPath, GlobalConstants.DbName);

            // Create the connection 

            var connection = new SQLiteConnection(path, true);

            // Return the database connection 
            return connection;

        }
    }
}
