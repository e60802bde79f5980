/*
 * Exercises the articles and achievements tabs against the Firestore server. Articles written
 * straight to the server are listed and can be favourited and unfavourited, with the user's
 * favorite-articles collection following. Achievements added through the Firebase service show as
 * earned, and both tabs leave the tabbed page once the user's document is deleted. Favourites from
 * beyond the first page of five stay marked and are listed once across reloads. Each view-model
 * loads when its IsActive is set, as when its tab is shown, and view-model state is changed
 * through Phone.RunAsync or TestDevice.TapAsync.
 */
using System;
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
    /// Jobs 15 and 16: articles with favourites, and the achievements list.
    /// </summary>
    public class ArticlesAndAchievementsTests
    {
        [Fact]
        public async Task Articles_AreListed_AndAnArticleIsFavouritedAndUnfavourited()
        {
            // A DateAdded a year ahead puts this article before any dated now, so it lands on the
            // first page of the newest-first list.
            var article = new Article { Title = "Small gestures", Blurb = "Why they matter", ImageUrl = "https://articles.example/gestures.png", Source = "https://articles.example/gestures", DateAdded = DateTime.Now.AddYears(1) };
            // A fresh id per run keeps this article apart from those left by other tests on the
            // same server.
            var articleId = Guid.NewGuid().ToString("N");
            await TestDevice.Firestore.GetCollection(Article.CollectionPath).GetDocument(articleId).SetDataAsync(article);
            var couple = await TestDevice.LaunchSignedInAsync();

            var articles = await TestDevice.NavigateAsync<ArticlesPageViewModel>("NavigationPage/ArticlesPage", null, true);
            await Phone.RunAsync(() => articles.IsActive = true);
            await Phone.WaitUntil(() => articles.ArticleList?.Any(a => a.ID == articleId) == true);

            // TapAsync runs the command and then waits until its condition holds.
            await TestDevice.TapAsync(() => articles.FavoriteArticleCommand.Execute(articleId), () => articles.FavoriteArticleList.Any(a => a.ID == articleId));
            Assert.True((await TestDevice.UserDocument(couple.UserId).GetCollection("favorite-articles").GetDocument(articleId).GetDocumentAsync()).Exists);

            await TestDevice.TapAsync(() => articles.RemoveFavoriteArticleCommand.Execute(articleId), () => !articles.FavoriteArticleList.Any(a => a.ID == articleId));
            Assert.False((await TestDevice.UserDocument(couple.UserId).GetCollection("favorite-articles").GetDocument(articleId).GetDocumentAsync()).Exists);
            // The listed copy loses its IsFavorite flag as well as the stored favourite.
            Assert.False(articles.ArticleList.First(a => a.ID == articleId).IsFavorite);
        }

        [Fact]
        public async Task Achievements_ShowWhichAreEarned()
        {
            await TestDevice.LaunchSignedInAsync();
            var firebaseService = TestDevice.Resolve<IFirebaseService>();
            // Achievement ids 1 and 11 are added directly, and the test waits for the user
            // document to carry both before opening the page.
            await firebaseService.AddAchievement(new[] { 1, 11 });
            await Phone.WaitUntil(() => firebaseService.CurrentFirebaseUser.Value.AchievementList?.Count == 2);

            var achievements = await TestDevice.NavigateAsync<AchievementsPageViewModel>("NavigationPage/AchievementsPage", null, true);
            await Phone.RunAsync(() => achievements.IsActive = true);
            await Phone.WaitUntil(() => achievements.AchievementList?.Count > 0);

            // The list is read through Phone.RunAsync, and sorting the ids makes the comparison
            // independent of list order.
            var earned = await Phone.RunAsync(() => achievements.AchievementList.Where(a => a.HasEarned).Select(a => a.ID).OrderBy(id => id).ToArray());
            Assert.Equal(new[] { 1, 11 }, earned);
        }

        /// <summary>
        /// The user's document is gone from the server, e.g. the account was removed elsewhere;
        /// the user id stays set.
        /// </summary>
        static async Task LoseTheUserDocumentAsync(Couple couple)
        {
            var firebaseService = TestDevice.Resolve<IFirebaseService>();
            await TestDevice.UserDocument(couple.UserId).DeleteDocumentAsync();
            // The wait makes sure the app has seen the deletion before the test goes on.
            await Phone.WaitUntil(() => firebaseService.CurrentFirebaseUser.Value == null);
        }

        [Fact]
        public async Task ArticlesAndAchievementsTabs_WithoutTheUsersDocument_GoBackToTheSplash()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await LoseTheUserDocumentAsync(couple);
            // The current main page is kept so the tap can wait for it to be replaced.
            var tabs = await Phone.RunAsync(() => Phone.App.MainPage);
            var achievements = await TestDevice.NavigateAsync<AchievementsPageViewModel>("NavigationPage/AchievementsPage", null, true);
            await TestDevice.TapAsync(() => achievements.IsActive = true, () => Phone.App.MainPage != tabs);

            // A second signed-in launch gives a new couple for the articles tab, since the first
            // user's document is gone.
            couple = await TestDevice.LaunchSignedInAsync();
            await LoseTheUserDocumentAsync(couple);
            tabs = await Phone.RunAsync(() => Phone.App.MainPage);
            var articles = await TestDevice.NavigateAsync<ArticlesPageViewModel>("NavigationPage/ArticlesPage", null, true);
            await TestDevice.TapAsync(() => articles.IsActive = true, () => Phone.App.MainPage != tabs);
        }

        [Fact]
        public async Task Favourites_BeyondTheFirstPage_AreMarked_AndAFavouriteSavedAgainIsListedOnce()
        {
            // Dates 50 years ahead, plus a random number of days, put these six articles above the
            // others, including those of other runs. The first page of five then holds ids 0 to 4,
            // and ids[5] comes only with LoadMoreAsync.
            var newest = DateTime.Now.AddYears(50).AddDays(new Random().Next(1000));
            var ids = Enumerable.Range(0, 6).Select(_ => Guid.NewGuid().ToString("N")).ToArray();
            for (var i = 0; i < ids.Length; i++)
            {
                // Each article is one minute older than the one before: i = 0 is the newest, i = 5
                // the oldest.
                var article = new Article { Title = $"Article {i}", ImageUrl = $"https://articles.example/{i}.png", Source = $"https://articles.example/{i}", DateAdded = newest.AddMinutes(-i) };
                await TestDevice.Firestore.GetCollection(Article.CollectionPath).GetDocument(ids[i]).SetDataAsync(article);
            }
            var couple = await TestDevice.LaunchSignedInAsync();
            var articles = await TestDevice.NavigateAsync<ArticlesPageViewModel>("NavigationPage/ArticlesPage", null, true);
            await Phone.RunAsync(() => articles.IsActive = true);
            await Phone.WaitUntil(() => articles.ArticleList?.Count == 5 && articles.ArticleList[0].ID == ids[0]);
            // The sixth article needs the second page.
            await Phone.RunAsync(() => articles.ArticleList.LoadMoreAsync());
            await Phone.WaitUntil(() => articles.ArticleList.Any(a => a.ID == ids[5]));
            await TestDevice.TapAsync(() => articles.FavoriteArticleCommand.Execute(ids[5]), () => articles.FavoriteArticleList.Any(a => a.ID == ids[5]));

            // The favourite is read back and saved again with a newer DateFavorited, as if it had
            // been favourited twice.
            var favorite = (await TestDevice.ReadAsync<Article>(TestDevice.UserDocument(couple.UserId).GetCollection("favorite-articles").GetDocument(ids[5])));
            favorite.DateFavorited = DateTime.Now.AddMinutes(1);
            await TestDevice.UserDocument(couple.UserId).GetCollection("favorite-articles").GetDocument(ids[5]).SetDataAsync(favorite);

            // Two reloads, each turning the tab off and on. Each waits for the first page to be
            // back and loading to end, then for the favourite to appear.
            for (var reload = 0; reload < 2; reload++)
            {
                await Phone.RunAsync(() => articles.IsActive = false);
                await TestDevice.TapAsync(() => articles.IsActive = true, () => articles.ArticleList?.Count == 5 && articles.ArticleList[0].ID == ids[0] && !articles.IsBusy);
                await Phone.WaitUntil(() => articles.FavoriteArticleList.Any(a => a.ID == ids[5]));
            }

            // Despite the second save and the reloads, the favourite appears once and still has
            // its image.
            Assert.Single(articles.FavoriteArticleList, a => a.ID == ids[5]);
            Assert.NotNull(articles.FavoriteArticleList.Single(a => a.ID == ids[5]).ImageSource);
            await Phone.RunAsync(() => articles.ArticleList.LoadMoreAsync());
            await Phone.WaitUntil(() => articles.ArticleList.Any(a => a.ID == ids[5]));
            // ids[5] comes from the second page, yet it is marked as a favourite there too.
            Assert.True(articles.ArticleList.Single(a => a.ID == ids[5]).IsFavorite);

            // Scrolled past the last page, then back to the tab: the new list pages again.
            while (articles.ArticleList.CanLoadMore)
                await Phone.RunAsync(() => articles.ArticleList.LoadMoreAsync());
            // All pages are loaded by now; leaving and re-entering the tab must give a list that
            // can page again.
            await Phone.RunAsync(() => articles.IsActive = false);
            await TestDevice.TapAsync(() => articles.IsActive = true, () => articles.ArticleList?.Count == 5 && !articles.IsBusy);
            // One more page brings ids[5] back, which shows the reloaded list pages from the
            // start.
            await Phone.RunAsync(() => articles.ArticleList.LoadMoreAsync());
            Assert.Contains(articles.ArticleList, a => a.ID == ids[5]);
        }
    }
}
