using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obvovia.Phone;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.FileExplorer;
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
        private static readonly Lazy<string> _connection = new Lazy<string>(SignIn);

        /// <summary>
        /// The provider's three sign-in steps, the user's approval given by the authorize page
        /// through the app's sign-in broker.
        /// </summary>
        private static string SignIn()
        {
            MainViewModel.Instance.App = new AppServiceDouble();
            var response = LocalServices.Wait<AsyncResponse<string>>(c => new FlickrProvider().Connect(new InlineDispatcher(), c));
            Assert.True(response.Success);
            Assert.Null(response.Error);
            return response.Result;
        }

        private static FlickrFileSystem Load(string connection, out AsyncResult result)
        {
            var fileSystem = (FlickrFileSystem)new FlickrProvider().CreateFileSystem(new GlobalDirectory());
            result = LocalServices.Wait<AsyncResult>(c => fileSystem.Load(connection, c));
            return fileSystem;
        }

        private static FlickrFileSystem Load()
        {
            AsyncResult result;
            FlickrFileSystem fileSystem = Load(_connection.Value, out result);
            Assert.Null(result.Error);
            return fileSystem;
        }

        private static List<FileSystemItem> Items(Action<Action<AsyncResult<IList<FileSystemItem>>>> list)
        {
            IList<FileSystemItem> items = LocalServices.Wait<AsyncResult<IList<FileSystemItem>>>(list).Result;
            LocalServices.Wait<AsyncResult>(c => ((IAsyncCollection<FileSystemItem>)items).LoadAsync(c));
            return Enumerable.Range(0, items.Count).Select(i => items[i]).ToList();
        }

        private static FileSystemItem Set(FlickrFileSystem fileSystem, string name)
        {
            return Items(c => fileSystem.GetDirectories("", c)).SingleOrDefault(s => s.Name == name);
        }

        private static List<FlickrPhoto> Photos(FlickrFileSystem fileSystem, FileSystemItem set)
        {
            return Items(c => fileSystem.GetFiles(set.Id, c)).Cast<FlickrPhoto>().ToList();
        }

        /// <summary>
        /// A PNG header of the given size, which is all the service reads of an image.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            return new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, (byte)width, 0, 0, 0, (byte)height };
        }

        private static FileSystemItem Upload(FlickrFileSystem fileSystem, string path, FlickrPhoto photo)
        {
            var r = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => fileSystem.UploadFile(path, photo, new MemoryStream(Png(4, 3)), p => { }, c));
            Assert.Null(r.Error);
            return r.Result;
        }

        [Fact]
        public void SignInGivesTheTokenAndSecretOfAnAccountThatLoads()
        {
            string[] parts = _connection.Value.Split('&');

            Assert.Equal(2, parts.Length);
            Load();
        }

        [Fact]
        public void AnUnknownTokenFailsTheLoad()
        {
            AsyncResult result;
            Load("unknown&secret", out result);

            Assert.IsType<AuthenticationDeniedException>(result.Error);
        }

        [Fact]
        public void SetsListTheirPhotosWithSizeAndContent()
        {
            string folder = Path.Combine(_root, "Listed set");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "a.png"), Png(10, 20));
            File.WriteAllBytes(Path.Combine(folder, "b.png"), Png(30, 40));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a photo");
            FlickrFileSystem fileSystem = Load();

            FileSystemItem set = Set(fileSystem, "Listed set");
            List<FlickrPhoto> photos = Photos(fileSystem, set);
            var download = LocalServices.Wait<AsyncResult<Stream>>(c => fileSystem.DownloadFile(set.Id + "\\" + photos[1].Id, p => { }, c));

            Assert.StartsWith("http://www.flickr.com/photos/", set.Link.ToString());
            Assert.Equal(new[] { "a", "b" }, photos.Select(p => p.Name));
            Assert.Equal(new[] { 30.0, 40.0 }, new[] { photos[1].Width, photos[1].Height });
            Assert.True(photos[0].IsPublic);
            Assert.Equal(Png(30, 40), ((MemoryStream)download.Result).ToArray());
        }

        [Fact]
        public void ANewAlbumBecomesASetWithItsFirstUploadAndTakesMore()
        {
            FlickrFileSystem fileSystem = Load();
            var album = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => fileSystem.CreateDirectory("", new FlickrAlbum { Name = "New set" }, true, c)).Result;
            Assert.Same(album, Set(fileSystem, "New set"));

            Upload(fileSystem, album.Id, new FlickrPhoto { Name = "First", Description = "the first", IsPublic = false, SafetyLevel = 2 });
            FileSystemItem set = Set(fileSystem, "New set");
            Upload(fileSystem, set.Id, new FlickrPhoto { Name = "Second", IsPublic = true, SafetyLevel = 1 });

            Assert.NotEqual(album.Id, set.Id);
            List<FlickrPhoto> photos = Photos(fileSystem, set);
            Assert.Equal(new[] { "First", "Second" }, photos.Select(p => p.Name));
            Assert.Equal("the first", photos[0].Description);
            Assert.Equal(new[] { false, true }, photos.Select(p => p.IsPublic));
        }

        [Fact]
        public void ChangedPhotoPropertiesAreReadBack()
        {
            FlickrFileSystem fileSystem = Load();
            var album = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => fileSystem.CreateDirectory("", new FlickrAlbum { Name = "Changed set" }, true, c)).Result;
            Upload(fileSystem, album.Id, new FlickrPhoto { Name = "Before", IsPublic = true, SafetyLevel = 1 });
            FileSystemItem set = Set(fileSystem, "Changed set");
            FlickrPhoto photo = Photos(fileSystem, set).Single();

            photo.Name = "After";
            photo.Description = "changed";
            photo.IsPublic = false;
            photo.SafetyLevel = 3;
            var r = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => fileSystem.UpdateFile(set.Id + "\\" + photo.Id, photo, c));

            Assert.Null(r.Error);
            FlickrPhoto read = Photos(fileSystem, set).Single();
            Assert.Equal(new object[] { "After", "changed", false }, new object[] { read.Name, read.Description, read.IsPublic });
            // The listing carries no safety level; the service keeps it beside the photo.
            string kept = Directory.GetFiles(Path.Combine(_root, "Changed set"), ".*.xml").Single();
            Assert.Equal("3", (string)XElement.Load(kept).Attribute("safety_level"));
        }

        [Fact]
        public void DeletedPhotosAndSetsAreGoneAndASetsPhotosAreKept()
        {
            FlickrFileSystem fileSystem = Load();
            var album = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => fileSystem.CreateDirectory("", new FlickrAlbum { Name = "Deleted set" }, true, c)).Result;
            Upload(fileSystem, album.Id, new FlickrPhoto { Name = "One", IsPublic = true, SafetyLevel = 1 });
            FileSystemItem set = Set(fileSystem, "Deleted set");
            Upload(fileSystem, set.Id, new FlickrPhoto { Name = "Two", IsPublic = true, SafetyLevel = 1 });
            FlickrPhoto one = Photos(fileSystem, set).First();

            Assert.Null(LocalServices.Wait<AsyncResult>(c => fileSystem.DeleteFile(set.Id + "\\" + one.Id, c)).Error);
            Assert.Equal(new[] { "Two" }, Photos(fileSystem, set).Select(p => p.Name));
            Assert.Null(LocalServices.Wait<AsyncResult>(c => fileSystem.DeleteDirectory(set.Id, c)).Error);

            Assert.Null(Set(fileSystem, "Deleted set"));
            Assert.False(Directory.Exists(Path.Combine(_root, "Deleted set")));
            Assert.True(File.Exists(Path.Combine(_root, ".stream", "Two.png")));
        }
    }
}
