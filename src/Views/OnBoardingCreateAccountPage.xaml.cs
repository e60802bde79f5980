/*
 * Code-behind for an account-creation page that scrolls its form when an entry gains focus and
 * hands Apple sign-in button events to the bound view model's command.
 */
namespace ZenroTix.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingCreateAccountPage : ContentPage
    {
        public OnBoardingCreateAccountPage()
        {
            this.InitializeComponent();
        }

        async void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Scrolls with animation to the fixed position x 0, y 85, whichever entry raised the
            // event.
            await LoginPageScrollView.ScrollToAsync(0, 85, true);
        }

        /// <summary>
        /// The cast requires the BindingContext to be that view model type; a null command is
        /// skipped without running anything.
        /// </summary>
        void AppleSignInButton_SignIn(object sender, System.EventArgs e)
        {
            ((ZenroTix.ViewModels.OnBoardingCreateAccountPageViewModel)this.BindingContext).AppleLoginCommand?.Execute();
        }
    }
}
