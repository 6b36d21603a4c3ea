/*
 * View model for items shown as photos. Preview prefers a locally opened File, compressed for
 * display, and falls back to the item's thumbnail URI. NameVisibility hides the caption when there
 * is no name.
 */
using System;
using System.Windows.Media;

using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Common;
using System.Windows;
using System.IO;

namespace Obvovia.Phone.FileExplorer
{
    public class FileSystemPhotoViewModel : FileSystemItemViewModel
    {
        private ImageSource _preview;

        public Obvovia.Phone.Common.FileInfo File { get; set; }

        public ImageSource Preview
        {
            get
            {
                // Preview is computed lazily on first read and cached. If there is neither a local
                // File nor a thumbnail, it stays null and is retried on each read. Setting it,
                // even to null, raises Preview so bindings reload.
                if (_preview == null)
                {
                    if (File != null)
                    {
                        var stream = File.OpenRead();
                        _preview = stream.CompressPhoto(90);
                    }
                    else if (Data.HasThumbnail)
                    {
                        _preview = new Uri(Data.Thumbnail).CreateBitmapImage();
                    }
                }
                return _preview;
            }
            set
            {
                _preview = value;
                RaisePropertyChanged("Preview");
            }
        }

        public Visibility NameVisibility
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Data.Name))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
    }
}
