// Stand-in for the maker's QR image generator (GALREVAN.Framework.QRCoder), which can't be had
// here. It hands on to the QRCoder package. The default icon's art is missing, so a blank square
// in the middle of a code made at high error correction stands in for it; the code still scans.
namespace GALREVAN.Framework.QRCoder
{
    public interface IQRCodeGeneratorService
    {
        /// <summary>Returns the PNG image of a QR code that holds content.</summary>
        byte[] GenerateUrl(string content, bool isHaveDefaultIcon);
    }

    public class QRCodeGeneratorService : IQRCodeGeneratorService
    {
        public byte[] GenerateUrl(string content, bool isHaveDefaultIcon)
        {
            var data = global::QRCoder.QRCodeGenerator.GenerateQrCode(content,
                isHaveDefaultIcon ? global::QRCoder.QRCodeGenerator.ECCLevel.H : global::QRCoder.QRCodeGenerator.ECCLevel.Q);
            if (isHaveDefaultIcon)
            {
                // The icon's place: the middle fifth of the code, each way, left blank.
                int size = data.ModuleMatrix.Count, from = size * 2 / 5, to = size - from;
                for (int row = from; row < to; row++)
                {
                    for (int col = from; col < to; col++)
                    {
                        data.ModuleMatrix[row][col] = false;
                    }
                }
            }
            return new global::QRCoder.PngByteQRCode(data).GetGraphic(10);
        }
    }
}
