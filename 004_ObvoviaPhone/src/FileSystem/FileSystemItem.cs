using System;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Items are equal when their Id matches, whatever their type or other properties.
    /// </summary>
    public class FileSystemItem
    {
        private string _thumbnail;

        public FileSystemItem(bool isDirectory)
        {
            IsDirectory = isDirectory;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsDirectory { get; private set; }

        public string Permissions { get; set; }

        public virtual bool HasThumbnail
        {
            get
            {
                return Thumbnail != null;
            }
        }

        public string Thumbnail
        {
            get
            {
                return _thumbnail;
            }
            set
            {
                _thumbnail = value;
            }
        }

        // longs because dropbox uses signed ints for file sizes
        public long? Size { get; set; }

        public Uri Link { get; protected set; }

        public override bool Equals(object obj)
        {
            return obj is FileSystemItem && (obj as FileSystemItem).Id == Id;
        }

        /// <summary>
        /// Without an Id the hash is 0, as Equals treats two items with null Ids as equal.
        /// </summary>
        public override int GetHashCode()
        {
            if (Id == null)
                return 0;
            return Id.GetHashCode();
        }
    }
}
