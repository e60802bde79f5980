// Stand-in for the phone (Android) that would host the app: a plain device with no renderer. It
// gives Xamarin.Forms its platform services and the app its platform services, runs the app on one
// UI thread, shows its pages (Screen), answers its alerts, and sends sleep and resume.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZenroTix.Services;
using ZenroTix.Services.Interfaces;

namespace DeviceHost
{
    public static class Phone
    {
        static readonly object _lock = new object();

        /// <summary>
        /// The folder the app's local files live in.
        /// </summary>
        public static string DataFolder { get; private set; }

        public static UiThread UiThread { get; private set; }

        public static Application App { get; private set; }

        public static Screen Screen { get; private set; }

        /// <summary>
        /// The user's answer to the next alerts: accept unless set otherwise.
        /// </summary>
        public static bool AlertAnswer { get; set; } = true;

        /// <summary>
        /// Every alert shown, as "title: message".
        /// </summary>
        public static ConcurrentQueue<string> Alerts { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Sets the phone up once per process; later calls change nothing.
        /// </summary>
        public static void Start(string dataFolder = null)
        {
            lock (_lock)
            {
                if (UiThread != null)
                    return;

                DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "ZenroTix-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(DataFolder);

                UiThread = new UiThread();
                Device.PlatformServices = new PlatformServices(UiThread);
                Device.Info = new ScreenInfo();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<ISQLite, LocalDatabase>();
                DependencyService.Register<IStoreReview, StoreReview>();

                MessagingCenter.Subscribe<Page, AlertArguments>(UiThread, Page.AlertSignalName, (page, alert) =>
                {
                    Alerts.Enqueue($"{alert.Title}: {alert.Message}");
                    Console.WriteLine($"[device] alert \"{alert.Title}\" \"{alert.Message}\" answered {(AlertAnswer ? alert.Accept : alert.Cancel)}");
                    alert.SetResult(AlertAnswer);
                });
            }
        }

        /// <summary>
        /// Starts the app as the phone does: made on the UI thread, shown, then started.
        /// </summary>
        public static Task Launch(Func<Application> createApp)
        {
            return RunAsync(() =>
            {
                PopupNavigation.Instance.PopAllAsync();
                App = createApp();
                Screen = new Screen(App);
                App.SendStart();
            });
        }

        public static Task Sleep() => RunAsync(() => App.SendSleep());

        public static Task Resume() => RunAsync(() => App.SendResume());

        /// <summary>
        /// The network comes or goes, as the device reports it to the app.
        /// </summary>
        public static Task SetNetworkAccess(NetworkAccess access) => RunAsync(() => Connectivity.ChangeNetworkAccess(access));

        public static Task RunAsync(Action action) => RunAsync(() => { action(); return true; });

        public static Task<T> RunAsync<T>(Func<T> function)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiThread.Post(_ =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            }, null);
            return result.Task;
        }

        public static Task RunAsync(Func<Task> function) => RunAsync<Task>(function).Unwrap();

        /// <summary>
        /// Waits until the condition, read on the UI thread, holds.
        /// </summary>
        public static async Task WaitUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!await RunAsync(condition))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The phone did not get there in time. " + Describe());
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// The pages in view, e.g. "CustomTabbedPage > MainDashboardPage | popup EditNicknamePopup".
        /// </summary>
        public static string Describe()
        {
            var pages = string.Join(" > ", Screen?.Visible.Select(p => p.GetType().Name) ?? Enumerable.Empty<string>());
            var popups = PopupNavigation.Instance.PopupStack.Select(p => " | popup " + p.GetType().Name);
            return pages + string.Concat(popups);
        }
    }
}
