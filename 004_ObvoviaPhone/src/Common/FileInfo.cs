using System.IO;
using Microsoft.Phone.Tasks;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// A local file that the user picked. Its content is kept, so each OpenRead gives a new
    /// stream from the start.
    /// </summary>
    public class FileInfo
    {
        private readonly byte[] _content;

        public FileInfo(PhotoResult result)
        {
            Name = System.IO.Path.GetFileName(result.OriginalFileName);
            using (var content = new MemoryStream())
            {
                result.ChosenPhoto.CopyTo(content);
                _content = content.ToArray();
            }
        }

        public string Name { get; private set; }

        public Stream OpenRead()
        {
            return new MemoryStream(_content, false);
        }
    }
}
