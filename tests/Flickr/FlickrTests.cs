/*
 * Tests the Flickr provider and file system together against a service whose sets are folders
 * under a local root and whose photos are image files in them. Each test links the account in its
 * constructor. It then lists, uploads, downloads, updates or deletes through the file system and
 * checks both the listings and the folders on disk. The helpers wrap the callback calls so each
 * test reads as straight-line code.
 */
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
        /// <summary>
        /// The service's folder; tests create set folders here and inspect them directly.
        /// </summary>
        private static readonly string _root = LocalServices.Folder("flickr");
        private readonly FlickrProvider _provider = new FlickrProvider();
        private readonly FlickrFileSystem _fileSystem;

        /// <summary>
        /// Each test links the account: the provider's three sign-in steps, then the load of the
        /// connection it hands back.
        /// </summary>
        public FlickrTests()
        {
            _fileSystem = Accounts.Open<FlickrFileSystem>(_provider);
        }

        private FileSystemItem Set(string name)
        {
            // Returns null when no set has the name, which lets a test check that a set is gone.
            return Accounts.List(_fileSystem.GetDirectories, "").SingleOrDefault(s => s.Name == name);
        }

        private List<FlickrPhoto> Photos(FileSystemItem set)
        {
            // Photos are listed by the set's Id, not by its name.
            return Accounts.List(_fileSystem.GetFiles, set.Id).Cast<FlickrPhoto>().ToList();
        }

        private void Upload(string folder, string fileName)
        {
            // Each upload is a 4 by 3 PNG sent with the upload label, and it must succeed.
            Assert.True(Accounts.Upload(_provider, _fileSystem, folder, GlobalResources.UploadPhotosLabel, fileName, Accounts.Png(4, 3)).Success);
        }

        /// <summary>
        /// A new album, made a set by the upload of its first photo.
        /// </summary>
        private FileSystemItem NewSet(string name, string photo)
        {
            // Creates the album in the root. The root listing returns the very object
            // CreateDirectory gave, so a later lookup by name works.
            FileSystemItem album = Accounts.Done<FileSystemItem>(c => _fileSystem.CreateDirectory("", new FlickrAlbum { Name = name }, true, c));
            Assert.Same(album, Set(name));
            // After the upload the set is looked up again, so the caller gets the listing's
            // current item.
            Upload(album.Id, photo);
            return Set(name);
        }

        [Fact]
        public void TheLinkedAccountListsItsSetsAndTheirPhotos()
        {
            string folder = Path.Combine(_root, "Listed set");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "a.png"), Accounts.Png(10, 20));
            File.WriteAllBytes(Path.Combine(folder, "b.png"), Accounts.Png(30, 40));
            // A non-image file in the set folder; the listing below expects only the two PNGs.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a photo");

            FileSystemItem set = Set("Listed set");
            List<FlickrPhoto> photos = Photos(set);
            // Downloads the second photo by the set Id and photo Id joined with a backslash;
            // progress reports are ignored.
            Stream content = Accounts.Done<Stream>(c => _fileSystem.DownloadFile(set.Id + "\\" + photos[1].Id, p => { }, c));

            Assert.StartsWith("http://www.flickr.com/photos/", set.Link.ToString());
            // Photos written straight into the folder list without their .png extension, unlike
            // photos uploaded through the file system in the tests below.
            Assert.Equal(new[] { "a", "b" }, photos.Select(p => p.Name));
            // Width and height come from the image itself: b.png was written as 30 by 40.
            Assert.Equal(new[] { 30.0, 40.0 }, new[] { photos[1].Width, photos[1].Height });
            Assert.True(photos[0].IsPublic);
            // The content comes back as a MemoryStream holding exactly the bytes that were
            // written.
            Assert.Equal(Accounts.Png(30, 40), ((MemoryStream)content).ToArray());
        }

        [Fact]
        public void AnUnknownTokenFailsTheLoad()
        {
            var fileSystem = (IFileSystemExtension)_provider.CreateFileSystem(new GlobalDirectory());

            // A connection string the service doesn't know fails the load with an authentication
            // error.
            AsyncResult r = LocalServices.Wait<AsyncResult>(c => fileSystem.Load("unknown&secret", c));

            Assert.IsType<AuthenticationDeniedException>(r.Error);
        }

        [Fact]
        public void ANewAlbumBecomesASetWithItsFirstUploadAndTakesMore()
        {
            // The user stays in the album's path from before its first upload.
            string path = Accounts.Done<FileSystemItem>(c => _fileSystem.CreateDirectory("", new FlickrAlbum { Name = "New set" }, true, c)).Id;
            // The Id returned at creation is used as the upload path before the first photo and
            // after it.
            Upload(path, "sea.png");
            Assert.Equal(new[] { "sea.png" }, Accounts.List(_fileSystem.GetFiles, path).Select(p => p.Name));
            Upload(path, "rock.png");

            // The order isn't checked, so the names are sorted first.
            Assert.Equal(new[] { "rock.png", "sea.png" }, Photos(Set("New set")).Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public void ChangedPhotoPropertiesAreReadBack()
        {
            FileSystemItem set = NewSet("Changed set", "before.png");
            FlickrPhoto photo = Photos(set).Single();

            photo.Name = "After";
            photo.Description = "changed";
            photo.IsPublic = false;
            photo.SafetyLevel = 3;
            // The update is sent to the set Id and photo Id joined with a backslash.
            Accounts.Done<FileSystemItem>(c => _fileSystem.UpdateFile(set.Id + "\\" + photo.Id, photo, c));

            FlickrPhoto read = Photos(set).Single();
            Assert.Equal(new object[] { "After", "changed", false }, new object[] { read.Name, read.Description, read.IsPublic });
            // The listing carries no safety level; the service keeps it beside the photo.
            string kept = Directory.GetFiles(Path.Combine(_root, "Changed set"), ".*.xml").Single();
            // The file is matched by the pattern .*.xml in the set's folder and must be the only
            // such file there.
            Assert.Equal("3", (string)XElement.Load(kept).Attribute("safety_level"));
        }

        [Fact]
        public void DeletedPhotosAndSetsAreGoneAndTheSetsPhotosAreKept()
        {
            FileSystemItem set = NewSet("Deleted set", "one.png");
            Upload(set.Id, "two.png");
            FlickrPhoto one = Photos(set).Single(p => p.Name == "one.png");

            // A delete counts as done when its response has no error.
            Assert.Null(LocalServices.Wait<AsyncResult>(c => _fileSystem.DeleteFile(set.Id + "\\" + one.Id, c)).Error);
            Assert.Equal(new[] { "two.png" }, Photos(set).Select(p => p.Name));
            // Deleting the set removes its folder from the root.
            Assert.Null(LocalServices.Wait<AsyncResult>(c => _fileSystem.DeleteDirectory(set.Id, c)).Error);

            Assert.Null(Set("Deleted set"));
            Assert.False(Directory.Exists(Path.Combine(_root, "Deleted set")));
            // The remaining photo's file is still in the .stream folder under the root.
            Assert.True(File.Exists(Path.Combine(_root, ".stream", "two.png")));
        }
    }
}
