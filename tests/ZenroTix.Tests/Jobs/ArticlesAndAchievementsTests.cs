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
            var article = new Article { Title = "Small gestures", Blurb = "Why they matter", ImageUrl = "https://articles.example/gestures.png", Source = "https://articles.example/gestures", DateAdded = DateTime.Now.AddYears(1) };
            var articleId = Guid.NewGuid().ToString("N");
            await TestDevice.Firestore.GetCollection(Article.CollectionPath).GetDocument(articleId).SetDataAsync(article);
            var couple = await TestDevice.LaunchSignedInAsync();

            var articles = await TestDevice.NavigateAsync<ArticlesPageViewModel>("NavigationPage/ArticlesPage", null, true);
            await Phone.RunAsync(() => articles.IsActive = true);
            await Phone.WaitUntil(() => articles.ArticleList?.Any(a => a.ID == articleId) == true);

            await TestDevice.TapAsync(() => articles.FavoriteArticleCommand.Execute(articleId), () => articles.FavoriteArticleList.Any(a => a.ID == articleId));
            Assert.True((await TestDevice.UserDocument(couple.UserId).GetCollection("favorite-articles").GetDocument(articleId).GetDocumentAsync()).Exists);

            await TestDevice.TapAsync(() => articles.RemoveFavoriteArticleCommand.Execute(articleId), () => !articles.FavoriteArticleList.Any(a => a.ID == articleId));
            Assert.False((await TestDevice.UserDocument(couple.UserId).GetCollection("favorite-articles").GetDocument(articleId).GetDocumentAsync()).Exists);
            Assert.False(articles.ArticleList.First(a => a.ID == articleId).IsFavorite);
        }

        [Fact]
        public async Task Achievements_ShowWhichAreEarned()
        {
            await TestDevice.LaunchSignedInAsync();
            var firebaseService = TestDevice.Resolve<IFirebaseService>();
            await firebaseService.AddAchievement(new[] { 1, 11 });
            await Phone.WaitUntil(() => firebaseService.CurrentFirebaseUser.Value.AchievementList?.Count == 2);

            var achievements = await TestDevice.NavigateAsync<AchievementsPageViewModel>("NavigationPage/AchievementsPage", null, true);
            await Phone.RunAsync(() => achievements.IsActive = true);
            await Phone.WaitUntil(() => achievements.AchievementList?.Count > 0);

            var earned = await Phone.RunAsync(() => achievements.AchievementList.Where(a => a.HasEarned).Select(a => a.ID).OrderBy(id => id).ToArray());
            Assert.Equal(new[] { 1, 11 }, earned);
        }
    }
}
