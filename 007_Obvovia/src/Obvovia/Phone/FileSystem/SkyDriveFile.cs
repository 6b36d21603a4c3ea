/*
 * Maps a SkyDrive item onto a file-system file, copying id, name, description, thumbnail picture,
 * source and link URIs, and dimensions. SkyDrivePhoto builds on this mapping.
 */
using System;
using Obvovia.Phone.Common;
using Obvovia.Phone.SkyDrive;

namespace Obvovia.Phone.FileSystem
{
    public class SkyDriveFile : FileSystemFile
    {
        public SkyDriveFile()
        {
        }

        internal SkyDriveFile(Obvovia.Phone.SkyDrive.Item file) : base()
        {
            this.Id = file.Id;
            this.Name = file.Name;
            this.Description = file.Description;
            this.Thumbnail = file.Picture;

            // Blank or missing source and link strings leave Content and Link null instead of
            // being parsed into a Uri.
            this.Content = (!String.IsNullOrWhiteSpace(file.Source)) ? new Uri(file.Source) : null;
            this.Link = (!String.IsNullOrWhiteSpace(file.Link)) ? new Uri(file.Link): null;
            this.Width = file.Width;
            this.Height = file.Height;
        }

        public string Url
        {
            get;
            private set;
        }
        public string Description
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
    }
}
