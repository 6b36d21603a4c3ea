/*
 * A SkyDrive file that also counts as a photo; it reuses the SkyDriveFile mapping and reports its
 * content type as JPEG.
 */
using Obvovia.Phone.Common;
using Obvovia.Phone.SkyDrive;

namespace Obvovia.Phone.FileSystem
{
    public class SkyDrivePhoto : SkyDriveFile, IFileSystemPhoto
    {
        public SkyDrivePhoto() : base()
        {
        }
        internal SkyDrivePhoto(Obvovia.Phone.SkyDrive.Item file) : base(file)
        {
        }

        public override string ContentType
        {
            get
            {
                return "image/jpeg";
            }
        }
    }
}
