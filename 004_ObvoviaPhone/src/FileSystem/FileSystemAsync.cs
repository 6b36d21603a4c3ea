/*
 * Base for asynchronous file-system providers: most public operations run their path arguments
 * through Path.NormalizePath and hand off to a protected Override method, and results come back
 * through an AsyncResult callback. The default overrides report a NotImplementedException, succeed
 * with null, or, for the Can checks, return false, so a provider turns on only what it overrides.
 * GetDirectories keeps a per-path listing cache governed by CachePolicy, and DownloadFile reads
 * and fills the FileSystemCache when SaveFiles is set. Refresh raises DirectoryChanged, and the
 * ExecuteQuery, RemoveQuery and ExecuteTransaction helpers forward work to the TransactionManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// A subclass must supply GetDirectoriesOverride and GetFilesOverride; every other Override has
    /// a default.
    /// </summary>
    public abstract class FileSystemAsync : IFileSystemAsync
    {
        /// <summary>
        /// Keyed by normalized path; each path keeps one FileSystemList instance for the object's
        /// lifetime, which GetDirectories hands out and later refills.
        /// </summary>
        Dictionary<string, FileSystemList<FileSystemItem>> _directoriesCache = new Dictionary<string, FileSystemList<FileSystemItem>>();
        Dictionary<string, FileSystemList<FileSystemItem>> _filesCache = new Dictionary<string, FileSystemList<FileSystemItem>>();

        /// <summary>
        /// Cache must stay non-null after construction, since CachePolicy, GetDirectories and
        /// DownloadFile dereference it without a check.
        /// </summary>
        public FileSystemAsync()
        {
            Cache = new FileSystemCache();
            TransactionManager = new TransactionManager();
        }

        /// <summary>
        /// Defines the file caching behavior.
        /// </summary>
        public FileSystemCache Cache { get; set; }

        /// <summary>
        /// Defines the file caching behavior and/or priority
        /// </summary>
        public FileSystemCachePolicy CachePolicy
        {
            // Reads and writes go straight to the current Cache, so assigning a new Cache also
            // swaps the policy.
            get { return Cache.CachePolicy; }
            set { Cache.CachePolicy = value; }
        }

        public TransactionManager TransactionManager { get; set; }
        /// <summary>
        /// The running transactions of TransactionManager, which the constructor makes; another
        /// may be assigned to share one between file systems.
        /// </summary>
        public IList<Transaction> Transactions { get { return TransactionManager.Transactions; } }

        /// <summary>
        /// The default is the identity mapping, and the GetFullPathAsync default maps back the same
        /// way, so an id "/a/b" yields the path "/a/b".
        /// </summary>
        public virtual string GetDirectoryId(string fullPath)
        {
            return fullPath;
        }

        public virtual void GetFullPathAsync(string directoryId, Action<AsyncResult<string>> completed)
        {
            // Completes synchronously on the caller's thread, before this method returns.
            completed(new AsyncResult<string>(directoryId));
        }

        #region ExistsDirectory

        public void ExistsDirectory(string path, Action<AsyncResult<bool>> completed)
        {
            path = Path.NormalizePath(path);
            ExistsDirectoryOverride(path, completed);
        }

        protected virtual void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> completed)
        {
            // The default reports failure through the callback rather than throwing, so the caller
            // still gets an AsyncResult.
            completed(new AsyncResult<bool>(new NotImplementedException()));
        }

        #endregion

        #region GetDirectories

        /// <summary>
        /// Two calls for one path return the same list object: the first returns an empty list that
        /// the provider fills when it answers, the second returns that list with the earlier result
        /// while a new provider fetch refreshes it.
        /// </summary>
        public void GetDirectories(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            path = Path.NormalizePath(path);

            // With the Never policy, the provider's result goes straight to the caller and the
            // shared list is neither read nor updated.
            if (CachePolicy.Type ==  FileSystemCacheType.Never)
            {
                GetDirectoriesOverride(path, completed);
                return;
            }

            FileSystemList<FileSystemItem> directories;
            // The first request for a path creates an empty list and stores it, so later requests
            // for that path get the same object.
            if (!_directoriesCache.TryGetValue(path, out directories))
            {
                directories = new FileSystemList<FileSystemItem>(path);
                _directoriesCache[path] = directories;
            }
            // The provider callback is not forwarded: it only fills the shared list, and the
            // caller is completed right after this call with that list, which may still be empty
            // when the provider answers later. An error from the provider never reaches the caller
            // here.
            GetDirectoriesOverride(path, r =>
                {
                    // Only a success replaces List; a failed fetch leaves the previous listing, or
                    // the empty list on first use, in place.
                    if (r.Error == null) directories.List = r.Result;
                });

            // Force FileSystemlList<FileSystemItem> to IList<FileSystemItem>
            completed(new AsyncResult<IList<FileSystemItem>>(directories));
        }

        /// <summary>
        /// Required of every provider; it receives the normalized path.
        /// </summary>
        protected abstract void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed);

        #endregion

        #region GetFiles

        public void GetFiles(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            path = Path.NormalizePath(path);
            // Unlike GetDirectories, file listings go straight to the provider with no caching.
            GetFilesOverride(path, completed);
        }

        protected abstract void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed);

        #endregion

        #region GetDirectoryIcon

        public void GetDirectoryIcon(string path, Action<AsyncResult<string>> completed)
        {
            path = Path.NormalizePath(path);
            GetDirectoryIconOverride(path, completed);
        }

        protected virtual void GetDirectoryIconOverride(string path, Action<AsyncResult<string>> completed)
        {
            // Success with a null icon, not an error, so a provider without icons needs no
            // override.
            completed(new AsyncResult<string>((string)null));
        }

        #endregion

        #region GetFileIcon

        public void GetFileIcon(string path, Action<AsyncResult<string>> completed)
        {
            path = Path.NormalizePath(path);
            GetFileIconOverride(path, completed);
        }

        protected virtual void GetFileIconOverride(string path, Action<AsyncResult<string>> completed)
        {
            completed(new AsyncResult<string>((string)null));
        }

        #endregion

        #region GetDirectory

        public void GetDirectory(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            path = Path.NormalizePath(path);
            GetDirectoryOverride(path, completed);
        }

        protected virtual void GetDirectoryOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            // Succeeds with a null item, whereas the GetFile default reports
            // NotImplementedException.
            completed(new AsyncResult<FileSystemItem>((FileSystemItem)null));
        }

        #endregion

        #region GetFile

        public void GetFile(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            path = Path.NormalizePath(path);
            GetFileOverride(path, completed);
        }

        protected virtual void GetFileOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        #endregion

        #region GetFileLink

        public void GetFileLink(string path, Action<AsyncResult<Uri>> completed)
        {
            path = Path.NormalizePath(path);
            GetFileLinkOverride(path, completed);
        }

        protected virtual void GetFileLinkOverride(string path, Action<AsyncResult<Uri>> completed)
        {
            completed(new AsyncResult<Uri>(new NotImplementedException()));
        }

        #endregion

        #region CanShiftDirectory

        public bool CanShiftDirectory(string path)
        {
            path = Path.NormalizePath(path);
            return CanShiftDirectoryOverride(path);
        }

        protected virtual bool CanShiftDirectoryOverride(string path)
        {
            // A false here matches the default of the paired operation, which reports
            // NotImplementedException.
            return false;
        }

        #endregion

        #region ShiftDirectory

        /// <summary>
        /// The path is taken as given, with no normalization, and the default throws on the calling
        /// thread instead of reporting through completed.
        /// </summary>
        public virtual void ShiftDirectory(string path, int targetIndex, Action<AsyncResult<bool>> completed)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region DownloadFile

        public bool CanDownloadFile(string path)
        {
            path = Path.NormalizePath(path);
            return CanDownloadFileOverride(path);
        }

        protected virtual bool CanDownloadFileOverride(string path)
        {
            return false;
        }

        /// <summary>
        /// progressChanged goes only to the provider, so a hit on a saved copy completes without
        /// any progress report.
        /// </summary>
        public void DownloadFile(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            path = Path.NormalizePath(path);

            // Kept in a closure because it runs from two places: directly when SaveFiles is off,
            // or after a miss on the saved copy.
            var downloadAction = new Action(() =>
                {
                    DownloadFileOverride(path, progressChanged, r =>
                    {
                        // A download error goes straight to the caller and nothing is saved.
                        if (r.Error != null)
                        {
                            completed(new AsyncResult<Stream>(r.Error));
                            return;
                        }

                        // After saving, the caller gets the downloaded stream itself; the save
                        // outcome r2 is not inspected, so a failed save still completes as
                        // success.
                        if (Cache.SaveFiles)
                            Cache.SaveFileAsync(path, r.Result, r2 => completed(new AsyncResult<Stream>(r.Result)));
                        else
                            completed(new AsyncResult<Stream>(r.Result));
                    });
                   
                });

            // With SaveFiles on, the saved copy is tried first, and the provider is contacted only
            // when that lookup does not succeed.
            if (Cache.SaveFiles)
                Cache.TryGetSavedFileAsync(path, r =>
                    {
                        // Both conditions must hold, Success true and Error null; any other
                        // outcome falls back to downloading.
                        if (r.Success && r.Error == null)
                        {
                            completed(new AsyncResult<Stream>(r.Result));
                            return;
                        }

                        downloadAction();
                    });
            else
                downloadAction();
        }

        protected virtual void DownloadFileOverride(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            completed(new AsyncResult<Stream>(new NotImplementedException()));
        }

        #endregion

        #region CanCopyDirectory

        /// <summary>
        /// The copy checks have no same-path guard, unlike the move checks; the override alone
        /// decides.
        /// </summary>
        public bool CanCopyDirectory(string sourceDirPath, string targetDirPath)
        {
            sourceDirPath = Path.NormalizePath(sourceDirPath);
            targetDirPath = Path.NormalizePath(targetDirPath);
            return CanCopyDirectoryOverride(sourceDirPath, targetDirPath);
        }

        protected virtual bool CanCopyDirectoryOverride(string sourceDirPath, string targetDirPath)
        {
            return false;
        }

        #endregion

        #region CanCopyFile

        public bool CanCopyFile(string sourceFilePath, string targetFilePath)
        {
            sourceFilePath = Path.NormalizePath(sourceFilePath);
            targetFilePath = Path.NormalizePath(targetFilePath);
            return CanCopyFileOverride(sourceFilePath, targetFilePath);
        }

        protected virtual bool CanCopyFileOverride(string sourceFilePath, string targetFilePath)
        {
            return false;
        }

        #endregion

        #region CopyFile

        /// <summary>
        /// renameIfAlreadyExist is passed to the provider as given; any renaming is left to the
        /// override.
        /// </summary>
        public void CopyDirectory(string sourceDirPath, string targetDirPath, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            sourceDirPath = Path.NormalizePath(sourceDirPath);
            targetDirPath = Path.NormalizePath(targetDirPath);
            CopyDirectoryOverride(sourceDirPath, targetDirPath, renameIfAlreadyExist, completed);
        }

        protected virtual void CopyDirectoryOverride(string sourceDirPath, string targetDirPath, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        public void CopyFile(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            sourceFilePath = Path.NormalizePath(sourceFilePath);
            targetFilePath = Path.NormalizePath(targetFilePath);
            CopyFileOverride(sourceFilePath, targetFilePath, completed);
        }

        protected virtual void CopyFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        #endregion

        #region CreateDirectory

        /// <summary>
        /// Each Can check answers synchronously with a bool, while the matching operation reports
        /// through a callback.
        /// </summary>
        public bool CanCreateDirectory(string path)
        {
            path = Path.NormalizePath(path);
            return CanCreateDirectoryOverride(path);
        }

        protected virtual bool CanCreateDirectoryOverride(string path)
        {
            return false;
        }

        public void CreateDirectory(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            path = Path.NormalizePath(path);
            CreateDirectoryOverride(path, item, renameIfAlreadyExist, completed);
        }

        protected virtual void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        #endregion

        #region UploadFile

        public bool CanUploadFile(string path)
        {
            path = Path.NormalizePath(path);
            return CanUploadFileOverride(path);
        }

        protected virtual bool CanUploadFileOverride(string path)
        {
            return false;
        }

        /// <summary>
        /// Starts a asynchronous file upload.
        /// </summary>
        /// <param name="path">Target directory path of file.</param>
        /// <param name="item">Item contains additional file information e.g. file name.</param>
        /// <param name="fileBody">File body</param>
        public void UploadFile(string path, FileSystemItem item, byte[] fileBody, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            path = Path.NormalizePath(path);
            // The byte array is wrapped in a MemoryStream so providers implement only the stream
            // overload; a null array makes the MemoryStream constructor throw
            // ArgumentNullException here.
            UploadFileOverride(path, item, new MemoryStream(fileBody), progressChanged, completed);
        }

        /// <summary>
        /// Starts a asynchronous file upload.
        /// </summary>
        /// <param name="path">Target directory path of file.</param>
        /// <param name="item">Item contains additional file information e.g. file name.</param>
        /// <param name="fileStream">File body as stream</param>
        public void UploadFile(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            path = Path.NormalizePath(path);
            UploadFileOverride(path, item, fileStream, progressChanged, completed);
        }

        protected virtual void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        #endregion

        #region UpdateDirectory

        public bool CanUpdateDirectory(string path)
        {
            path = Path.NormalizePath(path);
            return CanUpdateDirectoryOverride(path);
        }

        protected virtual bool CanUpdateDirectoryOverride(string path)
        {
            return false;
        }

        #endregion

        #region UpdateFile

        public bool CanUpdateFile(string path)
        {
            path = Path.NormalizePath(path);
            return CanUpdateFileOverride(path);
        }

        protected virtual bool CanUpdateFileOverride(string path)
        {
            return false;
        }

        public void UpdateDirectory(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            path = Path.NormalizePath(path);
            UpdateDirectoryOverride(path, item, completed);
        }

        protected virtual void UpdateDirectoryOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        public void UpdateFile(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            path = Path.NormalizePath(path);
            UpdateFileOverride(path, item, completed);
        }

        protected virtual void UpdateFileOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        #endregion

        #region CanMoveFile

        /// <summary>
        /// Gets the ability to move a file from the source to the target directory.
        /// </summary>
        /// <param name="sourceFilePath">The normalized source file path.</param>
        /// <param name="targetDirPath">The normalized target directory path.</param>
        /// <returns>True, if file can be moved otherwise, false.</returns>
        public bool CanMoveFile(string sourceFilePath, string targetDirPath)
        {
            sourceFilePath = Path.NormalizePath(sourceFilePath);
            targetDirPath = Path.NormalizePath(targetDirPath);
            // Equal normalized paths are rejected before the provider is asked; string == compares
            // ordinally, so only an exact match after normalization counts. Example: "/a" and "/a"
            // give false whatever the override returns.
            if (sourceFilePath == targetDirPath)
                return false;

            return CanMoveFileOverride(sourceFilePath, targetDirPath);
        }

        protected virtual bool CanMoveFileOverride(string sourceFilePath, string destDirPath)
        {
            return false;
        }

        #endregion

        #region CanMoveDirectory

        /// <summary>
        /// Gets the ability to move a directory from the source to the target directory.
        /// </summary>
        /// <param name="sourceDirPath">The normalized source directory path.</param>
        /// <param name="targetDirPath">The normalized target directory path.</param>
        /// <returns>True, if directory can be moved otherwise, false.</returns>
        public bool CanMoveDirectory(string sourceDirPath, string targetDirPath)
        {
            sourceDirPath = Path.NormalizePath(sourceDirPath);
            targetDirPath = Path.NormalizePath(targetDirPath);
            // The same guard as CanMoveFile: an exact match after normalization returns false
            // without asking the override.
            if (sourceDirPath == targetDirPath)
                return false;

            return CanMoveDirectoryOverride(sourceDirPath, targetDirPath);
        }

        protected virtual bool CanMoveDirectoryOverride(string sourceDirPath, string destDirPath)
        {
            return false;
        }

        #endregion

        #region MoveDirectory

        /// <summary>
        /// No same-path check is made here, unlike CanMoveDirectory; equal paths go to the
        /// provider.
        /// </summary>
        public void MoveDirectory(string sourceDirPath, string targetDirPath, Action<AsyncResult<FileSystemItem>> completed)
        {
            sourceDirPath = Path.NormalizePath(sourceDirPath);
            targetDirPath = Path.NormalizePath(targetDirPath);
            MoveDirectoryOverride(sourceDirPath, targetDirPath, completed);
        }

        protected virtual void MoveDirectoryOverride(string sourceDirPath, string targetDirPath, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        #endregion

        #region MoveFile

        /// <summary>
        /// No same-path check is made here, unlike CanMoveFile; equal paths go to the provider.
        /// </summary>
        public void MoveFile(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            sourceFilePath = Path.NormalizePath(sourceFilePath);
            targetFilePath = Path.NormalizePath(targetFilePath);
            MoveFileOverride(sourceFilePath, targetFilePath, completed);
        }

        protected virtual void MoveFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            completed(new AsyncResult<FileSystemItem>(new NotImplementedException()));
        }

        #endregion

        #region DeleteDirectory

        public bool CanDeleteDirectory(string path)
        {
            path = Path.NormalizePath(path);
            return CanDeleteDirectoryOverride(path);
        }

        protected virtual bool CanDeleteDirectoryOverride(string path)
        {
            return false;
        }

        #endregion

        #region DeleteFile

        public bool CanDeleteFile(string path)
        {
            path = Path.NormalizePath(path);
            return CanDeleteFileOverride(path);
        }

        protected virtual bool CanDeleteFileOverride(string path)
        {
            return false;
        }

        public void DeleteDirectory(string path, Action<AsyncResult> completed)
        {
            path = Path.NormalizePath(path);
            // The provider's result is rebuilt: on success the caller gets a fresh AsyncResult, on
            // failure one carrying only the error, so nothing else on r reaches the caller.
            DeleteDirectoryOverride(path, r => 
            {
                if (r.Error == null) completed(new AsyncResult());
                else completed(new AsyncResult(r.Error));
            });
        }

        protected virtual void DeleteDirectoryOverride(string path, Action<AsyncResult> completed)
        {
            completed(new AsyncResult(new NotImplementedException()));
        }

        public void DeleteFile(string path, Action<AsyncResult> completed)
        {
            path = Path.NormalizePath(path);
            // Passes the provider's AsyncResult through unchanged, unlike DeleteDirectory.
            DeleteFileOverride(path, completed);
        }

        protected virtual void DeleteFileOverride(string path, Action<AsyncResult> completed)
        {
            completed(new AsyncResult(new NotImplementedException()));
        }

        #endregion

        public event EventHandler<DirectoryChangedEventArgs> DirectoryChanged;

        public void Refresh(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            path = Path.NormalizePath(path);
            // Runs synchronously; the base class's directory cache is not cleared here, so the
            // invalidation flags matter only to the override.
            RefreshOverride(path, invalidateSubdirectories, invalidateFiles);
            // ContentChanged is raised after the override returns, whatever the override did.
            RaiseDirectoryChanged(new DirectoryChangedEventArgs(path, DirectoryChangedAction.ContentChanged));
        }

        protected virtual void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
        }

        protected void RaiseDirectoryChanged(DirectoryChangedEventArgs e)
        {
            // With no subscribers, raising is a no-op.
            if(DirectoryChanged != null)
                DirectoryChanged(this, e);
        }

        #region TransactionManager

        /// <summary>
        /// The ExecuteQuery overloads pass cache through, true by default, while the
        /// ExecuteTransaction overloads below always pass false and may also take a progress
        /// callback; the two families differ only in these.
        /// </summary>
        protected internal void ExecuteQuery<R>(Action<Transaction<R>> action, Action<AsyncResult<R>> onCompleted, bool cache = true)
        {
            TransactionManager.ExecuteTransaction<R>(action, onCompleted, cache);
        }

        protected internal void ExecuteQuery<T, R>(Action<T, Transaction<R>> action, T parameter, Action<AsyncResult<R>> onCompleted, bool cache = true)
        {
            TransactionManager.ExecuteTransaction<T, R>(action, parameter, onCompleted, cache);
        }

        protected internal void ExecuteQuery<T1, T2, R>(Action<T1, T2, Transaction<R>> action, T1 parameter1, T2 parameter2, Action<AsyncResult<R>> onCompleted, bool cache = true)
        {
            TransactionManager.ExecuteTransaction<T1, T2, R>(action, parameter1, parameter2, onCompleted, cache);
        }

        protected internal void ExecuteQuery<T1, T2, T3, R>(Action<T1, T2, T3, Transaction<R>> action, T1 parameter1, T2 parameter2, T3 parameter3, Action<AsyncResult<R>> onCompleted, bool cache = true)
        {
            TransactionManager.ExecuteTransaction<T1, T2, T3, R>(action, parameter1, parameter2, parameter3, onCompleted, cache);
        }

        /// <summary>
        /// RemoveTransaction gets the same action delegate that started the work; the optional
        /// predicates in the overloads below are passed on as given, null included.
        /// </summary>
        protected void RemoveQuery<R>(Action<Transaction<R>> action)
        {
            TransactionManager.RemoveTransaction<R>(action);
        }

        protected void RemoveQuery<T, R>(Action<T, Transaction<R>> action, Predicate<T> predicate)
        {
            TransactionManager.RemoveTransaction<T, R>(action, predicate);
        }

        protected void RemoveQuery<T1, T2, R>(Action<T1, T2, Transaction<R>> action, Predicate<T1> predicate1 = null, Predicate<T2> predicate2 = null)
        {
            TransactionManager.RemoveTransaction<T1, T2, R>(action, predicate1, predicate2);
        }

        protected void RemoveQuery<T1, T2, T3, R>(Action<T1, T2, T3, Transaction<R>> action, Predicate<T1> predicate1 = null, Predicate<T2> predicate2 = null, Predicate<T3> predicate3 = null)
        {
            TransactionManager.RemoveTransaction<T1, T2, T3, R>(action, predicate1, predicate2, predicate3);
        }

        /// <summary>
        /// The only zero-parameter ExecuteTransaction, and it requires a progress callback; cache
        /// is fixed to false.
        /// </summary>
        protected void ExecuteTransaction<R>(Action<Transaction<R>> action, Action<double> onProgressChanged, Action<AsyncResult<R>> onCompleted)
        {
            TransactionManager.ExecuteTransaction<R>(action, onProgressChanged, onCompleted, false);
        }

        protected void ExecuteTransaction<T, R>(Action<T, Transaction<R>> action, T parameter, Action<AsyncResult<R>> onCompleted)
        {
            TransactionManager.ExecuteTransaction<T, R>(action, parameter, onCompleted, false);
        }

        protected void ExecuteTransaction<T, R>(Action<T, Transaction<R>> action, T parameter, Action<double> onProgressChanged, Action<AsyncResult<R>> onCompleted)
        {
            TransactionManager.ExecuteTransaction<T, R>(action, parameter, onProgressChanged, onCompleted, false);
        }

        protected void ExecuteTransaction<T1, T2, R>(Action<T1, T2, Transaction<R>> action, T1 parameter1, T2 parameter2, Action<AsyncResult<R>> onCompleted)
        {
            TransactionManager.ExecuteTransaction<T1, T2, R>(action, parameter1, parameter2, onCompleted, false);
        }

        protected void ExecuteTransaction<T1, T2, R>(Action<T1, T2, Transaction<R>> action, T1 parameter1, T2 parameter2, Action<double> onProgressChanged, Action<AsyncResult<R>> onCompleted)
        {
            TransactionManager.ExecuteTransaction<T1, T2, R>(action, parameter1, parameter2, onProgressChanged, onCompleted, false);
        }

        protected void ExecuteTransaction<T1, T2, T3, R>(Action<T1, T2, T3, Transaction<R>> action, T1 parameter1, T2 parameter2, T3 parameter3, Action<AsyncResult<R>> onCompleted)
        {
            TransactionManager.ExecuteTransaction<T1, T2, T3, R>(action, parameter1, parameter2, parameter3, onCompleted, false);
        }

        /// <summary>
        /// The widest overload, with three parameters plus progress, still fixing cache to false.
        /// </summary>
        protected void ExecuteTransaction<T1, T2, T3, R>(Action<T1, T2, T3, Transaction<R>> action, T1 parameter1, T2 parameter2, T3 parameter3, Action<double> onProgressChanged, Action<AsyncResult<R>> onCompleted)
        {
            TransactionManager.ExecuteTransaction<T1, T2, T3, R>(action, parameter1, parameter2, parameter3, onProgressChanged, onCompleted, false);
        }
        #endregion
    }
}
