/*
 * Exercises the Honey Do List, where partners send each other challenges worth points and rewards
 * that cost points. The partner's side is a separate ChallengeService over its own SqliteDatabase,
 * writing to the shared store with the partner's ids. The user's side is ChallengePageViewModel,
 * opened from the dashboard. Helpers open the list, choose a way to send a challenge and send a
 * custom one, and tests wait on the lists and point totals to follow changes in the store. Besides
 * a full round of sending, completing and redeeming, the tests cover resuming after sleep, no
 * updates after closing, a failed fetch of match challenges, and the match and purchased packs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Plugin.CloudFirestore;
using Prism.Common;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Job 14: the Honey Do List's challenges and rewards between the partners.
    /// </summary>
    public class HoneyDoListTests
    {
        [Fact]
        public async Task HoneyDoList_SendsAChallengeAndAReward_CompletesAReceivedChallenge_AndRedeemsAReward()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var partnersPhone = new ChallengeService(new SqliteDatabase<Answer>());
            // The partner sends the user a 20-point challenge due tomorrow, the one the user
            // completes further on.
            await partnersPhone.SaveSentChallenge(new PartnerChallenge { CreatedUserId = couple.PartnerUserId, ForPartnerUserId = couple.UserId, Text = "Wash the car", PointValue = 20, DateAdded = new Timestamp(DateTime.Today), DueDate = new Timestamp(DateTime.Today.AddDays(1)) }, couple.PartnerUserId, couple.PartnersRecordOfUser);

            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("ChallengePage"));
            var honeyDo = await TestDevice.ViewModelAsync<ChallengePageViewModel>();
            // The page opens with exactly this one received challenge.
            await Phone.WaitUntil(() => honeyDo.ReceivedChallengeList?.Count == 1);

            // Sending a challenge goes through the type popup to the custom challenge page.
            await Phone.RunAsync(() => honeyDo.SendChallengeCommand.Execute());
            var challengeType = await TestDevice.ViewModelAsync<SendChallengeTypePopupViewModel>();
            await Phone.RunAsync(() => challengeType.CustomChallengePageCommand.Execute());
            var custom = await TestDevice.ViewModelAsync<CustomChallengePageViewModel>();
            // The page clears ChallengeText after a send, and that empty text is how the step
            // knows the send is done.
            await TestDevice.TapAsync(() =>
            {
                custom.ChallengeText = "Plan our next date";
                custom.SendChallengeCommand.Execute();
            }, () => custom.ChallengeText == string.Empty);
            // Going back to the list, where the sent challenge must then show up.
            await Phone.RunAsync(() => TestDevice.Resolve<Prism.Navigation.INavigationService>().GoBackAsync());
            await Phone.WaitUntil(() => honeyDo.SentChallengeList.Any(c => c.Text == "Plan our next date"));

            var received = await Phone.RunAsync(() => honeyDo.ReceivedChallengeList.Single());
            // Completing on the user's side only sets PartnerMarkedComplete, and the challenge
            // stays in the received list until the partner confirms it.
            await TestDevice.TapAsync(() => honeyDo.CompleteReceivedChallengeCommand.Execute(received.Id), () => honeyDo.ReceivedChallengeList.Single().PartnerMarkedComplete);
            // The partner fetches its sent challenges to get its own copy before confirming.
            var partnersView = (await partnersPhone.GetSentChallenges(couple.PartnerUserId, couple.UserId)).Single();
            await partnersPhone.CompleteChallenge(couple.PartnerUserId, couple.PartnersRecordOfUser, partnersView);
            // Once confirmed, the 20 points go to the user and the challenge leaves the received
            // list.
            await Phone.WaitUntil(() => honeyDo.SelectedPartner.CurrentUserChallengePoints == 20 && honeyDo.ReceivedChallengeList.Count == 0);
            // A 15-point reward from the partner, within the 20 points just earned.
            await partnersPhone.SaveSentReward(new ChallengeReward { Text = "A back rub", PointCost = 15, CreatedUserId = couple.PartnerUserId, ForPartnerUserId = couple.UserId, DateAdded = new Timestamp(DateTime.Today) });

            // Segment 1 shows rewards, and HasEnoughPoints must be true because 20 covers 15.
            await TestDevice.TapAsync(() => honeyDo.SelectedViewIndex = 1, () => honeyDo.ReceivedRewardsList?.Count == 1 && honeyDo.ReceivedRewardsList[0].HasEnoughPoints);
            await Phone.RunAsync(() => honeyDo.SendRewardCommand.Execute());
            var sendReward = await TestDevice.ViewModelAsync<SendRewardPageViewModel>();
            await TestDevice.TapAsync(() =>
            {
                sendReward.RewardText = "Breakfast in bed";
                // The point cost is entered as text, as a field on the page would hold it.
                sendReward.PointCost = "10";
                sendReward.SendRewardCommand.Execute();
            }, () => sendReward.RewardText == string.Empty);
            await Phone.RunAsync(() => TestDevice.Resolve<Prism.Navigation.INavigationService>().GoBackAsync());
            await Phone.WaitUntil(() => honeyDo.SentRewardsList.Any(r => r.Text == "Breakfast in bed"));

            var reward = await Phone.RunAsync(() => honeyDo.ReceivedRewardsList.Single());
            // Redeeming spends 15 of the 20 points, so the wait is for 5.
            await TestDevice.TapAsync(() => honeyDo.RedeemRewardCommand.Execute(reward.Id), () => honeyDo.SelectedPartner.CurrentUserChallengePoints == 5);
            // The stored reward must be marked redeemed.
            Assert.True((await TestDevice.ReadAsync<ChallengeReward>(TestDevice.Firestore.GetCollection(ChallengeReward.CollectionPath).GetDocument(reward.Id))).IsRedeemed);
            // The partner's record of the user holds the same 5 points as PartnerChallengePoints.
            Assert.Equal(5, (await TestDevice.ReadAsync<Partner>(TestDevice.PartnerRecord(couple.PartnerUserId, couple.PartnersRecordOfUser.ID))).PartnerChallengePoints);
        }

        /// <summary>
        /// Opens the list from the dashboard and waits until its first load has given a received
        /// list and no popup is left, so callers start on a settled page.
        /// </summary>
        static async Task<ChallengePageViewModel> OpenHoneyDoListAsync()
        {
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("ChallengePage"));
            var honeyDo = await TestDevice.ViewModelAsync<ChallengePageViewModel>();
            await Phone.WaitUntil(() => honeyDo.ReceivedChallengeList != null && PopupNavigation.Instance.PopupStack.Count == 0);
            return honeyDo;
        }

        /// <summary>
        /// Picks a way to send a challenge and returns the page it opens.
        /// </summary>
        static async Task<T> ChooseChallengeTypeAsync<T>(ChallengePageViewModel honeyDo, Action<SendChallengeTypePopupViewModel> choose) where T : class
        {
            // The send command opens the type popup, and the caller's action then picks one way to
            // send; the view model of type T is then awaited and returned.
            await Phone.RunAsync(() => honeyDo.SendChallengeCommand.Execute());
            var challengeType = await TestDevice.ViewModelAsync<SendChallengeTypePopupViewModel>();
            await Phone.RunAsync(() => choose(challengeType));
            return await TestDevice.ViewModelAsync<T>();
        }

        /// <summary>
        /// Sends text from the custom challenge page that is already open, then goes back; the
        /// cleared text marks the send as done.
        /// </summary>
        static async Task SendCustomChallengeAsync(string text)
        {
            var custom = await TestDevice.ViewModelAsync<CustomChallengePageViewModel>();
            await TestDevice.TapAsync(() =>
            {
                custom.ChallengeText = text;
                custom.SendChallengeCommand.Execute();
            }, () => custom.ChallengeText == string.Empty);
            await Phone.RunAsync(() => TestDevice.Resolve<INavigationService>().GoBackAsync());
        }

        [Fact]
        public async Task HoneyDoList_AfterSleepAndResume_StillFollowsThePartnersRecord_AndAChangedRewardStaysAffordable()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            // 30 points are written straight to the user's record of the partner, enough for the
            // 15-point reward saved next.
            await TestDevice.PartnerRecord(couple.UserId, couple.Partner.ID).UpdateDataAsync(new FieldPath("current_user_challenge_points"), 30);
            var rewardId = await new ChallengeService(new SqliteDatabase<Answer>()).SaveSentReward(new ChallengeReward { Text = "A back rub", PointCost = 15, CreatedUserId = couple.PartnerUserId, ForPartnerUserId = couple.UserId, DateAdded = new Timestamp(DateTime.Today) });
            var honeyDo = await OpenHoneyDoListAsync();
            // The reward must first show as affordable.
            await Phone.WaitUntil(() => honeyDo.ReceivedRewardsList.SingleOrDefault()?.HasEnoughPoints == true);

            // Only the reward's text is changed in the store.
            await TestDevice.Firestore.GetCollection(ChallengeReward.CollectionPath).GetDocument(rewardId).UpdateDataAsync(new FieldPath("text"), "A long back rub");
            await Phone.WaitUntil(() => honeyDo.ReceivedRewardsList.Single().Text == "A long back rub");
            // The updated item must keep HasEnoughPoints, since the points have not changed.
            Assert.True(honeyDo.ReceivedRewardsList.Single().HasEnoughPoints);

            // After sleep and resume, the partner's rename of the user must still reach
            // SelectedPartner, which shows the page is again following the partner record.
            await Phone.Sleep();
            await Phone.Resume();
            await new PartnerService().EditPartnerNicknameAsync(couple.PartnersRecordOfUser, couple.PartnerUserId, "Honey");
            await Phone.WaitUntil(() => honeyDo.SelectedPartner.CurrentUserNickname == "Honey");
        }

        [Fact]
        public async Task HoneyDoList_OnceClosed_NoLongerFollowsRemovedChallengesOrRewards()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var partnersPhone = new ChallengeService(new SqliteDatabase<Answer>());
            var challengeId = await partnersPhone.SaveSentChallenge(new PartnerChallenge { CreatedUserId = couple.PartnerUserId, ForPartnerUserId = couple.UserId, Text = "Wash the car", PointValue = 20, DateAdded = new Timestamp(DateTime.Today), DueDate = new Timestamp(DateTime.Today.AddDays(1)) }, couple.PartnerUserId, couple.PartnersRecordOfUser);
            var rewardId = await partnersPhone.SaveSentReward(new ChallengeReward { Text = "A back rub", PointCost = 15, CreatedUserId = couple.PartnerUserId, ForPartnerUserId = couple.UserId, DateAdded = new Timestamp(DateTime.Today) });
            var honeyDo = await OpenHoneyDoListAsync();
            await Phone.WaitUntil(() => honeyDo.ReceivedChallengeList.Count == 1 && honeyDo.ReceivedRewardsList.Count == 1);

            // Closing returns to the dashboard, and the view model kept here must stop taking
            // changes from the store.
            await TestDevice.TapAsync(() => honeyDo.CloseModalCommand.Execute(), () => Phone.Describe() == "CustomTabbedPage > MainDashboardPage");
            await partnersPhone.DeleteChallenge(challengeId);
            await partnersPhone.DeleteReward(rewardId);
            // The empty RunAsync lets queued UI work run before the checks.
            await Phone.RunAsync(() => { });

            // Both deletions came after closing, so each list must still hold its single item.
            Assert.Single(honeyDo.ReceivedChallengeList);
            Assert.Single(honeyDo.ReceivedRewardsList);
        }

        [Fact]
        public async Task MatchChallenges_WhenTheirAnswersCannotBeFetched_HideTheLoadingPage()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await new ChallengeService(new SqliteDatabase<Answer>()).SaveSentChallenge(new PartnerChallenge { CreatedUserId = couple.PartnerUserId, ForPartnerUserId = couple.UserId, Text = "Wash the car", PointValue = 20, DateAdded = new Timestamp(DateTime.Today), DueDate = new Timestamp(DateTime.Today.AddDays(1)) }, couple.PartnerUserId, couple.PartnersRecordOfUser);
            var honeyDo = await OpenHoneyDoListAsync();
            // The list's own load is over once the received challenge is in.
            await Phone.WaitUntil(() => honeyDo.ReceivedChallengeList.Count == 1);

            // The refusal is armed inside the choice, just before the command, so the refused get
            // is the match challenges' fetch and not the list's own load.
            await ChooseChallengeTypeAsync<MatchesChallengePageViewModel>(honeyDo, type =>
            {
                CrossCloudFirestore.Current.RefuseNextGet("Failed to get documents because the client is offline.");
                type.MatchChallengePageCommand.Execute();
            });

            // The failed fetch must end on NoInternetPage with the loading popup closed.
            await Phone.WaitUntil(() => Phone.Describe() == "NoInternetPage" && PopupNavigation.Instance.PopupStack.Count == 0);
        }

        [Fact]
        public async Task MatchChallenges_OpenByCategory_AndEveryChallengeSentFromThemReachesTheList()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            // SeedMatchAsync gives the couple a romance match, which the matches page groups by
            // category.
            await TestDevice.SeedMatchAsync(couple);
            var honeyDo = await OpenHoneyDoListAsync();
            var matches = await ChooseChallengeTypeAsync<MatchesChallengePageViewModel>(honeyDo, type => type.MatchChallengePageCommand.Execute());
            // The romance group must be present and the loading popup gone before an expander is
            // tapped.
            await Phone.WaitUntil(() => matches.ChallengeCategoryGroupList?.Any(g => g.Id == "romance") == true && PopupNavigation.Instance.PopupStack.Count == 0);

            // Tapping the expander whose ClassId is romance loads that category's challenges, one
            // here.
            await Phone.RunAsync(() => TestDevice.FindViews<Expander>(PageUtilities.GetTopPage(Phone.App.MainPage)).Single(e => e.ClassId == "romance").Tap());
            await Phone.WaitUntil(() => matches.ChallengeCategoryGroupList.Single(g => g.Id == "romance").ChallengeList.Count == 1);

            // Each send opens the custom page with the text, and after going back the loop waits
            // for the matches page before sending the next.
            foreach (var text in new[] { "First match challenge", "Second match challenge" })
            {
                await Phone.RunAsync(() => matches.SendChallengeCommand.Execute(text));
                await SendCustomChallengeAsync(text);
                await TestDevice.ViewModelAsync<MatchesChallengePageViewModel>();
            }
            // Going back from the matches page returns to the list.
            await Phone.RunAsync(() => TestDevice.Resolve<INavigationService>().GoBackAsync());

            // Both texts end in "match challenge", and both must reach the sent list, not only the
            // last one.
            await Phone.WaitUntil(() => honeyDo.SentChallengeList.Count(c => c.Text.EndsWith("match challenge")) == 2);
        }

        [Fact]
        public async Task PurchasedChallenges_OfTheUpgradedUser_ResizeTheirPack_AndEveryChallengeSentReachesTheList()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            // The upgrade is bought before the purchased packs are opened.
            await TestDevice.BuyUpgradeAsync();

            var honeyDo = await OpenHoneyDoListAsync();
            var purchased = await ChooseChallengeTypeAsync<PurchasedChallengesPageViewModel>(honeyDo, type => type.PurchasedChallengePageCommand.Execute());
            // The upgraded user sees three purchased groups once loading has ended.
            await Phone.WaitUntil(() => purchased.PurchasedChallengeGroupList?.Count == 3 && PopupNavigation.Instance.PopupStack.Count == 0);
            string resized = null;
            // ForceUpdateExpander is wrapped so that it records the name it is called with and
            // still calls the old delegate. The first expander is then tapped, and the wait below
            // expects the call to name Flirt.
            await Phone.RunAsync(() =>
            {
                var forceUpdate = purchased.ForceUpdateExpander;
                purchased.ForceUpdateExpander = name => { resized = name; forceUpdate(name); };
                TestDevice.FindViews<Expander>(PageUtilities.GetTopPage(Phone.App.MainPage)).First().Tap();
            });
            await Phone.WaitUntil(() => resized == "Flirt");

            // As with matches, each pack challenge is sent through the custom page, and the loop
            // waits for the purchased page before sending the next.
            foreach (var text in new[] { "First pack challenge", "Second pack challenge" })
            {
                await Phone.RunAsync(() => purchased.SendChallengeCommand.Execute(text));
                await SendCustomChallengeAsync(text);
                await TestDevice.ViewModelAsync<PurchasedChallengesPageViewModel>();
            }
            await Phone.RunAsync(() => TestDevice.Resolve<INavigationService>().GoBackAsync());

            // Both texts end in "pack challenge", and both must reach the sent list.
            await Phone.WaitUntil(() => honeyDo.SentChallengeList.Count(c => c.Text.EndsWith("pack challenge")) == 2);
        }
    }
}
