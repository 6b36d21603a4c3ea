using Obvovia.Phone.Common;
using Obvovia.Phone.Google.Drive;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// A JPEG or PNG file of the drive, which the photo viewer shows from its content link.
    /// </summary>
    public class GoogleDrivePhoto : GoogleDriveFile, IFileSystemPhoto
    {
        public GoogleDrivePhoto()
        {
        }

        /// <summary>
        /// The size comes from the image metadata; without it both stay 0.
        /// </summary>
        internal GoogleDrivePhoto(File file) : base(file)
        {
            if (file.ImageMediaMetadata != null)
            {
                this.Width = file.ImageMediaMetadata.Width;
                this.Height = file.ImageMediaMetadata.Height;
            }
        }
    }
}
