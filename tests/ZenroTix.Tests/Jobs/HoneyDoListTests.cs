using System;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Plugin.CloudFirestore;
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
            await partnersPhone.SaveSentChallenge(new PartnerChallenge { CreatedUserId = couple.PartnerUserId, ForPartnerUserId = couple.UserId, Text = "Wash the car", PointValue = 20, DateAdded = new Timestamp(DateTime.Today), DueDate = new Timestamp(DateTime.Today.AddDays(1)) }, couple.PartnerUserId, couple.PartnersRecordOfUser);

            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("ChallengePage"));
            var honeyDo = await TestDevice.ViewModelAsync<ChallengePageViewModel>();
            await Phone.WaitUntil(() => honeyDo.ReceivedChallengeList?.Count == 1);

            await Phone.RunAsync(() => honeyDo.SendChallengeCommand.Execute());
            var challengeType = await TestDevice.ViewModelAsync<SendChallengeTypePopupViewModel>();
            await Phone.RunAsync(() => challengeType.CustomChallengePageCommand.Execute());
            var custom = await TestDevice.ViewModelAsync<CustomChallengePageViewModel>();
            await TestDevice.TapAsync(() =>
            {
                custom.ChallengeText = "Plan our next date";
                custom.SendChallengeCommand.Execute();
            }, () => custom.ChallengeText == string.Empty);
            await Phone.RunAsync(() => TestDevice.Resolve<Prism.Navigation.INavigationService>().GoBackAsync());
            await Phone.WaitUntil(() => honeyDo.SentChallengeList.Any(c => c.Text == "Plan our next date"));

            var received = await Phone.RunAsync(() => honeyDo.ReceivedChallengeList.Single());
            await TestDevice.TapAsync(() => honeyDo.CompleteReceivedChallengeCommand.Execute(received.Id), () => honeyDo.ReceivedChallengeList.Single().PartnerMarkedComplete);
            var partnersView = (await partnersPhone.GetSentChallenges(couple.PartnerUserId, couple.UserId)).Single();
            await partnersPhone.CompleteChallenge(couple.PartnerUserId, couple.PartnersRecordOfUser, partnersView);
            await Phone.WaitUntil(() => honeyDo.SelectedPartner.CurrentUserChallengePoints == 20 && honeyDo.ReceivedChallengeList.Count == 0);
            await partnersPhone.SaveSentReward(new ChallengeReward { Text = "A back rub", PointCost = 15, CreatedUserId = couple.PartnerUserId, ForPartnerUserId = couple.UserId, DateAdded = new Timestamp(DateTime.Today) });

            await TestDevice.TapAsync(() => honeyDo.SelectedViewIndex = 1, () => honeyDo.ReceivedRewardsList?.Count == 1 && honeyDo.ReceivedRewardsList[0].HasEnoughPoints);
            await Phone.RunAsync(() => honeyDo.SendRewardCommand.Execute());
            var sendReward = await TestDevice.ViewModelAsync<SendRewardPageViewModel>();
            await TestDevice.TapAsync(() =>
            {
                sendReward.RewardText = "Breakfast in bed";
                sendReward.PointCost = "10";
                sendReward.SendRewardCommand.Execute();
            }, () => sendReward.RewardText == string.Empty);
            await Phone.RunAsync(() => TestDevice.Resolve<Prism.Navigation.INavigationService>().GoBackAsync());
            await Phone.WaitUntil(() => honeyDo.SentRewardsList.Any(r => r.Text == "Breakfast in bed"));

            var reward = await Phone.RunAsync(() => honeyDo.ReceivedRewardsList.Single());
            await TestDevice.TapAsync(() => honeyDo.RedeemRewardCommand.Execute(reward.Id), () => honeyDo.SelectedPartner.CurrentUserChallengePoints == 5);
            Assert.True((await TestDevice.ReadAsync<ChallengeReward>(TestDevice.Firestore.GetCollection(ChallengeReward.CollectionPath).GetDocument(reward.Id))).IsRedeemed);
            Assert.Equal(5, (await TestDevice.ReadAsync<Partner>(TestDevice.PartnerRecord(couple.PartnerUserId, couple.PartnersRecordOfUser.ID))).PartnerChallengePoints);
        }
    }
}
