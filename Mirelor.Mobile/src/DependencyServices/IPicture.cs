/*
 * Platform contract to save image bytes under a filename, read the local folder path and delete a
 * path.
 */
namespace Mirelor.Mobile.DependencyServices
{
    public interface IPicture
    {
        void SavePictureToDisk(string filename, byte[] imageData);
        string GetLocalFolderPath();
        void DeletePath();
    }
}
