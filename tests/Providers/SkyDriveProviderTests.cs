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
    /// A SkyDrive account linked through SkyDriveProvider and browsed through SkyDriveFileSystem,
    /// against the SkyDrive replacement (each test in its own folders of DIR/skydrive). Paths there
    /// are chains of item ids.
    /// </summary>
    public class SkyDriveProviderTests
    {
        private static string NewName(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static string Id(SkyDriveFileSystem fileSystem, string parentPath, string name)
        {
            return Accounts.List(fileSystem.GetDirectories, parentPath).Single(d => d.Name == name).Id;
        }

        /// <summary>
        /// A directory of the service's type "album" is made as an album.
        /// </summary>
        [Fact]
        public void SignsInListsTheTopLevelAndCreatesAnAlbum()
        {
            string folder = NewName("folder");
            Directory.CreateDirectory(System.IO.Path.Combine(LocalServices.Folder("skydrive"), folder));
            string album = NewName("album");
            var fileSystem = Accounts.Open<SkyDriveFileSystem>(new SkyDriveProvider());

            Assert.Contains(Accounts.List(fileSystem.GetDirectories, ""), d => d.Name == folder);
            Assert.True(fileSystem.CanCreateDirectory(""));
            Accounts.Done<FileSystemItem>(cb => fileSystem.CreateDirectory("", new SkyDriveDirectory { Name = album, Type = "album" }, true, cb));

            var created = Assert.IsType<SkyDriveDirectory>(Assert.Single(Accounts.List(fileSystem.GetDirectories, ""), d => d.Name == album));
            Assert.Equal("album", created.Type);
        }

        [Fact]
        public void UploadIntoAnUnlistedFolderFails()
        {
            var fileSystem = Accounts.Open<SkyDriveFileSystem>(new SkyDriveProvider());

            Assert.False(fileSystem.CanUploadFile("folder.unlisted"));
            var r = LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => fileSystem.UploadFile("folder.unlisted", new SkyDriveFile { Name = "a.txt" }, new MemoryStream(new byte[] { 1 }), p => { }, cb));
            Assert.IsType<NotImplementedException>(r.Error);
        }

        /// <summary>
        /// The target of a move is the last id of the target's parent path, however deep.
        /// </summary>
        [Fact]
        public void AMovedFolderComesBackAsAFolderInItsNewPlace()
        {
            string source = NewName("from"), target = NewName("to");
            string root = LocalServices.Folder("skydrive");
            Directory.CreateDirectory(System.IO.Path.Combine(root, source, "moved"));
            Directory.CreateDirectory(System.IO.Path.Combine(root, target, "deep"));
            var fileSystem = Accounts.Open<SkyDriveFileSystem>(new SkyDriveProvider());
            string sourceId = Id(fileSystem, "", source), targetId = Id(fileSystem, "", target);
            string movedId = Id(fileSystem, sourceId, "moved"), deepPath = targetId + "\\" + Id(fileSystem, targetId, "deep");

            var moved = Accounts.Done<FileSystemItem>(cb => fileSystem.MoveDirectory(sourceId + "\\" + movedId, deepPath + "\\" + movedId, cb));

            Assert.IsType<SkyDriveDirectory>(moved);
            Assert.IsType<SkyDriveDirectory>(Assert.Single(Accounts.List(fileSystem.GetDirectories, deepPath), d => d.Name == "moved"));
        }
    }
}
