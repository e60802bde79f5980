// Stand-in for the FFImageLoading CircleTransformation (FFImageLoading.Transformations, not served
// here): crops a picture to a circle; with nothing drawn it only marks the image.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
