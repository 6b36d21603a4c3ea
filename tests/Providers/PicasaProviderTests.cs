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
    /// The photo album account through PicasaProvider against the local Picasa, whose albums are
    /// the folders of the data folder's picasa.
    /// </summary>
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
    }
}
