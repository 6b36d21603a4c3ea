/*
 * Adds a recursive delete to isolated storage that clears each level from the bottom up: files
 * first, then each subdirectory by the same call, then the directory itself.
 */
using System.IO.IsolatedStorage;

namespace Obvovia.Phone.Common
{
    public static class IsolatedStorageExtensions
    {
        /// <summary>
        /// Deletes a directory; with recursive, its files and subdirectories first.
        /// </summary>
        public static void DeleteDirectory(this IsolatedStorageFile store, string dir, bool recursive)
        {
            if (recursive)
            {
                foreach (var file in store.GetFileNames(System.IO.Path.Combine(dir, "*")))
                    store.DeleteFile(System.IO.Path.Combine(dir, file));
                // With three arguments this resolves to the extension method, so each subdirectory
                // is emptied before it is removed.
                foreach (var sub in store.GetDirectoryNames(System.IO.Path.Combine(dir, "*")))
                    store.DeleteDirectory(System.IO.Path.Combine(dir, sub), true);
            }
            store.DeleteDirectory(dir);
        }
    }
}
