/*
 * Platform contract to get or delete a named database file path and report a file length.
 */
namespace Mirelor.Mobile.DependencyServices
{
    public interface IDBFilePath
    {
        string GetDBFilePath(string dbName);
        void DeleteFilePath (string dbName);
        int GetFileLength();
    }
}
