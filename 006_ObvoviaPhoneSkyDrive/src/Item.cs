/*
 * Maps a folder or file entry to and from JSON. SkyDriveClient reads API responses into it and
 * also serializes an Item holding only Name and Description as the body for create and update
 * requests. The EmitDefaultValue settings decide which keys that body leaves out.
 */
namespace Obvovia.Phone.SkyDrive
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Contains information about a folder or a file on SkyDrive.
    /// </summary>
    [DataContract]
    public class Item
    {
        /// <summary>
        /// A null id is left out of written JSON, so bodies built by GetDirectoryJson carry no id
        /// key.
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false, Order = 0)]
        public string Id { get; set; }            // Becomes "id"

        /// <summary>
        /// Name and Description keep the default EmitDefaultValue, so both are written even when
        /// null, as JSON null.
        /// </summary>
        [DataMember(Name = "name", Order = 1)]
        public string Name { get; set; }

        [DataMember(Name = "description", Order = 2)]
        public string Description { get; set; }

        /// <summary>
        /// Int members marked EmitDefaultValue false are dropped when zero, so a fresh Item writes
        /// no width, height or count.
        /// </summary>
        [DataMember(Name = "width", EmitDefaultValue = false)]
        public int Width { get; set; }

        [DataMember(Name = "height", EmitDefaultValue = false)]
        public int Height { get; set; }

        [DataMember(Name = "upload_location", EmitDefaultValue = false)]
        public string UploadLocation { get; set; }

        [DataMember(Name = "count", EmitDefaultValue = false)]
        public int Count { get; set; }

        [DataMember(Name = "parent_id", EmitDefaultValue = false)]
        public string ParentId { get; set; }

        [DataMember(Name = "link", EmitDefaultValue = false)]
        public string Link { get; set; }

        [DataMember(Name = "picture", EmitDefaultValue = false)]
        public string Picture { get; set; }

        [DataMember(Name = "source", EmitDefaultValue = false)]
        public string Source { get; set; }

        [DataMember(Name = "type", EmitDefaultValue = false)]
        public string Type { get; set; }

        [DataMember(Name = "shared_with", EmitDefaultValue = false)]
        public ItemAccess SharedWith { get; set; }

        [DataMember(Name = "created_time", EmitDefaultValue = false)]
        public string CreatedTime { get; set; }

        [DataMember(Name = "updated_time", EmitDefaultValue = false)]
        public string UpdatedTime { get; set; }

        [DataMember(Name = "images", EmitDefaultValue = false)]
        public List<Image> Images { get; set; }
    }
}
