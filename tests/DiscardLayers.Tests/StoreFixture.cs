/*
 * Builds one environment shared by every class in the "store" collection. It recreates the
 * PostgreSQL database, loads the framework and artwork schemas, and seeds a tenant, its user 001
 * and the discard-layers service row. It then writes serverconfig.xml pointing at a free loopback
 * port and starts the content web service there. Helpers run raw SQL with positional parameters,
 * open the store and user objects the program code takes, and build PDFs and decode PNGs with
 * SkiaSharp. The database is made once per collection, so rows persist between tests, which
 * therefore use distinct version ids.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DiscardLayers;
using Microsoft.AspNetCore.Builder;
using Npgsql;
using SkiaSharp;
using Xunit;

namespace DiscardLayers.Tests
{
    /// <summary>
    /// A fresh database with both schemas, the store's settings in the test folder (the test
    /// App.config's installeddirectory) and the content web service on a free loopback port.
    /// </summary>
    public class StoreFixture : IDisposable
    {
        /// <summary>
        /// The connection string in the form the program classes read; it names the same database
        /// the Npgsql helpers reach.
        /// </summary>
        public const string Connection = "Provider=SQLOLEDB;Data Source=127.0.0.1;Initial Catalog=discardlayers_test;User ID=discardlayers;Password=discardlayers";
        public const string Tenant = "0012I4OZ4Z8GY31JY12PFTZ4";
        /// <summary>
        /// Ends at "Database=" so callers append the name: postgres for the admin connection,
        /// discardlayers_test otherwise.
        /// </summary>
        const string Npgsql = "Host=127.0.0.1;Username=discardlayers;Password=discardlayers;Database=";
        readonly WebApplication contentService;

        public StoreFixture()
        {
            using (var admin = new NpgsqlConnection(Npgsql + "postgres"))
            {
                admin.Open();
                // The force option drops the database even while other connections are still open
                // on it.
                new NpgsqlCommand("drop database if exists discardlayers_test with (force)", admin).ExecuteNonQuery();
                new NpgsqlCommand("create database discardlayers_test", admin).ExecuteNonQuery();
            }
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "src", "artwork_schema.sql"))) root = Path.GetDirectoryName(root);
            // Both schema files are joined and run as one command, the framework schema first.
            Sql(File.ReadAllText(Path.Combine(root, "stubs", "framework_schema.sql")) + File.ReadAllText(Path.Combine(root, "src", "artwork_schema.sql")));
            // The service settings set resolution 72, under which one PDF point renders as one
            // pixel in the tests.
            Sql("insert into tenant_master values ('" + Tenant + "', 'tenant', 1); insert into portal_user values ('001', '" + Tenant + "', 'user');" +
                "insert into artwork_services values ('000ARTSERVICEDISCARDLAYER', 'Discard layers', '', '<settings><resolution>72</resolution><licence>" +
                "<user>u</user><server>s</server><imagingcode>-</imagingcode><pdfreadercode>-</pdfreadercode><pdfwritercode>-</pdfwritercode></licence></settings>', 0, 1)");

            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // content service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Written to the working folder, which is the "." passed to DmsServiceHost.Start and
            // to the store in OpenStore.
            File.WriteAllText("serverconfig.xml", "<serverconfig><connectionstring>" + Connection + "</connectionstring><dbtype>mssql</dbtype>" +
                "<dmsserviceurl>http://127.0.0.1:" + port + "/dmsservice.asmx</dmsserviceurl><tenantdbid>00000000000000000001</tenantdbid></serverconfig>");
            contentService = DmsService.DmsServiceHost.Start(".");
        }

        /// <summary>
        /// Only the web service is stopped; the database stays until the next run drops it.
        /// </summary>
        public void Dispose() { contentService.StopAsync().Wait(); }

        /// <summary>
        /// Each call opens its own connection; values are added in order, so they bind to $1, $2
        /// and so on.
        /// </summary>
        public void Sql(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(Npgsql + "discardlayers_test"))
            {
                connection.Open();
                var command = new NpgsqlCommand(sql, connection);
                foreach (object value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
                command.ExecuteNonQuery();
            }
        }

        public object Scalar(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(Npgsql + "discardlayers_test"))
            {
                connection.Open();
                var command = new NpgsqlCommand(sql, connection);
                foreach (object value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Callers pass the text from "from" onward; count(*) comes back as a 64-bit integer, hence
        /// the cast to long.
        /// </summary>
        public long Count(string sql, params object[] values) => (long)Scalar("select count(*) " + sql, values);

        /// <summary>
        /// Opens the store with its own session connection and db type, then loads the fixture
        /// tenant.
        /// </summary>
        public Fendetec.Util.karomidb OpenStore()
        {
            var db = new Fendetec.Util.karomidb("1112", ".");
            db.open(db.sessionconn, db.dbtype);
            db.loadtenantdetails(Tenant);
            return db;
        }

        /// <summary>
        /// Loads user 001, the user seeded for the fixture tenant.
        /// </summary>
        public Fendetec.Security.user User(Karomi.Util.karomidb db)
        {
            var user = new Fendetec.Security.user { db = db };
            user.loaduser("001");
            return user;
        }

        /// <summary>
        /// A file version in its own folder /artwork-{version} with its PDF content, a thumbnail, a
        /// transaction tr-{version} with token tok-{version}, and, unless status is null, its
        /// discard-layers status row.
        /// </summary>
        public void AddVersion(string version, byte[] pdf, int? status)
        {
            // Every statement is sent with both values, $1 the version and $2 the PDF bytes,
            // though only the content insert uses $2. The thumbnail content starts null, which
            // tests check against afterwards.
            foreach (string statement in new[] {
                "insert into kb_folder values ($1, 'box', null, $1, '/artwork-' || $1, '')",
                "insert into kb_file values ('file-' || $1, $1, $1 || '.pdf', '001', $1)",
                "insert into kb_version values ($1, 'file-' || $1, '<model><instance><smtag_file_type>artwork</smtag_file_type></instance></model>', 'application/pdf', 'pdf-' || $1, '')",
                "insert into kb_content values ('pdf-' || $1, $2, null, 'application/pdf'), ('thumb-' || $1, null, null, 'image/png')",
                "insert into kb_file_thumbnails values ($1, 'thumb-' || $1)",
                "insert into artwork_transaction values ('tr-' || $1, $1, 'tok-' || $1)" })
                Sql(statement, version, pdf);
            // The service id matches the seeded service row, so Main finds this status row for the
            // version.
            if (status != null)
                Sql("insert into artwork_servicestatus (transaction_id, filetoken_id, service_id, service_status, added_date) values ('tr-' || $1, 'tok-' || $1, '000ARTSERVICEDISCARDLAYER', $2, getdate())", version, status.Value);
        }

        /// <summary>A PDF with one page of each size, in points.</summary>
        public static byte[] Pdf(params (float Width, float Height)[] pages)
        {
            // Each page gets a blue rectangle from (10, 10), half the page's size, so no page is
            // blank. The bytes are read after the using block, once the document has been closed.
            var stream = new MemoryStream();
            using (SKDocument document = SKDocument.CreatePdf(stream))
            {
                foreach (var page in pages)
                {
                    SKCanvas canvas = document.BeginPage(page.Width, page.Height);
                    canvas.DrawRect(10, 10, page.Width / 2, page.Height / 2, new SKPaint { Color = SKColors.Blue });
                    document.EndPage();
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// SKBitmap.Decode returns null for bytes it can't decode, which the NotNull check on the
        /// thumbnail relies on.
        /// </summary>
        public static SKBitmap Png(byte[] png) => SKBitmap.Decode(png);
    }

    /// <summary>
    /// xUnit creates one StoreFixture for all classes in this collection and doesn't run their
    /// tests in parallel.
    /// </summary>
    [CollectionDefinition("store")]
    public class StoreCollection : ICollectionFixture<StoreFixture> { }
}
