/*
 * Integration tests for the Entity Framework repositories on a database reached through
 * ShopContext. The constructor creates the Patron and Booking tables with plain SQL on the
 * context's store connection. It inserts two patrons and gives both bookings to Ann, so every fact
 * starts from the same rows. The facts read through BaseRepository and through Repository with an
 * interface property map. They move entities into added, modified and deleted states through Save,
 * Delete and MarkAsDelete and write them with SaveChanges. They also check the DataException
 * raised when a table is missing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ProjectBase.Data.EntityFramework;
using ProjectBase.Data.EntityFramework.Repository;
using Xunit;

namespace Tests.Data
{
    public class RepositoryTests
    {
        private readonly ShopContext context;
        /// <summary>
        /// xunit builds a new instance for every fact, so each fact gets a fresh catalog whose rows
        /// no other fact has written to.
        /// </summary>
        private readonly string catalog = "shop" + Guid.NewGuid().ToString("N");

        public RepositoryTests()
        {
            context = new ShopContext(catalog);
            // SqlConnection needs the plain store connection string, which sits inside the
            // EntityConnection rather than in the EF connection string itself.
            using (var c = new SqlConnection(((System.Data.EntityClient.EntityConnection)context.Connection).StoreConnection.ConnectionString))
            {
                c.Open();
                // Ann exercises each column type: a bigint above Int32.MaxValue, a fractional
                // decimal and float, and a full timestamp. Bob is inactive and has no bookings.
                new SqlCommand(@"create table [Patron] ([Id] integer primary key, [Name] nvarchar(50), [Active] bit, [Joined] datetime,
                    [Rating] float, [Credit] decimal(18,4), [Visits] bigint);
                  create table [Booking] ([Id] integer primary key, [PatronId] int, [Title] nvarchar(50));
                  insert into [Patron] values (1, 'Ann', 1, '2020-01-02 03:04:05', 4.5, 12.25, 5000000000);
                  insert into [Patron] values (2, 'Bob', 0, '2021-06-07 00:00:00', 2, 0, 3);
                  insert into [Booking] values (1, 1, 'opera'); insert into [Booking] values (2, 1, 'ballet');", c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void BaseRepository_ReadsRowsWithIncludeFilterAndColumns()
        {
            var repository = new BaseRepository<Patron>(context);

            // The include expression loads Bookings eagerly. Ordering by Id puts Ann at index 0
            // and Bob at index 1.
            var all = repository.GetAll(p => p.Bookings).OrderBy(p => p.Id).ToList();
            Assert.Equal(new[] { "Ann", "Bob" }, all.Select(p => p.Name));
            Assert.Equal(new[] { "ballet", "opera" }, all[0].Bookings.Select(b => b.Title).OrderBy(t => t));
            Assert.Empty(all[1].Bookings);
            // CacheState has a private setter, so a loaded row can only get Existing through
            // ChangeCacheState.
            Assert.Equal(EEntityCacheState.Existing, all[0].CacheState);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), all[0].Joined);
            Assert.Equal(12.25m, all[0].Credit);
            Assert.Equal(5000000000L, all[0].Visits);
            Assert.Equal(4.5, all[0].Rating);
            Assert.True(all[0].Active);

            Assert.Equal("Bob", Assert.Single(repository.Query(p => !p.Active)).Name);
            // The filter reads a captured local, so the expression holds a closure field access
            // rather than a constant.
            var name = "Ann";
            var ann = repository.GetFirstOrDefault(p => p.Name == name, p => p.Bookings);
            Assert.Equal(2, ann.Bookings.Count);
            // No row exceeds 10000000000 (Ann has 5000000000), so the result is null rather than
            // an exception.
            Assert.Null(repository.GetFirstOrDefault(p => p.Visits > 10000000000L));
            // PrepareQuery builds the query with its include and Execute runs it. Both patrons
            // come back.
            Assert.Equal(2, repository.Execute(repository.PrepareQuery(p => p.Bookings)).Count());
            // The comparison is strict: Ann (5000000000) passes and Bob (3) does not, and only the
            // Name column is projected.
            Assert.Equal(new[] { "Ann" }, repository.GetBy(p => p.Visits > 3, p => p.Name).ToList());
        }

        [Fact]
        public void Repository_FiltersThroughTheInterfacePropertyMap()
        {
            var repository = new Repository<Patron, IPatron>(context);
            // IPatron.Title is an explicit member of Patron. The map rewrites filters on Title
            // into filters on the Name property.
            repository.AddMapProperty("Title", "Name");

            // Through the map, Title == "Bob" becomes Name == "Bob".
            var bob = Assert.Single(repository.Query(p => p.Title == "Bob"));
            Assert.Equal("Bob", bob.Title);
            var ann = repository.GetFirstOrDefault(p => p.Title.StartsWith("A"), p => p.Bookings);
            Assert.Equal(2, ann.Bookings.Count);
            Assert.Equal(2, repository.GetAll(p => p.Bookings).Count());
        }

        [Fact]
        public void SaveDeleteAndMarkAsDelete_ChangeEntityStateAndSaveChangesWritesThem()
        {
            var repository = new BaseRepository<Patron>(context);
            // EntityState New makes Save add the entity, as the Added state checked below shows.
            var carl = new Patron { Name = "Carl", Joined = new DateTime(2022, 3, 4), Credit = 1.5m, EntityState = EEntityState.New };
            repository.Save(carl);
            Assert.Equal(EntityState.Added, context.ObjectStateManager.GetObjectStateEntry(carl).State);

            var bob = repository.GetFirstOrDefault(p => p.Name == "Bob");
            bob.Rating = 3.25;
            // The state is set by hand on a loaded entity. Save turns it into Modified in the
            // ObjectStateManager.
            bob.EntityState = EEntityState.Modified;
            repository.Save(bob);
            Assert.Equal(EntityState.Modified, context.ObjectStateManager.GetObjectStateEntry(bob).State);

            context.SaveChanges();
            Assert.Equal(3, carl.Id);
            // A second context on the same catalog reads from the store, not from this context's
            // tracked objects, which shows the update was written.
            var stored = new BaseRepository<Patron>(new ShopContext(catalog)).GetFirstOrDefault(p => p.Id == 2);
            Assert.Equal(3.25, stored.Rating);

            // Three routes to Deleted: Delete for Bob, MarkAsDelete for Carl, and Save with
            // EntityState Deleted for Ann.
            repository.Delete(bob);
            Assert.Equal(EntityState.Deleted, context.ObjectStateManager.GetObjectStateEntry(bob).State);
            repository.MarkAsDelete(carl);
            Assert.Equal(EntityState.Deleted, context.ObjectStateManager.GetObjectStateEntry(carl).State);
            var ann = repository.GetFirstOrDefault(p => p.Id == 1);
            ann.EntityState = EEntityState.Deleted;
            repository.Save(ann);
            Assert.Equal(EntityState.Deleted, context.ObjectStateManager.GetObjectStateEntry(ann).State);
            context.SaveChanges();

            // After the second SaveChanges, all three rows are gone and the table is empty.
            Assert.Empty(repository.GetAll());
        }
    
        [Fact]
        public void Query_OnAStoreWithoutTheTable_ThrowsDataException()
        {
            // No tables are ever created in this catalog, so the query fails in the store.
            var repository = new BaseRepository<Patron>(new ShopContext("empty" + Guid.NewGuid().ToString("N")));
            var e = Assert.Throws<DataException>(() => repository.Query(p => p.Active));
            // The repository wraps the failure with a fixed message, and the SqlException sits two
            // levels down in the InnerException chain.
            Assert.Equal("Cannot execute query", e.Message);
            Assert.IsType<SqlException>(e.InnerException.InnerException);
        }

        [Fact]
        public void MarkAsDelete_AttachesAnEntityLoadedWithoutTrackingAsDeleteDoes()
        {
            var repository = new BaseRepository<Patron>(context);
            var bob = repository.GetFirstOrDefault(p => p.Id == 2);
            // After MarkAsDelete, the loaded entity must have an object state entry in the Deleted
            // state.
            repository.MarkAsDelete(bob);
            Assert.Equal(EntityState.Deleted, context.ObjectStateManager.GetObjectStateEntry(bob).State);

            var mapped = new Repository<Patron, IPatron>(context);
            // The filter goes through the interface's Bookings collection, and only Ann has
            // bookings.
            var ann = mapped.GetFirstOrDefault(p => p.Bookings.Any());
            Assert.Equal("Ann", ann.Title);
            mapped.MarkAsDelete(ann);
            Assert.Equal(EntityState.Deleted, context.ObjectStateManager.GetObjectStateEntry(ann).State);
        }
    }
}
