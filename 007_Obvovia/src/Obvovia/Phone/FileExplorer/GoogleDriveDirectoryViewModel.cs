/*
 * View model for a Google Drive directory entry; it adds nothing to the base file-system item view
 * model.
 */
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Google.Drive;


namespace Obvovia.Phone.FileExplorer
{
    public class GoogleDriveDirectoryViewModel : FileSystemItemViewModel
    {
        public GoogleDriveDirectoryViewModel() : base()
        {
        }

    }
}
