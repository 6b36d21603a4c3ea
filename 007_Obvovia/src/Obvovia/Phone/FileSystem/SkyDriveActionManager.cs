/*
 * Builds the SkyDrive action list by calling the base class's Add helpers in a fixed order, each
 * of which appends to a shared list. The call order sets the order of the resulting actions.
 * SkyDrive-specific parts are supplied as factories and lambdas that create SkyDriveFile or
 * SkyDriveDirectory data and wrap it in SkyDrive view models, plus SkyDrive resource strings for
 * labels and delete questions.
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

namespace Obvovia.Phone.FileSystem
{
    public class SkyDriveActionManager : FileSystemActionManager
    {
        public SkyDriveActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        {
        }

        /// <summary>
        /// targetDirectoryId is used only by the copy-here and move-here helpers. Each call returns
        /// a fresh list.
        /// </summary>
        public override IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
        {
            List<FileSystemAction> actions = new List<FileSystemAction>();

            AddOpenDirectoryAction(context, actions);
            AddOpenDirectoryLinkAction(context, actions, UI.Resources.SkyDriveResources.OpenFolderLabel);

            AddOpenFileAction(context, actions);
            AddOpenFileLinkAction(context, actions, UI.Resources.SkyDriveResources.OpenFileLabel);

            // Création d'un nouveau fichier
            AddUploadFiles<SkyDriveFileViewModel>(context, actions,
                () => { return new SkyDriveFile(); },
                (item, name, file) => 
                {
                    // The chosen file's name is replaced by the new-file label plus its original
                    // extension. For example, "photo.jpg" becomes NewFileLabel + ".jpg". A name
                    // with no extension gets the bare label.
                    item.Name = GlobalResources.NewFileLabel + System.IO.Path.GetExtension(name);

                    return new SkyDriveFileViewModel
                        {
                            Data = item as SkyDriveFile,
                            File = file
                        };
                },
                GlobalResources.UploadFilesLabel,
                new string[] {  });

            // Création d'un nouveau dossier
            AddCreateDirectory<SkyDriveDirectoryViewModel>(context, actions,
                () => { return new SkyDriveDirectory { Type = "Folder" }; },
                (item, name) => 
                {
                    // The name passed in is used as-is, unlike uploaded files, whose names are
                    // rebuilt.
                    item.Name = name;

                    return new SkyDriveDirectoryViewModel { Data = item as SkyDriveDirectory };
                },
                GlobalResources.NewFolderLabel,
                GlobalResources.NewFolderLabel);

            // Copie d'un fichier (affichage menu)
            AddCopyHere(context, targetDirectoryId, actions);

            // Déplacement d'un fichier (affichage menu)
            AddMoveHere(context, targetDirectoryId, actions);

            // Suppression d'un fichier (avec label personnalisé)
            AddDeleteFiles(context, actions, null, UI.Resources.SkyDriveResources.DeleteFileQuestion, UI.Resources.SkyDriveResources.DeleteFilesQuestion);

            // Suppression d'un dossier (avec label personnalisé)
            AddDeleteDirectories(context, actions, null, null, UI.Resources.SkyDriveResources.DeleteFolderQuestion, UI.Resources.SkyDriveResources.DeleteFoldersQuestion);

            // Propriétés d'un fichier (avec picture pour le fichier)
            AddFileProperties(context, actions,
                item =>
                {
                    return new SkyDriveFileViewModel
                    {
                        Data = item as SkyDriveFile,
                        Preview = !string.IsNullOrWhiteSpace(item.Thumbnail) ? new Uri(item.Thumbnail).CreateBitmapImage() : null
                    };
                });

            AddDirectoryProperties(context, actions,
                item =>
                {
                    return new SkyDriveDirectoryViewModel
                    {
                        Data = item as SkyDriveDirectory
                    };
                });

            // Added last, so refresh is always the final action in the list.
            AddRefreshAction(context, actions);

            return actions;
        }
    }
}
