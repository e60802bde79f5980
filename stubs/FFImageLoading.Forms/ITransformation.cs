// Stand-in for the FFImageLoading transformation contract (not served here): a change applied to a
// loaded picture, such as a circle crop.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}
