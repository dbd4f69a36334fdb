/*
 * Tests the ArtworkContentService classes against the shared test database. Service reads rows of
 * artwork_services, and ServiceStatus adds, updates, loads, deletes and lists rows of
 * artwork_servicestatus. Each test opens its own store through the fixture and seeds rows with raw
 * SQL. Because rows persist across the collection, counts are compared with a count taken before
 * seeding rather than with fixed totals.
 */
using System.Data;
using ArtworkContentService;
using Xunit;

namespace DiscardLayers.Tests
{
    /// <summary>The ArtworkContentService library.</summary>
    [Collection("store")]
    public class ArtworkContentServiceTests
    {
        /// <summary>
        /// One StoreFixture is shared by every class in the "store" collection, so rows inserted by
        /// other tests stay in the tables.
        /// </summary>
        readonly StoreFixture store;

        public ArtworkContentServiceTests(StoreFixture store) { this.store = store; }

        [Fact]
        public void ServicesLoadAndOnlyActiveOnesCount()
        {
            var service = new Service { Db = store.OpenStore() };
            int before, after;
            // The count is taken before inserting because the fixture's seed row and other tests
            // may already have added active services; only the change is asserted.
            service.GetActiveServicesCount(out before);
            store.Sql("insert into artwork_services values ('SVC-ON', 'On', 'asm', '<settings/>', 5, 1), ('SVC-OFF', 'Off', 'asm', '', 0, 0)");

            // Of the two inserted rows, only SVC-ON has 1 in the last column, so after must equal
            // before + 1.
            Assert.Equal(0, service.GetActiveServicesCount(out after));
            Assert.Equal(before + 1, after);
            Assert.Equal(0, service.LoadService("SVC-ON"));
            Assert.True(service.IsServiceActive);
            Assert.Equal("<settings/>", service.ConfigXml);
            // Loading SVC-OFF into the same instance replaces the state left by SVC-ON, so
            // IsServiceActive turns false.
            service.LoadService("SVC-OFF");
            Assert.False(service.IsServiceActive);
            DataSet details;
            Assert.Equal(0, service.GetServiceDetails("SVC-ON", out details));
            Assert.Equal("On", details.Tables[0].Rows[0]["service_name"]);
        }

        [Fact]
        public void AStatusRowIsAddedUpdatedReadAndDeleted()
        {
            var status = new ServiceStatus { Db = store.OpenStore() };
            Assert.Equal(0, status.Add("tr-ss", "SVC", "tok-ss"));
            // The apostrophe in the error text is read back unchanged further down, which checks
            // that quoting survives the write.
            Assert.Equal(0, status.UpdateStatus("tr-ss", "tok-ss", "SVC", 2, 3, 1, "9", "it's bad", "log"));

            Assert.Equal(0, status.Load("tr-ss", "SVC", "tok-ss"));
            Assert.Equal(2, status.Status);
            Assert.Equal("tok-ss", status.FileTokenId);
            Assert.Equal("9", status.ErrorNo);
            Assert.Equal("it's bad", status.ErrorText);
            Assert.NotEmpty(status.AddededDate);

            Assert.Equal(0, status.Delete());
            // After Delete, loading the same key leaves IfExists false.
            status.Load("tr-ss", "SVC", "tok-ss");
            Assert.False(status.IfExists);
        }

        [Fact]
        public void TheServicesListHoldsOnlyTheActivatedTenantsRows()
        {
            store.AddVersion("tenant-a", StoreFixture.Pdf((100, 100)), 6);
            store.AddVersion("tenant-b", StoreFixture.Pdf((100, 100)), 6);
            // Both versions are seeded at status 6, but tenant-b's file is reassigned to user 002
            // of a second tenant, so only tenant-a's row belongs to the fixture tenant's user.
            store.Sql("insert into tenant_master values ('TENANT-B', 'b', 1); insert into portal_user values ('002', 'TENANT-B', 'b');" +
                "update kb_file set addedby = '002' where fileid = 'file-tenant-b'");
            var db = store.OpenStore();
            var status = new ServiceStatus { Db = db, TenantUser = store.User(db) };

            DataSet list;
            // Status 6 matches both seeded rows; the single row left must be tenant-a's.
            Assert.Equal(0, status.GetServicesList(6, 10, out list));

            Assert.Equal("tr-tenant-a", Assert.Single(list.Tables[0].Select())["transaction_id"]);
        }
    }
}
