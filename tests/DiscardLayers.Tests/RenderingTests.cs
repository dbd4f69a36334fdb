/*
 * Checks how Program.calcOptimalDPI picks a resolution from a page's size, and how
 * overprintthumbnail saves every page as a PNG and makes a thumbnail from page one. Test PDFs come
 * from StoreFixture.Pdf. Saved writes the bytes to a temporary file because calcOptimalDPI takes a
 * path.
 */
using System.IO;
using Xunit;

namespace DiscardLayers.Tests
{
    /// <summary>The render DPI and the page images, through the imaging stand-in.</summary>
    [Collection("store")]
    public class RenderingTests
    {
        readonly StoreFixture store;

        public RenderingTests(StoreFixture store) { this.store = store; }

        static string Saved(byte[] pdf)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, pdf);
            return path;
        }

        [Fact]
        public void TheDpiFollowsThePageArea()
        {
            float dpi;
            Assert.Equal(0, Program.calcOptimalDPI(Saved(StoreFixture.Pdf((612, 792))), out dpi));
            // 612 × 792 points gives 720 DPI; the smaller 288 × 432 page gets twice that, and
            // bytes that aren't a PDF return -1.
            Assert.Equal(720, dpi);
            Assert.Equal(0, Program.calcOptimalDPI(Saved(StoreFixture.Pdf((288, 432))), out dpi));
            Assert.Equal(1440, dpi);
            Assert.Equal(-1, Program.calcOptimalDPI(Saved(new byte[] { 1, 2, 3 }), out dpi));
        }

        [Theory]
        [InlineData("portrait1", 1000, 1414, 120, 170)]
        [InlineData("landscape1", 1414, 1000, 150, 106)]
        public void EveryPageIsSavedAtTheServiceResolutionAndPageOneBecomesTheThumbnail(string version, int width, int height, int thumbWidth, int thumbHeight)
        {
            byte[] pdf = StoreFixture.Pdf((width, height), (200, 200));
            store.AddVersion(version, pdf, null);
            var db = store.OpenStore();
            var user = store.User(db);
            string folder = Directory.CreateTempSubdirectory().FullName;

            // The PNGs are expected beside the Convert.pdf path, named {version}_convert_{n}.png.
            Program.overprintthumbnail("tr-" + version, "tok-" + version, pdf, "", version, ref db, ref user, folder + "/Convert.pdf");

            // The settings' resolution of 72 renders 1000 points as 1000 pixels; page 2, of 200
            // points, comes out 200 pixels high.
            Assert.Equal(width, StoreFixture.Png(File.ReadAllBytes(folder + "/" + version + "_convert_1.png")).Width);
            Assert.Equal(200, StoreFixture.Png(File.ReadAllBytes(folder + "/" + version + "_convert_2.png")).Height);
            var thumbnail = StoreFixture.Png((byte[])store.Scalar("select content from kb_content where rowguid = 'thumb-' || $1", version));
            // The thumbnail keeps the page's aspect ratio: 120 × 1414 / 1000 ≈ 169.7 gives 170,
            // and 150 × 1000 / 1414 ≈ 106.1 gives 106.
            Assert.Equal((thumbWidth, thumbHeight), (thumbnail.Width, thumbnail.Height));
        }
    }
}
