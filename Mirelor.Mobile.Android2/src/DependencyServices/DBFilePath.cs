/*
 * Resolves, deletes and measures paths in the app's personal documents folder for the shared
 * IDBFilePath interface. Each method looks the folder up again through SpecialFolder.MyDocuments
 * and combines the given database name onto it.
 */
using System;
using System.IO;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Android2.DependencyServices;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Runtime;

[assembly: Xamarin.Forms.Dependency(typeof(DBFilePath))]
namespace Mirelor.Mobile.Android2.DependencyServices
{
    public class DBFilePath : IDBFilePath
    {
        public void DeleteFilePath(string dbName)
        {
            string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var pathToDatabase = Path.Combine(docsFolder, dbName);
            // A missing file is skipped, so deleting the same name twice does nothing the second
            // time.
            if (File.Exists(pathToDatabase))
                File.Delete(pathToDatabase);
        }

        public string GetDBFilePath(string dbName)
        {
            string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            return Path.Combine(docsFolder, dbName);
        }

        /// <summary>
        /// Returns the character length of the documents folder path, not the size of any file. As
        /// a side effect, it empties the temp folder.
        /// </summary>
        public int GetFileLength()
        {
            string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            int docLength = docsFolder.Length;
            string tempPath = System.IO.Path.GetTempPath();


            if (System.IO.Directory.Exists(tempPath))
            {
                // A recursive delete followed by the check below leaves an empty temp directory.
                // The second check also creates the directory when none existed.
                System.IO.Directory.Delete(tempPath, true);
            }

            if (!System.IO.Directory.Exists(tempPath))
            {
                System.IO.Directory.CreateDirectory(tempPath);
            }

            return docLength;
        }
    }
}
