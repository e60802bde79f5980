// Stand-in for the phone's screen as Xamarin.Forms asks for it: a fixed portrait phone size.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceHost
{
    public class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(360, 780);

        public override double ScalingFactor => 3;
    }
}
