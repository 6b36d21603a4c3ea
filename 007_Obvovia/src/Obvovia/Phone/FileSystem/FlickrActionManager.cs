/*
 * Builds the actions for a Flickr view by calling base helpers in order. The order is: open album
 * and photo with their link variants, upload image files, create album, delete photos, delete
 * albums, photo properties, and refresh. Each delete step passes both a one-item and a many-items
 * confirmation question. The returned list is the one these calls fill.
 */
using System.Collections.Generic;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.Flickr;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone.FileSystem
{
    public class FlickrActionManager : FileSystemActionManager
    {
        public FlickrActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem,
            IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        {
        }

        public override IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
        {
            var actions = new List<FileSystemAction>();

            AddOpenDirectoryAction(context, actions);
            AddOpenDirectoryLinkAction(context, actions, FlickrResources.OpenAlbumLabel);

            AddOpenFileAction(context, actions, true);
            AddOpenFileLinkAction(context, actions, FlickrResources.OpenPhotoLabel);

            // Acciones de modo selección
            {
                string label = GlobalResources.UploadPhotosLabel;
                // This is the same list of ten extensions that the Facebook manager uses.
                var extensions = new string[] { ".jpg", ".jpeg", ".png", ".gif", ".psd", ".tiff", ".jp2", ".iff", ".wbmp", ".xbm" };
                // Each new photo starts with IsPublic true, SafetyLevel 1 and the picked file's name
                // before the view model wraps it together with the picked file.
                AddUploadFiles<FlickrPhotoViewModel>(context, actions, () => new FlickrPhoto { IsPublic = true, SafetyLevel = 1 },
                    (item, name, file) => { item.Name = name; return new FlickrPhotoViewModel { File = file, Data = item as FlickrPhoto }; },
                    label, extensions, false);
            }

            {
                string label = GlobalResources.CreateAlbumLabel;
                string inputLabel = GlobalResources.AlbumLabel;
                AddCreateDirectory<FlickrAlbumViewModel>(context, actions,
                    () => new FlickrAlbum(),
                    (item, name) => new FlickrAlbumViewModel { Data = item as FlickrAlbum },
                    label,
                    inputLabel);
            }

            {
                // Both the single-photo and many-photos questions are handed over, and the first
                // helper argument is left null.
                string question = FlickrResources.DeleteFileQuestion;
                string questions = FlickrResources.DeleteFilesQuestion;
                AddDeleteFiles(context, actions, null, question, questions);
            }

            {
                string question = FlickrResources.DeleteDirectoryQuestion;
                string questions = FlickrResources.DeleteDirectoriesQuestion;
                // Albums follow the same pattern, with the two leading helper arguments left null.
                AddDeleteDirectories(context, actions, null, null, question, questions);
            }

            // Properties wraps the existing item without a File, unlike the upload factory. Data
            // is null if the item is not a FlickrPhoto.
            AddFileProperties<FlickrPhotoViewModel>(context, actions, item => new FlickrPhotoViewModel { Data = item as FlickrPhoto });

            AddRefreshAction(context, actions);

            return actions;
        }

    }
}
