/*
 * Tests drive DropBoxClient against a local Dropbox service whose files live under
 * LocalServices.Folder("dropbox"). The tests cover OAuth sign-in, account quota, listing, search,
 * thumbnails, share links, file operations, error mapping and request signing. One access token is
 * fetched lazily through the three OAuth steps and shared, and Client() builds a fresh client from
 * it for each use. Call adapts the client's DropboxAsyncCallback delegate so LocalServices.Wait
 * can block on it. Folder creates folders and writes files but never empties anything, so files
 * from earlier runs remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Security.Cryptography;
using System.Text;
using Obvovia.Phone.Common;
using Obvovia.Phone.DropBox;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.DropBox
{
    /// <summary>
    /// DropBoxClient against the DropBox replacement, on DIR/dropbox/ (one folder per test).
    /// </summary>
    public class DropBoxClientTests
    {
        /// <summary>
        /// The app key pair, which is the same for every client built here.
        /// </summary>
        private static readonly DropBoxToken _consumer = new DropBoxToken { Token = "appkey", Secret = "appsecret" };
        /// <summary>
        /// Lazy runs the three sign-in steps once, on first use, for all tests.
        /// </summary>
        private static readonly Lazy<DropBoxToken> _access = new Lazy<DropBoxToken>(SignIn);
        private static readonly string _root = LocalServices.Folder("dropbox");

        private static DropboxAsyncResult<T> Call<T>(Action<DropboxAsyncCallback<T>> call)
        {
            // The client expects a DropboxAsyncCallback<T>, not an Action, so the lambda r =>
            // cb(r) converts one into the other.
            return LocalServices.Wait<DropboxAsyncResult<T>>(cb => call(r => cb(r)));
        }

        private static DropBoxClient Client()
        {
            return new DropBoxClient(_consumer, _access.Value);
        }

        /// <summary>
        /// The three sign-in steps: request token, the authorize page's redirect, access token.
        /// </summary>
        private static DropBoxToken SignIn()
        {
            // This client has only the consumer key and no access token yet.
            var client = new DropBoxClient(_consumer);
            DropBoxToken request = Call<DropBoxToken>(c => client.GetRequestTokenAsync(c)).Result;

            // Redirect follows the authorize page. The address it lands on must be the callback
            // URL carrying a uid and the same oauth_token as the request token.
            string location = LocalServices.Redirect(client.GetAuthorizeUrl(request.Token, "http://localhost/done"));
            Assert.StartsWith("http://localhost/done?uid=", location);
            Assert.EndsWith("&oauth_token=" + request.Token, location);

            // The request token has been authorized by that visit, so it can now be exchanged for
            // an access token.
            return Call<DropBoxToken>(c => client.GetAccessTokenAsync(request.Token, request.Secret, c)).Result;
        }

        private static string Folder(string name, params string[] files)
        {
            // name may contain "/", as in "search/deep". CreateDirectory then creates every
            // missing level.
            string folder = Path.Combine(_root, name);
            Directory.CreateDirectory(folder);
            foreach (string file in files)
            {
                // Each file's content is "content of " plus its name, so its length is known in
                // advance; the listing test relies on this.
                File.WriteAllText(Path.Combine(folder, file), "content of " + file);
            }
            return folder;
        }

        [Fact]
        public void SignInGivesAnAccessTokenForTheAccount()
        {
            // Makes sure at least one file exists before the quota is read.
            Folder("account", "a.txt");
            DropBoxAccountInfo info = Call<DropBoxAccountInfo>(c => Client().GetAccountInfoAsync(c)).Result;

            // Usage is summed over the whole dropbox data folder, including other tests' files.
            // The reported Normal usage must equal that byte total.
            long used = Directory.EnumerateFiles(_root, "*", SearchOption.AllDirectories).Sum(f => new System.IO.FileInfo(f).Length);
            Assert.Equal(used, info.Quota.Normal);
            Assert.True(info.Quota.Quota > used);
        }

        [Fact]
        public void AccessTokenNeedsAnAuthorizedRequestToken()
        {
            // This request token is never taken through the authorize page.
            var client = new DropBoxClient(_consumer);
            DropBoxToken request = Call<DropBoxToken>(c => client.GetRequestTokenAsync(c)).Result;

            var r = Call<DropBoxToken>(c => client.GetAccessTokenAsync(request.Token, request.Secret, c));
            // The error must be a WebException whose response has status 401.
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)Assert.IsType<WebException>(r.Error).Response).StatusCode);
        }

        [Fact]
        public void UnknownTokenIsRefused()
        {
            var client = new DropBoxClient(_consumer, new DropBoxToken { Token = "unknown", Secret = "x" });
            // An empty path means the account's root.
            var r = Call<IList<DropBoxItem>>(c => client.GetFolderContentAsync("", c));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)Assert.IsType<WebException>(r.Error).Response).StatusCode);
        }

        [Fact]
        public void FolderListsTheFilesOfItsDataFolder()
        {
            string folder = Folder("list dir", "b.txt", "a photo.jpg");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));

            // The path is given with a leading backslash. The items come back with forward slashes
            // and a leading "/".
            IList<DropBoxItem> items = Call<IList<DropBoxItem>>(c => Client().GetFolderContentAsync("\\list dir", c)).Result;

            // Items are sorted by name: "a photo.jpg", then "b.txt", then "sub".
            Assert.Equal(new[] { "/list dir/a photo.jpg", "/list dir/b.txt", "/list dir/sub" }, items.Select(i => i.Path));
            Assert.Equal(new[] { false, false, true }, items.Select(i => i.IsDir));
            // Only the jpg reports a thumbnail.
            Assert.Equal(new[] { true, false, false }, items.Select(i => i.ThumbExists));
            // "content of b.txt" is 16 ASCII characters, so Bytes must be 16.
            Assert.Equal("content of b.txt".Length, items[1].Bytes);
        }

        [Fact]
        public void SearchFindsNamesWithEveryWord()
        {
            // The search covers subfolders, because the match is in search/deep.
            Folder("search/deep", "Holiday Report.txt", "report.txt");
            Folder("search", "holiday.txt");

            // Both words must appear in the name, without regard to case. "Holiday Report.txt" has
            // both, while report.txt and holiday.txt each have one.
            IList<DropBoxItem> items = Call<IList<DropBoxItem>>(c => Client().SearchAsync("report holiday", "search", completed: c)).Result;

            Assert.Equal("/search/deep/Holiday Report.txt", Assert.Single(items).Path);
        }

        [Fact]
        public void ThumbnailIsReadWholeAndShareLinkServesTheFile()
        {
            string folder = Folder("thumb");
            byte[] image = { 0xFF, 0xD8, 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(folder, "p.jpg"), image);
            DropBoxClient client = Client();

            // The size "s" is requested, yet the thumbnail returned must equal the whole file's
            // bytes.
            byte[] thumbnail = LocalServices.Wait<DropboxAsyncResult<byte[]>>(c => client.GetThumbnailAsync("thumb/p.jpg", "s", completed: c)).Result;
            DropBoxLink link = LocalServices.Wait<DropboxAsyncResult<DropBoxLink>>(c => client.GetLinkAsync("thumb/p.jpg", c)).Result;
            var shared = new MemoryStream();
            // The share link is fetched with a plain HTTP request, outside DropBoxClient, and must
            // serve the file's bytes.
            WebRequestCreator.ClientHttp.Create(new Uri(link.Url)).GetResponse().GetResponseStream().CopyTo(shared);

            Assert.Equal(image, thumbnail);
            Assert.Equal(image, shared.ToArray());
        }

        [Fact]
        public void FileOperationsChangeAndReadTheDataFolder()
        {
            string folder = Folder("ops");
            DropBoxClient client = Client();

            // The backslash in "ops\\new" comes back as "/ops/new".
            Assert.Equal("/ops/new", Call<DropBoxItem>(c => client.CreateFolderAsync("ops\\new", c)).Result.Path);
            Assert.True(Directory.Exists(Path.Combine(folder, "new")));

            var progress = new List<double>();
            // Uploading up.txt twice into the same folder gives the second upload the name "up
            // (1).txt".
            for (int i = 0; i < 2; i++)
            {
                var upload = LocalServices.Wait<DropboxAsyncResult<DropBoxItem>>(c => client.UploadFileAsync("ops/new", "up.txt",
                    new MemoryStream(Encoding.UTF8.GetBytes("uploaded " + i)), progress.Add, c));
                Assert.Equal(i == 0 ? "/ops/new/up.txt" : "/ops/new/up (1).txt", upload.Result.Path);
            }
            // Both uploads report into the same list, so the last value is the second upload's
            // final 100.
            Assert.Equal(100, progress.Last());
            Assert.Equal("uploaded 1", File.ReadAllText(Path.Combine(folder, "new", "up (1).txt")));

            // The move returns the item's new path.
            Assert.Equal("/ops/moved.txt", Call<DropBoxItem>(c => client.MoveItemAsync("/ops/new/up.txt", "/ops/moved.txt", c)).Result.Path);
            Assert.Null(Call<DropBoxItem>(c => client.CopyItemAsync("ops/moved.txt", "ops/copy.txt", c)).Error);
            // Deleting ops/new also removes "up (1).txt" inside it. The lambda adapts the callback
            // delegate.
            Assert.Null(LocalServices.Wait<DropboxAsyncResult>(c => client.DeleteItemAsync("ops/new", r => c(r))).Error);
            // What remains is copy.txt and moved.txt, and both hold "uploaded 0".
            Assert.Equal(new[] { "copy.txt", "moved.txt" }, Directory.EnumerateFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n));

            // Position is set to 0 so reading starts at the first byte, whatever position the
            // stream was left at.
            var download = LocalServices.Wait<DropboxAsyncResult<Stream>>(c => client.DownloadFile("ops/copy.txt", null, c));
            download.Result.Position = 0;
            Assert.Equal("uploaded 0", new StreamReader(download.Result).ReadToEnd());
        }

        [Fact]
        public void ServerErrorsComeBackAsDropboxExceptions()
        {
            // a.txt and b.txt are rewritten each run, so both exist before the clash is tried.
            Folder("clash", "a.txt", "b.txt");
            DropBoxClient client = Client();

            // The move targets an existing b.txt, and the folder creation targets the existing
            // file a.txt.
            var move = Call<DropBoxItem>(c => client.MoveItemAsync("clash/a.txt", "clash/b.txt", c));
            var create = Call<DropBoxItem>(c => client.CreateFolderAsync("clash/a.txt", c));

            // The service's error text must come through as the DropboxException message.
            Assert.Equal("A file with that name already exists at path '/clash/b.txt'.", Assert.IsType<DropboxException>(move.Error).Message);
            Assert.IsType<DropboxException>(create.Error);
            // The failed move must leave a.txt in place.
            Assert.True(File.Exists(Path.Combine(_root, "clash", "a.txt")));
        }

        [Fact]
        public void UrlIsSignedWithHmacSha1OverTheEscapedUrlAndSortedParameters()
        {
            // The consumer key is "key" with secret "c&s", and the token is "tok" with secret "t
            // s". The rest of the test recomputes the OAuth 1 HMAC-SHA1 signature and compares it
            // with the one in the URL.
            string url = OAuthClient.CreateOAuthUrl("https://api.dropbox.com/1/search/dropbox/my%20pics", "key", "c&s", "tok", "t s",
                                                    extraParameters: new Dictionary<string, string> { { "query", "a b+ü" } });

            // Splits the query into name and value pairs, with the values still percent-encoded.
            var parameters = url.Split('?')[1].Split('&').Select(p => p.Split('=')).ToList();
            string signature = Uri.UnescapeDataString(parameters.Single(p => p[0] == "oauth_signature")[1]);
            // The normalized parameters are every pair except the signature, sorted by name in
            // ordinal order and joined as name=value with "&".
            string normalized = string.Join("&", parameters.Where(p => p[0] != "oauth_signature").OrderBy(p => p[0], StringComparer.Ordinal).Select(p => p[0] + "=" + p[1]));
            // The base string joins the method, the escaped base URL and the escaped parameters
            // with "&". For example, "my%20pics" appears as "my%2520pics".
            string baseString = "GET&" + Uri.EscapeDataString(url.Split('?')[0]) + "&" + Uri.EscapeDataString(normalized);
            // The key is the escaped consumer secret, "&", then the escaped token secret. So "c&s"
            // becomes "c%26s" and "t s" becomes "t%20s".
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes("c%26s&t%20s")))
            {
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString))), signature);
            }
            // The value is percent-encoded as UTF-8: a space becomes %20, "+" becomes %2B, and ü
            // becomes %C3%BC.
            Assert.Contains("query=a%20b%2B%C3%BC", url);
            Assert.Contains("oauth_token=tok", url);
        }
    }
}
