using System;
using ZenroTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengePage : ContentPage, IDestructible
    {
        /// <summary>
        /// Null when BindingContext is not a ChallengePageViewModel, so OnAppearing and Destroy
        /// would then throw NullReferenceException.
        /// </summary>
        private ChallengePageViewModel ViewModel => BindingContext as ChallengePageViewModel;

        public ChallengePage()
        {
            InitializeComponent();   
        }

        protected override void OnAppearing()
        {
            // Handlers are attached on every appearance and stay attached after the page
            // disappears. Only Destroy detaches them.
            ViewModel.ForceUpdateSentExpander += ForceUpdateSentExpander;
            ViewModel.ForceUpdateReceivedExpander += ForceUpdateReceivedExpander;
            ViewModel.ForceUpdateSentRewardExpander += ForceUpdateSentRewardExpander;
            ViewModel.ForceUpdateReceivedRewardExpander += ForceUpdateReceivedRewardExpander;
        }

        protected override void OnDisappearing()
        {
        }

        public void ForceUpdateSentExpander()
        {
            SentExpander.ForceUpdateSize();
        }

        public void ForceUpdateReceivedExpander()
        {
            ReceivedExpander.ForceUpdateSize();
        }

        public void ForceUpdateSentRewardExpander()
        {
            SentRewardsExpander.ForceUpdateSize();
        }

        public void ForceUpdateReceivedRewardExpander()
        {
            ReceivedRewardsExpander.ForceUpdateSize();
        }

        /// <summary>
        /// Being async void, a failed lookup or cast surfaces on the UI synchronization context,
        /// not to the caller.
        /// </summary>
        async void ReceivedExpander_Tapped(System.Object sender, System.EventArgs e)
        {
            var senderExpander = (Expander)sender;
            var grid = ((Element)senderExpander.Header).FindByName<Grid>("ReceivedHeaderGrid");
            // Relies on the XAML child order: the fourth child of ReceivedHeaderGrid must be the
            // arrow Label, or the cast throws.
            var arrowImage = (Label)grid.Children[3];
            // A collapsed expander shows the arrow at 0 degrees and an expanded one at 180, over
            // 400 ms.
            if (!senderExpander.IsExpanded)
            {
                await arrowImage.RotateTo(0, 400, Easing.SpringIn);
            }
            else
            {
                await arrowImage.RotateTo(180, 400, Easing.SpringIn);
            }
        }

        async void SentExpander_Tapped(System.Object sender, System.EventArgs e)
        {
            var senderExpander = (Expander)sender;
            var grid = ((Element)senderExpander.Header).FindByName<Grid>("SentHeaderGrid");
            // The Sent header grids hold the arrow as their fifth child, not the fourth.
            var arrowImage = (Label)grid.Children[4];
            if (!senderExpander.IsExpanded)
            {
                await arrowImage.RotateTo(0, 400, Easing.SpringIn);
            }
            else
            {
                await arrowImage.RotateTo(180, 400, Easing.SpringIn);
            }
        }

        async void ReceivedRewardsExpander_Tapped(System.Object sender, System.EventArgs e)
        {
            var senderExpander = (Expander)sender;
            var grid = ((Element)senderExpander.Header).FindByName<Grid>("ReceivedRewardsHeaderGrid");
            var arrowImage = (Label)grid.Children[3];
            if (!senderExpander.IsExpanded)
            {
                await arrowImage.RotateTo(0, 400, Easing.SpringIn);
            }
            else
            {
                await arrowImage.RotateTo(180, 400, Easing.SpringIn);
            }
        }

        async void SentRewardsExpander_Tapped(System.Object sender, System.EventArgs e)
        {
            var senderExpander = (Expander)sender;
            var grid = ((Element)senderExpander.Header).FindByName<Grid>("SentRewardsHeaderGrid");
            var arrowImage = (Label)grid.Children[4];
            if (!senderExpander.IsExpanded)
            {
                await arrowImage.RotateTo(0, 400, Easing.SpringIn);
            }
            else
            {
                await arrowImage.RotateTo(180, 400, Easing.SpringIn);
            }
        }

        /// <summary>
        /// Unsubscribing drops the view model's references to this page, so it no longer keeps the
        /// page alive.
        /// </summary>
        public void Destroy()
        {
            ViewModel.ForceUpdateSentExpander -= ForceUpdateSentExpander;
            ViewModel.ForceUpdateReceivedExpander -= ForceUpdateReceivedExpander;
            ViewModel.ForceUpdateSentRewardExpander -= ForceUpdateSentRewardExpander;
            ViewModel.ForceUpdateReceivedRewardExpander -= ForceUpdateReceivedRewardExpander;
        }
    }
}
