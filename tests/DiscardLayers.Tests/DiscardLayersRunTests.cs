/*
 * Runs Program.Main as a user would start it, captures what it prints, and checks the rows and
 * files it leaves in the store. The tests cover the usage message, a licensed run and its rerun, a
 * row already at the done status, an unknown version, and a run without the engine licence. The
 * engine's Licensed flag is static, so each test sets it inside try/finally to keep it from
 * carrying over into later tests.
 */
using System;
using System.IO;
using CallasSoftware.PDFEngine;
using Xunit;

namespace DiscardLayers.Tests
{
    /// <summary>The program from Main, as its user starts it.</summary>
    [Collection("store")]
    public class DiscardLayersRunTests
    {
        readonly StoreFixture store;

        public DiscardLayersRunTests(StoreFixture store) { this.store = store; }

        /// <summary>
        /// Swaps Console.Out for a StringWriter and restores it in finally, so a Main that throws
        /// still leaves later tests writing to the real console; returns everything Main printed.
        /// </summary>
        static string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { Program.Main(args); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        [Fact]
        public void WithoutAVersionIdOnlyTheUsageIsPrinted()
        {
            Assert.Contains("Usage: DiscardLayers <FileversionId", Run());
        }

        [Fact]
        public void ALicensedRunFlattensRendersEveryPageAndFinishesTheStatusRow()
        {
            byte[] pdf = StoreFixture.Pdf((612, 792), (612, 792));
            store.AddVersion("run1", pdf, 1);

            // Licensed is reset in finally so that later tests start unlicensed even if Main
            // throws.
            CLib.Licensed = true;
            try { Run("run1"); }
            finally { CLib.Licensed = false; }

            // The row is seeded at status 1, and a finished run leaves it at 3, the status the
            // done test below treats as processed.
            Assert.Equal(3, store.Scalar("select service_status from artwork_servicestatus where transaction_id = 'tr-run1'"));
            Assert.Equal(1, store.Count("from artwork_discardlayers where transaction_id = 'tr-run1' and filetoken_id = 'tok-run1'"));
            // The original PDF bytes are kept unchanged as hidden content of type _pdf.
            Assert.Equal(pdf, (byte[])store.Scalar("select content from kb_hiddencontent where versionid = 'run1' and contenttype = '_pdf'"));
            // Two pages give two PNG versions and two comparison rows at status 2.
            Assert.Equal(2, store.Count("from artwork_pngfile p join kb_version v on v.versionid = p.pngfile_versionid where p.file_versionid = 'run1'"));
            Assert.Equal(2, store.Count("from artwork_comparestatus where file_versionid = 'run1' and status = 2"));
            Assert.Equal(1, store.Count("from kb_folder where vpath = '/artwork-run1/_pngfile'"));
            byte[] page2 = (byte[])store.Scalar("select c.content from kb_file f join kb_version v on v.fileid = f.fileid join kb_content c on c.rowguid = v.contentguid where f.title = 'run1_convert_2.png'");
            // The service settings set resolution 72, so one point becomes one pixel: the
            // 612-point-wide page is rendered 612 pixels wide.
            Assert.Equal(612, StoreFixture.Png(page2).Width);
            Assert.NotNull(StoreFixture.Png((byte[])store.Scalar("select content from kb_content where rowguid = 'thumb-run1'")));

            // A rerun keeps the pages' artwork_pngfile rows and queues comparisons of those rows.
            store.Sql("delete from artwork_discardlayers where transaction_id = 'tr-run1'; update artwork_servicestatus set service_status = 1 where transaction_id = 'tr-run1'");
            // With the status back at 1 and its discard-layers row removed, Main processes the
            // version a second time.
            CLib.Licensed = true;
            try { Run("run1"); }
            finally { CLib.Licensed = false; }
            // The rerun still leaves two page rows, not four, but the comparison rows double from
            // 2 to 4.
            Assert.Equal(2, store.Count("from artwork_pngfile where file_versionid = 'run1'"));
            Assert.Equal(4, store.Count("from artwork_comparestatus c join artwork_pngfile p on p.pngid = c.pngid where c.file_versionid = 'run1'"));
        }

        [Fact]
        public void ADoneRowOnlyPrintsAndAnUnknownVersionProcessesNothing()
        {
            // Seeded at status 3, the version is only reported, and no discard-layers row is
            // written.
            store.AddVersion("done1", StoreFixture.Pdf((612, 792)), 3);

            string output = Run("done1");
            Assert.Contains("*** File has been Processed Or Done...!", output);
            Assert.Equal(0, store.Count("from artwork_discardlayers where transaction_id = 'tr-done1'"));

            // An unknown version matches no row, so no "*** File" line is printed, yet Main still
            // prints its closing Done line.
            output = Run("no-such-version");
            Assert.DoesNotContain("*** File", output);
            Assert.Contains("Done...!", output);
        }

        [Fact]
        public void WithoutTheEngineLicenceNothingIsRenderedAndTheRowStaysOpen()
        {
            // A licensed run of another version first, in the same work folders (testhost.dll.config).
            store.AddVersion("licensed-before1", StoreFixture.Pdf((612, 792), (612, 792)), 1);
            store.AddVersion("unlicensed1", StoreFixture.Pdf((612, 792)), 1);
            // Because the two runs share work folders, the later check for *Convert.pdf files
            // covers what both runs left behind.
            CLib.Licensed = true;
            try { Run("licensed-before1"); }
            finally { CLib.Licensed = false; }

            Run("unlicensed1");

            // Without the licence the discard-layers row is still written. No pages or hidden
            // content are stored, the thumbnail content stays null, and the status stays at 1.
            Assert.Equal(1, store.Count("from artwork_discardlayers where transaction_id = 'tr-unlicensed1'"));
            Assert.Equal(0, store.Count("from artwork_pngfile where file_versionid = 'unlicensed1'"));
            Assert.Equal(0, store.Count("from kb_hiddencontent where versionid = 'unlicensed1'"));
            Assert.Equal(DBNull.Value, store.Scalar("select content from kb_content where rowguid = 'thumb-unlicensed1'"));
            Assert.Empty(Directory.GetFiles("/tmp/discardlayers-tests", "*Convert.pdf", SearchOption.AllDirectories));
            Assert.Equal(1, store.Scalar("select service_status from artwork_servicestatus where transaction_id = 'tr-unlicensed1'"));
        }
    }
}
