/*
 * Declares an async data-access contract over a SQLite connection for entity type T, which must
 * implement IEntity and have a parameterless constructor. It covers typed reads, saves and deletes
 * by integer id, and raw SQL calls with positional parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public interface ISqliteDatabase<T> where T : IEntity, new()
    {
        /// <summary>
        /// Exposes the underlying connection for work the other members don't wrap.
        /// </summary>
        SQLite.SQLiteAsyncConnection Connection { get; }
        Task<List<T>> GetAllAsync();
        Task<T> GetByIdAsync(int id);
        Task SaveAsync(T item);
        Task SaveAllAsync(List<T> item);
        Task DeleteAllAsync();
        Task DeleteByIdAsync(int id);
        Task ExecuteAsync(string sql, params object[] parameters);
        Task<int> ExecuteCountAsync(string sql, params object[] parameters);
        Task<T> FindWithQueryAsync(string sql, params object[] parameters);
        Task<List<T>> QueryAsync(string sql, params object[] parameters);
        /// <summary>
        /// Unlike QueryAsync, these two map rows to fixed DTO types rather than T.
        /// </summary>
        Task<List<WinkTextDTO>> QueryWinkTextAsync(string sql, params object[] parameters);
        Task<List<WinkCategoryIdListDTO>> QueryWinkCategoryList(string sql, params object[] parameters);
        Task DropTableAsync(string tableName);
    }
}
