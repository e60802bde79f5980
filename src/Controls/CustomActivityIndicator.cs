using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// The app's busy spinner; the platform draws it in the app's own look.
    /// </summary>
    public class CustomActivityIndicator : ActivityIndicator
    {
    }
}
