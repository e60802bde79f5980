using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Jobs 10 and 12: the matches of a category, and the random game played from them.
    /// </summary>
    public class MatchesAndRandomGameTests
    {
        [Fact]
        public async Task Matches_OfACategory_AreMarkedDoneAndLeftOutOfTheGame()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await TestDevice.SeedMatchAsync(couple);
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("ViewMatchesCategoryPage"));
            var categories = await TestDevice.ViewModelAsync<ViewMatchesCategoryPageViewModel>();
            await Phone.WaitUntil(() => categories.CategoryList?.Any(c => c.ID == "romance") == true);

            await Phone.RunAsync(() => categories.NavigateToViewMatchesByCategoryCommand.Execute(categories.CategoryList.First(c => c.ID == "romance")));
            var matches = await TestDevice.ViewModelAsync<ViewMatchesPageViewModel>();
            await Phone.WaitUntil(() => matches.MatchList?.Count == 1);
            var match = await Phone.RunAsync(() => matches.MatchList.Single());
            await Phone.RunAsync(() => matches.SetSelectedMatchCommand.Execute(match));
            await TestDevice.TapAsync(() => matches.HaveDoneItCommand.Execute(match.DocumentId), () => match.DoneIt);
            await TestDevice.TapAsync(() => matches.DontIncludeCommand.Execute(match.DocumentId), () => !match.IncludeInGame);

            await Phone.WaitUntil(() => TestDevice.ReadAsync<Answer>(TestDevice.Firestore.GetCollection(Answer.CollectionPath).GetDocument(match.DocumentId)).Result is Answer a && a.DoneIt && !a.IncludeInGame);
            var local = (await TestDevice.Resolve<IQuestionnaireService>().GetLocalAnswersByCategoryAsync("romance", couple.Partner.ID)).Single();
            Assert.True(local.DoneIt);
            Assert.False(local.IncludeInGame);
        }

        [Fact]
        public async Task RandomGame_FromAThemeToPlay_ReadsTheCommandWithItsTimer()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await TestDevice.SeedMatchAsync(couple);
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("RGCategorySelectPage"));
            var themes = await TestDevice.ViewModelAsync<RGCategorySelectPageViewModel>();
            await Phone.WaitUntil(() => themes.CategoryList?.Any(c => c.ID == "romance" && c.TotalMatchCount == 1) == true);

            await TestDevice.TapAsync(() => themes.FlirtySelectCommand.Execute(), () => themes.CategoryList.Single(c => c.ID == "romance").CardCount == 1);
            await Phone.RunAsync(() => themes.ContinueCommand.Execute());
            var game = await TestDevice.ViewModelAsync<RandomGamePageViewModel>();
            await Phone.WaitUntil(() => game.RandomizedMatchList?.Count == 1);
            var card = await Phone.RunAsync(() => game.RandomizedMatchList.Single());
            Assert.Contains("love letter", card.DisplayCommand);

            await Phone.RunAsync(() => game.SetTimerCommand.Execute(card));
            var timer = await TestDevice.ViewModelAsync<SetCommandTimerPopupViewModel>();
            await Phone.RunAsync(() => timer.SaveTimerCommand.Execute());
            await TestDevice.ViewModelAsync<RandomGamePageViewModel>();

            await TestDevice.TapAsync(() => game.TextToSpeechCommand.Execute(), () => game.AudioInProgress);
            await Phone.RunAsync(() => game.PauseAudioCommand.Execute());

            await Phone.RunAsync(() => game.ViewRandomGameHelpCommand.Execute());
            await TestDevice.ViewModelAsync<RandomGameHelpPageViewModel>();
        }
    }
}
