/*
 * Maps one stored QR code row for EF Core. Each [NotMapped] property is a view over a JSON text
 * column: a get deserializes the text every time, and a set re-serializes the whole value.
 * Searches read the text columns, so only what was assigned through a setter is searchable.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using GALREVAN.Framework.Entities;

namespace GALREVAN.QRService.Entities
{
    /// <summary>
    /// A QR code of an application. MetadataContent, LabelsJson and RelatedObjsJson are the
    /// stored JSON text that searches read; the *Objs properties are their object views.
    /// </summary>
    public class QREntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Content { get; set; }
        public string ImageUrl { get; set; }
        public int Order { get; set; }
        public string MetadataContent { get; set; }
        public string MetaContentType { get; set; }
        public string LabelsJson { get; set; }
        public string RelatedObjsJson { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        public Guid LastModifiedByUserId { get; set; }

        [NotMapped]
        public object MetadataContentObjs
        {
            // Deserializing as object gives a JsonElement rather than the type that was stored, so
            // reading a field needs JsonElement calls.
            get => MetadataContent == null ? null : JsonSerializer.Deserialize<object>(MetadataContent);
            // Null clears the column. The names are kept as written, so new { LotId = id } is
            // stored as {"LotId":"…"} with the id as a string.
            set => MetadataContent = value == null ? null : JsonSerializer.Serialize(value);
        }

        [NotMapped]
        public List<string> LabelsObjs
        {
            get => LabelsJson == null ? null : JsonSerializer.Deserialize<List<string>>(LabelsJson);
            set => LabelsJson = value == null ? null : JsonSerializer.Serialize(value);
        }

        [NotMapped]
        public List<RelatedObj> RelatedObjs
        {
            // Each get builds a new list, so calling Add on it changes nothing stored; assign the
            // changed list back to save it.
            get => RelatedObjsJson == null ? null : JsonSerializer.Deserialize<List<RelatedObj>>(RelatedObjsJson);
            set => RelatedObjsJson = value == null ? null : JsonSerializer.Serialize(value);
        }
    }
}
