using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obvovia.Phone.Common
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Decodes a photo into an image for a preview; the quality is that of the JPEG the
        /// phone re-encodes it with.
        /// </summary>
        public static ImageSource CompressPhoto(this Stream stream, int quality)
        {
            var image = new BitmapImage();
            image.SetSource(stream);
            return image;
        }
    }
}
