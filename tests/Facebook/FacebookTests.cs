/*
 * Tests drive FacebookFileSystem, created through FacebookProvider, against a local Graph service
 * in which each folder under LocalServices.Folder("facebook") is an album and its files are the
 * photos. Accounts.Open signs in. Albums are listed with GetDirectories("") and photos with
 * GetFiles(album id). A photo is addressed as the album id, a backslash and the photo id. Album
 * names get a random suffix so tests and runs don't share albums. The comment and like calls go
 * through the same file system cast to ISocialExtension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Providers;
using Obvovia.Tests.Services;
using Xunit;
using Path = System.IO.Path;

namespace Obvovia.Tests.Facebook
{
    /// <summary>
    /// The Facebook account through FacebookProvider against the local Graph replacement, whose
    /// albums are the folders of the data folder's facebook. Each test works in albums of its own.
    /// </summary>
    public class FacebookTests
    {
        [Fact]
        public void SignsInAndListsTheAlbumsAndTheirPhotos()
        {
            // The "N" format gives 32 hex digits without hyphens, and the first 8 are kept.
            string name = "Album " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(LocalServices.Folder("facebook"), name);
            Directory.CreateDirectory(folder);
            // Width and height must read back as 4 and 3 on the listed photo.
            File.WriteAllBytes(Path.Combine(folder, "beach.png"), Accounts.Png(4, 3));
            var fileSystem = Accounts.Open<FacebookFileSystem>(new FacebookProvider());

            var album = Accounts.List(fileSystem.GetDirectories, "").OfType<FacebookAlbum>().Single(a => a.Name == name);
            // Count is the number of photos in the album, here one.
            Assert.Equal(1, album.Count);
            var beach = Assert.IsType<FacebookPhoto>(Accounts.List(fileSystem.GetFiles, album.Id).Single());
            Assert.Equal(new[] { 4.0, 3.0 }, new[] { beach.Width, beach.Height });
            // The photo is addressed as album id, backslash, photo id, and progress is ignored.
            // The cast expects the download to arrive as a MemoryStream.
            var content = LocalServices.Wait<AsyncResult<Stream>>(cb => fileSystem.DownloadFile(album.Id + "\\" + beach.Id, p => { }, cb)).Result;
            Assert.Equal(Accounts.Png(4, 3), ((MemoryStream)content).ToArray());
        }

        [Fact]
        public void CreatesAnAlbumUploadsAPhotoAndCommentsAndLikesIt()
        {
            var fileSystem = Accounts.Open<FacebookFileSystem>(new FacebookProvider());
            var social = (ISocialExtension)fileSystem;
            string name = "Trip " + Guid.NewGuid().ToString("N").Substring(0, 8);

            // Creates the album at the root "" from a FacebookAlbum carrying its description and
            // permission.
            Assert.Null(LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => fileSystem.CreateDirectory("",
                new FacebookAlbum { Name = name, Description = "Summer", Permission = FacebookPermission.OnlyMe }, true, cb)).Error);
            var album = Accounts.List(fileSystem.GetDirectories, "").OfType<FacebookAlbum>().Single(a => a.Name == name);
            // The album's OnlyMe permission must read back from the listing.
            Assert.Equal(FacebookPermission.OnlyMe, album.Permission);
            Assert.Null(LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => fileSystem.UploadFile(album.Id,
                new FacebookPhoto { Name = "dog.png", Description = "Our dog" }, new MemoryStream(Accounts.Png(8, 6)), p => { }, cb)).Error);
            // The uploaded photo must land as a file with its given name in the album's folder.
            Assert.True(File.Exists(Path.Combine(LocalServices.Folder("facebook"), name, "dog.png")));
            var uploaded = (FacebookPhoto)Accounts.List(fileSystem.GetFiles, album.Id).Single();
            Assert.Equal("Our dog", uploaded.Description);
            // This is the photo's path for the social calls below.
            string dog = album.Id + "\\" + uploaded.Id;

            // The calls run in sequence. The comment must then be listed, and the like must list
            // exactly the signed-in user. After the like is removed, the list must be empty.
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => social.AddCommentAsync(dog, "Good boy", cb)).Error);
            Assert.Equal("Good boy", LocalServices.Wait<AsyncResult<IList<FileSystemComment>>>(cb => social.GetCommentsAsync(dog, cb)).Result.Single().Message);
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => social.AddThumbUp(dog, cb)).Error);
            Assert.True(LocalServices.Wait<AsyncResult<IList<FileSystemPerson>>>(cb => social.GetThumbsUpAsync(dog, cb)).Result.Single().IsAuthenticatedUser);
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => social.RemoveThumbUp(dog, cb)).Error);
            Assert.Empty(LocalServices.Wait<AsyncResult<IList<FileSystemPerson>>>(cb => social.GetThumbsUpAsync(dog, cb)).Result);
        }

        [Fact]
        public void AnUnknownTokenFailsTheLoad()
        {
            // The file system is created directly instead of through Accounts.Open, so it is
            // loaded with the token given below.
            var unknown = (FacebookFileSystem)new FacebookProvider().CreateFileSystem(new GlobalDirectory());

            var loaded = LocalServices.Wait<AsyncResult>(cb => unknown.Load("unknown", cb));

            // Loading with an unrecognised token must fail with AuthenticationDeniedException.
            Assert.IsType<AuthenticationDeniedException>(loaded.Error);
        }
    }
}
