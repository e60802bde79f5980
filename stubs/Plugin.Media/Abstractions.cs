// Stand-in for the Plugin.Media package (not served here). Device: plain stand-in of the phone's photo
// picker. The picker's options and the picked file.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public sealed class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        private readonly string _filePath;

        internal MediaFile(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// A new stream over the picture's bytes, as stored (no rotation is applied). It belongs to
        /// the caller and stays readable after this file is disposed.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return File.OpenRead(_filePath);
        }

        /// <summary>
        /// Holds nothing open: each stream handed out belongs to its caller.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
