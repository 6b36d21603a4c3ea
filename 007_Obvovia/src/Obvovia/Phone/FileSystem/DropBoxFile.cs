/*
 * Maps a DropBoxItem into the file system's file and photo types. Photos also carry a content Uri
 * and dimensions that are not read from the item.
 */
using System;
using Obvovia.Phone.Common;
using Obvovia.Phone.DropBox;

namespace Obvovia.Phone.FileSystem
{
    public class DropBoxFile : FileSystemFile
    {
        bool _hasThumbnail;
        
        public DropBoxFile()
        {
        }

        internal DropBoxFile(DropBoxItem file)
        {
            // Id and Name are the last path segment, while RelativePath keeps the full path. For
            // example, "/Photos/a.jpg" gives an Id of "a.jpg".
            this.Id = System.IO.Path.GetFileName(file.Path);
            this.Name = this.Id;
            this.Size = file.Bytes;
            this.RelativePath = file.Path;

            _hasThumbnail = file.ThumbExists;
        }

        public string RelativePath { get; private set; }

        public override bool HasThumbnail
        {
            get { return _hasThumbnail; }
        }
    }

    public class DropBoxPhoto : DropBoxFile, IFileSystemPhoto
    {
        internal DropBoxPhoto(DropBoxItem file, Uri content)
            : base(file)
        {
            // No dimensions are taken from the item, so both Width and Height start as NaN.
            this.Width = Double.NaN;
            this.Height = Double.NaN;

            this.Content = content;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public Uri Content { get; private set; }
    }
}
