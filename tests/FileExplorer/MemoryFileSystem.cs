/*
 * An in-memory back end for the explorer tests, made by overriding the operations of the
 * asynchronous file system base. The constructor normalizes each path and keys its item under that
 * path. Listing, existence checks and deletes all read that dictionary, and the overrides call
 * their callback at once. Tests read and change Items and Broken directly to check results and to
 * force failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Path = Obvovia.Phone.FileSystem.Path;

namespace Obvovia.Tests.FileExplorer
{
    /// <summary>
    /// Folders and files held in memory by full path (a name with an extension is a file). Ids
    /// are names, as the explorer combines them with their folder. Operations on a path in
    /// Broken fail.
    /// </summary>
    public class MemoryFileSystem : FileSystemAsync
    {
        /// <summary>
        /// Keyed by normalized full path; tests check deletes by looking keys up here.
        /// </summary>
        public Dictionary<string, FileSystemItem> Items = new Dictionary<string, FileSystemItem>();
        /// <summary>
        /// Paths whose delete fails; a path must be in normalized form to match.
        /// </summary>
        public HashSet<string> Broken = new HashSet<string>();

        public MemoryFileSystem(params string[] paths)
        {
            foreach (var path in paths.Select(Path.NormalizePath))
            {
                var name = Path.GetFileName(path);
                // Files and folders take their plain name as both Id and Name; the full path is
                // kept only in the key.
                Items[path] = Path.HasExtension(path) ? (FileSystemItem)new FileSystemFile { Id = name, Name = name } : new FileSystemDirectory { Id = name, Name = name };
            }
        }

        public FileSystemItem this[string path]
        {
            get { return Items[Path.NormalizePath(path)]; }
        }

        private IList<FileSystemItem> Children(string path, bool directories)
        {
            // Finds children by comparing each key's parent path with the path asked for, so every
            // listing scans all items.
            return Items.Where(i => Path.GetParentPath(i.Key) == path && i.Value.IsDirectory == directories).Select(i => i.Value).ToList();
        }

        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> completed)
        {
            // The empty path is the root and always exists.
            completed(new AsyncResult<bool>(path == "" || (Items.ContainsKey(path) && Items[path].IsDirectory)));
        }

        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            completed(new AsyncResult<IList<FileSystemItem>>(Children(path, true)));
        }

        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            completed(new AsyncResult<IList<FileSystemItem>>(Children(path, false)));
        }

        protected override bool CanDeleteDirectoryOverride(string path)
        {
            // A delete is allowed for any known path, broken ones included; the failure comes only
            // when the delete runs.
            return Items.ContainsKey(path);
        }

        protected override bool CanDeleteFileOverride(string path)
        {
            return Items.ContainsKey(path);
        }

        protected override void DeleteDirectoryOverride(string path, Action<AsyncResult> completed)
        {
            Delete(path, completed);
        }

        protected override void DeleteFileOverride(string path, Action<AsyncResult> completed)
        {
            Delete(path, completed);
        }

        private void Delete(string path, Action<AsyncResult> completed)
        {
            if (Broken.Contains(path))
            {
                completed(new AsyncResult(new Exception("cannot delete " + path)));
                return;
            }
            // Removes the path and any items under it. ToList copies the matching keys first,
            // since the dictionary can't change while it is being enumerated.
            foreach (var key in Items.Keys.Where(k => Path.IsParentDirectory(path, k)).ToList())
                Items.Remove(key);
            completed(new AsyncResult());
        }
    }
}
