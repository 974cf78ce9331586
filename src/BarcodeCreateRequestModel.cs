namespace GALREVAN.QRService.Models
{
    /// <summary>One label of a barcode sheet, made of its items.</summary>
    public class BarcodeCreateRequestModel
    {
        public List<BarcodeItem> BarcodeItems { get; set; } = new List<BarcodeItem>();
    }
}
