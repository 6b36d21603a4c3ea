/*
 * Supplies the extension of an item whose Data is a FileSystem.GoogleDriveFile by reading that
 * object's FileExtension property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileExplorer
{
    public class GoogleDriveFileViewModel : FileSystemItemViewModel
    {
        public override string Extension
        {
            get { return (this.Data as FileSystem.GoogleDriveFile).FileExtension; }
        }
    }
}
