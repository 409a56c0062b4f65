using CRM.Repositories;
using CRM.Services.Database;
using Xunit;

namespace CRM.Tests
{
    /// <summary>The phone's database: rows written through the repositories are read back, also after the file is opened again.</summary>
    public class DatabaseContextTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own file, deleted by
        /// Dispose.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), $"crm-{Guid.NewGuid():N}.db");

        public void Dispose() => File.Delete(path);

        [Fact]
        public async Task AddInsertsOrUpdatesByIdAndTheRowsOutliveTheConnection()
        {
            var db = new DatabaseContext(path);
            var user = new User { Username = "ret1", Password = "pw", UserKind = "Retailer" };
            Assert.True(await db.Users.AddAsync(user));
            // Inserting gives the row its Id.
            Assert.NotEqual(0, user.Id);
            user.Password = "new";
            // A row with an Id is updated rather than added again, so only one user is read back.
            Assert.True(await db.Users.AddAsync(user));
            var taken = new DateTime(2024, 5, 10, 8, 30, 15);
            await db.Orders.AddAsync(new Order { UniqueId = Guid.NewGuid(), ProductCode = "P1", Quantity = 3, TakenOn = taken, IsDraft = false, Sync = false });
            await db.Orders.AddAsync(new Order { UniqueId = Guid.NewGuid(), ProductCode = "P2", Quantity = 1, IsDraft = true });
            // The file is closed and reopened, so the reads below come from disk.
            await db.CloseAsync();

            db = new DatabaseContext(path);
            var users = (await db.Users.GetAsync()).ToList();
            Assert.Equal("new", Assert.Single(users).Password);
            // Only the order that is neither a draft nor sent matches.
            var unsent = Assert.Single(await db.Orders.QueryAsync(x => x.IsDraft == false && x.Sync == false));
            Assert.Equal(("P1", (double?)3, (DateTime?)taken), (unsent.ProductCode, unsent.Quantity, unsent.TakenOn));
            // The '?' takes the argument 0; both orders have a quantity above it.
            Assert.Equal(2, await db.Orders.ExecuteScalarAsync<int>("select count(*) from Orders where Quantity > ?", 0));
            Assert.True(await db.Orders.RemoveAsync(unsent.Id));
            // Removing an Id that is already gone reports false.
            Assert.False(await db.Orders.RemoveAsync(unsent.Id));
            Assert.Equal(1, await db.Orders.FindCount(x => x.Id > 0));
            await db.CloseAsync();
        }

        [Fact]
        public async Task UpdateOrInsertUpdatesTheOnesAndInsertsTheOthers()
        {
            var db = new DatabaseContext(path);
            var kept = new Companion { Code = "C1", Name = "Old" };
            await db.Companions.AddAsync(kept);
            kept.Name = "Renamed";
            // The first list is updated and the second inserted.
            Assert.True(await db.Companions.UpdateOrInsertAsync(new[] { kept }, new[] { new Companion { Code = "C2", Name = "New" } }));
            // Ordered by Id, which follows insertion order: the updated row, then the new one.
            Assert.Equal(new[] { "Renamed", "New" }, (await db.Companions.GetAsync()).OrderBy(c => c.Id).Select(c => c.Name));
            await db.CloseAsync();
        }
    }
}
