// Stand-in for the commercial imaging SDK (Vintasoft.Imaging*): the types and members this project
// calls, handing on to PDFtoImage (PDFium) and SkiaSharp. Pages are rendered at the rendering
// settings' DPI; colour management is kept as settings only, PDFium renders in RGB.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using PDFtoImage;
using SkiaSharp;
using Vintasoft.Imaging.Codecs;
using Vintasoft.Imaging.Codecs.Decoders;
using Vintasoft.Imaging.Codecs.Encoders;

namespace Vintasoft.Imaging.ColorManagement.Icc
{
    public class IccProfile
    {
        public IccProfile(string filename) { Bytes = File.ReadAllBytes(filename); }
        internal byte[] Bytes { get; }
    }
}

namespace Vintasoft.Imaging.ColorManagement
{
    public class ColorManagementDecodeSettings
    {
        public Icc.IccProfile InputCmykProfile { get; set; }
    }
}

namespace Vintasoft.Imaging.Codecs
{
    public class DecodingSettings
    {
        public ColorManagement.ColorManagementDecodeSettings ColorManagement { get; set; }
    }
}

namespace Vintasoft.Imaging.Codecs.Decoders
{
    public class RenderingSettings
    {
        public RenderingSettings(float horizontalResolution, float verticalResolution, InterpolationMode interpolationMode, SmoothingMode smoothingMode)
        {
            Resolution = new SizeF(horizontalResolution, verticalResolution);
        }

        internal SizeF Resolution { get; }
    }
}

namespace Vintasoft.Imaging.Codecs.Encoders
{
    public class PngEncoder { }
}

namespace Vintasoft.Imaging
{
    public class PageImage : IDisposable
    {
        SKBitmap bitmap;

        internal PageImage(SKBitmap bitmap) { this.bitmap = bitmap; }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;
        public DecodingSettings DecodingSettings { get; set; }

        public void Resize(int width, int height)
        {
            SKBitmap resized = bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKCubicResampler.Mitchell));
            bitmap.Dispose();
            bitmap = resized;
        }

        public void Save(string filename, PngEncoder encoder)
        {
            using (SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
            using (FileStream file = File.Create(filename))
                png.SaveTo(file);
        }

        public void Dispose() { bitmap.Dispose(); }
    }

    public class ImageCollection : IDisposable
    {
        readonly List<PageImage> images = new List<PageImage>();
        RenderingSettings rendering = new RenderingSettings(96, 96, InterpolationMode.Default, SmoothingMode.Default);

        public int Count => images.Count;
        public PageImage this[int index] => images[index];

        public void SetRenderingSettings(RenderingSettings settings) { rendering = settings; }

        /// <summary>Adds one image for each page of the PDF in the stream.</summary>
        public void Add(Stream stream)
        {
            var options = new RenderOptions(Dpi: (int)rendering.Resolution.Width);
            images.AddRange(Conversion.ToImages(stream, leaveOpen: true, options: options).Select(page => new PageImage(page)));
        }

        public void Dispose() { images.ForEach(image => image.Dispose()); }
    }
}

namespace Vintasoft.Imaging.Pdf
{
    public enum PdfFormat { Pdf_17 }

    public class PdfPage
    {
        /// <summary>The page size in points.</summary>
        public SizeF Size { get; internal set; }
    }

    public class PdfDocument : IDisposable
    {
        public PdfDocument(Stream stream, PdfFormat format)
        {
            Pages = Conversion.GetPageSizes(stream, leaveOpen: true).Select(size => new PdfPage { Size = size }).ToList();
        }

        public IList<PdfPage> Pages { get; }
        public void ClearCache() { }
        public void Dispose() { }
    }
}
