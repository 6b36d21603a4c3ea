using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class GoogleDriveVisualsManager : VisualsManager
    {
        /// <summary>
        /// A folder gets a GoogleDriveDirectoryViewModel and a file a GoogleDriveFileViewModel,
        /// whatever the directory.
        /// </summary>
        public override FileSystemItemViewModel GetViewModel(string directoryId, FileSystemItem item)
        {
            if (item.IsDirectory)
                return new GoogleDriveDirectoryViewModel { Data = item };
            return new GoogleDriveFileViewModel { Data = item };
        }
    }
}
