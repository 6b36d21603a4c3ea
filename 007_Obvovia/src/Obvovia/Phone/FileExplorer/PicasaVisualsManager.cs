/*
 * Visual settings for Picasa folders in the file explorer. Every file form gets the new-photo
 * template, every directory form gets the album template, and every empty directory gets the
 * empty-album message. The path and isNew arguments are not used.
 */
using System;
using System.Windows;
using Obvovia.Phone.FileSystem;
using FileExplorerResources = Obvovia.Phone.FileExplorer.Resources;

namespace Obvovia.Phone.FileExplorer
{
    public class PicasaVisualsManager : VisualsManager
    {
        public override DataTemplate GetFileFormTemplate(String path, bool isNew){
            // The 'as' cast yields null if the key holds something other than a DataTemplate.
            return Application.Current.Resources["PicasaNewPhotoTemplate"] as DataTemplate;
        }

        public override DataTemplate GetDirectoryFormTemplate(String path, bool isNew){
            return Application.Current.Resources["PicasaAlbumTemplate"] as DataTemplate;
        }

        public override string GetEmptyDirectoryMessage(string directoryId)
        {
            return FileExplorerResources.GlobalResources.EmptyAlbumMessage;
        }
    }
}
