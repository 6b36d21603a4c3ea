/*
 * Runs PicasaClient against the local Picasa service. Albums are folders and photos are files, so
 * each result can be checked against the disk. One access token is fetched lazily on first use and
 * shared by every test; each test builds its own client from it. Each test makes albums with
 * random names through NewAlbum, then finds an album's id by listing all albums with ListedAlbum.
 * LocalServices.Wait turns each callback call into its result, so every step runs in order before
 * the next assertion.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google;
using Obvovia.Phone.Google.Picasa;
using Obvovia.Phone.Google.Picasa.Models;
using Obvovia.Tests.Services;
using Obvovia.Tests.YouTube;
using Xunit;

namespace Obvovia.Tests.Picasa
{
    /// <summary>
    /// PicasaClient against the local Picasa, with the fields and calls of the app's
    /// PicasaFileSystem. Albums are the folders of the data folder's picasa; each test uses its
    /// own album names.
    /// </summary>
    /// <remarks>In the global tests' collection, as they add albums too: a paged listing of
    /// the albums misses one when another is added while it is read.</remarks>
    [Collection("Connections")]
    public class PicasaClientTests
    {
        /// <summary>
        /// Passed as the fields argument of every album listing here.
        /// </summary>
        private const string AlbumFields = "openSearch:totalResults,entry(gphoto:id,gphoto:location,gphoto:access,title,gphoto:numphotos,media:group(media:thumbnail,media:description,media:keywords),link[@rel='alternate'])";
        /// <summary>
        /// Passed as the fields argument of every photo listing here, including gphoto:width and
        /// gphoto:height, which the paging test reads.
        /// </summary>
        private const string PhotoFields = "openSearch:totalResults,entry(link[@rel='alternate'],gphoto:id,gphoto:albumid,title,gphoto:width,gphoto:height,media:group)";

        /// <summary>
        /// The value is static and Lazy, so the sign-in runs once per test run, on the first test
        /// instance, and not once per test.
        /// </summary>
        private static readonly Lazy<string> _token = new Lazy<string>(() => GoogleClientTests.SignIn("https://picasaweb.google.com/data/").AccessToken);

        /// <summary>
        /// Created per test instance from the shared token.
        /// </summary>
        private readonly PicasaClient _client = new PicasaClient(_token.Value);

        private static string Root
        {
            // Goes through LocalServices.Folder on each read, the same call the other service
            // tests use to reach the picasa data folder.
            get { return LocalServices.Folder("picasa"); }
        }

        /// <summary>
        /// A folder with PNG headers of the given names (width 10 * n, height 20 * n).
        /// </summary>
        private static string NewAlbum(params string[] photos)
        {
            // Eight hex digits of a new Guid make the album name unique across tests that share
            // the data folder. The folder name is also the album's title.
            string album = Path.Combine(Root, "Album " + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(album);
            for (int n = 1; n <= photos.Length; n++)
            {
                // A PNG signature and the start of the IHDR chunk, whose big-endian width and
                // height are the last four bytes of each value. Only the low byte is set, so the
                // sizes hold while 20 * n fits a byte, that is up to 12 photos. For n = 2 this
                // gives b.png 20 by 40, the size the paging test expects.
                var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, (byte)(10 * n), 0, 0, 0, (byte)(20 * n) };
                File.WriteAllBytes(Path.Combine(album, photos[n - 1]), png);
            }
            return album;
        }

        private Album ListedAlbum(string folder)
        {
            // Start index 1 and page size 1000 read every album on one page. Single then fails if
            // the title is missing or appears twice.
            var albums = LocalServices.Wait<GoogleFeedResponse<Album>>(cb => _client.GetAlbumsAsync(AlbumFields, 1, 1000, null, cb));
            Assert.Null(albums.Error);
            return albums.Result.Single(a => a.Title == Path.GetFileName(folder));
        }

        private static HttpStatusCode Status(AsyncResult r)
        {
            // IsType fails unless the error is a WebException. The cast then expects its Response
            // to be an HttpWebResponse, whose status code is returned.
            return ((HttpWebResponse)Assert.IsType<WebException>(r.Error).Response).StatusCode;
        }

        #region Listing

        [Fact]
        public void QuotaAndAlbumsComeFromTheDataFolder()
        {
            string folder = NewAlbum("a.png", "b.png");
            // The text file must not count: the expected quota sums only .png files across every
            // album folder.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a photo");

            var metadata = LocalServices.Wait<AsyncResult<Metadata>>(cb => _client.GetMetadataAsync(cb));
            Assert.Null(metadata.Error);
            long used = Directory.GetFiles(Root, "*.png", SearchOption.AllDirectories).Sum(f => new System.IO.FileInfo(f).Length);
            Assert.Equal(used, metadata.Result.QuotaCurrent);
            // One gibibyte, 2 to the power 30 bytes.
            Assert.Equal(1L << 30, metadata.Result.QuotaLimit);

            var albums = LocalServices.Wait<GoogleFeedResponse<Album>>(cb => _client.GetAlbumsAsync(AlbumFields, 1, 1000, null, cb));
            Assert.Null(albums.Error);
            // Every folder in the data folder is counted, including albums made by other tests.
            Assert.Equal(Directory.GetDirectories(Root).Length, albums.TotalResults);
            var album = albums.Result.Single(a => a.Title == Path.GetFileName(folder));
            Assert.Equal(Access.Public, album.Access);
            Assert.NotNull(album.Thumbnail);
            Assert.True(new Uri(album.Link).IsAbsoluteUri);
            Assert.NotNull(album.ETag);
            // A second listing returns the same id for the album.
            Assert.Equal(album.Id, ListedAlbum(folder).Id);
        }

        [Fact]
        public void AlbumPhotosArePagedAndTheirContentIsServed()
        {
            string folder = NewAlbum("a.png", "b.png", "c.png");
            Album album = ListedAlbum(folder);

            // The start index is 1-based: start 2 with page size 2 skips a.png, so b.png and c.png
            // come back, out of 3 photos in total.
            var page = LocalServices.Wait<GoogleFeedResponse<Photo>>(cb => _client.GetPhotosFromAlbumAsync(album.Id, PhotoFields, 2, 2, null, cb));
            Assert.Null(page.Error);
            Assert.Equal(new[] { 3, 2, 2 }, new[] { page.TotalResults, page.StartIndex, page.ItemsPerPage });
            Assert.Equal(new[] { "b.png", "c.png" }, page.Result.Select(p => p.Title));
            Photo photo = page.Result[0];
            Assert.Equal(new[] { 20, 40 }, new[] { photo.Width, photo.Height });
            Assert.True(photo.Thumbnails.Count() >= 2);
            Assert.True(new Uri(photo.Link).IsAbsoluteUri);
            Assert.Equal(album.Id, photo.AlbumId);

            // The app downloads the media:content URL without the token.
            var request = WebRequestCreator.ClientHttp.Create(new Uri(photo.Content.Url));
            // The served bytes must equal the file on disk.
            using (var response = request.GetResponse())
            using (var bytes = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(bytes);
                Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "b.png")), bytes.ToArray());
            }
        }

        [Fact]
        public void SearchFindsPhotosOfAllAlbumsWithTheirAlbumId()
        {
            // The random word appears only in this photo's name, so the search returns exactly one
            // photo and not other.png.
            string word = "w" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = NewAlbum(word + ".png", "other.png");

            var found = LocalServices.Wait<GoogleFeedResponse<Photo>>(cb => _client.GetPhotosAsync(word, PhotoFields, null, null, null, cb));
            Assert.Null(found.Error);
            Assert.Equal(ListedAlbum(folder).Id, Assert.Single(found.Result).AlbumId);
        }

        [Fact]
        public void UnknownTokenIsRefused()
        {
            // A client built with a token the service never issued gets 401 Unauthorized.
            var r = LocalServices.Wait<AsyncResult<Metadata>>(cb => new PicasaClient("unknown").GetMetadataAsync(cb));
            Assert.Equal(HttpStatusCode.Unauthorized, Status(r));
        }

        #endregion

        #region Changes

        [Fact]
        public void AlbumIsCreatedRenamedAndDeletedAndAStaleETagIsRefused()
        {
            string title = "New " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The access string "private" must come back as Access.Private, and the title must
            // become a folder in the data folder.
            var created = LocalServices.Wait<AsyncResult<Album>>(cb => _client.CreateAlbumAsync(title, "trip", "Rome", "private", string.Empty, "sea", cb));
            Assert.Null(created.Error);
            Assert.True(Directory.Exists(Path.Combine(Root, title)));
            Assert.Equal(new[] { title, "trip", "Rome" }, new[] { created.Result.Title, created.Result.Description, created.Result.Location });
            Assert.Equal(Access.Private, created.Result.Access);

            Album old = created.Result;
            // The update uses the ETag from creation. It keeps the id, renames the folder to the
            // new title, and changes access to protected, which a fresh listing of the new folder
            // shows.
            var renamed = LocalServices.Wait<AsyncResult<Album>>(cb => _client.UpdateAlbumAsync(old.Id, old.ETag, title + " b", "trip", "Rome", "protected", null, "sea", cb));
            Assert.Null(renamed.Error);
            Assert.Equal(old.Id, renamed.Result.Id);
            Assert.Equal(Access.Protected, ListedAlbum(Path.Combine(Root, title + " b")).Access);

            // The update gave the album a new ETag, so deleting with the creation ETag gets 412.
            // Only the ETag from the update deletes the album.
            var stale = LocalServices.Wait<AsyncResult>(cb => _client.DeleteAlbumAsync(old.Id, old.ETag, cb));
            Assert.Equal(HttpStatusCode.PreconditionFailed, Status(stale));
            var deleted = LocalServices.Wait<AsyncResult>(cb => _client.DeleteAlbumAsync(old.Id, renamed.Result.ETag, cb));
            Assert.Null(deleted.Error);
            Assert.False(Directory.Exists(Path.Combine(Root, title)));
        }

        [Fact]
        public void PhotoIsUploadedUpdatedAndDeletedAndAStaleETagIsRefused()
        {
            string folder = NewAlbum("a.png");
            Album album = ListedAlbum(folder);
            byte[] bytes = File.ReadAllBytes(Path.Combine(folder, "a.png"));
            double progress = 0;

            // The progress callback keeps the last value reported; after the upload it must be
            // 100. The photo is stored as a file named by its title in the album's folder.
            var uploaded = LocalServices.Wait<AsyncResult<Photo>>(cb => _client.UploadFileAsync(album.Id, "up.png", "hello", "k", "image/png", new MemoryStream(bytes), p => progress = p, cb));
            Assert.Null(uploaded.Error);
            Assert.Equal(100, progress);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "up.png")));
            Assert.Equal(new[] { "up.png", "hello" }, new[] { uploaded.Result.Title, uploaded.Result.Summary });

            Photo old = uploaded.Result;
            var updated = LocalServices.Wait<AsyncResult<Photo>>(cb => _client.UpdateFileAsync(old.Id, album.Id, old.ETag, "Beach", "sunny", "k", cb));
            Assert.Null(updated.Error);
            Assert.Equal(new[] { "Beach", "sunny" }, new[] { updated.Result.Title, updated.Result.Summary });

            // This repeats the first update's ETag, which that update replaced, so it gets 412
            // like the stale album delete.
            var stale = LocalServices.Wait<AsyncResult<Photo>>(cb => _client.UpdateFileAsync(old.Id, album.Id, old.ETag, "Late", "", "", cb));
            Assert.Equal(HttpStatusCode.PreconditionFailed, Status(stale));
            var deleted = LocalServices.Wait<AsyncResult>(cb => _client.DeletePhotoAsync(old.Id, updated.Result.ETag, cb));
            Assert.Null(deleted.Error);
            Assert.False(File.Exists(Path.Combine(folder, "up.png")));
        }

        [Fact]
        public void CommentIsAddedAndReadBack()
        {
            string folder = NewAlbum("a.png");
            Album album = ListedAlbum(folder);
            // Start index 1 and page size 20 cover the album's only photo.
            var photo = LocalServices.Wait<GoogleFeedResponse<Photo>>(cb => _client.GetPhotosFromAlbumAsync(album.Id, PhotoFields, 1, 20, null, cb)).Result.Single();

            // The ampersand checks that the comment's text comes back exactly as it was sent.
            var added = LocalServices.Wait<AsyncResult>(cb => _client.AddCommentAsync(album.Id, photo.Id, "Nice & warm", cb));
            Assert.Null(added.Error);

            // The app asks for the first page with start index 1.
            var comments = LocalServices.Wait<GoogleFeedResponse<Comment>>(cb => _client.GetPhotoCommentsAsync(photo.Id, 1, 20, null, cb));
            Assert.Null(comments.Error);
            Comment comment = Assert.Single(comments.Result);
            Assert.Equal("Nice & warm", comment.Value);
            // The service names the commenting user "default".
            Assert.Equal("default", comment.Author.User);
            Assert.NotNull(comment.Id);
            // Published is compared in UTC, with five minutes of leeway before now and one minute
            // after.
            Assert.InRange(comment.Published, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
        }

        #endregion
    }
}
