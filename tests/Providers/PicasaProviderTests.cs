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
    /// The photo album account through PicasaProvider against the local Picasa, whose albums are
    /// the folders of the data folder's picasa.
    /// </summary>
    /// <remarks>In the global tests' collection, as they add albums too: a paged listing of
    /// the albums misses one when another is added while it is read.</remarks>
    [Collection("Connections")]
    public class PicasaProviderTests
    {
        [Fact]
        public void SignsInListsTheAlbumsAndUploadsAPhotoSeenInItsAlbum()
        {
            string name = "Provider " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(LocalServices.Folder("picasa"), name);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "beach.png"), Accounts.Png(4, 3));
            var provider = new PicasaProvider();
            var fileSystem = Accounts.Open<PicasaFileSystem>(provider);

            var album = Accounts.List(fileSystem.GetDirectories, "").OfType<PicasaAlbum>().Single(a => a.Name == name);
            var beach = Assert.IsType<PicasaPhoto>(Accounts.List(fileSystem.GetFiles, album.Id).Single());
            Assert.Equal(new[] { 4.0, 3.0 }, new[] { beach.Width, beach.Height });

            var upload = Accounts.Upload(provider, fileSystem, album.Id, GlobalResources.UploadPhotosLabel, "sunset.png", Accounts.Png(8, 6));

            Assert.True(upload.Success);
            Assert.Equal(new[] { "beach.png", "sunset.png" }, Accounts.List(fileSystem.GetFiles, album.Id).Select(p => p.Name).OrderBy(n => n));
            Assert.True(File.Exists(Path.Combine(folder, "sunset.png")));
        }

        /// <summary>
        /// Read as the app's global file system reads an account's downloads, without a saved copy.
        /// </summary>
        [Fact]
        public void AListedPhotoDownloadsWholeAndAnUnlistedOneIsAnError()
        {
            string name = "Provider " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(LocalServices.Folder("picasa"), name);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "beach.png"), Accounts.Png(4, 3));
            var fileSystem = Accounts.Open<PicasaFileSystem>(new PicasaProvider());
            fileSystem.Cache.SaveFiles = false;
            var album = Accounts.List(fileSystem.GetDirectories, "").Single(a => a.Name == name);
            string beach = album.Id + "\\" + Accounts.List(fileSystem.GetFiles, album.Id).Single().Id;

            var bytes = new MemoryStream();
            Accounts.Done<Stream>(cb => fileSystem.DownloadFile(beach, p => { }, cb)).CopyTo(bytes);
            Assert.Equal(Accounts.Png(4, 3), bytes.ToArray());

            var unlisted = Accounts.Open<PicasaFileSystem>(new PicasaProvider());
            Assert.NotNull(LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => unlisted.GetFile(beach, cb)).Error);
        }
    }
}
