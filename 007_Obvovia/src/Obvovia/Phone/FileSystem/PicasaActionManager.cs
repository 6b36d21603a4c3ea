using System.Collections.Generic;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Builds the action list of a photo album account: albums at the top level, photos inside
    /// them. Only what the album file system supports is offered, so there is no copy or move.
    /// </summary>
    public class PicasaActionManager : FileSystemActionManager
    {
        public PicasaActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem,
            IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        {
        }

        /// <summary>
        /// The list is rebuilt on every call. Open actions come first, then the selection-mode
        /// upload, create, delete, properties and refresh actions.
        /// </summary>
        public override IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
        {
            var actions = new List<FileSystemAction>();

            AddOpenDirectoryAction(context, actions);
            AddOpenDirectoryLinkAction(context, actions, PicasaResources.OpenAlbumLabel);

            AddOpenFileAction(context, actions, true);
            AddOpenFileLinkAction(context, actions, PicasaResources.OpenPhotoLabel);

            {
                string label = GlobalResources.UploadPhotosLabel;
                // The service takes images only; the same list as the other photo services.
                var extensions = new string[] { ".jpg", ".jpeg", ".png", ".gif", ".psd", ".tiff", ".jp2", ".iff", ".wbmp", ".xbm" };
                // The new photo is named after the picked file: the file system derives the
                // upload's content type from the name's extension.
                AddUploadFiles<PicasaPhotoViewModel>(context, actions, () => new PicasaPhoto(),
                    (item, name, file) =>
                    {
                        item.Name = name;
                        return new PicasaPhotoViewModel { File = file, Data = item as PicasaPhoto };
                    },
                    label, extensions, false);
            }

            {
                string label = GlobalResources.CreateAlbumLabel;
                string inputLabel = GlobalResources.AlbumLabel;
                AddCreateDirectory<PicasaAlbumViewModel>(context, actions,
                    () => new PicasaAlbum(),
                    (item, name) =>
                    {
                        item.Name = name;
                        return new PicasaAlbumViewModel { Data = item as PicasaAlbum };
                    },
                    label,
                    inputLabel);
            }

            AddDeleteFiles(context, actions, null, PicasaResources.DeletePhotoQuestion, PicasaResources.DeletePhotosQuestion);
            AddDeleteDirectories(context, actions, null, null, PicasaResources.DeleteAlbumQuestion, PicasaResources.DeleteAlbumsQuestion);

            AddDirectoryProperties<PicasaAlbumViewModel>(context, actions, item => new PicasaAlbumViewModel { Data = item as PicasaAlbum });
            AddFileProperties<PicasaPhotoViewModel>(context, actions, item => new PicasaPhotoViewModel { Data = item as PicasaPhoto });

            AddRefreshAction(context, actions);

            return actions;
        }
    }
}
