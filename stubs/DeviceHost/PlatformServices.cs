// Stand-in for the phone's platform services that Xamarin.Forms calls: an Android-like device with
// no renderer. Work for the main thread goes to the UI thread, timers tick on it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceHost
{
    public class PlatformServices : IPlatformServices
    {
        readonly UiThread _uiThread;

        public PlatformServices(UiThread uiThread)
        {
            _uiThread = uiThread;
        }

        public bool IsInvokeRequired => !_uiThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Fixed at light here; Android reads the device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            _uiThread.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new TimerTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// An empty stream for any uri here; Android downloads the content.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Task.FromResult<Stream>(new MemoryStream());
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new AppStorage();
        }

        /// <summary>
        /// Only logged here; Android opens the uri through an intent.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine($"[device] open {uri}");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Zero size for every view here; Android measures through the renderer.
            return new SizeRequest(new Size(0, 0));
        }

        /// <summary>
        /// Drives Forms animations from a plain timer, about 60 frames a second.
        /// </summary>
        class TimerTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
