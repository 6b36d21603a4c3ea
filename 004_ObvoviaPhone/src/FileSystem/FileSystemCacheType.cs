/*
 * An enumeration of two cache modes, Never and Sometimes.
 */
namespace Obvovia.Phone.FileSystem {
    public enum FileSystemCacheType {
        Never,
        Sometimes,
    }
}
