/*
 * Declares a callback-based contract for browsing and changing a directory tree. Lookups and
 * changes return nothing and pass their outcome to a completed delegate, either as an AsyncResult
 * carrying a value or, for deletes, as a plain AsyncResult. Each synchronous Can method has a
 * matching operation of the same name without the prefix. Directories are addressed either by
 * identifier or by full path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;

using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Interface pour l'accès asynchrone aux répértoires et fichier
    /// </summary>
    public interface IFileSystemAsync
    {
        FileSystemCache Cache { get; } 
        IList<Transaction> Transactions { get; }

        /// <summary>
        /// These two methods, GetDirectories and GetFiles take a directory identifier rather than a
        /// path. GetDirectoryId converts a full path into that form without a callback.
        /// </summary>
        void ExistsDirectory(string directoryId, Action<AsyncResult<bool>> completed);
        void GetFullPathAsync(string directoryId, Action<AsyncResult<string>> completed);
        string GetDirectoryId(string fullPath);
        void GetDirectories(string directoryId, Action<AsyncResult<IList<FileSystemItem>>> completed);
        void GetFiles(string directoryId, Action<AsyncResult<IList<FileSystemItem>>> completed);
        void GetDirectoryIcon(string path, Action<AsyncResult<string>> completed);
        void GetDirectory(string path, Action<AsyncResult<FileSystemItem>> completed);
        void GetFileIcon(string path, Action<AsyncResult<string>> completed);
        void GetFile(string path, Action<AsyncResult<FileSystemItem>> completed);
        void GetFileLink(string path, Action<AsyncResult<Uri>> completed);

        /// <summary>
        /// These checks return their answer directly, with no callback.
        /// </summary>
        bool CanCopyDirectory(string sourceDirPath, string targetDirPath);
        bool CanCopyFile(string sourceFilePath, string targetFilePath);
        bool CanDeleteDirectory(string path);
        bool CanDeleteFile(string path);
        bool CanCreateDirectory(string path);
        bool CanUploadFile(string path);
        bool CanDownloadFile(string path);
        /// <summary>
        /// CanMoveFile names a destination directory, while MoveFile takes a target file path.
        /// </summary>
        bool CanMoveFile(string sourceFilePath, string destDirPath);
        bool CanMoveDirectory(string sourceDirPath, string destDirPath);
        bool CanUpdateDirectory(string path);
        bool CanUpdateFile(string path);
        bool CanShiftDirectory(string path);

        /// <summary>
        /// Transfers take a progressChanged delegate receiving a double, separate from the final
        /// completed callback.
        /// </summary>
        void DownloadFile(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed);
        void UpdateDirectory(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed);
        void UpdateFile(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed);
        void DeleteDirectory(string path, Action<AsyncResult> completed);
        void DeleteFile(string path, Action<AsyncResult> completed);
        void MoveDirectory(string sourceDirPath, string targetDirPath, Action<AsyncResult<FileSystemItem>> completed);
        void MoveFile(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed);
        /// <summary>
        /// CopyDirectory and CreateDirectory take a renameIfAlreadyExist flag, which CopyFile
        /// lacks.
        /// </summary>
        void CopyDirectory(string sourceDirPath, string targetDirPath, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed);
        void CopyFile(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed);
        void CreateDirectory(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed);
        /// <summary>
        /// The two overloads differ only in receiving the content as a whole byte array or as a
        /// Stream.
        /// </summary>
        void UploadFile(string path, FileSystemItem item, byte[] fileBody, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed);
        void UploadFile(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed);
        void ShiftDirectory(string path, int targetIndex, Action<AsyncResult<bool>> completed);

        /// <summary>
        /// Refresh is synchronous, and its flags choose whether subdirectory and file listings
        /// under the path are invalidated.
        /// </summary>
        void Refresh(string path, bool invalidateSubdirectories, bool invalidateFiles);
        event EventHandler<DirectoryChangedEventArgs> DirectoryChanged;
    }
}
