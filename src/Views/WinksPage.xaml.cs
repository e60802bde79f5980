/*
 * Keeps the wink list scrolled to its newest message by subscribing to the view model's
 * scroll-down event on each appearance and unsubscribing on destroy.
 */
using ZenroTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WinksPage : ContentPage, Prism.Navigation.IDestructible
    {
        public WinksPage()
        {
            InitializeComponent();
        }

        private WinkPageViewModel ViewModel => BindingContext as WinkPageViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing first keeps repeated appearances from adding duplicate handlers.
            ViewModel.RefreshScrollDown -= RefreshScrollDown;
            ViewModel.RefreshScrollDown += RefreshScrollDown;
        }

        public void RefreshScrollDown()
        {
            // An empty list is skipped, since index Count - 1 would be -1.
            if (ViewModel.Messages.Count > 0)
                Device.BeginInvokeOnMainThread(()
                        => WinksListView.ScrollTo(ViewModel.Messages[ViewModel.Messages.Count - 1], ScrollToPosition.End, true));
        }

        public void Destroy()
        {
            ViewModel.RefreshScrollDown -= RefreshScrollDown;
        }
    }
}
