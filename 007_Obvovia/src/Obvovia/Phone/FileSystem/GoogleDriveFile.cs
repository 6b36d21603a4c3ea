/*
 * Converts a Drive File record into the app's file type. It keeps the MIME type as ContentType and
 * turns each non-blank link string into a Uri. The second constructor sets only the content type,
 * and the parameterless one leaves ContentType null.
 */
using System;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google.Drive;

namespace Obvovia.Phone.FileSystem
{
    public class GoogleDriveFile : FileSystemFile
    {
        private string _contentType;

        public GoogleDriveFile()
        {
        }

        public GoogleDriveFile(string contentType)
        {
            _contentType = contentType;
        }
        internal GoogleDriveFile(File file)
        {
            this.Id = file.Id;
            this.Name = file.Title;

            // A thumbnail is kept only when the link is not blank and the type is JPEG or PNG. For
            // example, an "image/gif" file with a thumbnail link gets none.
            if (!String.IsNullOrWhiteSpace(file.ThumbnailLink))
            {
                if (file.MimeType == "image/jpeg" || file.MimeType == "image/png")
                {
                    this.Thumbnail = file.ThumbnailLink;
                }
            }
            if (!String.IsNullOrWhiteSpace(file.WebContentLink))
            {
                // Each link is parsed only when present. new Uri throws UriFormatException on a
                // string that is not an absolute URI.
                this.Content = new Uri(file.WebContentLink);
            }
            if (!String.IsNullOrWhiteSpace(file.AlternateLink))
            {
                this.Link = new Uri(file.AlternateLink);
            }
            if (!String.IsNullOrWhiteSpace(file.DownloadUrl))
            {
                this.DownloadUri = new Uri(file.DownloadUrl);
            }

            _contentType = file.MimeType;

            this.FileExtension = file.FileExtension;
        }

        public override string ContentType
        {
            get 
            {
                return _contentType;
            }
        }

        /// <summary>
        /// Width and Height are not set by these constructors, so they stay 0 unless a subclass
        /// sets them.
        /// </summary>
        public double Width { get; protected set; }

        public double Height { get; protected set; }

        public Uri Content { get; private set; }

        public Uri DownloadUri { get; private set; }

        public string FileExtension { get; private set; }
    }
}
