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
        public static Task PublishFreeSeriesAsync()
        {
            var free = new ConfessionSeries
            {
                Series = 0,
                ConfessionList = new List<Confession>
                {
                    new Confession { QuestionText = "What was your best date?", Order = 1 },
                    new Confession { QuestionText = "What do you admire most in me?", Order = 2 }
                }
            };
            return TestDevice.Firestore.GetCollection(ConfessionSeries.CollectionPath).GetDocument("free").SetDataAsync(free);
        }

        [Fact]
        public async Task AnsweringAConfession_ListsTheAnswer_AndThePartnersAnswerCanBeRead()
        {
            await PublishFreeSeriesAsync();
            var couple = await TestDevice.LaunchSignedInAsync();
            var confessionService = new ConfessionService();
            await confessionService.GetConfessionUserMetadata(couple.PartnerUserId, couple.PartnersRecordOfUser);
            await confessionService.SaveAnswer(new ConfessionAnswer { Answer = "The picnic by the lake", QuestionText = "What was your best date?", UserId = couple.PartnerUserId, PartnerId = couple.PartnersRecordOfUser.ID, ConfessionOrder = 1, DateAnswered = new Timestamp(DateTime.Now) }, false);

            var confessions = await TestDevice.NavigateAsync<ConfessionsPageViewModel>("CustomNavigationPage?useTransparency=true/ConfessionsPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);
            await Phone.WaitUntil(() => confessions.ConfessionList?.Any(c => c.Order == 1) == true && !confessions.IsLoading);
            await Phone.RunAsync(() => confessions.CurrentConfessionPosition = confessions.ConfessionList.ToList().FindIndex(c => c.Order == 1));
            await Phone.RunAsync(() => confessions.AnswerConfessionCommand.Execute());
            var answer = await TestDevice.ViewModelAsync<AnswerConfessionPageViewModel>();
            await TestDevice.TapAsync(() =>
            {
                answer.ConfessionAnswerText = "Dinner on the roof";
                answer.SubmitAnswerCommand.Execute();
            }, () => Phone.Describe().EndsWith("ConfessionsPage"));

            await Phone.WaitUntil(() => confessions.AnsweredConfessionList?.Any(a => a.Answer == "Dinner on the roof") == true);
            var answered = await Phone.RunAsync(() => confessions.AnsweredConfessionList.First(a => a.Answer == "Dinner on the roof"));
            await Phone.RunAsync(() => confessions.ViewConfessionCommand.Execute(answered));
            var view = await TestDevice.ViewModelAsync<ViewConfessionAnswerPageViewModel>();
            await Phone.WaitUntil(() => view.PartnerAnswer?.Answer != null);
            Assert.Equal("The picnic by the lake", view.PartnerAnswer.Answer);
        }
    }
}
