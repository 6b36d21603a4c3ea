/*
 * A FileSystemItem marked as a directory, with an optional item count.
 */
namespace Obvovia.Phone.FileSystem
{
    public class FileSystemDirectory : FileSystemItem
    {
        public FileSystemDirectory() : base(true) { }

        public int? Count { get; protected set; }
    }
}
