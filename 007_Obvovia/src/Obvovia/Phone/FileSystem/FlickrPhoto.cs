using System;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileSystem
{
    public class FlickrPhoto : FileSystemFile, IFileSystemPhoto
    {
        /// <summary>
        /// {0} takes the user id and {1} the photo id, which together form the photo's web page.
        /// </summary>
        private String _photoUri = "http://www.flickr.com/photos/{0}/{1}";

        public FlickrPhoto()
            : base()
        {
        }

        /// <summary>
        /// A photo as a set lists it. The listing carries no safety level, so SafetyLevel stays 0
        /// (not known) until one is chosen.
        /// </summary>
        public FlickrPhoto(String userId, Flickr.Photo photo)
            : base()
        {
            Id = photo.Id;
            Name = photo.Title;
            Description = photo.Description != null ? photo.Description.Content : null;
            IsPublic = photo.IsPublic == 1;
            Thumbnail = photo.ThumbnailUrl;
            if (photo.OriginalUrl != null) Content = new Uri(photo.OriginalUrl);
            Width = photo.OriginalWidth;
            Height = photo.OriginalHeight;
            Link = new Uri(String.Format(_photoUri, userId, photo.Id));
        }

        public string Description
        {
            get;
            set;
        }

        public bool IsPublic
        {
            get;
            set;
        }

        /// <summary>
        /// 1 safe, 2 moderate, 3 restricted; 0 when not known.
        /// </summary>
        public int SafetyLevel
        {
            get;
            set;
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
