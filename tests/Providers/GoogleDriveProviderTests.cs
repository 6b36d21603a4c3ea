using System;
using System.IO;
using System.Linq;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Services;
using Xunit;
using Path = System.IO.Path;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// The drive account through GoogleDriveProvider against the local Drive, whose top folder is
    /// the data folder's drive. Each test works in its own folder there; paths are chains of ids.
    /// </summary>
    public class GoogleDriveProviderTests
    {
        /// <summary>
        /// A new top-level folder holding the folder "Inner" and PNG files (3 x 2) of the names.
        /// </summary>
        private static string NewFolder(params string[] files)
        {
            string name = "Provider " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(LocalServices.Folder("drive"), name);
            Directory.CreateDirectory(Path.Combine(folder, "Inner"));
            foreach (var file in files)
            {
                File.WriteAllBytes(Path.Combine(folder, file), Accounts.Png(3, 2));
            }
            return name;
        }

        [Fact]
        public void SignsInListsTheTopLevelAndUploadsAPhotoUnderItsOwnName()
        {
            string name = NewFolder("photo.png");
            var provider = new GoogleDriveProvider();
            var fileSystem = Accounts.Open<GoogleDriveFileSystem>(provider);
            var visuals = provider.GetVisualsManager();

            var top = Accounts.List(fileSystem.GetDirectories, "");
            var folder = top.Single(d => d.Name == name);
            // The file list asks the visuals for each item's view model and shows its extension.
            Assert.All(top, d => Assert.Equal("", visuals.GetViewModel("", d).Extension));
            var photo = Assert.IsType<GoogleDrivePhoto>(Accounts.List(fileSystem.GetFiles, folder.Id).Single());
            Assert.Equal(new[] { 3.0, 2.0 }, new[] { photo.Width, photo.Height });
            Assert.Equal("png", visuals.GetViewModel(folder.Id, photo).Extension);

            var upload = Accounts.Upload(provider, fileSystem, folder.Id, GlobalResources.UploadFilesLabel, "upload.jpg", Accounts.Png(5, 4));

            Assert.True(upload.Success);
            Assert.Equal(new[] { "photo.png", "upload.jpg" }, Accounts.List(fileSystem.GetFiles, folder.Id).Select(f => f.Name).OrderBy(n => n));
        }

        /// <summary>
        /// The target of a copy or a move is the path of ids from the top, however deep.
        /// </summary>
        [Fact]
        public void CopiesAndMovesIntoAFolderBelowTheTopLevel()
        {
            string name = NewFolder("a.png", "b.png");
            var fileSystem = Accounts.Open<GoogleDriveFileSystem>(new GoogleDriveProvider());
            string folder = Accounts.List(fileSystem.GetDirectories, "").Single(d => d.Name == name).Id;
            string inner = folder + "\\" + Accounts.List(fileSystem.GetDirectories, folder).Single().Id;
            var files = Accounts.List(fileSystem.GetFiles, folder);
            string a = files.Single(f => f.Name == "a.png").Id, b = files.Single(f => f.Name == "b.png").Id;

            Accounts.Done<FileSystemItem>(cb => fileSystem.CopyFile(folder + "\\" + a, inner + "\\" + a, cb));
            Accounts.Done<FileSystemItem>(cb => fileSystem.MoveFile(folder + "\\" + b, inner + "\\" + b, cb));

            Assert.Equal(new[] { "a.png", "b.png" }, Accounts.List(fileSystem.GetFiles, inner).Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "a.png" }, Accounts.List(fileSystem.GetFiles, folder).Select(f => f.Name));
        }
    }
}
