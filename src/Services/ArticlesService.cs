/*
 * Pages through articles in Firestore five at a time by date_added, and keeps the user's favorite
 * articles in two places: a per-user "favorite-articles" subcollection in Firestore and a local
 * SQLite table. Reading favorites starts from the local copy. If it has rows, only newer server
 * favorites are fetched and merged in; if it is empty, the whole server list is fetched and stored
 * locally. Saving or removing a favorite writes to the server and the local store at the same time
 * and waits for both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenroTix.Models;
using Plugin.CloudFirestore;

namespace ZenroTix.Services
{
    public class ArticlesService : IArticlesService
    {
        private readonly IFirestore _firestore;
        /// <summary>
        /// Static, so every instance shares one local database, and each new instance replaces it
        /// with the one passed to its constructor.
        /// </summary>
        private static ISqliteDatabase<Article> _localArticleDatabase;

        public ArticlesService(ISqliteDatabase<Article> localArticleDatabase)
        {
            _firestore = CrossCloudFirestore.Current.Instance;
            _localArticleDatabase = localArticleDatabase;
        }

        /// <summary>
        /// List of Articles
        /// </summary>
        public async Task<List<Article>> GetArticleList(Article lastArticle)
        {
            // A null lastArticle requests the first page. Otherwise the caller passes the last
            // article of the page it already has, and StartAfter resumes the same ordering after
            // that article's DateAdded value.
            if (lastArticle == null)
            {
                var snapshot = await _firestore.GetCollection(Article.CollectionPath)
                                    .OrderBy(new FieldPath("date_added"), true)
                                    .LimitTo(5)
                                    .GetDocumentsAsync()
                                    .ConfigureAwait(false);
                return snapshot.ToObjects<Article>().ToList();
            }

            var snapshotOfArticles = await _firestore.GetCollection(Article.CollectionPath)
                                        .OrderBy(new FieldPath("date_added"), true)
                                        .StartAfter(lastArticle.DateAdded)
                                        .LimitTo(5)
                                        .GetDocumentsAsync()
                                        .ConfigureAwait(false);
            return snapshotOfArticles.ToObjects<Article>().ToList();
        }

        /// <summary>
        /// List of all Favorite Articles
        /// </summary>
        public async Task<List<Article>> GetFavoriteArticleList(string userId)
        {
            var favoriteArticleList = await GetLocalFavoriteArticleList()
                                        .ConfigureAwait(false);

            // With no local favorites, the code falls through to the full server fetch below,
            // which also fills the local store.
            if (favoriteArticleList.Count > 0)
            {
                // If we have saved favorites, only retrieve additional ones from the server if there are ones after the last local saved favorite.
                var lastArticleDate = favoriteArticleList.Max(x => x.DateFavorited);
                
                // WhereGreaterThan is strict, so only server favorites dated after the newest
                // local DateFavorited come back. For example, if the newest local date is 10:00, a
                // favorite dated exactly 10:00 is not fetched again.
                var result = await _firestore.GetCollection(FirebaseUser.CollectionPath)
                                  .GetDocument(userId)
                                  .GetCollection("favorite-articles")
                                  .WhereGreaterThan(new FieldPath("date_favorited"), lastArticleDate)
                                  .GetDocumentsAsync()
                                  .ConfigureAwait(false);

                if (!result.IsEmpty)
                {
                    var serverArticleList = result.ToObjects<Article>().ToList();
                    foreach (var article in serverArticleList)
                    {
                        // An incoming article with an existing ID replaces the local entry, and its
                        // local row, instead of being duplicated.
                        var existingIndex = favoriteArticleList.FindIndex(x => x.ID == article.ID);
                        // The flag is set before the save below, so the stored row carries
                        // IsFavorite as well.
                        article.IsFavorite = true;
                        if (existingIndex > -1)
                        {
                            // The server copy has no local row id of its own, so the existing
                            // LocalId is carried over before the entry is replaced.
                            article.LocalId = favoriteArticleList[existingIndex].LocalId;
                            favoriteArticleList[existingIndex] = article;
                        }
                        else
                        {
                            favoriteArticleList.Add(article);
                        }

                        await SaveLocalFavoriteArticleAsync(article)
                            .ConfigureAwait(false);
                    }
                }

                // Rows read from SQLite are flagged here too, so every returned article has
                // IsFavorite set, whether it came from the server or the local store.
                foreach (var article in favoriteArticleList)
                {
                    article.IsFavorite = true;
                }

                return favoriteArticleList;
            }

            // First load for this user on this device: every server favorite is fetched, ordered
            // by date_favorited.
            var favoritedArticles = await _firestore.GetCollection(FirebaseUser.CollectionPath)
                                        .GetDocument(userId)
                                        .GetCollection("favorite-articles")
                                        .OrderBy(new FieldPath("date_favorited"), true)
                                        .GetDocumentsAsync()
                                        .ConfigureAwait(false);

            if (!favoritedArticles.IsEmpty)
            {
                var articleList = favoritedArticles.ToObjects<Article>().ToList();

                foreach (var article in articleList)
                {
                    article.IsFavorite = true;
                }

                // The whole list is saved in one call so the next read can take the incremental
                // path above.
                await _localArticleDatabase.SaveAllAsync(articleList)
                     .ConfigureAwait(false);

                return articleList;
            }

            // When neither store has favorites, the result is an empty list and nothing is written
            // locally.
            return new List<Article>();
        }

        /// <summary>
        /// Save article to be a favorite article in Firestore and a local copy.
        /// </summary>
        public async Task SaveFavoriteArticle(string userId, Article article)
        {
            // The server write is started but not awaited here, so it runs at the same time as the
            // local save. Task.WhenAll then waits for both, and an exception from either is raised
            // to the caller once both have finished.
            var serverTask =_firestore.GetCollection(FirebaseUser.CollectionPath)
                            .GetDocument(userId)
                            .GetCollection("favorite-articles")
                            .GetDocument(article.ID)
                            .SetDataAsync(article);

            var localTask = SaveLocalFavoriteArticleAsync(article);
    
            await Task.WhenAll(new [] { serverTask, localTask })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Remove the article from the Firestore and local copy of favorite articles
        /// </summary>
        public async Task RemoveFavoriteArticle(string userId, string articleId)
        {
            // The server delete and the local delete run concurrently, in the same way as in
            // SaveFavoriteArticle.
            var serverTask = _firestore.GetCollection(FirebaseUser.CollectionPath)
                .GetDocument(userId)
                .GetCollection("favorite-articles")
                .GetDocument(articleId)
                .DeleteDocumentAsync();

            var localTask = RemoveLocalFavoriteArticleAsync(articleId);

            await Task.WhenAll(new[] {serverTask, localTask })
                .ConfigureAwait(false);
        }
    
        public async Task SaveLocalFavoriteArticleAsync(Article favoriteArticle)
        {
            await _localArticleDatabase.SaveAsync(favoriteArticle)
                .ConfigureAwait(false);
        }

        public async Task<List<Article>> GetLocalFavoriteArticleList()
        {
            // The table name comes from nameof(Article), and rows are returned with the most
            // recently favorited first.
            var query = $"SELECT * FROM {nameof(Article)} ORDER BY {nameof(Article.DateFavorited)} DESC";
            var favoriteArticleList = await _localArticleDatabase.QueryAsync(query).ConfigureAwait(false);
            return favoriteArticleList;
        }

        public async Task RemoveLocalFavoriteArticleAsync(string articleId)
        {
            // The article id is bound to the ? placeholder rather than being inserted into the SQL
            // text.
            var query = $"DELETE FROM {nameof(Article)} WHERE ID = ?";
            await _localArticleDatabase.ExecuteAsync(query, articleId)
                .ConfigureAwait(false);
        }
    }
}
