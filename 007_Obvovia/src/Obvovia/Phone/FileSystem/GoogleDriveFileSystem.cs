/*
 * Exposes a user's Google Drive as a hierarchical file system for the C1 file explorer, in which
 * each path segment is a Drive item ID rather than a title. Load exchanges the stored refresh
 * token for an access token, and until that succeeds, folder and file listings come back empty.
 * Most operations run as a base-class query or transaction that builds a GoogleDriveClient with
 * the current access token and ends the transaction from the client's callback. Folder and file
 * listings fill two ID-keyed caches that later lookups, downloads and several Can* checks read.
 * Operations that change Drive refresh the affected folder listings afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using C1.Phone.FileExplorer;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google;
using Obvovia.Phone.Google.Drive;
using Obvovia.Phone.Google.Picasa;

namespace Obvovia.Phone.FileSystem
{
    public class GoogleDriveFileSystem : FileSystemAsync, IFileSystemExtension, ISearchExtension
    {
        /// <summary>
        /// Runs once before the type is first used, so ClientId, ClientSecret and Scopes come from
        /// app settings and are shared by every instance, not supplied per connection.
        /// </summary>
        static GoogleDriveFileSystem()
        {
            ClientId = Obvovia.Phone.Common.ConfigurationManager.AppSettings["GoogleId"];
            ClientSecret = Obvovia.Phone.Common.ConfigurationManager.AppSettings["GoogleSecret"];
            Scopes = Obvovia.Phone.Common.ConfigurationManager.AppSettings["GoogleDriveScopes"];
        }

        /// <summary>
        /// Drive's folder MIME type: listings filter on it (= for folders, != for files),
        /// ConvertFile classifies items by it, and CreateDirectoryTransaction sets it on new
        /// folders.
        /// </summary>
        private const string _folderMimeType = "application/vnd.google-apps.folder";

        #region Google Fields
        /// <summary>
        /// Partial-response field selectors passed to the Drive client. The items(...) forms shape
        /// list responses and the bare form shapes a single-item response. File listings also ask
        /// for download, thumbnail and image metadata that folder listings do not request.
        /// </summary>
        private const string _filesFields = "items(id,title,parents(id,isRoot),mimeType,thumbnailLink,webContentLink,alternateLink,downloadUrl,fileExtension,imageMediaMetadata(width,height,location),shared)";
        private const string _directoryFields = "id,title,parents(id,isRoot),mimeType,alternateLink,shared";
        private const string _directoriesFields = "items(id,title,parents(id,isRoot),mimeType,alternateLink,shared)";

        /// <summary>
        /// Search hits carry the links and parent data needed to place each result, but unlike
        /// _filesFields they do not request extension or image metadata.
        /// </summary>
        private const string _searchFields = "items(id,title,parents(id,isRoot),mimeType,thumbnailLink,webContentLink,alternateLink,downloadUrl,shared)";
        
        #endregion Google Fields

        /// <summary>
        /// _refreshToken is the credential handed to Load, and _authToken is the access token
        /// obtained from it. An empty _authToken means not loaded, and the listing overrides treat
        /// that as an empty drive.
        /// </summary>
        private string _refreshToken = "";
        private string _authToken = "";

        /// <summary>
        /// Items seen in listings, keyed by Drive ID: folders come from GetDirectoriesQuery and
        /// files from GetFilesQuery. A relisting overwrites existing entries, Refresh leaves them
        /// in place, and Unload clears them.
        /// </summary>
        private Dictionary<string, GoogleDriveDirectory> _directoriesCache = new Dictionary<string, GoogleDriveDirectory>();
        private Dictionary<string, GoogleDriveFile> _filesCache = new Dictionary<string, GoogleDriveFile>();

        #region Properties

        public static string ClientId { get; private set; }

        public static string ClientSecret { get; private set; }

        public static string Scopes { get; private set; }

        public GoogleDriveProvider Provider { get; private set; }

        public GlobalDirectory Directory { get; private set; }

        private bool HasElevatedPermissions
        {
            get
            {
                return true;
            }
        }

        #endregion Properties

        #region Constructor

        public GoogleDriveFileSystem(GoogleDriveProvider provider, GlobalDirectory directory)
        {
            Provider = provider;
            Directory = directory;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Stores the connection string as the refresh token and exchanges it for an access token
        /// through RefreshTokenIfNeeded. The typed string result is reduced to a plain AsyncResult
        /// that carries only success or the error. Listings return nothing until this has completed
        /// successfully.
        /// </summary>
        public void Load(string connection, Action<AsyncResult> completed)
        {
            _refreshToken = connection;

            ExecuteQuery<string>(RefreshTokenIfNeeded, r =>
            {
                if (r.Error == null)
                {
                    completed(new AsyncResult());
                }
                else
                {
                    completed(new AsyncResult(r.Error));
                }
            },
            false);
        }

        /// <summary>
        /// On success, the new access token is kept in _authToken and used for every later
        /// GoogleDriveClient. An OAuth invalid_grant reply, meaning the refresh token itself was
        /// rejected, becomes AuthenticationDeniedException so callers can tell revoked access apart
        /// from other failures.
        /// </summary>
        private void RefreshTokenIfNeeded(Transaction<string> transaction)
        {
            if (HasElevatedPermissions)
            {
                GoogleClient.RefreshAccessTokenAsync(_refreshToken, ClientId, ClientSecret, r =>
                    {
                        if (r.Error == null)
                        {
                            _authToken = r.Result.AccessToken;
                            transaction.End(_authToken);
                        }
                        else if (r.Error.Message == "invalid_grant")
                        {
                            transaction.End(new AuthenticationDeniedException());
                            return;
                        }
                        else
                        {
                            transaction.End(r.Error);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Clears the access token, which makes listings return empty again, and empties both item
        /// caches. _refreshToken is left as it is until the next Load replaces it.
        /// </summary>
        public void Unload()
        {
            _authToken = "";
            _directoriesCache.Clear();
            _filesCache.Clear();
        }
        #endregion Public Methods

        /// <summary>
        /// A blank ID maps to the empty path, which the listing overrides treat as the Drive root.
        /// </summary>
        public override void GetFullPathAsync(string directoryId, Action<AsyncResult<string>> completed)
        {
            if (string.IsNullOrWhiteSpace(directoryId))
            {
                completed(new AsyncResult<string>(""));
                return;
            }

            // Caps the upward walk at 10 parent lookups below the starting folder.
            GetFullPathWithRetriesAsync(directoryId, 10, completed);
        }

        /// <summary>
        /// Walks up from directoryId through each folder's first parent, then combines the IDs on
        /// the way back down. The walk stops at a folder with no parent, at a folder whose parents
        /// include the root, or when retries reaches 0, and that folder's own ID becomes the first
        /// segment. Example: C is under B, B is under A, and A sits directly in root. C recurses to
        /// B and B recurses to A, which returns "A"; B then yields A/B and C yields A/B/C. Starting
        /// at 10, a path holds at most 11 IDs.
        /// </summary>
        private void GetFullPathWithRetriesAsync(string directoryId, int retries = 10, Action<AsyncResult<string>> completed = null)
        {
            GetDirectory(directoryId, r =>
            {
                if (r.Error == null)
                {
                    var directory = r.Result as GoogleDriveDirectory;

                    // Only the first parent is followed, so an item with several parents still
                    // gets a single path.
                    var parent = directory.Parents.FirstOrDefault();
                    if (retries <= 0 || parent == null || directory.Parents.Any(p => p.IsRoot))
                    {
                        completed(new AsyncResult<string>(directoryId));
                        return;
                    }

                    var id = parent.Id;
                    var nextRetry = retries - 1;
                    GetFullPathWithRetriesAsync(id, nextRetry,
                        r2 =>
                        {
                            if (r2.Error == null)
                            {
                                // Appends this folder's ID after the parent's resolved path. An
                                // error anywhere up the chain fails the whole result.
                                completed(new AsyncResult<string>(Path.Combine(r2.Result, directory.Id)));
                            }
                            else
                            {
                                completed(new AsyncResult<string>(r2.Error));
                            }
                        });
                }
                else
                {
                    completed(new AsyncResult<string>(r.Error));
                }
            });
        }   

        /// <summary>
        /// The last path segment is the folder's Drive ID, because paths are chains of IDs built by
        /// GetFullPathAsync.
        /// </summary>
        public override string GetDirectoryId(string fullPath)
        {
            return Path.GetFileName(fullPath);
        }

        /// <summary>
        /// Removes the GetDirectoriesQuery and GetFilesQuery entries whose parameter equals this
        /// folder ID, so the next listing of that folder goes back to Drive. The root is keyed by
        /// the empty ID, matching the "" that the listing overrides pass for an empty path. The two
        /// ID caches keep their entries.
        /// </summary>
        protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            var dirId = Path.GetFileName(path);

            RemoveQuery<string, IList<GoogleDriveDirectory>>(GetDirectoriesQuery, param => param == dirId);
            RemoveQuery<string, IList<GoogleDriveFile>>(GetFilesQuery, param => param == dirId);
        }

        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> existsCompleted)
        {
            existsCompleted(new AsyncResult<bool>(true));
        }

        /// <summary>
        /// Lists the subfolders of the folder named by the last segment of path. An empty path
        /// stands for the root and reaches GetDirectoriesQuery as "", which that query turns into
        /// "root". With no access token, it returns an empty list without contacting Drive.
        /// </summary>
        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            if (string.IsNullOrWhiteSpace(_authToken))
            {
                completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[0]));
                return;
            }

            var dirId = string.IsNullOrWhiteSpace(path) ? "" : Path.GetFileName(path);

            ExecuteQuery<string, IList<GoogleDriveDirectory>>(GetDirectoriesQuery, dirId, resp =>
            {
                if (resp.Error == null)
                {
                    completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Cast<FileSystemItem>().ToList()));
                }
                else
                {
                    completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                }
            }, true);
        }

        /// <summary>
        /// Follows the same flow as GetDirectoriesOverride, but lists non-folder items through
        /// GetFilesQuery.
        /// </summary>
        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            if (string.IsNullOrWhiteSpace(_authToken))
            {
                completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[0]));
                return;
            }

            var dirId = string.IsNullOrWhiteSpace(path) ? "" : Path.GetFileName(path);

            ExecuteQuery<string, IList<GoogleDriveFile>>(GetFilesQuery, dirId, resp =>
            {
                if (resp.Error == null)
                {
                    completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Cast<FileSystemItem>().ToList()));
                }
                else
                {
                    completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                }
            }, true);
        }

        /// <summary>
        /// Answers from _directoriesCache when the folder was seen in an earlier listing. Otherwise
        /// it fetches the folder with GetDirectoryTransaction, whose result is not added to the
        /// cache.
        /// </summary>
        protected override void GetDirectoryOverride(string dirId, Action<AsyncResult<FileSystemItem>> completed)
        {
            if (_directoriesCache.ContainsKey(dirId))
            {
                completed(new AsyncResult<FileSystemItem>(_directoriesCache[dirId]));
                return;
            }

            ExecuteQuery<string, GoogleDriveDirectory>(GetDirectoryTransaction, dirId, r =>
            {
                if (r.Error == null)
                {
                    completed(new AsyncResult<FileSystemItem>(r.Result));
                }
                else
                {
                    completed(new AsyncResult<FileSystemItem>(r.Error));
                }
            }, true);
        }

        /// <summary>
        /// Resolves only files that are already in _filesCache from an earlier listing of their
        /// folder.
        /// </summary>
        protected override void GetFileOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            var fileId = Path.GetFileName(path);

            if (_filesCache.ContainsKey(fileId))
            {
                completed(new AsyncResult<FileSystemItem>(_filesCache[fileId]));
                return;
            }

            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        #region Queries

        /// <summary>
        /// Builds a Drive search for non-trashed folders whose parents include dirId, using "root"
        /// when the ID is empty. Each result becomes a GoogleDriveDirectory that is also stored in
        /// _directoriesCache. That cache is read later by GetDirectoryOverride,
        /// CanCreateDirectoryOverride and CanDeleteDirectoryOverride.
        /// </summary>
        [Description("Get Google Drive directories.")]
        void GetDirectoriesQuery(string dirId, Transaction<IList<GoogleDriveDirectory>> response)
        {
            dirId = string.IsNullOrWhiteSpace(dirId) ? "root" : dirId;
            var query = string.Format("mimeType = '{0}' and '{1}' in parents and trashed=false", _folderMimeType, dirId);

            if (!HasElevatedPermissions) return;

            var client = new GoogleDriveClient(_authToken);

            client.GetFilesAsync(query, _directoriesFields, r =>
            {
                if (r.Error == null)
                {
                    var directories = new List<GoogleDriveDirectory>();

                    foreach (var file in r.Result)
                    {
                        var dir = new GoogleDriveDirectory(file);
                        // Overwrites any older entry for the same ID, so the cache holds the most
                        // recently listed state.
                        _directoriesCache[file.Id] = dir;
                        directories.Add(dir);
                    }

                    response.End(directories);
                }
                else
                {
                    response.End(r.Error);
                }
            });
        }

        /// <summary>
        /// Fetches one item by ID with the folder field set and returns it as a
        /// GoogleDriveDirectory. If the ID names a non-folder, ConvertFile returns another type and
        /// the as cast yields null.
        /// </summary>
        [Description("Get Google Drive directory.")]
        void GetDirectoryTransaction(string dirId, Transaction<GoogleDriveDirectory> response)
        {
            GoogleDriveClient client = new GoogleDriveClient(_authToken);

            client.GetFileAsync(dirId, _directoryFields, r =>
                {
                    if (r.Error == null)
                    {
                        response.End(ConvertFile(r.Result) as GoogleDriveDirectory);
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
        }

        /// <summary>
        /// Mirrors GetDirectoriesQuery for non-folder items. It converts each result through
        /// ConvertFile and stores it in _filesCache, which the download, delete and file-lookup
        /// paths rely on.
        /// </summary>
        [Description("Get Google Drive files.")]
        void GetFilesQuery(string dirId, Transaction<IList<GoogleDriveFile>> response)
        {
            dirId = string.IsNullOrWhiteSpace(dirId) ? "root" : dirId;
            var query = string.Format("mimeType != '{0}' and '{1}' in parents and trashed=false", _folderMimeType, dirId);

            if (!HasElevatedPermissions) return;

            var client = new GoogleDriveClient(_authToken);
            client.GetFilesAsync(query, _filesFields, r =>
            {
                if (r.Error == null)
                {
                    var files = new List<GoogleDriveFile>();

                    foreach (var file in r.Result)
                    {
                        var item = ConvertFile(file) as GoogleDriveFile;
                        _filesCache[file.Id] = item;
                        files.Add(item);
                    }

                    response.End(files);
                }
                else
                {
                    response.End(r.Error);
                }
            });
        }

        /// <summary>
        /// Chooses the item type by MIME type alone. The folder type gives GoogleDriveDirectory,
        /// exactly image/jpeg or image/png gives GoogleDrivePhoto, and anything else, including
        /// other image types such as image/gif, gives GoogleDriveFile.
        /// </summary>
        private FileSystemItem ConvertFile(Google.Drive.File file)
        {
            FileSystemItem result;

            if (file.MimeType == _folderMimeType)
            {
                result = new GoogleDriveDirectory(file);
            }
            else if (file.MimeType == "image/jpeg" || file.MimeType == "image/png")
            {
                result = new GoogleDrivePhoto(file);
            }
            else
            {
                result = new GoogleDriveFile(file);
            }

            return result;
        }
        #endregion Queries

        /// <summary>
        /// A file can be downloaded only if it is in _filesCache and its Content is non-null; a
        /// file that was never listed reports false.
        /// </summary>
        protected override bool CanDownloadFileOverride(string path)
        {
            var fileId = Path.GetFileName(path);
            GoogleDriveFile file;

            if (_filesCache.TryGetValue(fileId, out file))
            {
                return (file.Content != null);
            }

            return false;
        }

        protected override void DownloadFileOverride(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            ExecuteTransaction<string, Stream>(DownloadFileTransaction, path, progressChanged, completed);
        }

        /// <summary>
        /// Downloads from the DownloadUri of the file's cached entry, so the file must have been
        /// listed first. CanDownloadFileOverride checks the same cache.
        /// </summary>
        [Description("Download Google Drive file.")]
        public void DownloadFileTransaction(string path, Transaction<Stream> transaction)
        {
            if (!HasElevatedPermissions)
                return;

            var fileId = Path.GetFileName(path);

            GoogleDriveClient client = new GoogleDriveClient(_authToken);
            GoogleDriveFile file = _filesCache[fileId];
            client.DownloadFileAsync(file.DownloadUri, r =>
                {
                    if (r.Error == null)
                    {
                        transaction.End(r.Result);
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
        }

        protected override bool CanUploadFileOverride(string path)
        {
            return true;
        }

        /// <summary>
        /// On success, refreshes path (the destination folder) so its listing shows the new file,
        /// then returns the created item.
        /// </summary>
        protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, GoogleDriveFile, Stream, GoogleDriveFile>(UploadFileTransaction, path, item as GoogleDriveFile, fileStream, progressChanged, r =>
            {
                if (r.Error == null)
                {
                    Refresh(path, true, true);
                    completed(new AsyncResult<FileSystemItem>(r.Result));
                }
                else
                {
                    completed(new AsyncResult<FileSystemItem>(r.Error));
                }
            });
        }

        /// <summary>
        /// Creates the Drive file with the item's name and content type under the folder named by
        /// the last segment of path, or under root when that segment is empty. Upload percentages
        /// are passed to the transaction as they arrive, and the server's record of the new file is
        /// returned.
        /// </summary>
        void UploadFileTransaction(string path, GoogleDriveFile item, Stream fileStream, Transaction<GoogleDriveFile> transaction)
        {
            GoogleDriveClient client = new GoogleDriveClient(_authToken);

            var dirId = Path.GetFileName(path);
            if(string.IsNullOrWhiteSpace(dirId))
            {
                dirId = "root";
            }

            var file = new Google.Drive.File
                       {
                           Title = item.Name, 
                           MimeType = item.ContentType,
                           Parents = new Parent[]
                                     {
                                         new Parent
                                         {
                                             Id = dirId
                                         }
                                     }
                       };

            client.UploadFileAsync(file, fileStream, percentage =>
                {
                    transaction.UpdateProgress(percentage);
                },
                r =>
                {
                    if (r.Error == null)
                    {
                        transaction.End(new GoogleDriveFile(r.Result));
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
        }

        /// <summary>
        /// A folder can be created at the root, where the last segment is empty, or inside a folder
        /// already known from a listing.
        /// </summary>
        protected override bool CanCreateDirectoryOverride(string path)
        {
            var dir = Path.GetFileName(path);
            return string.IsNullOrWhiteSpace(dir) || _directoriesCache.ContainsKey(dir);
        }

        protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, FileSystemItem>(CreateDirectoryTransaction, path, item, completed);
        }

        /// <summary>
        /// path is the parent folder, not the new folder, and the new folder's title comes from
        /// item.Name. After the insert, the parent listing is refreshed so the new folder appears,
        /// and the server's record is returned.
        /// </summary>
        private void CreateDirectoryTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            var parentId = Path.GetFileName(path);
            if (string.IsNullOrWhiteSpace(parentId))
            {
                parentId = "root";
            }

            var file = new Google.Drive.File
                       {
                           Title = item.Name,
                           MimeType = _folderMimeType,
                           Parents = new Parent[]
                                     {
                                         new Parent
                                         {
                                             Id = parentId
                                         }
                                     }
                       };

            if (!HasElevatedPermissions)
                return;

            var client = new GoogleDriveClient(_authToken);
            client.InsertFileAsync(file, _directoryFields, r =>
            {
                if (r.Error == null)
                {
                    var dir = new GoogleDriveDirectory(r.Result);

                    Refresh(path, true, true);

                    transaction.End(dir);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        protected override bool CanCopyFileOverride(string sourceFilePath, string targetFilePath)
        {
            return true;
        }

        protected override void CopyFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, string, FileSystemItem>(CopyFileTransaction, sourceFilePath, targetFilePath, completed);
        }

        /// <summary>
        /// Asks Drive to copy the source ID into the target folder; the request body sets only the
        /// new parent.
        /// </summary>
        private void CopyFileTransaction(string sourceFilePath, string targetFilePath, Transaction<FileSystemItem> transaction)
        {
            var sourceFileId = Path.GetFileName(sourceFilePath);

            // For copy and move, the target path is the new item's path, and the last segment of
            // its parent path names the destination folder.
            var targetFolderId = Path.GetFileName(Path.GetParentPath(targetFilePath));
            if (string.IsNullOrWhiteSpace(targetFolderId))
            {
                targetFolderId = "root";
            }

            if (!HasElevatedPermissions)
                return;

            var client = new GoogleDriveClient(_authToken);

            var body = new Google.Drive.File
                       {
                           Parents = new[]
                                     {
                                         new Parent
                                         {
                                             Id = targetFolderId
                                         }
                                     }
                       };

            client.CopyFileAsync(sourceFileId, body, _directoryFields, r =>
            {
                if (r.Error == null)
                {
                    // Only the target folder's listing is refreshed, because a copy leaves the
                    // source folder's contents unchanged.
                    Refresh(Path.GetParentPath(targetFilePath), false, false);
                    transaction.End(new GoogleDriveFile(r.Result));
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        /// <summary>
        /// Allowed only when the parent folders differ. For example, A/X to A/Y shares parent A and
        /// is refused, while A/X to C/X is allowed.
        /// </summary>
        protected override bool CanMoveDirectoryOverride(string sourceDirPath, string targetDirPath)
        {
            var sourceFolder = Path.GetParentPath(sourceDirPath);
            var targetFolder = Path.GetParentPath(targetDirPath);

            return sourceFolder != targetFolder;
        }

        protected override void MoveDirectoryOverride(string sourceDirPath, string targetDirPath, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, string, FileSystemItem>(MoveDirectoryTransaction, sourceDirPath, targetDirPath, completed);
        }

        /// <summary>
        /// Moves the folder by updating its parents to the single target folder, then refreshes
        /// both the old and the new parent listings. A Drive error whose message contains "already
        /// exists" becomes DuplicatedDirectoryException so callers can report a name clash.
        /// </summary>
        private void MoveDirectoryTransaction(string sourceDirPath, string targetDirPath, Transaction<FileSystemItem> transaction)
        {
            var sourceDirId = Path.GetFileName(sourceDirPath);

            var targetParentDirId = Path.GetFileName(Path.GetParentPath(targetDirPath));
            if (string.IsNullOrWhiteSpace(targetParentDirId))
            {
                targetParentDirId = "root";
            }

            if (!HasElevatedPermissions)
                return;

            var client = new GoogleDriveClient(_authToken);

            var body = new Google.Drive.File
                       {
                           Id = sourceDirId,
                           Parents = new[]
                                     {
                                         new Parent
                                         {
                                             Id = targetParentDirId
                                         }
                                     }
                       };

            client.UpdateFileAsync(body, _directoryFields, r =>
            {
                if (r.Error == null)
                {
                    Refresh(Path.GetParentPath(sourceDirPath), false, false);
                    Refresh(Path.GetParentPath(targetDirPath), false, false);
                    transaction.End(new GoogleDriveDirectory(r.Result));
                }
                else
                {
                    if (r.Error.Message.Contains("already exists"))
                    {
                        transaction.End(new DuplicatedDirectoryException(r.Error.Message));
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                }
            });
        }

        /// <summary>
        /// Uses the same parent-path comparison as CanMoveDirectoryOverride.
        /// </summary>
        protected override bool CanMoveFileOverride(string sourceFilePath, string targetDirPath)
        {
            var sourceFolder = Path.GetParentPath(sourceFilePath);
            var targetFolder = Path.GetParentPath(targetDirPath);

            return sourceFolder != targetFolder;
        }

        protected override void MoveFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, string, FileSystemItem>(MoveFileTransaction, sourceFilePath, targetFilePath, completed);
        }

        /// <summary>
        /// Performs the same parent-update move as MoveDirectoryTransaction, but for a file and
        /// without the duplicate-name mapping.
        /// </summary>
        private void MoveFileTransaction(string sourceFilePath, string targetFilePath, Transaction<FileSystemItem> transaction)
        {
            var sourceFileId = Path.GetFileName(sourceFilePath);

            var targetFolderId = Path.GetFileName(Path.GetParentPath(targetFilePath));
            if (string.IsNullOrWhiteSpace(targetFolderId))
            {
                targetFolderId = "root";
            }

            if (!HasElevatedPermissions)
                return;

            var client = new GoogleDriveClient(_authToken);

            var body = new Google.Drive.File
                          {
                              Id = sourceFileId,
                              Parents = new[]
                                        {
                                            new Parent
                                            {
                                                Id = targetFolderId
                                            }
                                        }
                          };

            client.UpdateFileAsync(body, null, r =>
            {
                if (r.Error == null)
                {
                    Refresh(Path.GetParentPath(sourceFilePath), false, false);
                    Refresh(Path.GetParentPath(targetFilePath), false, false);
                    transaction.End(new GoogleDriveFile(r.Result));
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        protected override bool CanUpdateDirectoryOverride(string path)
        {
            return true;
        }

        /// <summary>
        /// Folders and files are renamed the same way, because both are Drive items updated by ID.
        /// </summary>
        protected override void UpdateDirectoryOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            UpdateFileOverride(path, item, completed);
        }

        protected override bool CanUpdateFileOverride(string path)
        {
            return true;
        }

        protected override void UpdateFileOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, FileSystemItem>(UpdateFileTransaction, path, item, completed);
        }

        /// <summary>
        /// Sends only the item's ID and new Title, so this performs a rename; the ID comes from
        /// item.Id, not from path. After the containing folder's listing is refreshed, the caller's
        /// item is returned rather than the server's response.
        /// </summary>
        private void UpdateFileTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            var folderPath = Path.GetParentPath(path);

            var body = new Google.Drive.File
                       {
                           Id = item.Id,
                           Title = item.Name
                       };

            if (!HasElevatedPermissions)
                return;

            var client = new GoogleDriveClient(_authToken);
            client.UpdateFileAsync(body, null, r =>
            {
                if (r.Error == null)
                {
                    Refresh(folderPath, true, true);
                    transaction.End(item);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });

        }

        /// <summary>
        /// Only folders known from a listing can be deleted.
        /// </summary>
        protected override bool CanDeleteDirectoryOverride(string path)
        {
            var dirId = Path.GetFileName(path);
            return _directoriesCache.ContainsKey(dirId);
        }

        protected override void DeleteDirectoryOverride(string path, Action<AsyncResult> completed)
        {
            ExecuteTransaction<string, bool>(DeleteDirectoryTransaction, path, r =>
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

        /// <summary>
        /// Deletes the item named by the last segment of path, then refreshes the parent listing so
        /// the folder drops out of it.
        /// </summary>
        private void DeleteDirectoryTransaction(string path, Transaction<bool> transaction)
        {
            var dirId = Path.GetFileName(path);

            if (!HasElevatedPermissions)
                return;

            var client = new GoogleDriveClient(_authToken);
            client.DeleteFileAsync(dirId, r =>
            {
                if (r.Error == null)
                {
                    Refresh(Path.GetParentPath(path), true, true);
                    transaction.End(true);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });

        }

        /// <summary>
        /// Only files known from a listing can be deleted.
        /// </summary>
        protected override bool CanDeleteFileOverride(string path)
        {
            var fileId = Path.GetFileName(path);
            return _filesCache.ContainsKey(fileId);
        }

        protected override void DeleteFileOverride(string path, Action<AsyncResult> completed)
        {
            ExecuteTransaction<string, bool>(DeleteFileTransaction, path, r =>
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

        /// <summary>
        /// Works the same way as DeleteDirectoryTransaction, but for a file ID.
        /// </summary>
        private void DeleteFileTransaction(string path, Transaction<bool> transaction)
        {
            var fileId = Path.GetFileName(path);

            if (!HasElevatedPermissions)
                return;

            var client = new GoogleDriveClient(_authToken);
            client.DeleteFileAsync(fileId, r =>
            {
                if (r.Error == null)
                {
                    Refresh(Path.GetParentPath(path), true, true);
                    transaction.End(true);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });

        }

        /// <summary>
        /// Runs a full-text search over the user's non-trashed Drive items and pairs each hit with
        /// the folder it lives in.
        /// </summary>
        public void SearchAsync(string dirId, string query, Action<AsyncResult<IList<FileSystemSearchItem>>> completed)
        {
            var client = new GoogleDriveClient(_authToken);
            // Backslashes are escaped before quotes; reversing the order would double the
            // backslash added in front of each quote. Example: O'Neil becomes O\'Neil and a\b
            // becomes a\\b, which keeps the value inside the single-quoted literal. A null query
            // searches for the empty string.
            var escapedQuery = (query ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            var search = string.Format("fullText contains '{0}' and trashed=false", escapedQuery);
            client.GetFilesAsync(search, _searchFields, r =>
            {
                if (r.Error == null)
                {
                    var files = new List<FileSystemSearchItem>();

                    foreach (var f in r.Result)
                    {
                        var item = ConvertFile(f);

                        string directoryId;
                        if (item.IsDirectory)
                        {
                            // Note: the item is the directory
                            directoryId = item.Id;
                        }
                        else
                        {
                            // Note: only the first directory is going to be retrieved
                            directoryId = (f.Parents != null && f.Parents.FirstOrDefault() != null) ? f.Parents.FirstOrDefault().Id : "";
                        }

                        files.Add(new FileSystemSearchItem 
                                  { 
                                    DirectoryId = directoryId, 
                                    Item = item
                                  });
                    }

                    completed(new AsyncResult<IList<FileSystemSearchItem>>(files));
                }
                else
                {
                    completed(new AsyncResult<IList<FileSystemSearchItem>>(r.Error));
                }
            });
        }
    }
}
