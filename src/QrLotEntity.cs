/*
 * Maps one stored QR lot row for EF Core: its code and name, the stamp count and first serial, an
 * optional enterprise id, publish and active flags, and audit fields. MetadataContentObjs reads
 * and writes the MetadataContent JSON text through System.Text.Json.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace GALREVAN.QRService.Entities
{
    /// <summary>
    /// A lot of QR stamps of an application. MetadataContent is the stored JSON text that
    /// searches read; MetadataContentObjs is its object view.
    /// </summary>
    public class QrLotEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int NumberOfStamp { get; set; }
        public long SerialBegin { get; set; }
        public Guid? EnterpriseId { get; set; }
        public bool IsPublish { get; set; }
        public string MetadataContent { get; set; }
        public string MetaContentType { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        public Guid LastModifiedByUserId { get; set; }

        [NotMapped]
        public object MetadataContentObjs
        {
            // Each get deserializes again, to a JsonElement; changes to it are not stored until a
            // new value is set.
            get => MetadataContent == null ? null : JsonSerializer.Deserialize<object>(MetadataContent);
            // Null clears the column; any other value is stored as its JSON text.
            set => MetadataContent = value == null ? null : JsonSerializer.Serialize(value);
        }
    }
}
