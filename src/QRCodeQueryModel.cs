namespace GALREVAN.QRService.Models
{
    /// <summary>
    /// Filters, paging and sort of a QR code listing. Empty filters select every code of the
    /// application.
    /// </summary>
    public class QRCodeQueryModel
    {
        public int? PageSize { get; set; }
        public int? CurrentPage { get; set; }
        public bool? IsActive { get; set; }
        public List<string> ListCodes { get; set; } = new List<string>();
        public List<string> ListTextSearch { get; set; }
        public List<string> RelatedObject { get; set; }
        public string FullTextSearch { get; set; }
        public string Sort { get; set; }
    }
}
