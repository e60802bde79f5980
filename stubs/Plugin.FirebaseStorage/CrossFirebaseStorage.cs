// Stand-in for the Plugin.FirebaseStorage package (not served here). Server: working replacement. The
// bucket is a folder under the temp folder; an upload writes the bytes to a file there and its
// download URL is that file's file:// URI, so the bytes can be read back.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.FirebaseStorage
{
    public static class CrossFirebaseStorage
    {
        public static FirebaseStorageImplementation Current { get; } = new FirebaseStorageImplementation();
    }

    public sealed class FirebaseStorageImplementation
    {
        internal FirebaseStorageImplementation()
        {
        }

        public StorageInstance Instance { get; } = new StorageInstance();
    }

    public sealed class StorageInstance
    {
        private const string BucketName = "local-bucket";

        internal StorageInstance()
        {
            // A new folder for each process, so no run sees another run's files.
            var folder = Path.Combine(Path.GetTempPath(), "firebase-storage-" + Guid.NewGuid().ToString("N"), BucketName);
            RootReference = new StorageReference(BucketName, folder, string.Empty);
        }

        public StorageReference RootReference { get; }
    }

    public sealed class StorageReference
    {
        private readonly string _bucketFolder;
        private readonly string _path;

        internal StorageReference(string bucket, string bucketFolder, string path)
        {
            Bucket = bucket;
            _bucketFolder = bucketFolder;
            _path = path;
        }

        public string Bucket { get; }

        /// <summary>
        /// The object at this path plus "/" and the child's path.
        /// </summary>
        public StorageReference GetChild(string path)
        {
            var childPath = _path.Length == 0 ? path.Trim('/') : _path + "/" + path.Trim('/');
            return new StorageReference(Bucket, _bucketFolder, childPath);
        }

        /// <summary>
        /// Stores the stream's bytes, from its current position to its end, replacing any earlier
        /// upload to this path. The stream stays open; it belongs to the caller.
        /// </summary>
        public async Task PutStreamAsync(Stream stream, MetadataChange metadata)
        {
            var filePath = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var file = File.Create(filePath))
            {
                await stream.CopyToAsync(file).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A file:// URI that reads the stored bytes back; fails when nothing was uploaded here.
        /// </summary>
        public Task<Uri> GetDownloadUrlAsync()
        {
            var filePath = FilePath();
            if (!File.Exists(filePath))
            {
                return Task.FromException<Uri>(new FileNotFoundException("No object exists at the desired reference.", _path));
            }

            return Task.FromResult(new Uri(new Uri(filePath).AbsoluteUri));
        }

        private string FilePath()
        {
            return Path.Combine(_bucketFolder, _path.Replace('/', Path.DirectorySeparatorChar));
        }
    }

    public sealed class MetadataChange
    {
        public string ContentType { get; set; }
    }
}
