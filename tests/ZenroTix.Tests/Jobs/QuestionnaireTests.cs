/*
 * Drives the questionnaire screens on a signed-in test device and checks both the view models and
 * the stored Firestore answers. Each test launches a signed-in couple and reaches its page by
 * Prism URI, passing the couple's partner as "SelectedPartner". Commands run on the UI thread
 * through Phone.RunAsync. Phone.WaitUntil or TestDevice.TapAsync then waits for view-model or
 * navigation state before anything is asserted. The four tests cover answering a category and
 * changing one answer, deleting one partner's questionnaire, a refused write while the categories
 * load, and resubmitting an answer without changing it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Job 9: answering a category's questions, changing an answer and deleting the questionnaire.
    /// </summary>
    public class QuestionnaireTests
    {
        /// <summary>
        /// Answers every question of the first non-premium category with "3". It checks for one
        /// stored answer per question, then changes the first answer to "1" through the popup and
        /// checks both the server document and the list entry.
        /// </summary>
        [Fact]
        public async Task AnsweringACategory_StoresEachAnswer_AndAChangedAnswerReachesTheServer()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var categories = await TestDevice.NavigateAsync<QuestionnaireCategoryPageViewModel>("CustomNavigationPage?useTransparency=true/QuestionnaireCategoryPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);
            // A null list makes the lifted comparison false, so the wait continues until
            // categories are loaded and there is at least one.
            await Phone.WaitUntil(() => categories.CategoryList?.Count > 0);
            // First throws if every loaded category is premium, so the seeded data needs at least
            // one free category.
            var category = await Phone.RunAsync(() => categories.CategoryList.First(c => !c.IsPremium));

            await Phone.RunAsync(() => categories.NavigateToQuestionnaireCategoryCommand.Execute(category));
            var questionnaire = await TestDevice.ViewModelAsync<QuestionnairePageViewModel>();
            // Answering only after a question is shown and IsBusy is false keeps the first answer
            // from arriving while the question is still loading.
            await Phone.WaitUntil(() => questionnaire.CurrentQuestion != null && !questionnaire.IsBusy);
            // Under the page's "Would you..." the question goes on with its own words.
            var page = await Phone.RunAsync(() => PageUtilities.GetTopPage(Phone.App.MainPage));
            // The local function reads the three named spans again on each call and joins them in
            // order, so the wait below sees text that is filled in after the page appears.
            string Shown() => string.Concat(new[] { "Part1Text", "Part2Text", "Part3Text" }.Select(name => page.FindByName<Span>(name).Text));
            await Phone.WaitUntil(() => Shown() == "...write Sam a love letter?");
            // NumOfQuestionsMF sets how many answers are sent, and it is also the count expected
            // on the server and on the change page.
            for (var question = 0; question < category.NumOfQuestionsMF; question++)
            {
                // Worked example: on the first pass index is 0, so the tap waits until
                // CurrentQuestionIndex reaches 1 and IsBusy is false, which shows the answer was
                // taken before the next one is sent.
                var index = question;
                await TestDevice.TapAsync(() => questionnaire.AnswerQuestionCommand.Execute("3"), () => questionnaire.CurrentQuestionIndex == index + 1 && !questionnaire.IsBusy);
            }
            Assert.True(questionnaire.HasCompletedCategory);

            // The query filters on user_id only, so answers for any partner of this user count
            // toward the total compared below.
            var answers = (await TestDevice.Firestore.GetCollection(Answer.CollectionPath).WhereEqualsTo("user_id", couple.UserId).GetDocumentsAsync()).ToObjects<Answer>().ToList();
            Assert.Equal(category.NumOfQuestionsMF, answers.Count);
            // Each answer was sent as the string "3", and each stored answer must carry the number
            // 3.
            Assert.All(answers, a => Assert.Equal(3, a.Intensity));

            await Phone.RunAsync(() => questionnaire.OpenChangeAnswersCommand.Execute());
            var changeAnswers = await TestDevice.ViewModelAsync<ChangeAnswerPageViewModel>();
            // Waiting for the full count keeps index 0 from being read from a partly filled list.
            await Phone.WaitUntil(() => changeAnswers.CategoryAnswerList?.Count == category.NumOfQuestionsMF);
            var changed = await Phone.RunAsync(() => changeAnswers.CategoryAnswerList[0]);
            await Phone.RunAsync(() => changeAnswers.ChangeAnswerCommand.Execute(changed.QuestionId));
            var popup = await TestDevice.ViewModelAsync<ChangeAnswerPopupViewModel>();
            // The tap is complete once the popup has closed and the described stack ends with
            // ChangeAnswerPage again.
            await TestDevice.TapAsync(() => popup.ChangeAnswerCommand.Execute("1"), () => Phone.Describe().EndsWith("ChangeAnswerPage"));

            // The list entry's DocumentId points at the stored answer, so the server check and the
            // list check refer to the same answer.
            var stored = await TestDevice.ReadAsync<Answer>(TestDevice.Firestore.GetCollection(Answer.CollectionPath).GetDocument(changed.DocumentId));
            Assert.Equal(1, stored.Intensity);
            // The list entry is read again on the UI thread, so the check sees the value after the
            // popup's change and not the earlier copy.
            Assert.Equal(1, await Phone.RunAsync(() => changeAnswers.CategoryAnswerList[0].Intensity));
        }

        /// <summary>
        /// Saves the same question twice, once for the couple's partner and once for
        /// "other-partner". After the delete, it checks that only the first partner's answers are
        /// gone, on the server and locally.
        /// </summary>
        [Fact]
        public async Task DeleteQuestionnaire_ClearsThePartnersAnswers_AndKeepsAnotherPartnersLocalAnswers()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var questionnaireService = TestDevice.Resolve<IQuestionnaireService>();
            Answer NewAnswer(string partnerId) => new Answer { QuestionText = "write X a love letter", CategoryId = "romance", QuestionId = "romance-mf-1", Order = 1, Intensity = 3, UserId = couple.UserId, SelectedPartnerId = partnerId, Action = new List<string> { "give" }, Type = new List<string> { "gesture" }, LocalAction = "give", LocalType = "gesture" };
            var categories = await TestDevice.NavigateAsync<QuestionnaireCategoryPageViewModel>("CustomNavigationPage?useTransparency=true/QuestionnaireCategoryPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);
            // Waiting for an empty popup stack as well as loaded categories means the answers are
            // saved and the delete runs with no popup open.
            await Phone.WaitUntil(() => categories.CategoryList?.Count > 0 && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0);
            await questionnaireService.SaveAnswerAsync(NewAnswer(couple.Partner.ID));
            await questionnaireService.SaveAnswerAsync(NewAnswer("other-partner"));
            // The toast is captured before the tap, and the wait below ends once LastToast is no
            // longer this one.
            var toastBefore = Acr.UserDialogs.UserDialogs.LastToast;

            await TestDevice.TapAsync(() => categories.DeleteQuestionnaireCommand.Execute(), () => Acr.UserDialogs.UserDialogs.LastToast != toastBefore);

            Assert.Equal("Success!", Acr.UserDialogs.UserDialogs.LastToast.Message);
            // On the server, the query on this user and this partner must come back empty.
            Assert.True((await TestDevice.Firestore.GetCollection(Answer.CollectionPath).WhereEqualsTo("user_id", couple.UserId).WhereEqualsTo("partner_id", couple.Partner.ID).GetDocumentsAsync()).IsEmpty);
            // The deleted partner's local count drops to 0, while the answer saved for
            // "other-partner" is still counted as 1.
            Assert.Equal(0, await questionnaireService.GetLocalAnswerCountAsync(couple.Partner.ID));
            Assert.Equal(1, await questionnaireService.GetLocalAnswerCountAsync("other-partner"));
        }

        /// <summary>
        /// Seeds 50 saved answers for the partner and makes the next Firestore write fail with an
        /// offline message. It then opens the categories and expects the app to end on
        /// NoInternetPage alone.
        /// </summary>
        [Fact]
        public async Task Categories_WhenAnEarnedAchievementCannotBeSavedOffline_ShowTheNoInternetPage()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var questionnaireService = TestDevice.Resolve<IQuestionnaireService>();
            // Orders and question ids both run from 1 to 50, so every seeded answer is a separate
            // question of the "romance" category.
            for (var order = 1; order <= 50; order++)
                await questionnaireService.SaveAnswerAsync(new Answer { QuestionText = "write X a love letter", CategoryId = "romance", QuestionId = $"romance-mf-{order}", Order = order, Intensity = 3, UserId = couple.UserId, SelectedPartnerId = couple.Partner.ID, Action = new List<string> { "give" }, Type = new List<string> { "gesture" }, LocalAction = "give", LocalType = "gesture" });
            // Only the next write is refused, and it carries the message text the client reports
            // when it is offline.
            Plugin.CloudFirestore.CrossCloudFirestore.Current.RefuseNextWrite("Failed to update the document because the client is offline.");

            await TestDevice.NavigateAsync<QuestionnaireCategoryPageViewModel>("CustomNavigationPage?useTransparency=true/QuestionnaireCategoryPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);

            // An exact match on "NoInternetPage" means it is the whole described stack, not a page
            // pushed over the tabs.
            await Phone.WaitUntil(() => Phone.Describe() == "NoInternetPage");
        }

        /// <summary>
        /// Opens the change page directly for one seeded answer and resubmits its current value.
        /// The popup must close and the app must stay on ChangeAnswerPage.
        /// </summary>
        [Fact]
        public async Task ChangeAnswerPopup_KeepingTheAnswer_ReturnsToTheChangeAnswerPage()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await TestDevice.Resolve<IQuestionnaireService>().SaveAnswerAsync(new Answer { QuestionText = "write X a love letter", CategoryId = "romance", QuestionId = "romance-mf-1", Order = 1, Intensity = 3, UserId = couple.UserId, SelectedPartnerId = couple.Partner.ID, Action = new List<string> { "give" }, Type = new List<string> { "gesture" }, LocalAction = "give", LocalType = "gesture" });
            // CategoryId "romance" matches the seeded answer's CategoryId, so the list is expected
            // to hold exactly that one answer.
            var parameters = new NavigationParameters { { "CategoryId", "romance" }, { "CategoryName", "Romance" }, { "SelectedPartner", couple.Partner } };
            var changeAnswers = await TestDevice.NavigateAsync<ChangeAnswerPageViewModel>("NavigationPage/ChangeAnswerPage", parameters, true);
            // Waiting for an empty popup stack as well keeps the popup fetched below from being
            // mistaken for one still open from loading.
            await Phone.WaitUntil(() => changeAnswers.CategoryAnswerList?.Count == 1 && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0);
            var answer = await Phone.RunAsync(() => changeAnswers.CategoryAnswerList[0]);

            await Phone.RunAsync(() => changeAnswers.ChangeAnswerCommand.Execute(answer.QuestionId));
            var popup = await TestDevice.ViewModelAsync<ChangeAnswerPopupViewModel>();
            // answer.Intensity.ToString() gives "3" here, the value already stored, so the popup
            // is sent an unchanged answer.
            await TestDevice.TapAsync(() => popup.ChangeAnswerCommand.Execute(answer.Intensity.ToString()), () => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0);
            // The short delay lets any navigation started after the popup closed finish before the
            // stack is described.
            await Task.Delay(100);

            Assert.Equal("NavigationPage > ChangeAnswerPage", await Phone.RunAsync(Phone.Describe));
        }
    }
}
