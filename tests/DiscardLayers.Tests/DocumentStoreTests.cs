/*
 * Calls two of Program's store helpers directly. GetOriginalFileContent writes a version's PDF to
 * a folder by way of the content web service the fixture starts. AddPNGContent files PNG bytes as
 * new versions in a _pngfile folder under the version's own folder. Versions are seeded with a
 * null status, so no status row takes part.
 */
using System.IO;
using Xunit;

namespace DiscardLayers.Tests
{
    /// <summary>The document store as Program reads and writes it, content service included.</summary>
    [Collection("store")]
    public class DocumentStoreTests
    {
        readonly StoreFixture store;

        public DocumentStoreTests(StoreFixture store) { this.store = store; }

        [Fact]
        public void TheOriginalIsDownloadedFromTheContentService()
        {
            byte[] pdf = StoreFixture.Pdf((300, 300));
            store.AddVersion("original1", pdf, null);
            // The folder ends in a slash because the download is expected at folder + version +
            // ".pdf".
            string folder = Directory.CreateTempSubdirectory().FullName + "/";

            Program.GetOriginalFileContent("original1", store.OpenStore(), folder);

            Assert.Equal(pdf, File.ReadAllBytes(folder + "original1.pdf"));
        }

        [Fact]
        public void PngContentGoesIntoOnePngFolderAndUnknownVersionsAreRefused()
        {
            store.AddVersion("png1", StoreFixture.Pdf((300, 300)), null);
            var db = store.OpenStore();
            var user = store.User(db);
            string first, second;

            // Both adds to png1 return 0; the second reuses the _pngfile folder made by the first,
            // as the count of one further down shows.
            Assert.Equal(0, Program.AddPNGContent("png1", "_pngfile", "", new byte[] { 1, 2 }, ref db, ref user, out first, "a.png"));
            Assert.Equal(0, Program.AddPNGContent("png1", "_pngfile", "", new byte[] { 3 }, ref db, ref user, out second, "b.png"));
            // A version with no kb_version row is refused with -1.
            Assert.Equal(-1, Program.AddPNGContent("no-such-version", "_pngfile", "", new byte[] { 4 }, ref db, ref user, out _, "c.png"));

            Assert.Equal(1, store.Count("from kb_folder where vpath = '/artwork-png1/_pngfile'"));
            // The out id is the new PNG version, whose content is the bytes passed for it.
            Assert.Equal(new byte[] { 3 }, (byte[])store.Scalar("select c.content from kb_version v join kb_content c on c.rowguid = v.contentguid where v.versionid = $1", second));
            // The new version's metadata gives its file type as pngfile, where the seeded PDF
            // version's gives artwork.
            Assert.Equal("pngfile", store.Scalar("select (xpath('/model/instance/smtag_file_type/text()', metadataxml::xml))[1]::text from kb_version where versionid = $1", first));
        }
    }
}
