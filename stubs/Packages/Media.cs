// Stand-ins for Plugin.Permissions and Plugin.Media (not served by NuGet here). The stand-in
// device grants a permission once it is asked for; its gallery is the Pictures folder and its
// camera the DCIM folder of the device's storage (HOME): each gives the newest picture there,
// or null (cancelled) when there is none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Storage, Photos }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();
        readonly HashSet<Permission> granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (granted)
                return Task.FromResult(granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Unknown);
        }

        /// <summary>
        /// Grants every requested permission at once without a prompt, unlike Plugin.Permissions,
        /// where the user may deny it.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            lock (granted)
            {
                foreach (var p in permissions)
                    granted.Add(p);
                return Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Granted));
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public int CompressionQuality { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
        /// <summary>
        /// Returns the file unrotated, unlike Plugin.Media, which applies the image's orientation.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();
        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        static string Storage(string folder) =>
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folder);

        static MediaFile Newest(string folder)
        {
            var dir = new DirectoryInfo(Storage(folder));
            var file = dir.Exists ? dir.GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault() : null;
            return file == null ? null : new MediaFile(file.FullName);
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Newest("Pictures"));

        /// <summary>
        /// Opens no camera and ignores every option, returning the newest file already in DCIM.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Newest("DCIM"));
    }
}
