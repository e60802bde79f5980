// Stand-in for the phone's per-app storage that Xamarin.Forms caches images in: a folder under the
// phone's data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace DeviceHost
{
    public class AppStorage : IIsolatedStorageFile
    {
        static string PathOf(string path) => Path.Combine(Phone.DataFolder, "storage", path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(PathOf(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // Creates missing parent folders first, unlike isolated storage, where opening in a
            // missing folder fails.
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(path)));
            return Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
        }
    }
}
