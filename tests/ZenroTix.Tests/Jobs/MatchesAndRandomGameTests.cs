/*
 * Covers browsing the matches of a category and the random game dealt from them. SeedMatchAsync
 * puts matches for the couple in the store, by category, and in both directions when bothWays is
 * set. OpenThemesAsync and PlayAsync select game themes, which give categories card counts, and
 * start the game once the dealt list equals the sum of those counts. Timer helpers open a card's
 * timer popup and save seconds. The later tests check that timers follow their cards through drags
 * and deletes, and that speech pauses and resumes with the time left, measured through
 * TextToSpeech.Spoken and SpeakingTime.
 */
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Essentials;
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

            // The romance category holds the single seeded match.
            await Phone.RunAsync(() => categories.NavigateToViewMatchesByCategoryCommand.Execute(categories.CategoryList.First(c => c.ID == "romance")));
            var matches = await TestDevice.ViewModelAsync<ViewMatchesPageViewModel>();
            await Phone.WaitUntil(() => matches.MatchList?.Count == 1);
            var match = await Phone.RunAsync(() => matches.MatchList.Single());
            await Phone.RunAsync(() => matches.SetSelectedMatchCommand.Execute(match));
            // DoneIt and IncludeInGame are read on the same match object the list holds, so the
            // waits check them directly.
            await TestDevice.TapAsync(() => matches.HaveDoneItCommand.Execute(match.DocumentId), () => match.DoneIt);
            await TestDevice.TapAsync(() => matches.DontIncludeCommand.Execute(match.DocumentId), () => !match.IncludeInGame);

            // The first filter opens with no previous filter.
            var errors = PageNavigationService.Errors.Count;
            await Phone.RunAsync(() => matches.FilterMatchesCommand.Execute());
            var filter = await TestDevice.ViewModelAsync<FilterMatchesPopupViewModel>();
            Assert.Equal(errors, PageNavigationService.Errors.Count);
            // Filtering by not done hides the match just marked done, leaving the list empty.
            await TestDevice.TapAsync(() => filter.FilterByNotDoneItCommand.Execute(), () => matches.MatchList.Count == 0);

            // Both flags must reach the stored answer; .Result blocks inside the condition each
            // time it is checked.
            await Phone.WaitUntil(() => TestDevice.ReadAsync<Answer>(TestDevice.Firestore.GetCollection(Answer.CollectionPath).GetDocument(match.DocumentId)).Result is Answer a && a.DoneIt && !a.IncludeInGame);
            // The same flags must be in the local copy, read by category and partner.
            var local = (await TestDevice.Resolve<IQuestionnaireService>().GetLocalAnswersByCategoryAsync("romance", couple.Partner.ID)).Single();
            Assert.True(local.DoneIt);
            Assert.False(local.IncludeInGame);
        }

        [Fact]
        public async Task RandomGame_FromAThemeToPlay_ReadsTheCommandWithItsTimer()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await TestDevice.SeedMatchAsync(couple);
            var themes = await OpenThemesAsync();

            // Flirty adds the romance category, which gets its one match as a card.
            await TestDevice.TapAsync(() => themes.FlirtySelectCommand.Execute(), () => themes.CategoryList.Single(c => c.ID == "romance").CardCount == 1);
            await Phone.RunAsync(() => themes.ContinueCommand.Execute());
            var game = await TestDevice.ViewModelAsync<RandomGamePageViewModel>();
            await Phone.WaitUntil(() => game.RandomizedMatchList?.Count == 1);
            var card = await Phone.RunAsync(() => game.RandomizedMatchList.Single());
            // The dealt card carries the seeded match's command.
            Assert.Contains("love letter", card.DisplayCommand);

            // The timer popup is saved as it opens and returns to the game page.
            await Phone.RunAsync(() => game.SetTimerCommand.Execute(card));
            var timer = await TestDevice.ViewModelAsync<SetCommandTimerPopupViewModel>();
            await Phone.RunAsync(() => timer.SaveTimerCommand.Execute());
            await TestDevice.ViewModelAsync<RandomGamePageViewModel>();

            // Speech starts, shown by AudioInProgress, and is then paused.
            await TestDevice.TapAsync(() => game.TextToSpeechCommand.Execute(), () => game.AudioInProgress);
            await Phone.RunAsync(() => game.PauseAudioCommand.Execute());

            await Phone.RunAsync(() => game.ViewRandomGameHelpCommand.Execute());
            await TestDevice.ViewModelAsync<RandomGameHelpPageViewModel>();
        }

        [Fact]
        public async Task RandomGame_ThemeWithACategoryWithoutMatches_StaysSelectedUntilTappedAgain()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await TestDevice.SeedMatchAsync(couple);
            var themes = await OpenThemesAsync();

            // Movie Night holds romance, with a match, and date night, without one.
            await TestDevice.TapAsync(() => themes.MoviesSelectCommand.Execute(), () => themes.CategoryList.Single(c => c.ID == "romance").CardCount == 1);
            // A theme whose categories include one with no matches must still stay selected.
            Assert.True(themes.MoviesSelected);

            // Tapping the theme again deselects it, and every category's count goes back to zero.
            await TestDevice.TapAsync(() => themes.MoviesSelectCommand.Execute(), () => !themes.MoviesSelected);
            Assert.All(themes.CategoryList, c => Assert.Equal(0, c.CardCount));
        }

        /// <summary>
        /// Opens the random game's themes from the dashboard, once their match counts are in.
        /// </summary>
        private static async Task<RGCategorySelectPageViewModel> OpenThemesAsync()
        {
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("RGCategorySelectPage"));
            var themes = await TestDevice.ViewModelAsync<RGCategorySelectPageViewModel>();
            // Waits until at least one category has its matches counted, so the theme commands act
            // on loaded counts.
            await Phone.WaitUntil(() => themes.CategoryList?.Any(c => c.TotalMatchCount > 0) == true);
            return themes;
        }

        /// <summary>
        /// Runs each theme command in turn on the select page and checks every count before
        /// continuing. It then waits until the game has dealt one card for each counted card.
        /// </summary>
        private static async Task<RandomGamePageViewModel> PlayAsync(params System.Func<RGCategorySelectPageViewModel, Prism.Commands.DelegateCommand>[] themes)
        {
            var select = await OpenThemesAsync();
            foreach (var theme in themes)
                await Phone.RunAsync(() => theme(select).Execute());
            // A category dealt more cards than it has matches would never finish drawing them.
            Assert.All(select.CategoryList, c => Assert.InRange(c.CardCount, 0, c.TotalMatchCount));
            await Phone.RunAsync(() => select.ContinueCommand.Execute());
            var game = await TestDevice.ViewModelAsync<RandomGamePageViewModel>();
            await Phone.WaitUntil(() => game.RandomizedMatchList?.Count == select.CategoryList.Sum(c => c.CardCount));
            return game;
        }

        /// <summary>
        /// Opens the timer popup for the card at the given position in the dealt list.
        /// </summary>
        private static async Task<SetCommandTimerPopupViewModel> OpenTimerAsync(RandomGamePageViewModel game, int position)
        {
            await Phone.RunAsync(() => game.SetTimerCommand.Execute(game.RandomizedMatchList[position]));
            return await TestDevice.ViewModelAsync<SetCommandTimerPopupViewModel>();
        }

        /// <summary>
        /// Waiting for the game page after saving makes sure the popup has closed before the next
        /// step.
        /// </summary>
        private static async Task SaveTimerAsync(SetCommandTimerPopupViewModel timer, double seconds)
        {
            await Phone.RunAsync(() => { timer.SecondsValue = seconds; timer.SaveTimerCommand.Execute(); });
            await TestDevice.ViewModelAsync<RandomGamePageViewModel>();
        }

        [Fact]
        public async Task RandomGame_LeftoverCards_GoOnlyWhereMatchesRemain()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            // With all four categories seeded both ways, the four themes together must deal four
            // cards in all.
            foreach (var category in new[] { "romance", "date-night", "adventure", "bucket-list" })
                await TestDevice.SeedMatchAsync(couple, category, bothWays: true);

            var game = await PlayAsync(s => s.FlirtySelectCommand, s => s.DownToBusinessSelectCommand, s => s.KinkySelectCommand, s => s.ExtremeSelectCommand);

            Assert.Equal(4, game.RandomizedMatchList.Count);
        }

        [Fact]
        public async Task RandomGame_Timers_StayWithTheirCardsAcrossCategoriesAndReorder()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            // Romance is seeded both ways and date night one way, so the two themes deal three
            // cards, which the timer at position 2 needs.
            await TestDevice.SeedMatchAsync(couple, "romance", bothWays: true);
            await TestDevice.SeedMatchAsync(couple, "date-night");
            var game = await PlayAsync(s => s.FlirtySelectCommand, s => s.DownToBusinessSelectCommand);

            // Card 2 gets 20 seconds and card 1 gets 40.
            var third = await OpenTimerAsync(game, 2);
            Assert.NotNull(third.Timer);
            await SaveTimerAsync(third, 20);
            await SaveTimerAsync(await OpenTimerAsync(game, 1), 40);

            // The first card is held and dropped last; the other two move up with their timers.
            var list = await Phone.RunAsync(() => TestDevice.FindViews<Syncfusion.ListView.XForms.SfListView>(PageUtilities.GetTopPage(Phone.App.MainPage)).Single());
            // Dragging card 0 to 2 moves cards 1 and 2 up to 0 and 1, so 40 seconds is now at 0
            // and 20 at 1.
            await Phone.RunAsync(() => list.Drag(0, 2));
            var moved = await OpenTimerAsync(game, 0);
            Assert.Equal(40, moved.SecondsValue);
            // Each popup is saved again to get back to the game page.
            await SaveTimerAsync(moved, 40);
            var second = await OpenTimerAsync(game, 1);
            Assert.Equal(20, second.SecondsValue);
            await SaveTimerAsync(second, 20);

            // The first card is deleted with its timer; the next one moves up with its own.
            await Phone.RunAsync(() => game.DeleteItemCommand.Execute(game.RandomizedMatchList[0]));
            // After card 0 with its 40 seconds is deleted, the 20-second card is at 0.
            Assert.Equal(20, (await OpenTimerAsync(game, 0)).SecondsValue);
        }

        [Fact]
        public async Task RandomGame_ThemesSharingCategories_DealEveryTaggedCategoryOnce()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            foreach (var category in new[] { "romance", "date-night", "adventure" })
                await TestDevice.SeedMatchAsync(couple, category, bothWays: true);

            // Flirty and Movie Night both add Romance, Kinky and Whips and Chains both add
            // Adventure, and Movie Night adds Date Night: three categories share the six cards.
            var game = await PlayAsync(s => s.FlirtySelectCommand, s => s.MoviesSelectCommand, s => s.KinkySelectCommand, s => s.ToysSelectCommand);

            // Six cards means each of the three categories is dealt once, not once for every theme
            // that adds it.
            Assert.Equal(6, game.RandomizedMatchList.Count);
        }

        [Fact]
        public async Task RandomGame_PausedCommand_ResumesForTheTimeLeftAndReadsEachCommandOnce()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await TestDevice.SeedMatchAsync(couple, "romance", bothWays: true);
            var game = await PlayAsync(s => s.FlirtySelectCommand);
            // The help page is opened and left before the timer is set, so play starts after a
            // return from it.
            await Phone.RunAsync(() => game.ViewRandomGameHelpCommand.Execute());
            await TestDevice.ViewModelAsync<RandomGameHelpPageViewModel>();
            await Phone.RunAsync(() => TestDevice.Resolve<INavigationService>().GoBackAsync());
            // The first card waits 5 seconds after it is spoken.
            await SaveTimerAsync(await OpenTimerAsync(game, 0), 5);

            var spoken = TextToSpeech.Spoken.Count;
            // Speaking the first command adds one to Spoken; it is paused 3 seconds in.
            await TestDevice.TapAsync(() => game.TextToSpeechCommand.Execute(), () => TextToSpeech.Spoken.Count == spoken + 1);
            await Task.Delay(3000);
            await Phone.RunAsync(() => game.PauseAudioCommand.Execute());
            // After resuming and waiting 1 more second, the same command must not have been spoken
            // again.
            await TestDevice.TapAsync(() => game.TextToSpeechCommand.Execute(), () => game.AudioInProgress);
            await Task.Delay(1000);
            Assert.Equal(spoken + 1, TextToSpeech.Spoken.Count);
            await Phone.RunAsync(() => game.PauseAudioCommand.Execute());
            await TestDevice.TapAsync(() => game.TextToSpeechCommand.Execute(), () => game.AudioInProgress);

            // Four of the five seconds were waited over the two pauses, so one is left.
            await Task.Delay(2000);
            // After 2 more seconds the one second left has passed, and the next command has been
            // spoken once.
            Assert.Equal(spoken + 2, TextToSpeech.Spoken.Count);
            await Task.Delay(500);
            // Half a second later there is still no third reading, and play goes on.
            Assert.Equal(spoken + 2, TextToSpeech.Spoken.Count);
            Assert.True(game.AudioInProgress);
        }

        [Fact]
        public async Task RandomGame_PausedWhileTheNextCommandIsSpoken_WaitsForPlay()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await TestDevice.SeedMatchAsync(couple, "romance", bothWays: true);
            var game = await PlayAsync(s => s.FlirtySelectCommand);
            await SaveTimerAsync(await OpenTimerAsync(game, 0), 5);
            await SaveTimerAsync(await OpenTimerAsync(game, 1), 5);
            var spoken = TextToSpeech.Spoken.Count;
            await TestDevice.TapAsync(() => game.TextToSpeechCommand.Execute(), () => TextToSpeech.Spoken.Count == spoken + 1);

            // Each speech now takes a second, so the pause can land while the second command is
            // being spoken; finally sets it back to zero for later tests.
            TextToSpeech.SpeakingTime = System.TimeSpan.FromSeconds(1);
            try
            {
                // The pause is sent as soon as the second command is counted.
                await Phone.WaitUntil(() => TextToSpeech.Spoken.Count == spoken + 2);
                await Phone.RunAsync(() => game.PauseAudioCommand.Execute());
                // Past the second command's five seconds: paused, it is not done.
                await Task.Delay(7000);
            }
            finally
            {
                TextToSpeech.SpeakingTime = System.TimeSpan.Zero;
            }

            // After play, the game must still be in progress, so the second command waited through
            // the pause rather than ending during it.
            await TestDevice.TapAsync(() => game.TextToSpeechCommand.Execute(), () => game.AudioInProgress);
            await Task.Delay(200);
            Assert.True(game.AudioInProgress);
        }
    }
}
