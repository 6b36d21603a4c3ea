using System;
using System.IO;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Services;
using Xunit;
using Path = System.IO.Path;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// The drive account through GoogleDriveProvider against the local Drive, whose top folder is
    /// the data folder's drive. Each test works in its own folder there.
    /// </summary>
    public class GoogleDriveProviderTests
    {
        private static string NewFolder(params string[] inside)
        {
            string name = "Provider " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(LocalServices.Folder("drive"), name);
            Directory.CreateDirectory(Path.Combine(folder, "Inner"));
            foreach (var file in inside)
            {
                File.WriteAllBytes(Path.Combine(folder, file), ProviderAccount.Png(3, 2));
            }
            return name;
        }

        [Fact]
        public void SignsInListsTheTopLevelAndUploadsAPhotoUnderItsOwnName()
        {
            string name = NewFolder("photo.png");
            var account = new ProviderAccount(new GoogleDriveProvider());
            var visuals = account.Provider.GetVisualsManager();

            var top = account.Directories("");
            var folder = top.Single(d => d.Name == name);
            // The file list asks the visuals for each item's view model and shows its extension.
            Assert.All(top, d => Assert.Equal("", visuals.GetViewModel("", d).Extension));
            var photo = Assert.IsType<GoogleDrivePhoto>(account.Files(folder.Id).Single());
            Assert.Equal(new[] { 3.0, 2.0 }, new[] { photo.Width, photo.Height });
            Assert.Equal("png", visuals.GetViewModel(folder.Id, photo).Extension);

            var upload = account.Upload(folder.Id, GlobalResources.UploadFilesLabel, "upload.jpg", ProviderAccount.Png(5, 4));

            Assert.True(upload.Success);
            Assert.Equal(new[] { "photo.png", "upload.jpg" }, account.Files(folder.Id).Select(f => f.Name).OrderBy(n => n));
        }

        /// <summary>
        /// A folder below the top level is reached by the path of ids from the top, which is the
        /// path that copy and move get for their target.
        /// </summary>
        [Fact]
        public void CopiesAndMovesIntoAFolderBelowTheTopLevel()
        {
            string name = NewFolder("a.png", "b.png");
            var account = new ProviderAccount(new GoogleDriveProvider());
            var folder = account.Directories("").Single(d => d.Name == name);
            var inner = Phone.FileSystem.Path.Combine(folder.Id, account.Directories(folder.Id).Single().Id);
            var files = account.Files(folder.Id);
            string a = files.Single(f => f.Name == "a.png").Id, b = files.Single(f => f.Name == "b.png").Id;

            var copied = LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => account.FileSystem.CopyFile(Phone.FileSystem.Path.Combine(folder.Id, a), Phone.FileSystem.Path.Combine(inner, a), cb));
            var moved = LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => account.FileSystem.MoveFile(Phone.FileSystem.Path.Combine(folder.Id, b), Phone.FileSystem.Path.Combine(inner, b), cb));

            Assert.Null(copied.Error);
            Assert.Null(moved.Error);
            Assert.Equal(new[] { "a.png", "b.png" }, account.Files(inner).Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "a.png" }, account.Files(folder.Id).Select(f => f.Name));
        }
    }
}
