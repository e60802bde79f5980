/*
 * Base view model for Prism pages that other view models build on. It keeps the navigation service
 * and the busy, navigation and connectivity flags, and raises change notifications through an
 * expression-based SetProperty. A loss of Internet access, either from a connectivity event or
 * from an offline Firestore error passed to LogError, sends the user to NoInternetPage. It also
 * offers a loading popup, colored toasts and a store review prompt, which runs when OnNavigatedTo
 * receives DidUpgrade. OnResume resets navigation to the splash screen.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services.Interfaces;
using ZenroTix.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism;
using Prism.AppModel;
using Prism.Common;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenroTix.ViewModels
{
    public class BaseViewModel : Prism.Mvvm.BindableBase, INotifyPropertyChanged, INavigationAware, INavigatedAware, IAutoInitialize, IAbracadabra, IPageLifecycleAware, IApplicationLifecycleAware, IDestructible
    {
        #region Properties
        /// <summary>
        /// Shared with subclasses; NavigateToNoInternetPage and OnResume both navigate through it.
        /// </summary>
        protected INavigationService _navigationService;
        private bool _canNavigate = true;
        private bool _isBusy;
        /// <summary>
        /// Starts true until the constructor reads the current network access.
        /// </summary>
        private bool _isNotConnected = true;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value, () => IsBusy); }
        }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value, () => CanNavigate); }
        }

        public bool IsNotConnected
        {
            get { return _isNotConnected; }
            set { SetProperty(ref _isNotConnected, value, () => IsNotConnected); }
        }

        #endregion
        #region Constructors
        public BaseViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // Only NetworkAccess.Internet counts as connected, so ConstrainedInternet or Local
            // access leaves IsNotConnected true.
            IsNotConnected = !(Connectivity.NetworkAccess == NetworkAccess.Internet);
        }

        /// <summary>
        /// Has the Connectivity.ConnectivityChanged handler signature; it navigates only when the
        /// new state lacks Internet, so regaining access just clears the flag.
        /// </summary>
        public async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            IsNotConnected = !(e.NetworkAccess == NetworkAccess.Internet);

            if (IsNotConnected)
            {
                await NavigateToNoInternetPage();
            }
        }

        public async Task NavigateToNoInternetPage()
        {
            // The third argument requests modal navigation.
            await _navigationService.NavigateAsync("NoInternetPage", null, true);
        }

        #endregion

        #region Public Methods
        public virtual void OnAppearing()
        { }

        public virtual void OnDisappearing()
        { }

        /// <summary>
        /// Returns whether the value differed under EqualityComparer&lt;T&gt;.Default; the raised
        /// name comes from the lambda, so () =&gt; IsBusy raises "IsBusy".
        /// </summary>
        protected bool SetProperty<T>(ref T backingField, T value, Expression<Func<T>> propertyExpression, bool skipHasChanged = false)
        {
            bool changed = !EqualityComparer<T>.Default.Equals(backingField, value);
            if (!skipHasChanged && changed)
            {
                backingField = value;
                RaisePropertyChanged(ExtractPropertyName(propertyExpression));
            }
            else
            {
                backingField = value;
                RaisePropertyChanged(ExtractPropertyName(propertyExpression));
            }
            return changed;
        }

        private static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            // Only a direct member access works; a lambda such as () => IsBusy.ToString() has a
            // MethodCallExpression body and throws.
            var body = propertyExpression.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("Expression must be a MemberExpression.", nameof(propertyExpression));

            return body.Member.Name;
        }

        public virtual async Task ShowLoadingPage()
        {
            await Task.Delay(250);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new LoadingPage());
        }

        public virtual async Task HideLoadingPage()
        {
            // Pops whatever popup is on top, not necessarily a LoadingPage; with an empty stack it
            // does nothing, so an unmatched call is harmless.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
        }

        public static void DisplayToast(string message, ToastType toastType)
        {
            Color textColor;
            // Warning and Error use their own resource colors; Success and any other value fall
            // back to BrandColorGreen.
            switch (toastType)
            {
                case ToastType.Success:
                    textColor = (Color)Application.Current.Resources["BrandColorGreen"];
                    break;
                case ToastType.Warning:
                    textColor = (Color)Application.Current.Resources["WarningColor"];
                    break;
                case ToastType.Error:
                    textColor = (Color)Application.Current.Resources["ErrorColor"];
                    break;
                default:
                    textColor = (Color)Application.Current.Resources["BrandColorGreen"];
                    break;
            }

            UserDialogs.Instance.Toast(new ToastConfig(message)
            {
                BackgroundColor = (Color)Application.Current.Resources["BasePageLayerColor"],
                Duration = TimeSpan.FromSeconds(2),
                Message = message,
                MessageTextColor = textColor
            });
        }

        async Task RequestReview()
        {
            var storeReview = DependencyService.Get<IStoreReview>();

            // Platforms other than Android and iOS show nothing and store no ReviewAppConfirm
            // value.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    bool shouldSave = await UserDialogs.Instance.ConfirmAsync("Thanks so much for upgrading! We'd love to hear some feedback!", null, "Rate App", "Later");

                    if (shouldSave)
                    {
                        // ReviewAppConfirm holds a DateTime: choosing Rate App stores today minus
                        // 30 days, and Later stores today.
                        Preferences.Set("ReviewAppConfirm", DateTime.Today.AddDays(-30));
                        var appId = "YOUR_STORE_APP_ID";
                        storeReview.OpenStoreReviewPage(appId);
                    }
                    else
                        Preferences.Set("ReviewAppConfirm", DateTime.Today);
                    break;

                case "iOS":
                    // On iOS the review request goes straight to the service with no confirmation
                    // dialog, and today's date is always recorded.
                    storeReview.RequestReview();
                    Preferences.Set("ReviewAppConfirm", DateTime.Today);
                    break;

                default:
                    break;
            }
        }

        public virtual void LogError(Exception ex)
        {
            // Passes null extraData, so only the exception itself is reported.
            LogError(ex, null);
        }

        public virtual async void LogError(Exception ex, string[] extraData)
        {
            // The type test is exact, so subclasses of CloudFirestoreException do not match; an
            // offline error navigates and returns before anything reaches Crashlytics.
            if (ex.GetType() ==typeof(Plugin.CloudFirestore.CloudFirestoreException) && ex.Message.Contains("client is offline"))
            {
                await NavigateToNoInternetPage();
                return;
            }

            CrossFirebaseCrashlytics.Current.LogException(ex);
            if (extraData != null && extraData.Length > 0)
            {
                // Extra data is reported as its own Exception, so {"a", "b"} becomes the message
                // "a | b".
                string data = string.Join(" | ", extraData);
                CrossFirebaseCrashlytics.Current.LogException(new Exception(data));
            }
        }
        #endregion

        public virtual async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The parameter is cast directly to bool, so a DidUpgrade value of another type throws
            // InvalidCastException.
            if(parameters.ContainsKey("DidUpgrade") && (bool)parameters["DidUpgrade"])
            await RequestReview();
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters) { }

        public virtual async void OnResume()
        {
            // The leading slash makes the navigation absolute and replaces the stack with
            // SplashScreenPage, non-modal and animated, on every resume unless a subclass
            // overrides this.
            await _navigationService.NavigateAsync("/SplashScreenPage", null, false, true);
        }

        public virtual void OnSleep()
        { }

        public virtual void Destroy()
        { }
    }
}
