/*
 * Builds the actions offered while browsing a Google Drive account by calling the base class's
 * helpers on one list in a fixed order: open, upload, new folder, copy and move here, delete,
 * properties and refresh. The factories passed in supply the Google Drive item and view model
 * types, so the base class works with them without naming them.
 */
using System.Collections.Generic;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;

namespace Obvovia.Phone.FileSystem
{
    public class GoogleDriveActionManager : FileSystemActionManager
    {
        public GoogleDriveActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        { }

        public override IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
        {
            var actions = new List<FileSystemAction>();

            AddOpenDirectoryAction(context, actions);

            AddOpenFileAction(context, actions, true);
            // The link action is labelled with the Google Drive resources' OpenLabel rather than a
            // global label.
            AddOpenFileLinkAction(context, actions, Phone.UI.Resources.GoogleDriveResources.OpenLabel);

            // New uploads start as a file with the "image/jpeg" content type; the second delegate
            // names it after the picked file and wraps it in a view model, casting it with "as",
            // so an item of another type ends up with null Data.
            AddUploadFiles<GoogleDriveFileViewModel>(
                context,
                actions,
                () => new GoogleDriveFile("image/jpeg"),
                (item, name, fileStream) => { item.Name = name; return new GoogleDriveFileViewModel() { Data = item as GoogleDriveFile }; });

            var newFolderTitle = GlobalResources.CreateFolderLabel;
            // A new folder starts with the name NewFolderLabel. The second delegate ignores the
            // name it receives and wraps the item with an as cast, so an item of another type gets
            // null Data.
            AddCreateDirectory<GoogleDriveDirectoryViewModel>(
                context,
                actions,
                () => new GoogleDriveDirectory() { Name = GlobalResources.NewFolderLabel },
                (item, name) => new GoogleDriveDirectoryViewModel() { Data = item as GoogleDriveDirectory },
                newFolderTitle);

            // Both receive targetDirectoryId unchanged, along with the same context and list.
            AddCopyHere(context, targetDirectoryId, actions);
            AddMoveHere(context, targetDirectoryId, actions);

            var deleteFileQuestion = Phone.UI.Resources.GoogleDriveResources.DeleteFileQuestion;
            var deleteFilesQuestion = Phone.UI.Resources.GoogleDriveResources.DeleteFilesQuestion;
            // The Google Drive confirmation questions are supplied for a single item and for
            // several; the null arguments are passed as they are.
            AddDeleteFiles(context, actions, null, deleteFileQuestion, deleteFilesQuestion);
            var deleteFolderQuestion = Phone.UI.Resources.GoogleDriveResources.DeleteFolderQuestion;
            var deleteFoldersQuestion = Phone.UI.Resources.GoogleDriveResources.DeleteFoldersQuestion;
            AddDeleteDirectories(context, actions, null, null, deleteFolderQuestion, deleteFoldersQuestion);

            // Property pages wrap the item in the matching Google Drive view model, again with as,
            // so a mismatched item gives null Data.
            AddDirectoryProperties<GoogleDriveDirectoryViewModel>(
                context,
                actions,
                item => new GoogleDriveDirectoryViewModel() { Data = item as GoogleDriveDirectory });
            AddFileProperties<GoogleDriveFileViewModel>(
                context,
                actions,
                item => new GoogleDriveFileViewModel() { Data = item as GoogleDriveFile });

            AddRefreshAction(context, actions);

            // The list is returned as built, in the order of the calls above.
            return actions;
        }
    }
}
