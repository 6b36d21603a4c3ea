using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class GoogleDriveVisualsManager : VisualsManager
    {
        /// <summary>
        /// Every item, file or folder, gets a GoogleDriveFileViewModel whatever the directory.
        /// </summary>
        public override FileSystemItemViewModel GetViewModel(string directoryId, FileSystemItem item)
        {
            return new GoogleDriveFileViewModel { Data = item };
        }
    }
}
