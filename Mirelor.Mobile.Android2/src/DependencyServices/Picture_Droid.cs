/*
 * Stores pictures in a fixed subfolder of the personal documents folder, named by
 * GlobalConstants.FolderName. SavePictureToDisk writes bytes under any file name.
 * GetLocalFolderPath returns the path of the file named by GlobalConstants.FileName. DeletePath
 * removes the whole folder.
 */
using System;
using System.IO;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Android2.DependencyServices;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Mirelor.Mobile.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(Picture_Droid))]
namespace Mirelor.Mobile.Android2.DependencyServices
{
    public class Picture_Droid : IPicture
    {
        public void DeletePath()
        {
            string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var pictureFolder = Path.Combine(docsFolder, GlobalConstants.FolderName);
            // The recursive delete removes every saved picture along with the folder.
            if (Directory.Exists(pictureFolder))
                Directory.Delete(pictureFolder, true);

        }

        public string GetLocalFolderPath()
        {

            string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var pictureFolder = Path.Combine(docsFolder, GlobalConstants.FolderName);

            // Only the folder's existence is checked, so the returned file may not exist. Without
            // the folder, the empty string is returned, and callers have to test for it.
            if (Directory.Exists(pictureFolder))
            {
                return Path.Combine(pictureFolder, GlobalConstants.FileName);
            }


            return string.Empty;
        }

        public void SavePictureToDisk(string filename, byte[] imageData)
        {
            string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var pictureFolder = Path.Combine(docsFolder, GlobalConstants.FolderName);

            // create folder if it doesn't exist
            Directory.CreateDirectory(pictureFolder);
            var picturePath = Path.Combine(pictureFolder, filename);
            // WriteAllBytes replaces any existing file with the same name.
            File.WriteAllBytes(picturePath, imageData);

        }
    }
}
