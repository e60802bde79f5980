/*
 * Code-behind for an account-creation page that scrolls its scroll view when an entry gains focus
 * and passes the Apple sign-in event to the bound view model's command.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenroTix.Behaviors;
using ViewModels= ZenroTix.ViewModels;

namespace ZenroTix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateAccountPage: ContentPage
    {

        public CreateAccountPage()
        {
            InitializeComponent();
        }
        async void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Animates to a fixed vertical offset of 85.
            await LoginPageScrollView.ScrollToAsync(0, 85, true);
        }

        private void AppleSignInButton_SignIn(object sender, EventArgs e)
        {
            ((ViewModels.CreateAccountViewModel)this.BindingContext).AppleLoginCommand?.Execute();
        }
    }
}
