using System.Web;
using System.Data.OleDb;
using Karomi.Util;


namespace DiscardLayers
{
    // Artwork doc type
    public class ArtworkDocType
    {
        /// <summary>
        /// Kinds of output files the artwork services write.
        /// </summary>
        public const string BOUNDINGBOX_FILE = "boundingbox";
        public const string BARCODE_FILE = "barcode";
        public const string COLORS_FILE = "colors";
        public const string EMBEDDEDIMAGE_FILE = "embeddedimage";
        public const string FONTS_FILE = "fonts";
        public const string LAYERS_FILE = "layers";
        public const string PNG_FILE = "pngfile";
        public const string XMPDATA_FILE = "xmpdata";

        //a4 or a3 png file with color info
        public const string PNGCOLOR = "pngcolor";
        //a4 or a3 png file with layer info
        public const string PNGLAYER = "pnglayer";
        // a3 plain file with discardlayer applied
        public const string DISCARDLAYER = "discardlayer";
        //temp for discard layer pdf path
        public const string ILLUSTRATORTOPDF = "illustratortopdf";
    }

}
