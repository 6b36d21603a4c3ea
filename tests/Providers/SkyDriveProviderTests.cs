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
            var account = new ProviderAccount(new SkyDriveProvider());

            Assert.Contains(account.Directories(""), d => d.Name == folder);
            Assert.True(account.FileSystem.CanCreateDirectory(""));
            var created = LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => account.FileSystem.CreateDirectory("", new SkyDriveDirectory { Name = album, Type = "album" }, true, cb));

            Assert.Null(created.Error);
            Assert.Equal("album", Assert.IsType<SkyDriveDirectory>(account.Directories("").Single(d => d.Name == album)).Type);
        }

        [Fact]
        public void UploadIntoAnUnlistedFolderFailsInsteadOfCallingItselfAgain()
        {
            var account = new ProviderAccount(new SkyDriveProvider());

            Assert.False(account.FileSystem.CanUploadFile("folder.unlisted"));
            var r = LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => account.FileSystem.UploadFile("folder.unlisted", new SkyDriveFile { Name = "a.txt" }, new MemoryStream(new byte[] { 1 }), p => { }, cb));
            Assert.IsType<NotImplementedException>(r.Error);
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
            var account = new ProviderAccount(new SkyDriveProvider());
            string sourceId = account.Directories("").Single(d => d.Name == source).Id;
            string targetId = account.Directories("").Single(d => d.Name == target).Id;
            string movedId = account.Directories(sourceId).Single().Id;
            string deepPath = targetId + "\\" + account.Directories(targetId).Single().Id;

            var moved = LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => account.FileSystem.MoveDirectory(sourceId + "\\" + movedId, deepPath + "\\" + movedId, cb));

            Assert.IsType<SkyDriveDirectory>(moved.Result);
            Assert.IsType<SkyDriveDirectory>(account.Directories(deepPath).Single(d => d.Name == "moved"));
        }
    }
}
