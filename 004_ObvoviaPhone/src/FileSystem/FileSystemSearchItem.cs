/*
 * Pairs a file-system item with a directory identifier string.
 */
namespace Obvovia.Phone.FileSystem {
    public class FileSystemSearchItem {
        public string DirectoryId { get; set; }
        public FileSystemItem Item { get; set; }
    }
}
