namespace GALREVAN.QRService.Models
{
    /// <summary>Filters, paging and sort of a QR lot listing.</summary>
    public class QrLotQueryModel
    {
        public int? PageSize { get; set; }
        public int? CurrentPage { get; set; }
        public bool? IsPublish { get; set; }
        public List<string> ListTextSearch { get; set; }
        public string FullTextSearch { get; set; }
        public string Sort { get; set; }
    }
}
