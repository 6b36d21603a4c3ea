/*
 * Supplies Facebook visuals to the file explorer: directories become album view models, files
 * become photo view models, and fixed templates and an empty-album message come from resources.
 */
using Obvovia.Phone.FileSystem;
using Microsoft.Phone.Controls;
using Obvovia.Phone.FileExplorer.Resources;
using System.Windows;

namespace Obvovia.Phone.FileExplorer
{
    public class FacebookVisualsManager : VisualsManager
    {
        #region IVisualsManager members
        public override FileSystemItemViewModel GetViewModel(string directoryId, FileSystemItem item)
        {
            // The as casts leave Data null if the item is not a FacebookAlbum or a FacebookPhoto.
            if (item.IsDirectory)
                return new FacebookAlbumViewModel() { Data = item as FacebookAlbum };
            else
                return new FacebookPhotoViewModel() { Data = item as FacebookPhoto };
        }


        /// <summary>
        /// Path and isNew are ignored here; every file form uses the same resource template.
        /// </summary>
        public override DataTemplate GetFileFormTemplate(string path, bool isNew)
        {
            return Application.Current.Resources["FacebookPhotoTemplate"] as DataTemplate;
        }

        public override DataTemplate GetDirectoryFormTemplate(string path, bool isNew)
        {
            return Application.Current.Resources["FacebookAlbumTemplate"] as DataTemplate;
        }
        
        public override string GetEmptyDirectoryMessage(string directoryId)
        {
            return GlobalResources.EmptyAlbumMessage;
        }
        #endregion
    }
}
