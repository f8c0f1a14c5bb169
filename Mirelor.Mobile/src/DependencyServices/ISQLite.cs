/*
 * Platform contract that supplies async and synchronous sqlite-net connections.
 */
using SQLite;

namespace Mirelor.Mobile.DependencyServices
{
    public interface ISQLite
    {
        SQLiteAsyncConnection GetAsyncConnection();
        SQLiteConnection GetConnection();
    }
}
