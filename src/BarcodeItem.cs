namespace GALREVAN.QRService.Models
{
    /// <summary>
    /// One element of a label: Type is "Barcode", "Title", "Text" (Index 2 or 3) or "Line";
    /// Config holds its options, such as fontSize, fontColor, textAlign or barcodeType.
    /// </summary>
    public class BarcodeItem
    {
        public string Type { get; set; }
        public string Value { get; set; }
        public int Index { get; set; }
        public Dictionary<string, object> Config { get; set; } = new Dictionary<string, object>();
    }
}
