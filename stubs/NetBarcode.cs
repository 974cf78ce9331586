// Stand-in for the NetBarcode library, which no registry here serves: only the members that
// BarcodeService calls. ZXing.Net encodes the bars and SkiaSharp writes the PNG.
using SkiaSharp;
using ZXing;
using ZXing.Common;

namespace NetBarcode
{
    public enum Type
    {
        Code128B,
        EAN13
    }

    public class Barcode
    {
        private readonly BarcodeWriterPixelData _writer;
        private readonly string _data;

        /// <summary>
        /// A barcode of data at width x height pixels. Its one caller passes showLabel false, so
        /// this stand-in draws the bars alone.
        /// </summary>
        public Barcode(string data, Type type, bool showLabel, int width, int height)
        {
            _data = data;
            _writer = new BarcodeWriterPixelData
            {
                Format = type == Type.EAN13 ? BarcodeFormat.EAN_13 : BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = width, Height = height, Margin = 0, PureBarcode = true }
            };
            if (type == Type.Code128B)
            {
                _writer.Options.Hints[EncodeHintType.FORCE_CODE_SET] = "B";
            }
        }

        /// <summary>Returns the barcode as a PNG image.</summary>
        public byte[] GetByteArray()
        {
            var pixels = _writer.Write(_data);
            using var image = SKImage.FromPixelCopy(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888), pixels.Pixels);
            return image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }
    }
}
