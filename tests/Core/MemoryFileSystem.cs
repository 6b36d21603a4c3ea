/*
 * Serves folders and files from two in-memory collections through the FileSystemAsync override
 * points, so tests can drive the real query and transaction paths without a network. Listings are
 * registered through ExecuteQuery keyed by GetDirectoriesQuery or GetFilesQuery, which is what
 * lets RefreshOverride drop them again through RemoveQuery. Uploads, folder creation and downloads
 * go through ExecuteTransaction. Every answer except a missing download and the existence check
 * passes through Answer, which applies Failure and Deferred in one place. The public counters
 * record how many times each query or transaction body actually ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Path = Obvovia.Phone.FileSystem.Path;

namespace Obvovia.Tests.Core
{
    /// <summary>
    /// A back end held in memory, built like a provider: listings go through ExecuteQuery,
    /// uploads and downloads through ExecuteTransaction. With Deferred on, every answer is queued
    /// on the test thread's dispatcher and arrives when the test pumps it (DoEvents), as a late
    /// web answer would.
    /// </summary>
    public class MemoryFileSystem : FileSystemAsync
    {
        /// <summary>
        /// Folders by normalized path; "" is the root and always exists.
        /// </summary>
        public HashSet<string> Folders = new HashSet<string> { "" };

        /// <summary>
        /// File contents by normalized path.
        /// </summary>
        public Dictionary<string, byte[]> FileBodies = new Dictionary<string, byte[]>();

        /// <summary>
        /// When true, Answer posts each completion to the current dispatcher instead of running it
        /// inline, and the answer arrives only when the test calls Pump.
        /// </summary>
        public bool Deferred;

        /// <summary>
        /// When set, every answer fails with this error.
        /// </summary>
        public Exception Failure;

        /// <summary>
        /// Each counter counts runs of the matching query or transaction body, including runs that
        /// then end in Failure or in a missing file; folder creation has no counter.
        /// </summary>
        public int DirectoryQueries;
        public int FileQueries;
        public int Uploads;
        public int Downloads;

        /// <summary>
        /// A path with an extension becomes a file whose body is the UTF-8 text "body of " followed
        /// by its normalized path; any other path becomes a folder. Parent folders of a path are
        /// not added.
        /// </summary>
        public MemoryFileSystem(params string[] paths)
        {
            foreach (var p in paths)
            {
                var path = Path.NormalizePath(p);
                if (Path.HasExtension(path))
                    FileBodies[path] = System.Text.Encoding.UTF8.GetBytes("body of " + path);
                else
                    Folders.Add(path);
            }
        }

        public static void Pump()
        {
            // Keeps pumping while DoEvents reports work done, so answers queued while earlier
            // answers ran are also delivered.
            while (Dispatcher.CurrentDispatcher.DoEvents() > 0) { }
        }

        void Answer<R>(Transaction<R> transaction, Func<R> result)
        {
            // Runs at delivery time, so result() and any store change it makes (a stored upload or
            // a new folder) happen only then, and never when Failure is set.
            Action end = () =>
            {
                if (Failure != null) transaction.End(Failure);
                else transaction.End(result());
            };

            // Deferred is read when the request runs, but Failure is read inside end, so setting
            // Failure before a Pump still fails answers already queued.
            if (Deferred) Dispatcher.CurrentDispatcher.BeginInvoke(end);
            else end();
        }

        IList<FileSystemItem> Children(string path, bool directories)
        {
            // The cast gives both branches of the conditional one type, since Folders is a set and
            // FileBodies.Keys a key collection.
            var names = directories ? (IEnumerable<string>)Folders : FileBodies.Keys;
            // Keeps direct children only: the root is skipped explicitly, and a name is kept only
            // when its parent path equals the asked path, so deeper descendants are left out.
            // Results are ordered by full path, and Id and Name are both set to the last segment.
            return names.Where(n => n != "" && Path.GetParentPath(n) == path).OrderBy(n => n)
                .Select(n => directories ? (FileSystemItem)new FileSystemDirectory { Id = Path.GetFileName(n), Name = Path.GetFileName(n) }
                                         : new FileSystemFile { Id = Path.GetFileName(n), Name = Path.GetFileName(n) })
                .ToList();
        }

        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> completed)
        {
            // Answered inline from Folders, bypassing ExecuteQuery, Failure and Deferred; a file
            // path gives false.
            completed(new AsyncResult<bool>(Folders.Contains(path)));
        }

        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            // The method group GetDirectoriesQuery is the query's identity, and RefreshOverride
            // passes the same method to remove it.
            ExecuteQuery<string, IList<FileSystemItem>>(GetDirectoriesQuery, path, completed);
        }

        void GetDirectoriesQuery(string path, Transaction<IList<FileSystemItem>> transaction)
        {
            DirectoryQueries++;
            Answer(transaction, () => Children(path, true));
        }

        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            ExecuteQuery<string, IList<FileSystemItem>>(GetFilesQuery, path, completed);
        }

        void GetFilesQuery(string path, Transaction<IList<FileSystemItem>> transaction)
        {
            FileQueries++;
            Answer(transaction, () => Children(path, false));
        }

        /// <summary>
        /// As the providers do: drops the kept listings of that folder so the next read asks again.
        /// </summary>
        protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            // Each flag drops only the entries whose path equals this one, so listings of other
            // folders, including subfolders, stay kept.
            if (invalidateSubdirectories)
                RemoveQuery<string, IList<FileSystemItem>>(GetDirectoriesQuery, p => p == path);
            if (invalidateFiles)
                RemoveQuery<string, IList<FileSystemItem>>(GetFilesQuery, p => p == path);
        }

        protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, Stream, FileSystemItem>(UploadTransaction, path, item, fileStream, progressChanged, completed);
        }

        void UploadTransaction(string path, FileSystemItem item, Stream fileStream, Transaction<FileSystemItem> transaction)
        {
            Uploads++;
            var body = new MemoryStream();
            // The stream is read in full before this method returns, even when Deferred holds the
            // answer back, and progress 50 is reported at once.
            fileStream.CopyTo(body);
            transaction.UpdateProgress(50);
            Answer(transaction, () =>
            {
                // The body is stored only on delivery; with Failure set nothing is written
                // although Uploads was already counted.
                FileBodies[Path.Combine(path, item.Name)] = body.ToArray();
                return new FileSystemFile { Id = item.Name, Name = item.Name };
            });
        }

        protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, FileSystemItem>(CreateDirectoryTransaction, path, item, completed);
        }

        void CreateDirectoryTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            Answer(transaction, () =>
            {
                Folders.Add(Path.Combine(path, item.Name));
                return new FileSystemDirectory { Id = item.Name, Name = item.Name };
            });
        }

        protected override void DownloadFileOverride(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            ExecuteTransaction<string, Stream>(DownloadTransaction, path, progressChanged, completed);
        }

        void DownloadTransaction(string path, Transaction<Stream> transaction)
        {
            Downloads++;
            byte[] body;
            // A missing file ends the transaction inline with FileNotFoundException, skipping
            // Answer, so this error arrives at once even with Deferred on and is reported instead
            // of Failure.
            if (!FileBodies.TryGetValue(path, out body))
            {
                transaction.End(new FileNotFoundException(path));
                return;
            }
            // Each download gets a fresh stream over the stored bytes.
            Answer(transaction, () => (Stream)new MemoryStream(body));
        }
    }
}
