// Stand-in for the FFImageLoading CachedImage (FFImageLoading.Forms, not served here): an image view
// that would load, cache and transform its picture. Nothing is drawn here, so it is a plain
// Xamarin.Forms Image (Source, Aspect, IsOpaque) that keeps the loading settings it is given.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }

        /// <summary>
        /// The changes applied to the loaded picture, in order (e.g. a circle crop). XAML adds a
        /// single transformation given as a markup value to this list.
        /// </summary>
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}
