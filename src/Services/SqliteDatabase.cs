/*
 * Gives one SQLite table per entity type T a generic async data-access layer over sqlite-net. The
 * constructor opens one async connection on a file path supplied by the platform-specific ISQLite
 * service. Every operation except DropTableAsync first awaits EnsureTable, so callers need no
 * setup step before reading or writing. Results come back as T, as typed DTO lists or as scalar
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ZenroTix.Models;
using SQLite;
using Xamarin.Forms;

namespace ZenroTix.Services
{
    public class SqliteDatabase<T> : ISqliteDatabase<T> where T : IEntity, new()
    {
        private readonly string DataFilePath;
        public SQLiteAsyncConnection Connection { get; }

        public SqliteDatabase()
        {
            // The file path comes from the platform implementation registered with Xamarin.Forms
            // DependencyService, so that implementation must be registered before this constructor
            // runs.
            DataFilePath = DependencyService.Get<ISQLite>().ConnectionAsync();
            // The second argument is sqlite-net's storeDateTimeAsTicks flag, which sets how
            // DateTime columns are stored.
            var conn = new SQLiteConnectionString(DataFilePath, true);
            Connection = new SQLiteAsyncConnection(conn);
        }

        /// <summary>
        /// Looks up a table row in sqlite_master and calls CreateTableAsync for T only when that
        /// lookup returns no rows.
        /// </summary>
        public async Task EnsureTable()
        {
            var res = await Connection.QueryAsync<T>("SELECT name FROM sqlite_master WHERE type='table' AND name=?", "T").ConfigureAwait(false);
            if (res.Count <= 0)
                await Connection.CreateTableAsync<T>().ConfigureAwait(false);
        }


        public async Task<List<T>> GetAllAsync()
        {
            await EnsureTable().ConfigureAwait(false);
            return await Connection.Table<T>().ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Matches on LocalId rather than the mapped primary key, and yields default(T) when no row
        /// matches.
        /// </summary>
        public async Task<T> GetByIdAsync(int id)
        {
            await EnsureTable().ConfigureAwait(false);
            return await Connection.Table<T>().Where(x => x.LocalId == id).FirstOrDefaultAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// LocalId picks the operation: 0 or any negative value inserts, and a positive value such
        /// as 5 updates the row with that key.
        /// </summary>
        public async Task SaveAsync(T item)
        {
            await EnsureTable().ConfigureAwait(false);
            if (item.LocalId <= 0)
                await Connection.InsertAsync(item).ConfigureAwait(false);
            else
                await Connection.UpdateAsync(item).ConfigureAwait(false);
        }

        /// <summary>
        /// Always inserts every item, whatever its LocalId, so items already stored are not updated
        /// here.
        /// </summary>
        public async Task SaveAllAsync(List<T> item)
        {
            await EnsureTable().ConfigureAwait(false);
            await Connection.InsertAllAsync(item).ConfigureAwait(false);
        }

        public async Task DeleteAllAsync()
        {
            await EnsureTable().ConfigureAwait(false);
            await Connection.DeleteAllAsync<T>().ConfigureAwait(false);
        }

        public async Task DeleteByIdAsync(int id)
        {
            await EnsureTable().ConfigureAwait(false);
            // sqlite-net treats the id as the primary key of T's mapping.
            await Connection.DeleteAsync<T>(id).ConfigureAwait(false);
        }

        public async Task ExecuteAsync(string sql, params object[] parameters)
        {
            await EnsureTable().ConfigureAwait(false);
            await Connection.ExecuteAsync(sql, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// ExecuteScalarAsync reads the first column of the first result row and converts it to
        /// int, so the SQL should select a single count value.
        /// </summary>
        public async Task<int> ExecuteCountAsync(string sql, params object[] parameters)
        {
            await EnsureTable().ConfigureAwait(false);
            return await Connection.ExecuteScalarAsync<int>(sql, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps the first returned row onto T through a fresh TableMapping and returns default(T)
        /// when no row is found.
        /// </summary>
        public async Task<T> FindWithQueryAsync(string sql, params object[] parameters)
        {
            await EnsureTable().ConfigureAwait(false);
            var result = await Connection.FindWithQueryAsync(new TableMapping(typeof(T)), sql, parameters).ConfigureAwait(false);
            if (result != null)
                return (T)result;
            return default(T);
        }

        public async Task<List<T>> QueryAsync(string sql, params object[] parameters)
        {
            await EnsureTable().ConfigureAwait(false);
            // The untyped overload returns objects built from the mapping, and the Cast below
            // turns each one back into T.
            var result = await Connection.QueryAsync(new TableMapping(typeof(T)), sql, parameters).ConfigureAwait(false);
            if (result == null)
                return null;
            return result.Cast<T>().ToList();
        }

        /// <summary>
        /// Rows map onto WinkTextDTO by column name, so the SQL must alias its columns to match
        /// that type's properties.
        /// </summary>
        public async Task<List<WinkTextDTO>> QueryWinkTextAsync(string sql, params object[] parameters)
        {
            await EnsureTable().ConfigureAwait(false);
            return await Connection.QueryAsync<WinkTextDTO>(sql, parameters).ConfigureAwait(false);
        }

        public async Task<List<WinkCategoryIdListDTO>> QueryWinkCategoryList(string sql, params object[] parameters)
        {
            await EnsureTable().ConfigureAwait(false);
            return await Connection.QueryAsync<WinkCategoryIdListDTO>(sql, parameters).ConfigureAwait(false);
        }

        public async Task DropTableAsync(string tableName)
        {
            // Doubling every embedded quote keeps the name one quoted identifier, and a null name
            // formats as an empty identifier.
            await Connection.ExecuteAsync(string.Format("DROP TABLE \"{0}\"", tableName?.Replace("\"", "\"\""))).ConfigureAwait(false);
        }
    }
}
