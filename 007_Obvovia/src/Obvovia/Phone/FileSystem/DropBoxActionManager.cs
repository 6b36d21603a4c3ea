/*
 * Builds the list of actions offered for a selection of DropBox items. GetActions appends the
 * entries in a fixed order through base-class helpers: open actions, a link-based Open for a
 * single file, upload and new-folder, copy and move into the target directory, delete, properties
 * and refresh. The single-file Open asks the file system for a link, navigates to it on success or
 * shows an error otherwise, and reports the outcome through its completion callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone.FileSystem
{
    public class DropBoxActionManager : FileSystemActionManager
    {
        public DropBoxActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager) 
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        {
        }

        public override IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
        {
            // The returned list keeps the order in which the helpers below append to it.
            List<FileSystemAction> actions = new List<FileSystemAction>();

            //Open Single Item/ Open
            AddOpenDirectoryAction(context, actions);
            AddOpenFileAction(context, actions, true);

            AddOpenDirectoryLinkAction(context, actions, Obvovia.Phone.UI.Resources.DropBoxResources.OpenLabel);
            // The link-based Open is added only when exactly one file is selected.
            if (context.IsSingleFile)
            {
                DropBoxFile file = context.SingleFile as DropBoxFile;
                actions.Add(new FileSystemAction(Obvovia.Phone.UI.Resources.DropBoxResources.OpenLabel, context,
                    (s, e, completed) =>
                    {
                        // The link is requested for the file id joined to the selected group's
                        // base directory.
                        string fullPath = System.IO.Path.Combine(context.SingleGroup.BaseDirectory, file.Id);

                        FileSystem.GetFileLink(fullPath,
                            r =>
                            {
                                // A null Error means the request succeeded, so Result carries the
                                // URL to open.
                                if (r.Error == null)
                                {
                                    AppService.NavigateUrl(e.Dispatcher, r.Result);
                                    // Completion is reported on both branches, so the caller
                                    // always learns whether the action succeeded.
                                    completed(new AsyncResponse(true));
                                }
                                else
                                {
                                    AppService.ShowErrorAsync(e.Dispatcher, DropBoxResources.LinkError);
                                    completed(new AsyncResponse(false));
                                }
                            });
                    })
                {
                    // Marked as the default action in the Open category.
                    IsDefault = true, Category = FileSystemActionCategory.Open
                }
                );
            }



            //Operations

            AddUploadFiles<DropBoxFileViewModel>(context, actions, () => new DropBoxFile(),
                (item, name, file) =>
                {
                    // The upload keeps only the extension of the chosen name; for example,
                    // "photo.jpg" becomes NewFileLabel followed by ".jpg".
                    item.Name = GlobalResources.NewFileLabel + System.IO.Path.GetExtension(name);

                    return new DropBoxFileViewModel() { Data = item as DropBoxFile };
                }, null, null, false, null, null, null, true, false, null);

            // New folders start out named with NewFolderLabel.
            AddCreateDirectory<DropBoxDirectoryViewModel>(context, actions, () => new DropBoxDirectory(),
                (item, name) =>
                {
                    item.Name = GlobalResources.NewFolderLabel;

                    return new DropBoxDirectoryViewModel() { Data = item };
                }
            );

            // Copy and move take targetDirectoryId as their destination.
            AddCopyHere(context, targetDirectoryId, actions);
            AddMoveHere(context, targetDirectoryId, actions);

            //Delete... etc.
            AddDeleteFiles(context, actions, null, DropBoxResources.DeleteFileQuestion,
                DropBoxResources.DeleteFilesQuestion);
            // Like file deletion, this passes separate confirmation questions for one item and for
            // several items.
            AddDeleteDirectories(context, actions, null, null, DropBoxResources.DeleteDirectoryQuestion,
                DropBoxResources.DeleteDirectoriesQuestion);

            //Properties
            AddFileProperties<DropBoxFileViewModel>(context, actions, item => new DropBoxFileViewModel() { Data = item as DropBoxFile });
            AddDirectoryProperties<DropBoxDirectoryViewModel>(context, actions, item => new DropBoxDirectoryViewModel() { Data = item as DropBoxDirectory });

            // Refresh is appended last, after every other action.
            AddRefreshAction(context, actions);

            return actions;
        }
    }
}
