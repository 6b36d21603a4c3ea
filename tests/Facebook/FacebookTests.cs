using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obvovia.Phone;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.FileExplorer;
using Obvovia.Tests.Services;
using Xunit;
using Path = System.IO.Path;

namespace Obvovia.Tests.Facebook
{
    /// <summary>
    /// The Facebook account as the app joins it: the provider signs in through the app's
    /// authentication broker, and its file system lists, creates, uploads, comments and likes on
    /// the local Graph replacement. Each test works in albums of its own.
    /// </summary>
    public class FacebookTests
    {
        /// <summary>
        /// A 2 x 3 PNG.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAYAAAC56t6BAAAADklEQVR42mNkYPhfz4AGAC6pAf8hJ8FDAAAAAElFTkSuQmCC");

        private readonly FacebookProvider _provider = new FacebookProvider();

        /// <summary>
        /// Signs in through the provider and loads a file system of the account with the token.
        /// </summary>
        private FacebookFileSystem SignIn()
        {
            MainViewModel.Instance.App = new AppServiceDouble();
            var token = LocalServices.Wait<AsyncResponse<string>>(c => _provider.Connect(new InlineDispatcher(), c));
            Assert.True(token.Success);

            var fileSystem = (FacebookFileSystem)_provider.CreateFileSystem(new GlobalDirectory());
            Assert.Null(LocalServices.Wait<AsyncResult>(c => fileSystem.Load(token.Result, c)).Error);
            return fileSystem;
        }

        /// <summary>
        /// Every item of a listing, read page by page.
        /// </summary>
        private static List<T> Items<T>(Action<Action<AsyncResult<IList<FileSystemItem>>>> list) where T : FileSystemItem
        {
            var items = LocalServices.Wait(list).Result;
            var paged = (AsyncCollection<FileSystemItem>)((items as FileSystemList<FileSystemItem>)?.List ?? items);
            int count = LocalServices.Wait<AsyncResult<int>>(c => paged.GetCountAsync(c)).Result;
            return Enumerable.Range(0, count).Select(i => (T)LocalServices.Wait<AsyncResult<FileSystemItem>>(c => paged.GetItemAsync(i, c)).Result).ToList();
        }

        [Fact]
        public void SignInListsTheAlbumsAndTheirPhotos()
        {
            string name = "Album " + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(LocalServices.Folder("facebook"), name);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "beach.png"), Png);
            var fileSystem = SignIn();

            var album = Items<FacebookAlbum>(c => fileSystem.GetDirectories("", c)).Single(a => a.Name == name);
            Assert.Equal(1, album.Count);
            var photo = Items<FacebookPhoto>(c => fileSystem.GetFiles(album.Id, c)).Single();
            Assert.Equal(2, photo.Width);
            Assert.Equal(3, photo.Height);
            Assert.Equal(Png, ((MemoryStream)LocalServices.Wait<AsyncResult<Stream>>(c => fileSystem.DownloadFile(album.Id + "\\" + photo.Id, p => { }, c)).Result).ToArray());
        }

        [Fact]
        public void AnAlbumIsCreatedAndAPhotoUploadedCommentedAndLiked()
        {
            var fileSystem = SignIn();
            string name = "Trip " + Guid.NewGuid().ToString("N");

            var created = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => fileSystem.CreateDirectory("",
                new FacebookAlbum { Name = name, Description = "Summer", Permission = FacebookPermission.OnlyMe }, true, c));
            Assert.Null(created.Error);
            var album = Items<FacebookAlbum>(c => fileSystem.GetDirectories("", c)).Single(a => a.Name == name);
            Assert.Equal(FacebookPermission.OnlyMe, album.Permission);
            Assert.Equal("Summer", album.Description);

            Assert.True(fileSystem.CanUploadFile(album.Id));
            var uploaded = LocalServices.Wait<AsyncResult<FileSystemItem>>(c => fileSystem.UploadFile(album.Id,
                new FacebookPhoto { Name = "dog.png", Description = "Our dog" }, new MemoryStream(Png), p => { }, c));
            Assert.Null(uploaded.Error);
            Assert.True(File.Exists(Path.Combine(LocalServices.Folder("facebook"), name, "dog.png")));
            var photo = Items<FacebookPhoto>(c => fileSystem.GetFiles(album.Id, c)).Single();
            Assert.Equal("Our dog", photo.Description);

            string path = album.Id + "\\" + photo.Id;
            Assert.True(fileSystem.CanAddComment(path));
            Assert.Null(LocalServices.Wait<AsyncResult>(c => fileSystem.AddCommentAsync(path, "Good boy", c)).Error);
            Assert.Equal("Good boy", LocalServices.Wait<AsyncResult<IList<FileSystemComment>>>(c => fileSystem.GetCommentsAsync(path, c)).Result.Single().Message);

            Assert.True(fileSystem.CanThumbUp(path));
            Assert.Null(LocalServices.Wait<AsyncResult>(c => fileSystem.AddThumbUp(path, c)).Error);
            Assert.True(LocalServices.Wait<AsyncResult<IList<FileSystemPerson>>>(c => fileSystem.GetThumbsUpAsync(path, c)).Result.Single().IsAuthenticatedUser);
            Assert.Null(LocalServices.Wait<AsyncResult>(c => fileSystem.RemoveThumbUp(path, c)).Error);
            Assert.Empty(LocalServices.Wait<AsyncResult<IList<FileSystemPerson>>>(c => fileSystem.GetThumbsUpAsync(path, c)).Result);
        }

        [Fact]
        public void AnUnknownTokenFailsTheLoad()
        {
            var fileSystem = (FacebookFileSystem)_provider.CreateFileSystem(new GlobalDirectory());

            var loaded = LocalServices.Wait<AsyncResult>(c => fileSystem.Load("unknown", c));

            Assert.IsType<AuthenticationDeniedException>(loaded.Error);
        }
    }
}
