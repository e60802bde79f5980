/*
 * Verifies the save semantics of the SQLite-backed store. The first SaveAsync gives the object a
 * positive LocalId, and a later save of the same object updates that row instead of adding one.
 */
using System.Threading.Tasks;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;

namespace ZenroTix.Tests
{
    public class LocalDatabaseTests
    {
        public LocalDatabaseTests()
        {
            // Start runs in the constructor because xUnit creates a new class instance for each
            // test.
            TestDevice.Start();
        }

        [Fact]
        public async Task SaveAsync_InsertsANewRowThenUpdatesItByLocalId()
        {
            var database = new SqliteDatabase<Answer>();
            var answer = new Answer { DocumentId = "a1", QuestionText = "Question", Intensity = 1, SelectedPartnerId = "p1" };

            await database.SaveAsync(answer);
            Assert.True(answer.LocalId > 0);

            answer.Intensity = 3;
            await database.SaveAsync(answer);

            // Querying by SelectedPartnerId and asserting a single row proves the second save did
            // not insert a duplicate.
            var rows = await database.QueryAsync("SELECT * FROM Answer WHERE SelectedPartnerId = ?", "p1");
            var row = Assert.Single(rows);
            Assert.Equal(answer.LocalId, row.LocalId);
            Assert.Equal(3, row.Intensity);
        }
    }
}
