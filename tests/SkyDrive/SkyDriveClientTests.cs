/*
 * Exercises SkyDriveClient end to end against a local SkyDrive service whose drive is a folder on
 * disk. Each test lays out files and folders there, then checks that listing, search, comments,
 * create, upload, rename, move, copy and delete calls see and change that same folder. One access
 * token is got lazily by a sign-in and code exchange and is shared by every test's client, so the
 * sign-in runs once per run. Wait turns each callback-based client call into a blocking one, and
 * Folder and Items find a test's folder by name among the drive's top-level items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obvovia.Phone.Common;
using Obvovia.Phone.SkyDrive;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.SkyDrive
{
    /// <summary>
    /// SkyDriveClient against the local SkyDrive, with the calls the app's SkyDriveFileSystem
    /// makes. Each test works in its own folder of the drive.
    /// </summary>
    public class SkyDriveClientTests
    {
        /// <summary>
        /// Client id used both for the sign-in address and for every code exchange and refresh in
        /// this class.
        /// </summary>
        private const string ClientId = "skydrive-tests";

        /// <summary>
        /// Lazy, so the sign-in and exchange run once, on the first use by any test; .Result here
        /// is the token held by the AsyncResult, not a wait on a task.
        /// </summary>
        private static readonly Lazy<OAuth2Token> _token = new Lazy<OAuth2Token>(() => Exchange(SignIn()).Result);

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own client, all sharing
        /// the one lazily fetched access token.
        /// </summary>
        private readonly SkyDriveClient _client = new SkyDriveClient(_token.Value.AccessToken);

        #region Sign-in

        [Fact]
        public void SignInCodeGivesTokensAndRefreshGivesANewAccessToken()
        {
            // Does its own sign-in instead of using the shared token, so it holds a fresh code
            // that can be exchanged and then shown to be spent.
            string code = SignIn();
            var token = Exchange(code).Result;
            // Expects a lifetime of 3600 seconds, that is one hour.
            Assert.Equal(3600, token.ExpiresIn);
            // A read of the empty id serves as a quick authenticated call: a null Error shows the
            // new access token is accepted.
            Assert.Null(Wait<AsyncResult<Item>>(cb => new SkyDriveClient(token.AccessToken).GetItemAsync("", cb)).Error);

            // Unlike the exchange, a refresh takes no redirect address, only the refresh token,
            // client id and secret.
            var refreshed = Wait<AsyncResult<OAuth2Token>>(cb => SkyDriveClient.RefreshAccessTokenAsync(token.RefreshToken, ClientId, "secret", cb)).Result;
            // The refresh has to give a different access token, and the next line checks that the
            // new one is accepted too.
            Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
            Assert.Null(Wait<AsyncResult<Item>>(cb => new SkyDriveClient(refreshed.AccessToken).GetItemAsync("", cb)).Error);

            // A code is good once.
            Assert.Equal("invalid_grant", Exchange(code).Error.Message);
        }

        [Fact]
        public void UnknownRefreshTokenFailsWithInvalidGrant()
        {
            // A refresh token that was never issued.
            var r = Wait<AsyncResult<OAuth2Token>>(cb => SkyDriveClient.RefreshAccessTokenAsync("unknown", ClientId, "secret", cb));
            Assert.Equal("invalid_grant", r.Error.Message);
        }

        #endregion

        #region Browse, search and comments

        [Fact]
        public void ListsFoldersAndFilesPutInTheDataFolder()
        {
            // Data wipes and recreates the folder, so leftovers from an earlier run cannot change
            // the counts below.
            string dir = Data("Browse");
            Directory.CreateDirectory(Path.Combine(dir, "Sub"));
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "hello");
            // An empty file with a .jpg name is still expected to be typed photo, so the type
            // cannot come from the content.
            File.WriteAllText(Path.Combine(dir, "photo.jpg"), "");

            // The drive root has no parent, and top-level folders such as Browse name it as
            // theirs.
            var root = Wait<AsyncResult<Item>>(cb => _client.GetItemAsync("me/skydrive", cb)).Result;
            Assert.Null(root.ParentId);
            var browse = Folder("Browse");
            Assert.Equal(root.Id, browse.ParentId);
            // Count is the number of children: Sub, notes.txt and photo.jpg give 3.
            Assert.Equal(3, browse.Count);
            Assert.True(Uri.IsWellFormedUriString(browse.Link, UriKind.Absolute));
            Assert.Equal("Just me", browse.SharedWith.Access);

            var items = Wait<AsyncResult<IList<Item>>>(cb => _client.GetItemsAsync(browse.Id, null, null, null, null, cb)).Result;
            // The expected order is by name ignoring case (notes, photo, Sub); an ordinal order
            // would put Sub first.
            Assert.Equal(new[] { "notes.txt:file", "photo.jpg:photo", "Sub:folder" }, items.Select(i => i.Name + ":" + i.Type));
            Assert.All(items, i => Assert.Equal(browse.Id, i.ParentId));

            // Search ignores case, since NOTES finds notes.txt; Single also requires that nothing
            // else on the drive matches.
            var found = Wait<AsyncResult<IList<Item>>>(cb => _client.SearchAsync("NOTES", null, null, null, null, cb)).Result;
            Assert.Equal(browse.Id, found.Single().ParentId);
        }

        [Fact]
        public void CommentAddedToAFileIsRead()
        {
            string dir = Data("Comments");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "");
            // The file's id comes from the service's own listing, found through the folder's
            // top-level entry.
            var file = Items(Folder("Comments").Id).Single();

            // The comment is added by a raw POST to the file's comments address, with the token in
            // the query; only the reading side goes through SkyDriveClient.
            var request = (HttpWebRequest)WebRequestCreator.ClientHttp.Create(new Uri("https://apis.live.net/v5.0/" + file.Id + "/comments?access_token=" + _token.Value.AccessToken));
            request.Method = "POST";
            request.ContentType = "application/json";
            using (var stream = request.GetRequestStream())
            {
                stream.Write(Encoding.UTF8.GetBytes("{\"message\":\"Nice one\"}"));
            }
            // GetResponse sends the request and throws on an error status, failing the test;
            // disposing it releases the connection.
            request.GetResponse().Dispose();

            // Single: the folder is freshly made, so the file carries exactly this one comment.
            var comment = Wait<AsyncResult<IList<Comment>>>(cb => _client.GetCommentsAsync(file.Id, null, null, null, null, cb)).Result.Single();
            Assert.Equal("Nice one", comment.Message);
            Assert.NotNull(comment.From.Name);
            // CreatedTime is a string; it is parsed and compared with now, and Duration makes the
            // check hold whichever side is later, so it must lie within one minute.
            Assert.True((DateTime.Now - DateTime.Parse(comment.CreatedTime)).Duration() < TimeSpan.FromMinutes(1));
        }

        #endregion

        #region Organise

        [Fact]
        public void CreatesUploadsAndDownloads()
        {
            string dir = Data("Create");
            var parent = Folder("Create");
            // The new folder must appear both in the answer, under its parent's id, and as a real
            // directory in the drive's folder on disk.
            var folder = Wait<AsyncResult<Item>>(cb => _client.CreateFolderAsync(parent.Id, "New", "", cb)).Result;
            Assert.Equal(parent.Id, folder.ParentId);
            Assert.True(Directory.Exists(Path.Combine(dir, "New")));

            // Three bytes are uploaded and checked byte for byte on disk here, then again through
            // the download.
            var file = Wait<AsyncResult<Item>>(cb => _client.UploadFileAsync(folder.Id, "up.jpg", "image/jpeg", new MemoryStream(new byte[] { 1, 2, 3 }), null, cb)).Result;
            Assert.Equal("photo", file.Type);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "New", "up.jpg")));

            // Downloaded from the source link, as SkyDriveFileSystem does.
            var request = (HttpWebRequest)WebRequestCreator.ClientHttp.Create(new Uri(file.Source));
            // The response stream is copied out in full inside the using block, before the
            // response that owns it is disposed.
            var content = new MemoryStream();
            using (var response = request.GetResponse())
            {
                response.GetResponseStream().CopyTo(content);
            }
            Assert.Equal(new byte[] { 1, 2, 3 }, content.ToArray());

            // Format N gives 32 hex digits, so each run gets a new album name, as nothing here
            // removes the album afterwards.
            var album = Wait<AsyncResult<Item>>(cb => _client.CreateAlbumAsync("", "Album " + Guid.NewGuid().ToString("N"), null, cb)).Result;
            Assert.Equal("album", album.Type);
        }

        [Fact]
        public void RenamesMovesCopiesAndDeletes()
        {
            string dir = Data("Organise");
            Directory.CreateDirectory(Path.Combine(dir, "Target"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            var parent = Folder("Organise");
            // One listing of the parent gives both ids used below.
            var items = Items(parent.Id);
            var target = items.Single(i => i.Name == "Target");

            // One call both renames a.txt to b.txt and sets its description.
            var renamed = Wait<AsyncResult<Item>>(cb => _client.UpdateFileAsync(items.Single(i => i.Name == "a.txt").Id, "b.txt", "about b", cb)).Result;
            Assert.Equal("about b", renamed.Description);
            Assert.True(File.Exists(Path.Combine(dir, "b.txt")));

            // After the move, b.txt lives under Target and no longer in the parent folder.
            var moved = Wait<AsyncResult<Item>>(cb => _client.MoveFileAsync(renamed.Id, target.Id, cb)).Result;
            Assert.Equal(target.Id, moved.ParentId);
            // Copying into the parent puts b.txt back there with the original content a, while the
            // moved file under Target keeps its description.
            var copy = Wait<AsyncResult<Item>>(cb => _client.CopyFileAsync(moved.Id, parent.Id, cb)).Result;
            Assert.Equal(parent.Id, copy.ParentId);
            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "b.txt")));
            Assert.Equal("about b", Items(target.Id).Single().Description);

            // Deleting the folder takes its content with it, so only the copy b.txt is left in the
            // parent.
            Assert.Null(Wait<AsyncResult>(cb => _client.DeleteItemAsync(target.Id, cb)).Error);
            Assert.False(Directory.Exists(Path.Combine(dir, "Target")));
            Assert.Equal(new[] { "b.txt" }, Items(parent.Id).Select(i => i.Name));
        }

        [Fact]
        public void RenamesAFolderAndSetsItsDescription()
        {
            string dir = Data("RenameFolder");
            Directory.CreateDirectory(Path.Combine(dir, "Old"));
            // Single: Old is the only item in the freshly wiped folder.
            var old = Items(Folder("RenameFolder").Id).Single();

            // The folder counterpart of UpdateFileAsync: one call renames the folder and sets its
            // description, and the rename shows on disk as New.
            var renamed = Wait<AsyncResult<Item>>(cb => _client.UpdateDirectoryAsync(old.Id, "New", "about new", cb));
            Assert.Null(renamed.Error);
            Assert.Equal(new[] { "New", "about new" }, new[] { renamed.Result.Name, renamed.Result.Description });
            Assert.True(Directory.Exists(Path.Combine(dir, "New")));
        }

        [Theory]
        [InlineData("folder")]
        [InlineData("upload")]
        [InlineData("rename")]
        [InlineData("copy")]
        public void ADuplicateNameFailsWithResourceAlreadyExists(string call)
        {
            // Each case gets its own folder, so the four runs of the theory do not see one
            // another's files.
            string dir = Data("Clash-" + call);
            File.WriteAllText(Path.Combine(dir, "x.jpg"), "");
            File.WriteAllText(Path.Combine(dir, "y.jpg"), "");
            var parent = Folder("Clash-" + call);
            // For rename, y.jpg takes the name of x.jpg; for copy, y.jpg is copied into its own
            // folder and so clashes with itself.
            var y = Items(parent.Id).Single(i => i.Name == "y.jpg");

            var r = Wait<AsyncResult<Item>>(cb =>
            {
                // X.jpg differs from x.jpg only in case, so the folder case expects name clashes
                // to be found without regard to case.
                if (call == "folder") _client.CreateFolderAsync(parent.Id, "X.jpg", "", cb);
                if (call == "upload") _client.UploadFileAsync(parent.Id, "x.jpg", "image/jpeg", new MemoryStream(new byte[] { 1 }), null, cb);
                if (call == "rename") _client.UpdateFileAsync(y.Id, "x.jpg", "", cb);
                if (call == "copy") _client.CopyFileAsync(y.Id, parent.Id, cb);
            });
            // The error comes back as a SkyDriveException holding the service's error code.
            Assert.Equal("resource_already_exists", Assert.IsType<SkyDriveException>(r.Error).Error.Code);
            // GetFiles counts files only; 2 means x.jpg and y.jpg are still the only files, with
            // none removed or added.
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }

        #endregion

        #region Errors

        [Fact]
        public void AnUnknownTokenGivesTheServiceError()
        {
            // A token the service never issued: the failure is reported through Error as a
            // SkyDriveException with the service's code.
            var r = Wait<AsyncResult<IList<Item>>>(cb => new SkyDriveClient("unknown").GetItemsAsync("", null, null, null, null, cb));
            Assert.Equal("request_token_invalid", Assert.IsType<SkyDriveException>(r.Error).Error.Code);
        }

        /// <summary>
        /// The reading calls' callback is optional: without one the answer is dropped, and nothing
        /// fails on the web thread (where the failure is lost, or on the phone ends the app).
        /// </summary>
        [Fact]
        public void ReadingCallsWithoutACallbackFailNothing()
        {
            var failures = new List<Exception>();
            // Only unobserved failures whose text names SkyDriveClient are kept, so unrelated
            // tasks in the test process do not count; the lock is there because the event is
            // raised on the finalizer thread.
            EventHandler<UnobservedTaskExceptionEventArgs> lost = (s, e) =>
            {
                if (e.Exception.ToString().Contains(typeof(SkyDriveClient).FullName)) lock (failures) failures.Add(e.Exception);
            };
            TaskScheduler.UnobservedTaskException += lost;
            try
            {
                // Each reading call is made with only its first argument (GetQuotaAsync with
                // none), leaving out the callback.
                _client.GetItemsAsync("");
                _client.GetItemAsync("");
                _client.SearchAsync("a");
                _client.GetCommentsAsync("");
                _client.GetQuotaAsync();
                // The pause lets the requests finish; collecting and waiting for finalizers then
                // makes any faulted, unobserved task raise the event before the handler is
                // removed.
                Thread.Sleep(1000);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            finally
            {
                // Removed in finally, so a throwing call does not leave the handler attached for
                // later tests.
                TaskScheduler.UnobservedTaskException -= lost;
            }
            Assert.Empty(failures);
        }

        [Fact]
        public void AnAnswerThatIsNotAnItemStillFillsTheError()
        {
            // A file's content is no item JSON: the read fails with an ordinary exception.
            File.WriteAllText(Path.Combine(Data("NotJson"), "a.txt"), "plain text");
            var file = Items(Folder("NotJson").Id).Single();
            // Appending /content asks for the file's bytes, so the answer is plain text rather
            // than item JSON.
            var r = Wait<AsyncResult<Item>>(cb => _client.GetItemAsync(file.Id + "/content", cb));
            // The parse failure still arrives as a SkyDriveException; with no service code, Code
            // is null and the message is the exception's own.
            var error = Assert.IsType<SkyDriveException>(r.Error).Error;
            Assert.Null(error.Code);
            Assert.Equal(r.Error.Message, error.Message);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A new, empty folder of that name at the top of the drive.
        /// </summary>
        private static string Data(string name)
        {
            // The recursive delete clears anything left from an earlier run before the folder is
            // made again.
            string dir = Path.Combine(LocalServices.Folder("skydrive"), name);
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Looks the folder up among the drive's top-level items (empty id); Single fails the test
        /// if the name is missing or appears twice.
        /// </summary>
        private Item Folder(string name)
        {
            return Items("").Single(i => i.Name == name);
        }

        private IList<Item> Items(string folderId)
        {
            // Every item of the folder, with the four optional arguments left null.
            return Wait<AsyncResult<IList<Item>>>(cb => _client.GetItemsAsync(folderId, null, null, null, null, cb)).Result;
        }

        private static T Wait<T>(Action<Action<T>> call)
        {
            // The client call is handed a callback, and LocalServices.Wait returns the value that
            // callback receives.
            return LocalServices.Wait(call);
        }

        /// <summary>
        /// Opens the sign-in page at the client's address and takes the code from the redirect.
        /// </summary>
        private static string SignIn()
        {
            // Called with the same name that Data uses, before the sign-in request; its result is
            // not needed here.
            LocalServices.Folder("skydrive");
            // Redirect returns the address the sign-in page sends the browser to; the scopes are
            // space separated, and wl.offline_access asks for the refresh token used in the first
            // test.
            string location = LocalServices.Redirect(SkyDriveClient.GetRequestUrl(ClientId, "wl.skydrive wl.offline_access"));
            Assert.StartsWith("https://oauth.live.com/desktop?code=", location);
            // Adding 5 skips the five characters of code=, and the rest of the address is taken as
            // the code.
            return location.Substring(location.IndexOf("code=") + 5);
        }

        private static AsyncResult<OAuth2Token> Exchange(string code)
        {
            // Passes the same desktop address that the sign-in redirected to.
            return Wait<AsyncResult<OAuth2Token>>(cb => SkyDriveClient.ExchangeCodeForAccessTokenAsync(code, ClientId, "secret", "https://oauth.live.com/desktop", cb));
        }

        #endregion
    }
}
