/*
 * Login page code-behind: focusing an entry animates the scroll view to vertical offset 85, and
 * Apple sign-in runs the view model's login command.
 */
using ZenroTix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class OnBoardingLoginPage : ContentPage {
		public OnBoardingLoginPage () {
			InitializeComponent ();
		}

		private async void Entry_Focused (object sender, FocusEventArgs e) {
			await this.LoginPageScrollView.ScrollToAsync (0, 85, true);
		}

		/// <summary>
		/// Expects an OnBoardingLoginPageViewModel as BindingContext; a null command is skipped.
		/// </summary>
		private void AppleSignInButton_SignIn (object sender, EventArgs e) {
			(BindingContext as OnBoardingLoginPageViewModel).AppleLoginCommand?.Execute ();
		}
	}
}
