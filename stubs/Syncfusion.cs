// Stand-in for Syncfusion's PDF library (Syncfusion.Pdf, Syncfusion.Pdf.Graphics and
// Syncfusion.Drawing), which no registry here serves: only the members that BarcodeService
// calls. Each page keeps what is drawn on it, and Save writes the whole document through
// SkiaSharp's PDF backend. Coordinates are points from the page's top-left corner.
using System.Runtime.CompilerServices;
using SkiaSharp;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Drawing
{
    public record struct SizeF(float Width, float Height);

    public record struct PointF(float X, float Y);

    public record struct RectangleF(float X, float Y, float Width, float Height)
    {
        public float Bottom => Y + Height;
    }

    public record struct Color(byte R, byte G, byte B)
    {
        public static Color Black => new(0, 0, 0);
        public static Color Red => new(255, 0, 0);
    }
}

namespace Syncfusion.Pdf
{
    public static class PdfPageSize
    {
        public static readonly SizeF A4 = new(595, 842);
    }

    public class PdfPageSettings
    {
        public SizeF Size { get; set; } = PdfPageSize.A4;
    }

    public class PdfPage
    {
        internal PdfPage(SizeF size)
        {
            Size = size;
        }

        internal SizeF Size { get; }
        public PdfGraphics Graphics { get; } = new();
    }

    public class PdfPageCollection
    {
        private readonly PdfPageSettings _settings;
        internal readonly List<PdfPage> Items = new();

        internal PdfPageCollection(PdfPageSettings settings)
        {
            _settings = settings;
        }

        /// <summary>Adds a page of the document's page size at this moment.</summary>
        public PdfPage Add()
        {
            var page = new PdfPage(_settings.Size);
            Items.Add(page);
            return page;
        }
    }

    public class PdfDocument
    {
        public PdfDocument()
        {
            Pages = new PdfPageCollection(PageSettings);
        }

        public PdfPageSettings PageSettings { get; } = new();
        public PdfPageCollection Pages { get; }

        /// <summary>Writes the whole document as it stands at the stream's position.</summary>
        public void Save(Stream stream)
        {
            using var pdf = SKDocument.CreatePdf(stream);
            foreach (var page in Pages.Items)
            {
                page.Graphics.Paint(pdf.BeginPage(page.Size.Width, page.Size.Height));
                pdf.EndPage();
            }
            pdf.Close();
        }

        /// <summary>Nothing stays open between saves, so closing leaves the saved stream as it is.</summary>
        public void Close(bool completely)
        {
        }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontStyle
    {
        Regular,
        Bold
    }

    public class PdfStringFormat
    {
    }

    public class PdfBrush
    {
        public PdfBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new(Color.Black);
        public static PdfBrush Red { get; } = new(Color.Red);
    }

    public class PdfPen
    {
        public PdfPen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; }
        public float Width { get; }
    }

    public abstract class PdfFont
    {
        internal SKFont Font { get; init; }

        /// <summary>The width of text in this font, and the height of its line.</summary>
        public SizeF MeasureString(string text, PdfStringFormat format) => new(Font.MeasureText(text), Font.Spacing);
    }

    public class PdfTrueTypeFont : PdfFont
    {
        // Fonts built from one stream share the typeface read from it once.
        private static readonly ConditionalWeakTable<Stream, SKTypeface> Typefaces = new();

        /// <summary>A font read from the start of a TrueType font stream.</summary>
        public PdfTrueTypeFont(Stream fontStream, float size, PdfFontStyle style)
        {
            var typeface = Typefaces.GetValue(fontStream, stream =>
            {
                stream.Position = 0;
                return SKTypeface.FromData(SKData.Create(stream));
            });
            Font = new SKFont(typeface, size) { Embolden = style == PdfFontStyle.Bold };
        }
    }

    public class PdfBitmap
    {
        public PdfBitmap(Stream stream)
        {
            Image = SKImage.FromEncodedData(stream);
        }

        internal SKImage Image { get; }
    }

    public class PdfGraphics
    {
        private readonly List<Action<SKCanvas>> _drawn = new();

        /// <summary>Draws text whose top-left corner is at point.</summary>
        public void DrawString(string text, PdfFont font, PdfBrush brush, PointF point)
            => _drawn.Add(canvas => canvas.DrawText(text, point.X, point.Y - font.Font.Metrics.Ascent, SKTextAlign.Left, font.Font, Paint(brush.Color, 0)));

        public void DrawImage(PdfBitmap image, float x, float y, float width, float height)
            => _drawn.Add(canvas => canvas.DrawImage(image.Image, SKRect.Create(x, y, width, height), SKSamplingOptions.Default));

        public void DrawLine(PdfPen pen, float x1, float y1, float x2, float y2)
            => _drawn.Add(canvas => canvas.DrawLine(x1, y1, x2, y2, Paint(pen.Color, pen.Width)));

        internal void Paint(SKCanvas canvas) => _drawn.ForEach(draw => draw(canvas));

        private static SKPaint Paint(Color color, float width)
            => new() { Color = new SKColor(color.R, color.G, color.B), StrokeWidth = width, IsAntialias = true };
    }
}
