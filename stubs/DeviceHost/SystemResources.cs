// Stand-in for the phone's system resources, which Xamarin.Forms asks for when the app starts: the
// device has none of its own.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceHost
{
    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
