/*
 * Represents a Picasa photo as a file-system file and photo. The internal constructor copies
 * identity, metadata, links and dimensions from a Photo, and the content type is always reported
 * as JPEG.
 */
using System;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google.Picasa;

namespace Obvovia.Phone.FileSystem
{
    public class PicasaPhoto : FileSystemFile, IFileSystemPhoto
    {
        public PicasaPhoto()
        {
        }

        internal PicasaPhoto(Photo photo) : base()
        {
            this.Id = photo.Id;
            this.Name = photo.Title;
            this.Summary = photo.Summary;
            this.Where = photo.Where;
            this.Keywords = photo.Keywords;
            this.Access = photo.Access;
            this.Uri = photo.Uri;
            this.ETag = photo.ETag;
            // Takes the second thumbnail in the list; with fewer than two thumbnails, Thumbnail
            // stays unset.
            var thumbnail = photo.Thumbnails.Skip(1).FirstOrDefault();
            // Every occurrence of "https" in the thumbnail URL is replaced with "http".
            if (thumbnail != null) this.Thumbnail = thumbnail.Url.Replace("https","http");
            // Link is always parsed into a Uri, while Content is set only when the photo has
            // content and otherwise stays null.
            this.Link = new Uri(photo.Link);
            if (photo.Content != null) this.Content = new Uri(photo.Content.Url);
            this.Width = photo.Width;
            this.Height = photo.Height;
        }
        public string Uri
        {
            get;
            private set;
        }

        public string ETag
        {
            get;
            private set;
        }
        public string Summary
        {
            get;
            set;
        }
        public GeoRss Where
        {
            get;
            private set;
        }
        public string Keywords
        {
            get;
            private set;
        }

        public Access Access
        {
            get;
            private set;
        }
        public double Width
        {
            get;
            private set;
        }
        public double Height
        {
            get;
            private set;
        }
        public Uri Content
        {
            get;
            private set;
        }

        public override string ContentType
        {
            get
            {
                return "image/jpeg";
            }
        }
    }
}
