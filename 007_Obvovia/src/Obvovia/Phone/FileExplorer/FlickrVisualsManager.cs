using Obvovia.Phone.FileSystem;
using Obvovia.Phone.FileExplorer.Resources;
using System.Windows;

namespace Obvovia.Phone.FileExplorer
{
    public class FlickrVisualsManager : VisualsManager
    {
        #region IVisualsManager members
        /// <summary>
        /// Directories map to album view models and files map to photo view models. The as-casts
        /// leave Data null when the item isn't a FlickrAlbum or FlickrPhoto.
        /// </summary>
        public override FileSystemItemViewModel GetViewModel(string directoryId, FileSystemItem item)
        {
            if (item.IsDirectory)
                return new FlickrAlbumViewModel() { Data = item as FlickrAlbum };
            else
                return new FlickrPhotoViewModel() { Data = item as FlickrPhoto };
        }

        /// <summary>
        /// The path and isNew are ignored, so every photo form uses the same template.
        /// </summary>
        public override DataTemplate GetFileFormTemplate(string path, bool isNew)
        {
            return Application.Current.Resources["FlickrPhotoTemplate"] as DataTemplate;
        }

        public override DataTemplate GetDirectoryFormTemplate(string path, bool isNew)
        {
            return Application.Current.Resources["FlickrAlbumTemplate"] as DataTemplate;
        }

        public override string GetEmptyDirectoryMessage(string directoryId)
        {
            return GlobalResources.EmptyAlbumMessage;
        }
        #endregion
    }
}
