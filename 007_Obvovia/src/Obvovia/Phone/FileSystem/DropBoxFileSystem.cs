using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using Obvovia.Phone.Common;
using Obvovia.Phone.DropBox;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Presents the account's storage as it is: folders are directories and files are files. A
    /// path here is the service's own path without its leading separator, so "Photos\a.jpg" is
    /// "/Photos/a.jpg" there, and the base GetDirectoryId and GetFullPathAsync (identity) fit.
    /// </summary>
    public class DropBoxFileSystem : FileSystemAsync, IFileSystemExtension, ISearchExtension
    {
        /// <summary>
        /// The app's consumer key and secret, read once from the settings; every request is signed
        /// with them.
        /// </summary>
        public static DropBoxToken ConsumerToken { get; private set; }

        static DropBoxFileSystem()
        {
            ConsumerToken = new DropBoxToken
            {
                Token = ConfigurationManager.AppSettings["DropBoxKey"],
                Secret = ConfigurationManager.AppSettings["DropBoxSecret"]
            };
        }

        private DropBoxClient _client;
        /// <summary>
        /// Keyed by path, as the items of fetched listings and search results arrive; the Can...
        /// checks of an item need it to have been seen.
        /// </summary>
        private Dictionary<string, DropBoxDirectory> _directoriesCache = new Dictionary<string, DropBoxDirectory>();
        private Dictionary<string, DropBoxFile> _filesCache = new Dictionary<string, DropBoxFile>();

        public DropBoxFileSystem(DropBoxProvider provider, GlobalDirectory directory)
        {
            Provider = provider;
            Directory = directory;
        }

        public DropBoxProvider Provider { get; private set; }
        public GlobalDirectory Directory { get; private set; }

        #region IFileSystemExtension Members

        /// <summary>
        /// The connection string is the access token and its secret joined by the first "&amp;".
        /// The account quota is read first, which also tells whether the sign-in still holds.
        /// </summary>
        public void Load(string connection, Action<AsyncResult> completed)
        {
            int separator = connection.IndexOf('&');
            _client = new DropBoxClient(ConsumerToken, new DropBoxToken { Token = connection.Substring(0, separator), Secret = connection.Substring(separator + 1) });

            ExecuteQuery<DropBoxAccountInfo>(GetAccountInfoQuery, r =>
            {
                if (r.Error == null)
                {
                    // Size is the space in use; AvailableSize the allowance.
                    Directory.Size = r.Result.Quota.Normal + r.Result.Quota.Shared;
                    Directory.AvailableSize = r.Result.Quota.Quota;
                    Refresh("", true, true);
                    completed(new AsyncResult());
                }
                else
                {
                    completed(new AsyncResult(r.Error));
                }
            }, false);
        }

        public void Unload()
        {
            _client = null;
            _directoriesCache.Clear();
            _filesCache.Clear();
        }

        #endregion

        #region Queries

        /// <summary>
        /// A refused token (401) becomes AuthenticationDeniedException, so the account can be
        /// signed in again; other errors pass through.
        /// </summary>
        [Description("Get DropBox account info.")]
        private void GetAccountInfoQuery(Transaction<DropBoxAccountInfo> transaction)
        {
            _client.GetAccountInfoAsync(r =>
            {
                if (r.Error == null)
                {
                    transaction.End(r.Result);
                }
                else if (r.Error is WebException && (r.Error as WebException).Response is HttpWebResponse
                    && ((r.Error as WebException).Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                {
                    transaction.End(new AuthenticationDeniedException());
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        /// <summary>
        /// One listing per folder serves both GetDirectories and GetFiles, which filter it.
        /// </summary>
        [Description("Get DropBox folder content.")]
        private void GetFolderContentQuery(string path, Transaction<IList<FileSystemItem>> transaction)
        {
            _client.GetFolderContentAsync(path, r =>
            {
                if (r.Error == null)
                {
                    transaction.End(r.Result.Select(ConvertItem).ToList());
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        /// <summary>
        /// Folders become DropBoxDirectory, images with a thumbnail DropBoxPhoto (shown through the
        /// service's thumbnails), anything else DropBoxFile; each is cached under its path.
        /// </summary>
        private FileSystemItem ConvertItem(DropBoxItem item)
        {
            string path = Path.NormalizePath(item.Path);
            if (item.IsDir)
            {
                var directory = new DropBoxDirectory(item);
                _directoriesCache[path] = directory;
                return directory;
            }

            DropBoxFile file;
            if (item.ThumbExists && item.MimeType != null && item.MimeType.StartsWith("image/"))
            {
                file = new DropBoxPhoto(item, new Uri(_client.GetThumbnailUri(item.Path, "xl")));
            }
            else
            {
                file = new DropBoxFile(item);
            }
            if (item.ThumbExists)
            {
                file.Thumbnail = _client.GetThumbnailUri(item.Path, "m");
            }
            _filesCache[path] = file;
            return file;
        }

        /// <summary>
        /// Forgets the cached listing of path, so the next one asks the service again.
        /// </summary>
        protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            RemoveQuery<string, IList<FileSystemItem>>(GetFolderContentQuery, p => p == path);
        }

        #endregion

        #region GetDirectories & GetFiles

        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> completed)
        {
            completed(new AsyncResult<bool>(true));
        }

        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            GetFolderContent(path, true, completed);
        }

        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            GetFolderContent(path, false, completed);
        }

        /// <summary>
        /// Before Load the listings are empty instead of failing.
        /// </summary>
        private void GetFolderContent(string path, bool directories, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            if (_client == null)
            {
                completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
                return;
            }

            ExecuteQuery<string, IList<FileSystemItem>>(GetFolderContentQuery, path, r =>
            {
                if (r.Error == null)
                {
                    completed(new AsyncResult<IList<FileSystemItem>>(r.Result.Where(i => i.IsDirectory == directories).ToList()));
                }
                else
                {
                    completed(new AsyncResult<IList<FileSystemItem>>(r.Error));
                }
            }, true);
        }

        protected override void GetDirectoryOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            if (_directoriesCache.ContainsKey(path))
            {
                completed(new AsyncResult<FileSystemItem>(_directoriesCache[path]));
                return;
            }

            base.GetDirectoryOverride(path, completed);
        }

        protected override void GetFileOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            if (_filesCache.ContainsKey(path))
            {
                completed(new AsyncResult<FileSystemItem>(_filesCache[path]));
            }
            else
            {
                completed(new AsyncResult<FileSystemItem>(new FileNotFoundException(path)));
            }
        }

        /// <summary>
        /// The root and the folders seen in a listing can take new items.
        /// </summary>
        private bool IsKnownDirectory(string path)
        {
            return string.IsNullOrWhiteSpace(path) || _directoriesCache.ContainsKey(path);
        }

        #endregion

        #region Link

        /// <summary>
        /// A file's link is a share link the service makes on request.
        /// </summary>
        protected override void GetFileLinkOverride(string path, Action<AsyncResult<Uri>> completed)
        {
            _client.GetLinkAsync(path, r =>
            {
                if (r.Error == null)
                {
                    completed(new AsyncResult<Uri>(new Uri(r.Result.Url)));
                }
                else
                {
                    completed(new AsyncResult<Uri>(r.Error));
                }
            });
        }

        #endregion

        #region DownloadFile

        protected override bool CanDownloadFileOverride(string path)
        {
            return _filesCache.ContainsKey(path);
        }

        protected override void DownloadFileOverride(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            ExecuteTransaction<string, Stream>(DownloadFileTransaction, path, progressChanged, completed);
        }

        private void DownloadFileTransaction(string path, Transaction<Stream> transaction)
        {
            _client.DownloadFile(path, p => transaction.UpdateProgress(p), r =>
            {
                if (r.Error == null)
                {
                    // The client leaves its copy positioned at the end; readers start at the
                    // beginning.
                    r.Result.Position = 0;
                    transaction.End(r.Result);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        #endregion

        #region UploadFile

        protected override bool CanUploadFileOverride(string path)
        {
            return IsKnownDirectory(path);
        }

        /// <summary>
        /// path is the target folder (a new item has no Id yet); the file keeps item.Name, and the
        /// service numbers it when the name is taken.
        /// </summary>
        protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, Stream, FileSystemItem>(UploadFileTransaction, path, item, fileStream, progressChanged, completed);
        }

        private void UploadFileTransaction(string path, FileSystemItem item, Stream fileStream, Transaction<FileSystemItem> transaction)
        {
            _client.UploadFileAsync(path, item.Name, fileStream, p => transaction.UpdateProgress(p), r =>
            {
                if (r.Error == null)
                {
                    Refresh(path, true, true);
                    transaction.End(ConvertItem(r.Result));
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        #endregion

        #region CreateDirectory

        protected override bool CanCreateDirectoryOverride(string path)
        {
            return IsKnownDirectory(path);
        }

        protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, FileSystemItem>(CreateDirectoryTransaction, path, item, completed);
        }

        private void CreateDirectoryTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            _client.CreateFolderAsync(Path.Combine(path, item.Name), r =>
            {
                if (r.Error == null)
                {
                    Refresh(path, true, true);
                    transaction.End(ConvertItem(r.Result));
                }
                else
                {
                    transaction.End(MapClash(r.Error, m => new DuplicatedDirectoryException(m)));
                }
            });
        }

        /// <summary>
        /// The service explains a name clash as "... already exists ..."; that one becomes the
        /// app's duplicate exception, so the user is told the name is taken.
        /// </summary>
        private static Exception MapClash(Exception error, Func<string, Exception> duplicated)
        {
            if (error is DropboxException && error.Message.Contains("already exists"))
            {
                return duplicated(error.Message);
            }
            return error;
        }

        #endregion

        #region Copy & Move

        protected override bool CanCopyFileOverride(string sourceFilePath, string targetFilePath)
        {
            return _filesCache.ContainsKey(sourceFilePath) && IsKnownDirectory(Path.GetParentPath(targetFilePath))
                && Path.GetParentPath(sourceFilePath) != Path.GetParentPath(targetFilePath);
        }

        protected override bool CanCopyDirectoryOverride(string sourceDirPath, string targetDirPath)
        {
            return _directoriesCache.ContainsKey(sourceDirPath) && IsKnownDirectory(Path.GetParentPath(targetDirPath))
                && !Path.IsParentDirectory(sourceDirPath, Path.GetParentPath(targetDirPath));
        }

        protected override bool CanMoveFileOverride(string sourceFilePath, string destDirPath)
        {
            return CanCopyFileOverride(sourceFilePath, destDirPath);
        }

        protected override bool CanMoveDirectoryOverride(string sourceDirPath, string destDirPath)
        {
            return CanCopyDirectoryOverride(sourceDirPath, destDirPath)
                && Path.GetParentPath(sourceDirPath) != Path.GetParentPath(destDirPath);
        }

        protected override void CopyFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, string, FileSystemItem>(CopyItemTransaction, sourceFilePath, targetFilePath, completed);
        }

        protected override void CopyDirectoryOverride(string sourceDirPath, string targetDirPath, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, string, FileSystemItem>(CopyItemTransaction, sourceDirPath, targetDirPath, completed);
        }

        protected override void MoveFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, string, FileSystemItem>(MoveItemTransaction, sourceFilePath, targetFilePath, completed);
        }

        protected override void MoveDirectoryOverride(string sourceDirPath, string targetDirPath, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, string, FileSystemItem>(MoveItemTransaction, sourceDirPath, targetDirPath, completed);
        }

        /// <summary>
        /// Only the target folder's listing changes on a copy.
        /// </summary>
        private void CopyItemTransaction(string sourcePath, string targetPath, Transaction<FileSystemItem> transaction)
        {
            _client.CopyItemAsync(sourcePath, targetPath, r => EndChange(transaction, r, Path.GetParentPath(targetPath)));
        }

        /// <summary>
        /// Moves and renames: both folders' listings change.
        /// </summary>
        private void MoveItemTransaction(string sourcePath, string targetPath, Transaction<FileSystemItem> transaction)
        {
            _client.MoveItemAsync(sourcePath, targetPath, r => EndChange(transaction, r, Path.GetParentPath(sourcePath), Path.GetParentPath(targetPath)));
        }

        /// <summary>
        /// Ends a copy, move or rename with the item the service answered, after refreshing the
        /// folders it changed; a name clash ends it with DuplicatedFileException.
        /// </summary>
        private void EndChange(Transaction<FileSystemItem> transaction, DropboxAsyncResult<DropBoxItem> r, params string[] changedFolders)
        {
            if (r.Error == null)
            {
                foreach (string folder in changedFolders.Distinct())
                {
                    Refresh(folder, true, true);
                }
                transaction.End(ConvertItem(r.Result));
            }
            else
            {
                transaction.End(MapClash(r.Error, m => new DuplicatedFileException(m)));
            }
        }

        #endregion

        #region Update (rename)

        protected override bool CanUpdateFileOverride(string path)
        {
            return _filesCache.ContainsKey(path);
        }

        protected override bool CanUpdateDirectoryOverride(string path)
        {
            return _directoriesCache.ContainsKey(path);
        }

        /// <summary>
        /// The only property is the name, whose change is a move within the same folder; an
        /// unchanged name ends at once with the item.
        /// </summary>
        protected override void UpdateFileOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, FileSystemItem>(RenameTransaction, path, item, completed);
        }

        protected override void UpdateDirectoryOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, FileSystemItem>(RenameTransaction, path, item, completed);
        }

        private void RenameTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            if (item.Name == Path.GetFileName(path))
            {
                transaction.End(item);
                return;
            }
            MoveItemTransaction(path, Path.Combine(Path.GetParentPath(path), item.Name), transaction);
        }

        #endregion

        #region Delete

        protected override bool CanDeleteFileOverride(string path)
        {
            return _filesCache.ContainsKey(path);
        }

        protected override bool CanDeleteDirectoryOverride(string path)
        {
            return _directoriesCache.ContainsKey(path);
        }

        protected override void DeleteFileOverride(string path, Action<AsyncResult> completed)
        {
            DeleteItem(path, completed);
        }

        protected override void DeleteDirectoryOverride(string path, Action<AsyncResult> completed)
        {
            DeleteItem(path, completed);
        }

        private void DeleteItem(string path, Action<AsyncResult> completed)
        {
            ExecuteTransaction<string, bool>(DeleteItemTransaction, path, r =>
            {
                if (r.Error == null)
                {
                    completed(new AsyncResult());
                }
                else
                {
                    completed(new AsyncResult(r.Error));
                }
            });
        }

        private void DeleteItemTransaction(string path, Transaction<bool> transaction)
        {
            _client.DeleteItemAsync(path, r =>
            {
                if (r.Error == null)
                {
                    _filesCache.Remove(path);
                    _directoriesCache.Remove(path);
                    Refresh(Path.GetParentPath(path), true, true);
                    transaction.End(true);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        #endregion

        #region ISearchExtension Members

        /// <summary>
        /// Searches the names below path; each hit points at the folder that holds it.
        /// </summary>
        public void SearchAsync(string path, string query, Action<AsyncResult<IList<FileSystemSearchItem>>> completed)
        {
            _client.SearchAsync(query, Path.NormalizePath(path), completed: r =>
            {
                if (r.Error == null)
                {
                    completed(new AsyncResult<IList<FileSystemSearchItem>>(r.Result.Select(item => new FileSystemSearchItem
                    {
                        DirectoryId = Path.GetParentPath(item.Path),
                        Item = ConvertItem(item)
                    }).ToList()));
                }
                else
                {
                    completed(new AsyncResult<IList<FileSystemSearchItem>>(r.Error));
                }
            });
        }

        #endregion
    }
}
