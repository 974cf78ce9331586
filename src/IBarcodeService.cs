/*
 * Declares the contract for building a multi-label barcode PDF as a memory stream.
 */
using GALREVAN.QRService.Models;
using Syncfusion.Pdf;

namespace GALREVAN.QRService.Business
{
    public interface IBarcodeService
    {
        Task<MemoryStream> CreateMultipleBarcode(List<BarcodeCreateRequestModel> models, int? itemOnRow, string folderPathFont);

    }
}
