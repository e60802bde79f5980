// Stand-in for the phone (Android/iOS) that would host the app: a plain device with no screen.
// It gives Xamarin.Forms its platform services and device info, and the app its platform services.
using System;
using System.IO;
using Xamarin.Forms;
using ZenroTix.Services;

namespace DeviceHost
{
    public static class Phone
    {
        /// <summary>
        /// The folder the app's local files live in.
        /// </summary>
        public static string DataFolder { get; private set; }

        public static void Start(string dataFolder)
        {
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);

            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            DependencyService.Register<ISQLite, LocalDatabase>();
        }
    }
}
