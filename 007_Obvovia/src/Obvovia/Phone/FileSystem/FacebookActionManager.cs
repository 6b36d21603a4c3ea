/*
 * Builds the actions for a Facebook view by calling base class helpers in a fixed order. The order
 * is: open album, open photo, upload image files, create album, and refresh. Each helper receives
 * the context and the shared list, and the list is returned as filled. Unlike the Flickr manager,
 * this one adds no delete or properties actions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone.FileSystem
{
    public class FacebookActionManager : FileSystemActionManager
    {
        public FacebookActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem,
            IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        {
        }

        public override IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
        {
            var actions = new List<FileSystemAction>();

            AddOpenDirectoryAction(context, actions);
            // The link variants also receive the album or photo label from FacebookResources.
            AddOpenDirectoryLinkAction(context, actions, FacebookResources.OpenAlbumLabel);

            AddOpenFileAction(context, actions, true);
            AddOpenFileLinkAction(context, actions, FacebookResources.OpenPhotoLabel);


            // Acciones de modo selección
            {
                string label = GlobalResources.UploadPhotosLabel;
                // This is the list of extensions handed to the upload helper, and it matches the
                // list the Flickr manager passes.
                var extensions = new string[] { ".jpg", ".jpeg", ".png", ".gif", ".psd", ".tiff", ".jp2", ".iff", ".wbmp", ".xbm" };
                // New photos start with default settings and the picked file's name; the picked
                // file and the new photo are wrapped together in one view model.
                AddUploadFiles<FacebookPhotoViewModel>(context, actions, () => new FacebookPhoto(),
                    (item, name, file) => { item.Name = name; return new FacebookPhotoViewModel { File = file, Data = item as FacebookPhoto }; },
                    label, extensions, false);
            }

            {
                string label = GlobalResources.CreateAlbumLabel;
                string inputLabel = GlobalResources.AlbumLabel;
                // Wraps the new FacebookAlbum in a view model. The as cast leaves Data null if the
                // item is any other type.
                AddCreateDirectory<FacebookAlbumViewModel>(context, actions,
                    () => new FacebookAlbum(),
                    (item, name) => new FacebookAlbumViewModel { Data = item as FacebookAlbum },
                    label,
                    inputLabel);
            }

            // Refresh is appended after all other actions.
            AddRefreshAction(context, actions);

            return actions;
        }
    }
}
