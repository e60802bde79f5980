/*
 * Drives the confessions feature end to end through the app's view models. A free series of two
 * questions is written to the shared store, and the partner's side is played by a separate
 * ConfessionService acting with the partner's ids. The user's side is played by view models
 * reached through navigation. Each step waits on a view model condition with Phone.WaitUntil
 * before acting, because loads and saves finish asynchronously, and reads and commands on view
 * models go through Phone.RunAsync. The three tests cover answering and reading the partner's
 * answer, listing unlocked confessions without repeats, and paging community answers past the
 * first ten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Plugin.CloudFirestore;
using Prism.Navigation;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Job 13: answering a confession and reading the partner's answer.
    /// </summary>
    public class ConfessionsTests
    {
        /// <summary>
        /// The free series, as the server holds it.
        /// </summary>
        private static Task PublishFreeSeriesAsync()
        {
            // The first test finds its confession by Order 1 and answers it with the matching
            // question text, so these values must stay in step with that test.
            var free = new ConfessionSeries
            {
                Series = 0,
                ConfessionList = new List<Confession>
                {
                    new Confession { QuestionText = "What was your best date?", Order = 1 },
                    new Confession { QuestionText = "What do you admire most in me?", Order = 2 }
                }
            };
            // SetDataAsync replaces the whole document, so every test that calls this starts from
            // the same two questions under the id "free".
            return TestDevice.Firestore.GetCollection(ConfessionSeries.CollectionPath).GetDocument("free").SetDataAsync(free);
        }

        [Fact]
        public async Task AnsweringAConfession_ListsTheAnswer_AndThePartnersAnswerCanBeRead()
        {
            await PublishFreeSeriesAsync();
            var couple = await TestDevice.LaunchSignedInAsync();
            var confessionService = new ConfessionService();
            // The partner's service loads its metadata for the partner's ids before it saves, and
            // the partner's answer is stored before the user opens the page, so the answer already
            // exists when the user's view asks for it.
            await confessionService.GetConfessionUserMetadata(couple.PartnerUserId, couple.PartnersRecordOfUser);
            // UserId and PartnerId come from the partner's side of the couple, which makes this
            // row the partner's answer to confession 1.
            await confessionService.SaveAnswer(new ConfessionAnswer { Answer = "The picnic by the lake", QuestionText = "What was your best date?", UserId = couple.PartnerUserId, PartnerId = couple.PartnersRecordOfUser.ID, ConfessionOrder = 1, DateAnswered = new Timestamp(DateTime.Now) }, false);

            // The SelectedPartner parameter tells the confessions page whose confessions to load.
            var confessions = await TestDevice.NavigateAsync<ConfessionsPageViewModel>("CustomNavigationPage?useTransparency=true/ConfessionsPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);
            // Both the list holding order 1 and the end of loading are awaited, so the position is
            // set on the loaded list.
            await Phone.WaitUntil(() => confessions.ConfessionList?.Any(c => c.Order == 1) == true && !confessions.IsLoading);
            // The position is set before the command runs, so the answer page opens for confession
            // 1.
            await Phone.RunAsync(() => confessions.CurrentConfessionPosition = confessions.ConfessionList.ToList().FindIndex(c => c.Order == 1));
            await Phone.RunAsync(() => confessions.AnswerConfessionCommand.Execute());
            var answer = await TestDevice.ViewModelAsync<AnswerConfessionPageViewModel>();
            // TapAsync runs the action and then awaits the condition; here the step is done once
            // the answer page has closed and ConfessionsPage is on top again.
            await TestDevice.TapAsync(() =>
            {
                answer.ConfessionAnswerText = "Dinner on the roof";
                answer.SubmitAnswerCommand.Execute();
            }, () => Phone.Describe().EndsWith("ConfessionsPage"));

            // The new answer shows in AnsweredConfessionList only after the save has reached the
            // list, so it is awaited before it is looked up.
            await Phone.WaitUntil(() => confessions.AnsweredConfessionList?.Any(a => a.Answer == "Dinner on the roof") == true);
            var answered = await Phone.RunAsync(() => confessions.AnsweredConfessionList.First(a => a.Answer == "Dinner on the roof"));
            await Phone.RunAsync(() => confessions.ViewConfessionCommand.Execute(answered));
            var view = await TestDevice.ViewModelAsync<ViewConfessionAnswerPageViewModel>();
            // The view page loads the partner's answer by itself, and it must be the one saved at
            // the start, not the user's new one.
            await Phone.WaitUntil(() => view.PartnerAnswer?.Answer != null);
            Assert.Equal("The picnic by the lake", view.PartnerAnswer.Answer);
        }

        [Fact]
        public async Task UnlockedConfessions_OfTheUserAndOfThePartner_AreEachListedOnce()
        {
            await PublishFreeSeriesAsync();
            // Enumerable.Range(1001, 3) gives orders 1001, 1002 and 1003, all above 1000, so the
            // later filter on Order > 1000 picks out only these and none of the free series.
            var unlockable = new ConfessionSeries { ConfessionList = Enumerable.Range(1001, 3).Select(order => new Confession { QuestionText = $"Unlocked {order}", Order = order }).ToList() };
            await TestDevice.Firestore.GetCollection(ConfessionSeries.CollectionPath).GetDocument("unlockable").SetDataAsync(unlockable);
            var couple = await TestDevice.LaunchSignedInAsync();
            var partnersPhone = new ConfessionService();
            await partnersPhone.GetConfessionUserMetadata(couple.PartnerUserId, couple.PartnersRecordOfUser);
            // The partner's side unlocks confessions on its own record, through its own service.
            await partnersPhone.UnlockConfessions(couple.PartnerUserId, 1, 2);
            var firebaseService = TestDevice.Resolve<IFirebaseService>();
            // The user's own achievement 1 is added and awaited until the user's achievement list
            // holds it, so the page opens with both sides' unlocks in place.
            await firebaseService.AddAchievement(new[] { 1 });
            await Phone.WaitUntil(() => firebaseService.CurrentFirebaseUser.Value.AchievementList.Count == 1);

            var confessions = await TestDevice.NavigateAsync<ConfessionsPageViewModel>("CustomNavigationPage?useTransparency=true/ConfessionsPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);
            await Phone.WaitUntil(() => !confessions.IsLoading && confessions.ConfessionList?.Count > 0);

            var unlocked = await Phone.RunAsync(() => confessions.ConfessionList.Where(c => c.Order > 1000).Select(c => c.Order).OrderBy(o => o).ToArray());
            // The expected array has no repeats and leaves out 1003, so a confession unlocked on
            // both sides must appear exactly once.
            Assert.Equal(new[] { 1001, 1002 }, unlocked);
        }

        [Fact]
        public async Task CommunityAnswers_LoadPastTheFirstPage()
        {
            // Random.Next excludes its upper bound, so the order falls between 300000 and 399999,
            // which keeps these answers apart from others in the shared collection.
            var order = new Random().Next(300000, 400000);
            // Eleven answers are written, one more than the first page of ten awaited below, and
            // each is a minute older than the last so their dates differ.
            for (var i = 0; i < 11; i++)
            {
                await TestDevice.Firestore.GetCollection(CommunityConfessionAnswer.CollectionPath).CreateDocument().SetDataAsync(
                    new CommunityConfessionAnswer { Answer = $"Answer {i}", StrippedAnswer = $"answer{i}", ConfessionOrder = order, DateAnswered = DateTimeOffset.Now.AddMinutes(-i) });
            }
            var couple = await TestDevice.LaunchSignedInAsync();
            var parameters = new NavigationParameters { { "Confession", new Confession { QuestionText = "What was your best date?", Order = order } }, { "SelectedPartner", couple.Partner } };
            var answer = await TestDevice.NavigateAsync<AnswerConfessionPageViewModel>("NavigationPage/AnswerConfessionPage", parameters, true);

            await TestDevice.TapAsync(() =>
            {
                // Setting segment 1 and running the command switches the page to community
                // answers, and the first load is expected to stop at exactly ten.
                answer.SelectedViewIndex = 1;
                answer.SegmentControlSelectionCommand.Execute();
            }, () => answer.CommunityConfessionAnswers?.Count == 10);
            // LoadMoreAsync fetches the next page, which here holds only the eleventh answer.
            await Phone.RunAsync(() => answer.CommunityConfessionAnswers.LoadMoreAsync());

            await Phone.WaitUntil(() => answer.CommunityConfessionAnswers.Count == 11);
        }
    }
}
