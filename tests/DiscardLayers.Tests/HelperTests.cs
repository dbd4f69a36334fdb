/*
 * Exercises the lower-case helper classes of DiscardLayers: the service status class,
 * artworkfiledata, uniquenumber, Log and ServiceDb transactions. Each test uses its own ServiceDb
 * opened with the fixture's connection string. InvokedService is the target of service.invoke. Its
 * assembly-qualified name is stored in artwork_services, and it records the arguments and the db
 * it receives in static fields for the test to read back.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace DiscardLayers.Tests
{
    /// <summary>A service class that a test names for service.invoke to start.</summary>
    public class InvokedService
    {
        /// <summary>
        /// These are static because the test never holds the instance that invoke creates; each
        /// call to start overwrites them.
        /// </summary>
        public static ServiceDb StartedDb;
        public static string[] Started;
        public ServiceDb db { get; set; }

        public int start(string transactionid, string fileid, string serviceid, string configxml)
        {
            StartedDb = db;
            Started = new[] { transactionid, fileid, serviceid, configxml };
            return 0;
        }
    }

    /// <summary>The public helper classes of DiscardLayers.</summary>
    [Collection("store")]
    public class HelperTests
    {
        readonly StoreFixture store;

        public HelperTests(StoreFixture store) { this.store = store; }

        /// <summary>
        /// Each call opens a new ServiceDb with db type "mssql", so tests share no connection or
        /// transaction.
        /// </summary>
        static ServiceDb Db() => new ServiceDb(StoreFixture.Connection, "mssql");

        [Fact]
        public void StatusRowsAreAddedUpdatedReadAndDeleted()
        {
            var service = new service { Db = Db() };
            Assert.Equal(0, service.add("tr-svc", "SVC", "file-svc"));
            // The '@' in the error text comes back as a line break: "it's@wrong" loads as "it's",
            // Environment.NewLine, "wrong".
            Assert.Equal(0, service.updatestatus("tr-svc", "file-svc", "SVC", 2, 4, "7", "it's@wrong", "done"));

            service.load("tr-svc", "SVC", "file-svc");
            Assert.Equal(2, service.servicestatus);
            Assert.Equal("it's" + Environment.NewLine + "wrong", service.errortext);
            Assert.Equal("7", service.errorno);
            Assert.Equal("file-svc", service.file_id);
            Assert.NotEmpty(service.addededdate);

            Assert.Equal(0, service.delete());
            service.load("tr-svc", "SVC", "file-svc");
            Assert.False(service.ifexists);
        }

        [Fact]
        public void GetServicesGivesTheFiveOldestRowsOfAStatus()
        {
            // Six rows at status 8 are inserted newest first, day 6 down to day 1. getservices
            // returns five of them in date order, tr-old1 to tr-old5, and leaves out the newest,
            // tr-old6, so the order comes from added_date rather than from insertion.
            for (int day = 6; day >= 1; day--)
                store.Sql("insert into artwork_servicestatus (transaction_id, file_id, service_id, service_status, added_date) values ($1, 'f', 'SVC', 8, $2)",
                    "tr-old" + day, new DateTime(2026, 1, day));

            DataSet rows;
            Assert.Equal(0, new service { Db = Db() }.getservices(8, out rows));

            Assert.Equal(new[] { "tr-old1", "tr-old2", "tr-old3", "tr-old4", "tr-old5" },
                Array.ConvertAll(rows.Tables[0].Select(), row => row["transaction_id"].ToString()));
        }

        [Fact]
        public void TheServiceSettingsStayBesideTheStatusRowAndItsClassIsStarted()
        {
            // The assembly column holds InvokedService's assembly-qualified name, so invoke can
            // create the class by name.
            store.Sql("insert into artwork_services values ('SVC-INVOKE', 'Invoke', $1, '<settings/>', 0, 1)", typeof(InvokedService).AssemblyQualifiedName);
            ServiceDb db = Db();
            var service = new service { Db = db };
            service.add("tr-inv", "SVC-INVOKE", "file-inv");

            service.load("tr-inv", "SVC-INVOKE", "file-inv");
            Assert.Equal(0, service.loadservice("SVC-INVOKE"));
            Assert.True(service.ifserviceexists);
            Assert.Equal("<settings/>", service.configxml);
            // transactionid set by load is still there after loadservice, since both fill the same
            // instance.
            Assert.Equal("tr-inv", service.transactionid);
            DataSet details;
            Assert.Equal(0, service.getservicedetails("SVC-INVOKE", out details));
            Assert.Equal("Invoke", details.Tables[0].Rows[0]["service_name"]);

            // invoke is given configxml, the assembly name, the file id and the transaction id.
            // start receives these in another order, with the service id taken from the loaded
            // row, and db is the same ServiceDb the service holds.
            Assert.Equal(-1, service.invoke(service.configxml, service.assemblyname, "file-inv", "tr-inv"));
            Assert.Equal(new[] { "tr-inv", "file-inv", "SVC-INVOKE", "<settings/>" }, InvokedService.Started);
            Assert.Same(db, InvokedService.StartedDb);
        }

        [Fact]
        public void FileDataIsWrittenOncePerKeyAndContentGoesInThroughAParameter()
        {
            var data = new artworkfiledata { db = Db() };
            Assert.Equal(0, data.addfiledata("tr-fd", "file-fd", "SVC", "{\"name\":\"it's\"}", "content-fd"));
            // A second add with the same transaction, file and service returns 0 but leaves the
            // first row and its JSON in place.
            Assert.Equal(0, data.addfiledata("tr-fd", "file-fd", "SVC", "{}", "other"));
            Assert.Equal(1, store.Count("from artwork_filedata where transaction_id = 'tr-fd'"));

            data.load("tr-fd", "file-fd", "SVC");
            Assert.Equal("{\"name\":\"it's\"}", data.jsondata);
            Assert.Equal("content-fd", data.contentid);

            // The bytes 0, 39 and 63 are NUL, an apostrophe and a question mark, characters that
            // would break literal SQL text; they round-trip only because the content goes in as a
            // parameter.
            Assert.Equal(0, data.addfilecontent("content-fd", 3, new byte[] { 0, 39, 63 }, ".bin", "data.bin", "guid-fd"));
            Assert.Equal(new byte[] { 0, 39, 63 }, (byte[])store.Scalar("select content from artwork_filedatacontent where rowguid = 'guid-fd' and contentlength = 3"));
        }

        [Fact]
        public void UniqueNumbersHaveTheAskedLengthAndTakeTheCallersDatabaseSequence()
        {
            var numbers = new uniquenumber();
            // Without arguments the number is 21 characters long; getuniquenumber pads to 30
            // characters after the "001" prefix.
            Assert.Equal(21, numbers.GetUniqueNumber().Length);
            Assert.Equal(5, numbers.GetUniqueNumber(5).Length);
            string id = artworkconstants.getuniquenumber("001");
            Assert.Equal(30, id.Length);
            Assert.StartsWith("001", id);

            // nextval takes one value itself, so the helper's own draw should be that value + 1,
            // shown in base 36 after leading zeros. This holds only if nothing else draws from the
            // sequence in between.
            long next = (long)store.Scalar("select nextval('portal_sequence')") + 1;
            string fromdb = numbers.GetUniqueNumber(30, Db());
            Assert.Equal(30, fromdb.Length);
            Assert.Matches("^0+" + numbers.convert(next, 0), fromdb);

            // Within the caller's transaction, only its connection sees this sequence.
            ServiceDb db = Db();
            db.BeginTran();
            // Inside the transaction the function returns 46655, which is 36^3 − 1 and converts to
            // ZZZ; the rollback restores the real function for every other connection.
            db.Execute("create or replace function portal_getsequenceno() returns bigint language sql as 'select 46655'");
            fromdb = numbers.GetUniqueNumber(30, db);
            db.RollBackTran();
            Assert.Matches("^0+ZZZ", fromdb);
        }

        [Fact]
        public void ConvertGivesPaddedBase36()
        {
            var numbers = new uniquenumber();
            // 1000 = 27 × 36 + 28, and digits past 9 run A = 10 onward, so R and S, padded with
            // zeros to six characters.
            Assert.Equal("0000RS", numbers.convert(1000, 6));
            // A width of 2 doesn't cut the three digits of 46655; 0 still converts to "0", not an
            // empty string.
            Assert.Equal("ZZZ", numbers.convert(46655, 2));
            Assert.Equal("0", numbers.convert(0, 0));
        }

        [Fact]
        public void EachLogWriterLeavesItsEntryInItsFile()
        {
            string folder = Path.GetDirectoryName(typeof(Log).Assembly.Location);
            // Each writer names its daily file month-day-year.log. The expected paths below are
            // built with the same separators each writer is expected to use, backslashes included,
            // so a change to any writer's path breaks its assertion.
            string day = DateTime.Now.Month + "-" + DateTime.Now.Day + "-" + DateTime.Now.Year + ".log";

            Log.Writelog("writelog entry");
            Log.logmessage("logmessage entry");
            Log.logerror(new Exception("logerror entry"), "select 1");
            Log.LogMessage("LogMessage entry");
            Log.LogError(new Exception("LogError entry"), "select 2");

            Assert.Contains("writelog entry", File.ReadAllText(day));
            Assert.Contains("logmessage entry", File.ReadAllText(folder + "\\log\\\\" + day));
            Assert.Contains("Error Message\t\t==logerror entry", File.ReadAllText(folder + "\\log\\" + day));
            Assert.Contains("LogMessage entry", File.ReadAllText(folder + "\\logs\\\\" + day));
            Assert.Contains("SQL Statement\t\t\t==select 2", File.ReadAllText(folder + "\\logs\\" + day));
        }

        [Fact]
        public void ATransactionCoversExecuteAndGetDataSet()
        {
            ServiceDb db = Db();
            db.BeginTran();
            Assert.Equal(0, db.Execute("insert into artwork_transaction values ('tr-rollback', 'v', 't')"));
            DataSet rows;
            // Inside the transaction, GetDataSet sees the uncommitted insert; after the rollback
            // the count reads "0".
            Assert.Equal(0, db.GetDataSet("select transaction_id from artwork_transaction where transaction_id = 'tr-rollback'", out rows));
            Assert.Single(rows.Tables[0].Rows);
            db.RollBackTran();
            string count;
            Assert.Equal(0, db.GetSingleValue("select count(*) from artwork_transaction where transaction_id = 'tr-rollback'", 0, out count));
            Assert.Equal("0", count);

            db.BeginTran();
            Assert.Equal(0, db.Execute("insert into artwork_transaction values ('tr-commit', 'v', 't')"));
            db.CommitTran();
            Assert.Equal(1, store.Count("from artwork_transaction where transaction_id = 'tr-commit'"));

            db.BeginTran();
            db.Execute("insert into artwork_transaction values ('tr-closed', 'v', 't')");
            // Close returns 0 with the transaction still open, and the insert isn't kept.
            Assert.Equal(0, db.Close());
            Assert.Equal(0, store.Count("from artwork_transaction where transaction_id = 'tr-closed'"));
        }
    }
}
