using System.Runtime.Serialization;

namespace Obvovia.Phone.Google.Drive
{
    /// <summary>
    /// A Drive v2 file resource (a folder is a file with the folder mime type). Only the members
    /// the app reads or sends; members left at their default are not written, so a request body
    /// carries only what was set.
    /// </summary>
    [DataContract]
    public class File
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "title", EmitDefaultValue = false)]
        public string Title { get; set; }

        [DataMember(Name = "mimeType", EmitDefaultValue = false)]
        public string MimeType { get; set; }

        /// <summary>
        /// The folders that hold the item; on update, the new set of folders (a move).
        /// </summary>
        [DataMember(Name = "parents", EmitDefaultValue = false)]
        public Parent[] Parents { get; set; }

        [DataMember(Name = "thumbnailLink", EmitDefaultValue = false)]
        public string ThumbnailLink { get; set; }

        [DataMember(Name = "webContentLink", EmitDefaultValue = false)]
        public string WebContentLink { get; set; }

        [DataMember(Name = "alternateLink", EmitDefaultValue = false)]
        public string AlternateLink { get; set; }

        /// <summary>
        /// Fetched with the bearer token (GoogleDriveClient.DownloadFileAsync).
        /// </summary>
        [DataMember(Name = "downloadUrl", EmitDefaultValue = false)]
        public string DownloadUrl { get; set; }

        [DataMember(Name = "fileExtension", EmitDefaultValue = false)]
        public string FileExtension { get; set; }

        [DataMember(Name = "shared", EmitDefaultValue = false)]
        public bool Shared { get; set; }

        /// <summary>
        /// Null for anything but an image.
        /// </summary>
        [DataMember(Name = "imageMediaMetadata", EmitDefaultValue = false)]
        public ImageMediaMetadata ImageMediaMetadata { get; set; }
    }

    /// <summary>
    /// The size of an image file, in pixels.
    /// </summary>
    [DataContract]
    public class ImageMediaMetadata
    {
        [DataMember(Name = "width", EmitDefaultValue = false)]
        public int Width { get; set; }

        [DataMember(Name = "height", EmitDefaultValue = false)]
        public int Height { get; set; }
    }
}
