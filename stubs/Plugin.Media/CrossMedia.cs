// Stand-in for the Plugin.Media package (not served here). Device: plain stand-in of the phone's photo
// picker. The user cancels (no photo) unless a test's own call has named the picture to pick.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public sealed class MediaImplementation
    {
        private static string _nextPhotoPath;

        internal MediaImplementation()
        {
        }

        /// <summary>
        /// For tests: the next PickPhotoAsync picks the picture in this file. Used once; without it
        /// the user cancels.
        /// </summary>
        public static void SetNextPickedPhoto(string filePath)
        {
            Interlocked.Exchange(ref _nextPhotoPath, filePath);
        }

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The picked file as it is: it is neither resized to the options' PhotoSize nor rotated.
        /// Null when the user cancels.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            var filePath = Interlocked.Exchange(ref _nextPhotoPath, null);
            return Task.FromResult(filePath == null ? null : new MediaFile(filePath));
        }
    }
}
