/*
 * A file entry whose content type comes from the extension of its name, or is empty when the
 * lookup returns null.
 */
namespace Obvovia.Phone.FileSystem {
    public class FileSystemFile : FileSystemItem {
        public FileSystemFile()
            : base(false) {
        }

        public virtual string ContentType {
            get {
                return Path.GetContentTypeFromExtension(Path.GetExtension(Name)) ?? "";
            }
        }
    }
}
