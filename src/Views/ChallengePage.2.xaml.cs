using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ZenroTix.Services;
using ZenroTix.ViewModels;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengePage : ContentPage, IDestructible
    {
        public ChallengePage()
        {
            InitializeComponent();

            // Only challenges in the "Open" state are listed. Refresh keeps them current after
            // later send or response events.
            ViewModel.Received = new ObservableCollection<ChallengeViewModel>(UserCredentialsManager.Current?.User?.Challenges?.Received?.Where(vm => vm.ChallengeState == "Open"));
            ViewModel.Sent = new ObservableCollection<ChallengeViewModel>(UserCredentialsManager.Current?.User?.Challenges?.Sent?.Where(vm => vm.ChallengeState == "Open"));

            UserInteractionEvents.OnChallengeSent += (sender, e) =>
            {
                ViewModel.Refresh();
                // The event may be raised off the UI thread, so the control change is marshalled.
                // Index 1 is the sent view.
                MainThread.BeginInvokeOnMainThread(() => SegmentControl.SelectedIndex = 1);
            };
            UserInteractionEvents.OnChallengeResponse += (sender, e) => ViewModel.Refresh();
            SegmentControl.SelectionChanged += async (sender, e) =>
            {
                switch (SegmentControl.SelectedIndex)
                {
                    // Received and sent share one layout with both lists visible. Only index 2
                    // swaps in the reward expanders and headers.
                    case 0:
                    case 1:
                        ReceivedExpander.IsVisible = true;
                        SentExpander.IsVisible = true;
                        ReceivedRewardsExpander.IsVisible = false;
                        SentRewardsExpander.IsVisible = false;
                        ReceivedHeaderGrid.IsVisible = true;
                        SentHeaderGrid.IsVisible = true;
                        ReceivedRewardsHeaderGrid.IsVisible = false;
                        SentRewardsHeaderGrid.IsVisible = false;
                        break;
                    case 2:
                        ReceivedExpander.IsVisible = false;
                        SentExpander.IsVisible = false;
                        ReceivedRewardsExpander.IsVisible = true;
                        SentRewardsExpander.IsVisible = true;
                        ReceivedHeaderGrid.IsVisible = false;
                        SentHeaderGrid.IsVisible = false;
                        ReceivedRewardsHeaderGrid.IsVisible = true;
                        SentRewardsHeaderGrid.IsVisible = true;
                        // The reward check runs half a second after the views switch.
                        await Task.Delay(500);
                        if (UserCredentialsManager.Current.User.ClaimableChallengeRewards)
                        {
                            // ExecutedChallengeRewards only schedules the popup, so DataLoaded is
                            // raised before the popup is shown.
                            UserInteractionEvents.DataLoading();
                            ExecutedChallengeRewards();
                            UserInteractionEvents.DataLoaded();
                        }
                        break;
                }
            };
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // This is recomputed on every layout pass. With three open received challenges it
            // reads "x3 pending".
            this.ViewModel.BadgeText = "x" + this.ViewModel.Received.Where(x => x.ChallengeState == "Open").Count().ToString() + " pending";
        }

        private void ExecutedChallengeRewards()
        {
            // A push that arrives with a non-blank error value suppresses the reward popup
            // entirely.
            if (IsPushNotificationClick && !String.IsNullOrWhiteSpace(this.PushNotificationError))
                return;
            String parameters = TrackPurchaseParameters;

            try
            {
                if (!String.IsNullOrWhiteSpace(parameters))
                {
                    if (UserCredentialsManager.Current.User.ClaimableChallengeRewards)
                    {
                        // When rewards are claimable, the selection popup is pushed on the main
                        // thread. Otherwise a ScratchOffPage is pushed only for push-notification
                        // opens, directly from the calling thread.
                        Device.BeginInvokeOnMainThread(() => DoSomethingOnMainThread(parameters));
                    }
                    else
                    {
                        if (IsPushNotificationClick)
                            DoSomethingElseOnMainThread(parameters);
                    }
                }
            }
            catch
            {

            }
        }

        public async Task OnNavigatingToAsync(INavigationParameters parameters)
        {
            BusyIndicatorVisibility = true;
            await Task.Delay(500);
            // This must be set before the tab handling below, because ExecutedChallengeRewards
            // reads IsPushNotificationClick and PushNotificationError.
            IsPushNotificationClick = parameters.ContainsKey("push");

            if (IsPushNotificationClick)
                PushNotificationError = parameters["push"].ToString();

            if (parameters.ContainsKey("__InitialTab__"))
            {
                var tab = parameters.GetValue<String>("__InitialTab__").ToLower();
                // Any tab value other than "sent" or "reward" falls back to index 0, and ToLower
                // makes the match case-insensitive. Setting the index also raises
                // SelectionChanged, so the handler's view switching runs too.
                SegmentControl.SelectedIndex = tab == "sent" ? 1 : tab == "reward" ? 2 : 0;
                if (tab == "reward")
                {
                    if (IsPushNotificationClick && !String.IsNullOrWhiteSpace(this.PushNotificationError))
                        return;
                    else
                    {
                        ReceivedExpander.IsVisible = false;
                        SentExpander.IsVisible = false;
                        ReceivedRewardsExpander.IsVisible = true;
                        SentRewardsExpander.IsVisible = true;
                        ReceivedHeaderGrid.IsVisible = false;
                        SentHeaderGrid.IsVisible = false;
                        ReceivedRewardsHeaderGrid.IsVisible = true;
                        SentRewardsHeaderGrid.IsVisible = true;
                        ExecutedChallengeRewards();
                    }
                }
            }
            if (parameters.ContainsKey("complete"))
            {
                // A "complete" parameter closes the topmost popup before switching to the rewards
                // tab (index 2).
                await this.Navigation.PopPopupAsync();
                SegmentControl.SelectedIndex = 2;
                SegmentControl.SelectionColor = Color.FromHex("#F1873B");
            }
            BusyIndicatorVisibility = false;
        }

        private async void DoSomethingOnMainThread(string parameters)
        {
            // Both popup methods share this flag, so at most one reward popup is pushed per page
            // instance. Nothing shown clears it, so later reward triggers on this page push
            // nothing.
            if (!ChallengeRewardSelected)
            {
                ChallengeRewardSelected = true;
                await PopupNavigation.Instance.PushAsync(new SelectingRewardsPopup(parameters),
                              true);
            }
        }

        private async void DoSomethingElseOnMainThread(string parameters)
        {
            if (!ChallengeRewardSelected)
            {
                ChallengeRewardSelected = true;
                await PopupNavigation.Instance.PushAsync(new ScratchOffPage(parameters, true),
                              true);
            }
        }

        public void Destroy()
        {

        }
    }
}
