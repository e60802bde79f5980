/*
 * Groups service tests for winks, confessions, favorite articles and the upgrade purchase, each
 * against its own couple or user. The wink tests build a server-side conversation with 10 ms
 * pauses so each wink's DateTime.Now stamp is distinct. They call GetWinksList first to fill the
 * local cache, then check what later calls fetch. The confession test saves a community answer and
 * checks the document, the listing by order and the user's confession count. The article test adds
 * and removes a favorite, and the upgrade test expects an unpaid response.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.CloudFirestore;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;

namespace ZenroTix.Tests.Services
{
    public class WinksServiceTests
    {
        /// <summary>
        /// ServerDateSent and DateSent both come from DateTime.Now at creation, so winks built
        /// moments apart sort in creation order.
        /// </summary>
        static Wink NewWink(string fromUserId, string toUserId, string text) => new Wink
        {
            Text = text,
            FromUserId = fromUserId,
            ToUserId = toUserId,
            ServerDateSent = new Timestamp(DateTime.Now),
            DateSent = DateTime.Now
        };

        /// <summary>
        /// The partner's winks are written to the server as the partner's phone writes them.
        /// </summary>
        [Fact]
        public async Task GetLatestWinksList_ReturnsOnlyWinksReceivedAfterTheNewestCachedOne()
        {
            var couple = await TestDevice.NewCoupleAsync();
            var winksService = new WinksService(new SqliteDatabase<Wink>(), new QuestionnaireService(new SqliteDatabase<Answer>()));
            var winks = TestDevice.Firestore.GetCollection(Wink.CollectionPath);
            await winks.CreateDocument().SetDataAsync(NewWink(couple.PartnerUserId, couple.UserId, "First"));
            // This first call leaves "First" as the newest cached wink, the cutoff for
            // GetLatestWinksList below.
            Assert.Equal("First", (await winksService.GetWinksList(couple.UserId, couple.PartnerUserId)).Single().Text);
            await Task.Delay(10);
            await winks.CreateDocument().SetDataAsync(NewWink(couple.PartnerUserId, couple.UserId, "Second"));

            var latest = await winksService.GetLatestWinksList(couple.UserId, couple.PartnerUserId);

            // Single shows "First" is not returned again; only the wink newer than the cache comes
            // back.
            Assert.Equal("Second", latest.Single().Text);
        }

        [Fact]
        public async Task GetWinksList_FetchesWinksReceivedBeforeTheUsersNewestCachedOne()
        {
            var couple = await TestDevice.NewCoupleAsync();
            var winksService = new WinksService(new SqliteDatabase<Wink>(), new QuestionnaireService(new SqliteDatabase<Answer>()));
            var winks = TestDevice.Firestore.GetCollection(Wink.CollectionPath);
            await winks.CreateDocument().SetDataAsync(NewWink(couple.PartnerUserId, couple.UserId, "First"));
            await winksService.GetWinksList(couple.UserId, couple.PartnerUserId);
            await Task.Delay(10);
            await winks.CreateDocument().SetDataAsync(NewWink(couple.PartnerUserId, couple.UserId, "Second"));
            await Task.Delay(10);
            var mine = NewWink(couple.UserId, couple.PartnerUserId, "Mine");
            // TimestampSeconds and TimestampNanoseconds are copied by hand from ServerDateSent
            // before SaveWink.
            mine.TimestampSeconds = mine.ServerDateSent.Seconds;
            mine.TimestampNanoseconds = mine.ServerDateSent.Nanoseconds;
            await winksService.SaveWink(mine);

            var conversation = await winksService.GetWinksList(couple.UserId, couple.PartnerUserId);

            // The expected order is oldest first. "Second" was written after the cache was filled
            // but before "Mine", so it must still be fetched and placed between them.
            Assert.Equal(new[] { "First", "Second", "Mine" }, conversation.Select(w => w.Text));
        }
    }

    public class ConfessionServiceTests
    {
        [Fact]
        public async Task SaveAnswer_WithACommunityAnswer_StoresBothAndCountsIt()
        {
            var couple = await TestDevice.NewCoupleAsync();
            IConfessionService confessionService = new ConfessionService();
            // The user metadata is loaded for this couple before saving; its result is not checked
            // here.
            await confessionService.GetConfessionUserMetadata(couple.UserId, couple.Partner);
            // A random order from 100000 to 199999 makes it likely this answer is alone at its
            // order, which Single below relies on.
            var order = new Random().Next(100000, 200000);
            var answer = new ConfessionAnswer { Answer = "Our first trip to the sea", QuestionText = "Best memory?", UserId = couple.UserId, PartnerId = couple.Partner.ID, ConfessionOrder = order, DateAnswered = new Timestamp(DateTime.Now) };

            // Passing true makes this a community answer, which must then be listed by its
            // confession order.
            var saved = await confessionService.SaveAnswer(answer, true);

            Assert.NotNull((await TestDevice.Firestore.GetCollection(ConfessionAnswer.CollectionPath).GetDocument(saved.Id).GetDocumentAsync()).ToObject<ConfessionAnswer>());
            Assert.Equal("Our first trip to the sea", (await confessionService.GetCommunityConfessionAnswers(order)).Single().Answer);
            var user = (await TestDevice.Firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(couple.UserId).GetDocumentAsync()).ToObject<FirebaseUser>();
            // For a freshly created couple, one saved answer must bring ConfessionCount to 1.
            Assert.Equal(1, user.Metadata.ConfessionCount);
        }
    }

    public class ArticlesServiceTests
    {
        [Fact]
        public async Task FavoriteArticle_IsListedUntilItIsRemoved()
        {
            var user = await TestDevice.NewUserAsync();
            var articlesService = new ArticlesService(new SqliteDatabase<Article>());
            var article = new Article { ID = "article-" + Guid.NewGuid().ToString("N"), Title = "Date ideas", DateFavorited = DateTime.Now };

            await articlesService.SaveFavoriteArticle(user.UserId, article);
            Assert.Contains(await articlesService.GetFavoriteArticleList(user.UserId), a => a.ID == article.ID && a.IsFavorite);

            await articlesService.RemoveFavoriteArticle(user.UserId, article.ID);
            Assert.DoesNotContain(await articlesService.GetFavoriteArticleList(user.UserId), a => a.ID == article.ID);
            // The document under favorite-articles must be gone from the server, not just dropped
            // from the returned list.
            Assert.False((await TestDevice.Firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(user.UserId).GetCollection("favorite-articles").GetDocument(article.ID).GetDocumentAsync()).Exists);
        }
    }

    public class UpgradeServiceTests
    {
        [Fact]
        public async Task UpgradeApp_AnswersUnpaid()
        {
            TestDevice.Start();

            // No payment is taken, so the response must report IsSuccessful false.
            var response = await new UpgradeService().UpgradeApp(1, new AppPrice { Amount = 2.99m, UpgradeName = "zenrotix.3" });

            Assert.False(response.IsSuccessful);
        }
    }
}
