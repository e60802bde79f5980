using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public interface IArticlesService
    {
        /// <summary>
        /// The page of articles after lastArticle; null gives the first page.
        /// </summary>
        Task<List<Article>> GetArticleList(Article lastArticle);
        Task<List<Article>> GetFavoriteArticleList(string userId);
        Task SaveFavoriteArticle(string userId, Article article);
        Task RemoveFavoriteArticle(string userId, string articleId);
    }
}
