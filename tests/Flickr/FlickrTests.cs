using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Providers;
using Obvovia.Tests.Services;
using Xunit;
using Path = System.IO.Path;

namespace Obvovia.Tests.Flickr
{
    /// <summary>
    /// The Flickr provider and file system as the app joins them, against the Flickr replacement on
    /// DIR/flickr/ (one account: each test uses sets of its own names).
    /// </summary>
    public class FlickrTests
    {
        private static readonly string _root = LocalServices.Folder("flickr");

        private static FileSystemItem Set(ProviderAccount account, string name)
        {
            return account.Directories("").SingleOrDefault(s => s.Name == name);
        }

        private static List<FlickrPhoto> Photos(ProviderAccount account, FileSystemItem set)
        {
            return account.Files(set.Id).Cast<FlickrPhoto>().ToList();
        }

        /// <summary>
        /// A new album, made a set by the upload of its first photo through the upload action.
        /// </summary>
        private static FileSystemItem NewSet(ProviderAccount account, string name, string photo)
        {
            var album = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => account.FileSystem.CreateDirectory("", new FlickrAlbum { Name = name }, true, c)).Result;
            Assert.Same(album, Set(account, name));
            Assert.True(account.Upload(album.Id, GlobalResources.UploadPhotosLabel, photo, ProviderAccount.Png(4, 3)).Success);
            return Set(account, name);
        }

        [Fact]
        public void SignedInTheAccountListsItsSetsAndTheirPhotos()
        {
            string folder = Path.Combine(_root, "Listed set");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "a.png"), ProviderAccount.Png(10, 20));
            File.WriteAllBytes(Path.Combine(folder, "b.png"), ProviderAccount.Png(30, 40));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a photo");
            var account = new ProviderAccount(new FlickrProvider());

            FileSystemItem set = Set(account, "Listed set");
            List<FlickrPhoto> photos = Photos(account, set);
            var download = LocalServices.Wait<AsyncResult<Stream>>(c => account.FileSystem.DownloadFile(set.Id + "\\" + photos[1].Id, p => { }, c));

            Assert.StartsWith("http://www.flickr.com/photos/", set.Link.ToString());
            Assert.Equal(new[] { "a", "b" }, photos.Select(p => p.Name));
            Assert.Equal(new[] { 30.0, 40.0 }, new[] { photos[1].Width, photos[1].Height });
            Assert.True(photos[0].IsPublic);
            Assert.Equal(ProviderAccount.Png(30, 40), ((MemoryStream)download.Result).ToArray());
        }

        [Fact]
        public void AnUnknownTokenFailsTheLoad()
        {
            var fileSystem = (IFileSystemExtension)new FlickrProvider().CreateFileSystem(new GlobalDirectory());

            var r = LocalServices.Wait<AsyncResult>(c => fileSystem.Load("unknown&secret", c));

            Assert.IsType<AuthenticationDeniedException>(r.Error);
        }

        [Fact]
        public void ANewAlbumBecomesASetWithItsFirstUploadAndTakesMore()
        {
            var account = new ProviderAccount(new FlickrProvider());

            FileSystemItem set = NewSet(account, "New set", "sea.png");
            Assert.True(account.Upload(set.Id, GlobalResources.UploadPhotosLabel, "rock.png", ProviderAccount.Png(4, 3)).Success);

            Assert.Equal(new[] { "rock.png", "sea.png" }, Photos(account, set).Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public void ChangedPhotoPropertiesAreReadBack()
        {
            var account = new ProviderAccount(new FlickrProvider());
            FileSystemItem set = NewSet(account, "Changed set", "before.png");
            FlickrPhoto photo = Photos(account, set).Single();

            photo.Name = "After";
            photo.Description = "changed";
            photo.IsPublic = false;
            photo.SafetyLevel = 3;
            var r = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => account.FileSystem.UpdateFile(set.Id + "\\" + photo.Id, photo, c));

            Assert.Null(r.Error);
            FlickrPhoto read = Photos(account, set).Single();
            Assert.Equal(new object[] { "After", "changed", false }, new object[] { read.Name, read.Description, read.IsPublic });
            // The listing carries no safety level; the service keeps it beside the photo.
            string kept = Directory.GetFiles(Path.Combine(_root, "Changed set"), ".*.xml").Single();
            Assert.Equal("3", (string)XElement.Load(kept).Attribute("safety_level"));
        }

        [Fact]
        public void DeletedPhotosAndSetsAreGoneAndTheSetsPhotosAreKept()
        {
            var account = new ProviderAccount(new FlickrProvider());
            FileSystemItem set = NewSet(account, "Deleted set", "one.png");
            Assert.True(account.Upload(set.Id, GlobalResources.UploadPhotosLabel, "two.png", ProviderAccount.Png(4, 3)).Success);
            FlickrPhoto one = Photos(account, set).Single(p => p.Name == "one.png");

            Assert.Null(LocalServices.Wait<AsyncResult>(c => account.FileSystem.DeleteFile(set.Id + "\\" + one.Id, c)).Error);
            Assert.Equal(new[] { "two.png" }, Photos(account, set).Select(p => p.Name));
            Assert.Null(LocalServices.Wait<AsyncResult>(c => account.FileSystem.DeleteDirectory(set.Id, c)).Error);

            Assert.Null(Set(account, "Deleted set"));
            Assert.False(Directory.Exists(Path.Combine(_root, "Deleted set")));
            Assert.True(File.Exists(Path.Combine(_root, ".stream", "two.png")));
        }
    }
}
