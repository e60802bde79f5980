// Stand-in for the Acr.UserDialogs package (not served here): a confirm box hands on to
// Xamarin.Forms' own alert on the page in view; a toast is only logged, and the last one kept.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public System.Drawing.Color? BackgroundColor { get; set; }

        public System.Drawing.Color? MessageTextColor { get; set; }

        public TimeSpan Duration { get; set; }
    }

    public interface IUserDialogs
    {
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        IDisposable Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogsImpl();

        /// <summary>
        /// The last toast shown, for whoever looks at the screen.
        /// </summary>
        public static ToastConfig LastToast { get; private set; }

        class UserDialogsImpl : IUserDialogs
        {
            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
            {
                var app = Application.Current;
                var page = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
                return page.DisplayAlert(title, message, okText ?? "Ok", cancelText ?? "Cancel");
            }

            public IDisposable Toast(ToastConfig config)
            {
                LastToast = config;
                Console.WriteLine($"[toast] {config.Message}");
                return new Toasted();
            }
        }

        class Toasted : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
