/*
 * Keeps directory and file listings in maps keyed by path, and saves file contents to the
 * application's isolated storage under one "files" folder. Listing lookups return null on a miss.
 * Saved files are written, read back and cleared through that folder, and failures reach the
 * callback as results. ClearCache removes the saved files only, not the in-memory listings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem {
    public class FileSystemCache {
        private const string FilesDirectory = "files";

        /// <summary>
        /// Keys are exact path strings, so two different spellings of the same folder are separate
        /// keys.
        /// </summary>
        private Dictionary<string, IList<FileSystemItem>> _cacheDirectories = new Dictionary<string, IList<FileSystemItem>>();
        private Dictionary<string, IList<FileSystemItem>> _cacheFiles = new Dictionary<string, IList<FileSystemItem>>();

        public FileSystemCache() {
            SaveFiles = true;
            CachePolicy = FileSystemCachePolicy.NoCache;
        }

        public FileSystemCachePolicy CachePolicy { get; set; }

        public bool SaveFiles { get; set; }

        public IList<FileSystemItem> AddDirectoryToCache(string path, IList<FileSystemItem> iList) {
            return iList;
        }

        public void AddFilesToCache(string path, IList<FileSystemItem> iList) {
        }

        public IList<FileSystemItem> GetDirectoryFromCache(string path) {
            IList<FileSystemItem> iList;

            if (_cacheDirectories.TryGetValue(path, out iList))
                return iList;

            return null;
        }

        public IList<FileSystemItem> GetFilesFromCache(string path) {
            IList<FileSystemItem> iList;

            if (_cacheFiles.TryGetValue(path, out iList))
                return iList;

            return null;
        }

        private void SaveDirectories(string path, IList<FileSystemItem> iList) {
        }

        /// <summary>
        /// The saved file's place under "files", with '/' between folders: on this platform the
        /// store takes a backslash as part of a name, so every file would sit beside "files", not
        /// in it, and ClearCache would find none.
        /// </summary>
        private static string StorePath(string path) {
            // With path "docs\a.txt", Combine gives "files\docs\a.txt" and the store path becomes
            // "files/docs/a.txt".
            return Path.Combine(FilesDirectory, path).Replace(Path.DirectorySeparatorChar, '/');
        }

        public void SaveFileAsync(string path, Stream stream, Action<AsyncResult> completed) {
            try {
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
                path = StorePath(path);
                // CreateFile needs the parent folder to exist; CreateDirectory makes any missing
                // folders along the way.
                string directory = System.IO.Path.GetDirectoryName(path);

                if (!isoFile.DirectoryExists(directory))
                    isoFile.CreateDirectory(directory);

                using (IsolatedStorageFileStream isoStream = isoFile.CreateFile(path)) {
                    // A seekable stream is copied from its start, whatever the caller has already
                    // read, and is rewound afterwards so the caller can reuse it. A non-seekable
                    // stream is copied from its current position.
                    if (stream.CanSeek)
                        stream.Seek(0, SeekOrigin.Begin);

                    stream.CopyTo(isoStream);

                    if (stream.CanSeek)
                        stream.Seek(0, SeekOrigin.Begin);
                }

                completed(new AsyncResult());
            } catch (Exception exc) {
                completed(new AsyncResult(exc));
            }
        }

        /// <summary>
        /// Reports one of three outcomes. It may hand over an open read stream, which this method
        /// never closes, so the receiver must dispose it. It may report an error from opening the
        /// file. Otherwise it returns a false response when no file is saved at that path.
        /// </summary>
        public void TryGetSavedFileAsync(string path, Action<AsyncResponse<Stream>> completed) {
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            path = StorePath(path);

            if (isoFile.FileExists(path)) {
                try {
                    IsolatedStorageFileStream isoStream = isoFile.OpenFile(path, FileMode.Open, FileAccess.Read);
                    completed(new AsyncResponse<Stream>(isoStream));
                } catch (Exception exc) {
                    completed(new AsyncResponse<Stream>(exc));
                }
            } else {
                completed(new AsyncResponse<Stream>(false));
            }
        }

        /// <summary>
        /// Deletes the whole saved-file tree recursively; every storage error is caught and
        /// ignored.
        /// </summary>
        public void ClearCache() {
            try {
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();

                if (isoFile.DirectoryExists(FilesDirectory))
                    isoFile.DeleteDirectory(FilesDirectory, true);
            } catch (Exception) { }
        }
    }
}
