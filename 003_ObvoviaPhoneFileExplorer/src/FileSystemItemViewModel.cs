/*
 * Wraps a file system item for binding, exposing its name, permissions, lowercased extension, a
 * cached thumbnail and a brush chosen from a file's MIME type. CommitChanges snapshots Name and
 * Permissions, HasChanges compares the item against that snapshot, and UndoChanges restores it, so
 * an edit can be cancelled. CommitChanges must run first to set the baseline.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileExplorer
{
    public class FileSystemItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Written only by CommitChanges and null until then, so before the first commit HasChanges
        /// is true for any item whose name is not null.
        /// </summary>
        private string _oldPermissions;
        protected string _oldName;
        private BitmapImage _thumbnail;

        public FileSystemItem Data { get; set; }       

        public string Name 
        {
            get { return Data.Name; }
        }

        public string Permissions
        {
            get { return Data.Permissions; }
        }

        public object Thumbnail
        {
            get
            {
                // The image is cached once built. When Data is null or its thumbnail string is
                // blank, nothing is cached and the check repeats on later reads. The one-argument
                // Uri constructor needs an absolute URI.
                if (_thumbnail == null && Data != null && !string.IsNullOrWhiteSpace(Data.Thumbnail))
                {
                    _thumbnail = new Uri(Data.Thumbnail).CreateBitmapImage();
                }
                return _thumbnail;
            }
        }

        public virtual string Extension
        {
            get
            {
                if (Data != null && FileSystem.Path.HasExtension(Data.Name))
                {
                    return FileSystem.Path.GetExtension(Data.Name).ToLower();
                }
                else
                {
                    // Names without an extension give an empty string rather than null.
                    return "";
                }
            }
        }

        public string NameWithoutExtension
        {
            get
            {
                if (Data != null)
                {
                    return FileSystem.Path.GetFileNameWithoutExtension(Data.Name);
                }
                else
                {
                    return "";
                }
            }
        }

        public virtual bool IsEnabled
        {
            get { return true; }
        }

        public virtual Brush BackgroundColor
        {
            get
            {
                var file = Data as FileSystemFile;

                if (file != null)
                {
                    var color = GetColorFromMimeType(file.ContentType);
                    return new SolidColorBrush(color);
                }
                else
                {
                    // Only files carry a content type, so directories and other items get no
                    // brush.
                    return null;
                }
            }
        }

        protected Color GetColorFromMimeType(string mimeType)
        {
            // Dark gray is used for any type not listed, null included, since a null string
            // matches no case; the cases below only override it.
            var color = Color.FromArgb(255, 51, 51, 51);

            switch (mimeType)
            {
                case "application/msword":
                case "text/plain":
                case "application/vnd.google-apps.document":
                    color = Color.FromArgb(255, 69, 120, 196);
                    break;
                case "application/vnd.ms-excel":
                case "application/vnd.google-apps.spreadsheet":
                    color = Color.FromArgb(255, 38, 155, 69);
                    break;
                case "application/vnd.ms-powerpoint":
                case "application/vnd.google-apps.presentation":
                    color = Color.FromArgb(255, 218, 64, 26);
                    break;
                case "application/pdf":
                    color = Color.FromArgb(255, 163, 61, 37);
                    break;
            }

            return color;
        }

        public string NameLabel
        {
            get { return Resources.GlobalResources.NameLabel; }
        }

        public virtual void CommitChanges()
        {
            // After this call HasChanges stays false until Name or Permissions is edited.
            _oldName = Data.Name;
            _oldPermissions = Data.Permissions;
        }

        public virtual void UndoChanges()
        {
            Data.Name = _oldName;
            Data.Permissions = _oldPermissions;
        }

        public virtual bool HasChanges()
        {
            return _oldName != Data.Name || _oldPermissions != Data.Permissions;
        }
    }
}
