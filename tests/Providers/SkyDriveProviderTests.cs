/*
 * Runs SkyDriveProvider against the local SkyDrive, creating each test's folders and files on disk
 * under the service's data folder before signing in through Accounts. Listings give item ids, and
 * each path handed to the file system is the ids from the top joined by backslashes. So a test
 * must list a folder before it can address what is in it. The tests cover creating an album,
 * uploading into a folder never listed, reloading a connection and moving a folder two levels
 * down.
 */
using System;
using System.IO;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// The cloud drive account through SkyDriveProvider against the local SkyDrive, each test with
    /// its own folders in the data folder's skydrive. Paths there are chains of item ids.
    /// </summary>
    public class SkyDriveProviderTests
    {
        private static string NewName(string prefix)
        {
            // Eight hex characters of a new Guid keep names apart between tests, e.g. "Album
            // 0c4e7d21".
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// A directory of the service's type "album" is made as an album.
        /// </summary>
        [Fact]
        public void SignsInListsTheTopLevelAndCreatesAnAlbumSeenInItsListing()
        {
            string folder = NewName("Folder"), album = NewName("Album");
            Directory.CreateDirectory(System.IO.Path.Combine(LocalServices.Folder("skydrive"), folder));
            var fileSystem = Accounts.Open<SkyDriveFileSystem>(new SkyDriveProvider());

            Assert.Contains(Accounts.List(fileSystem.GetDirectories, ""), d => d.Name == folder);
            // The empty path is the top level, and directories may be created there.
            Assert.True(fileSystem.CanCreateDirectory(""));
            Accounts.Done<FileSystemItem>(cb => fileSystem.CreateDirectory("", new SkyDriveDirectory { Name = album, Type = "album" }, true, cb));

            // Listing afresh shows that the service kept the album type, not just the object
            // passed in.
            Assert.Equal("album", Assert.IsType<SkyDriveDirectory>(Accounts.List(fileSystem.GetDirectories, "").Single(d => d.Name == album)).Type);
        }

        [Fact]
        public void UploadIntoAnUnlistedFolderFailsInsteadOfCallingItselfAgain()
        {
            var fileSystem = Accounts.Open<SkyDriveFileSystem>(new SkyDriveProvider());

            // No listing ever returned this id. The file system refuses it up front, and the
            // upload call ends with NotImplementedException in its callback.
            Assert.False(fileSystem.CanUploadFile("folder.unlisted"));
            var r = LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => fileSystem.UploadFile("folder.unlisted", new SkyDriveFile { Name = "a.txt" }, new MemoryStream(new byte[] { 1 }), p => { }, cb));
            Assert.IsType<NotImplementedException>(r.Error);
        }

        /// <summary>
        /// Downloads are read as the app's global file system reads them, without a saved copy.
        /// </summary>
        [Fact]
        public void AReloadedAccountSignsInAgainAndDownloadsAFileWhole()
        {
            string folder = NewName("Files");
            Directory.CreateDirectory(System.IO.Path.Combine(LocalServices.Folder("skydrive"), folder));
            File.WriteAllText(System.IO.Path.Combine(LocalServices.Folder("skydrive"), folder, "a.txt"), "hello");
            var provider = new SkyDriveProvider();
            // Connect alone gives the connection string, so the file system can be made and
            // configured before it is loaded.
            string connection = Accounts.Connect(provider);
            var fileSystem = (SkyDriveFileSystem)provider.CreateFileSystem(new GlobalDirectory());
            fileSystem.Cache.SaveFiles = false;
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => fileSystem.Load(connection, cb)).Error);

            // Unloading, then loading again with the same string, checks that a kept connection
            // still signs in.
            fileSystem.Unload();
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => fileSystem.Load(connection, cb)).Error);

            string folderId = Accounts.List(fileSystem.GetDirectories, "").Single(d => d.Name == folder).Id;
            string file = folderId + "\\" + Accounts.List(fileSystem.GetFiles, folderId).Single().Id;
            var text = new StreamReader(Accounts.Done<Stream>(cb => fileSystem.DownloadFile(file, p => { }, cb))).ReadToEnd();
            Assert.Equal("hello", text);
        }

        /// <summary>
        /// The target of a move is the last id of the target's parent path, however deep.
        /// </summary>
        [Fact]
        public void AMovedFolderComesBackAsAFolderInItsNewPlace()
        {
            string source = NewName("From"), target = NewName("To");
            string root = LocalServices.Folder("skydrive");
            Directory.CreateDirectory(System.IO.Path.Combine(root, source, "moved"));
            Directory.CreateDirectory(System.IO.Path.Combine(root, target, "deep"));
            var fileSystem = Accounts.Open<SkyDriveFileSystem>(new SkyDriveProvider());
            string sourceId = Accounts.List(fileSystem.GetDirectories, "").Single(d => d.Name == source).Id;
            string targetId = Accounts.List(fileSystem.GetDirectories, "").Single(d => d.Name == target).Id;
            string movedId = Accounts.List(fileSystem.GetDirectories, sourceId).Single().Id;
            // The path of deep is the target's id, a backslash, then deep's own id.
            string deepPath = targetId + "\\" + Accounts.List(fileSystem.GetDirectories, targetId).Single().Id;

            // The new path ends in the moved folder's own id under deepPath.
            var moved = Accounts.Done<FileSystemItem>(cb => fileSystem.MoveDirectory(sourceId + "\\" + movedId, deepPath + "\\" + movedId, cb));

            // The move's result comes back typed as a directory, not as a file.
            Assert.IsType<SkyDriveDirectory>(moved);
            Assert.IsType<SkyDriveDirectory>(Accounts.List(fileSystem.GetDirectories, deepPath).Single(d => d.Name == "moved"));
        }
    }
}
