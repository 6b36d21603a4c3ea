using System;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    public class FacebookPhoto : FileSystemFile, IFileSystemPhoto
    {
        /// <summary>
        /// A new photo to upload; the upload form sets its Description.
        /// </summary>
        public FacebookPhoto()
        {
        }

        /// <summary>
        /// The caption is both the name and the description; Thumbnail is the small picture and
        /// Content the full image.
        /// </summary>
        internal FacebookPhoto(Facebook.Photo photo)
        {
            Id = photo.Id;
            Name = photo.Name;
            Description = photo.Name;
            Thumbnail = photo.Picture;
            if (photo.Source != null) Content = new Uri(photo.Source);
            if (photo.Link != null) Link = new Uri(photo.Link);
            Width = photo.Width;
            Height = photo.Height;
        }

        public string Description { get; set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public Uri Content { get; private set; }

        public override string ContentType
        {
            get
            {
                return "image/jpeg";
            }
        }
    }
}
