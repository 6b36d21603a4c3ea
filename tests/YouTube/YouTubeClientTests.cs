/*
 * Tests YouTubeClient against a local YouTube service whose data lives on disk: the signed-in
 * channel is a folder whose subfolders are playlists and whose files are uploads, and other
 * top-level folders are other channels. Tests lay files out there, then check listings, paging,
 * subscriptions, playlist and video editing and the two-step upload. The channel folder is not
 * wiped, so each test makes its own names with NewName; the Collection attribute keeps tests of
 * that collection from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google;
using Obvovia.Phone.Google.YouTube;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.YouTube
{
    /// <summary>
    /// YouTubeClient against the local YouTube, with the fields and calls of the app's
    /// YouTubeFileSystem. The signed-in account's channel is the data folder's youtube/default;
    /// each test uses its own names there.
    /// </summary>
    [Collection("YouTube channel")]
    public class YouTubeClientTests
    {
        /// <summary>
        /// Field selectors of the service's partial-response syntax; only the listed elements come
        /// back, such as the total, titles, ids, default thumbnail and link.
        /// </summary>
        private const string PlaylistFields = "openSearch:totalResults,entry(yt:playlistId,title,yt:countHint,media:group(media:thumbnail[@yt:name='default']),link[@rel='alternate'])";
        private const string VideoFields = "openSearch:totalResults,entry(title,media:group(yt:videoid,media:thumbnail[@yt:name='default'],media:description,media:keywords),link[@rel='alternate'])";

        /// <summary>
        /// The sign-in runs once per run through GoogleClientTests.SignIn, and its access token is
        /// shared by every test's client.
        /// </summary>
        private static readonly Lazy<string> _token = new Lazy<string>(() => GoogleClientTests.SignIn("https://gdata.youtube.com").AccessToken);

        /// <summary>
        /// Made per test, with a developer key as the second argument.
        /// </summary>
        private readonly YouTubeClient _client = new YouTubeClient(_token.Value, "developer-key");

        private static string Account
        {
            get { return Path.Combine(LocalServices.Folder("youtube"), "default"); }
        }

        /// <summary>
        /// Eight hex digits of a new GUID keep names apart across tests and runs, for example List
        /// followed by a space and the digits.
        /// </summary>
        private static string NewName(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        #region Listing

        [Fact]
        public void ListsPlaylistsAndUploadsFromDataFolderAndPagesByStartIndex()
        {
            string list = Path.Combine(Account, NewName("List"));
            Directory.CreateDirectory(list);
            foreach (var name in new[] { "a", "b", "c" })
            {
                File.WriteAllText(Path.Combine(list, name + ".mp4"), name);
            }
            string upload = NewName("up") + ".mp4";
            File.WriteAllText(Path.Combine(Account, upload), "video");

            var playlists = LocalServices.Wait<GoogleFeedResponse<Playlist>>(cb => _client.GetPlaylistsAsync(PlaylistFields, 1, 50, null, cb));
            Assert.Null(playlists.Error);
            // Playlists are the account's subfolders whose names do not start with a dot; the
            // total counts all of them, not only the one made here.
            Assert.Equal(Directory.GetDirectories(Account).Count(d => !Path.GetFileName(d).StartsWith(".")), playlists.TotalResults);
            // A playlist's id and its title are both the folder name.
            var playlist = playlists.Result.Single(p => p.Id == Path.GetFileName(list));
            Assert.Equal(Path.GetFileName(list), playlist.Title);
            Assert.Equal(3, playlist.NumVideos);

            // Start index 2 with 2 per page skips a.mp4: TotalResults 3, StartIndex 2,
            // ItemsPerPage 2, holding b.mp4 and c.mp4.
            var page = LocalServices.Wait<GoogleFeedResponse<Video>>(cb => _client.GetVideosAsync(playlist.Id, VideoFields, 2, 2, null, cb));
            Assert.Null(page.Error);
            Assert.Equal(new[] { 3, 2, 2 }, new[] { page.TotalResults, page.StartIndex, page.ItemsPerPage });
            Assert.Equal(new[] { "b.mp4", "c.mp4" }, page.Result.Select(v => v.VideoId));
            // A video's id is its file name; the title b matches both the name without extension
            // and the content.
            Assert.Equal("b", page.Result[0].Title);
            Assert.True(new Uri(page.Result[0].Link).IsAbsoluteUri);
            Assert.Equal("default", page.Result[0].Thumbnails[0].Name);

            // A blank user is the account, as the app's root listing sends it.
            var uploads = LocalServices.Wait<GoogleFeedResponse<Video>>(cb => _client.GetUploadsAsync("", null, VideoFields, 1, 50, null, cb));
            Assert.Null(uploads.Error);
            // Uploads are the account's top-level files whose names do not start with a dot.
            Assert.Equal(Directory.GetFiles(Account).Count(f => !Path.GetFileName(f).StartsWith(".")), uploads.TotalResults);
            Assert.Contains(uploads.Result, v => v.VideoId == upload);
        }

        [Fact]
        public void SubscriptionsAreOtherChannelsWithTheirUploads()
        {
            string channel = NewName("channel");
            // A top-level folder other than default is another channel, and its file is one of
            // that channel's uploads.
            Directory.CreateDirectory(Path.Combine(LocalServices.Folder("youtube"), channel));
            File.WriteAllText(Path.Combine(LocalServices.Folder("youtube"), channel, "song.mp4"), "song");

            var subscriptions = LocalServices.Wait<GoogleFeedResponse<Subscription>>(cb => _client.GetSubscriptionsAsync("openSearch:totalResults,entry(id,yt:username)", 1, 50, null, cb));
            Assert.Null(subscriptions.Error);
            // The subscription's user name displays as the channel folder name; its Value is what
            // GetUploadsAsync takes.
            var subscription = subscriptions.Result.Single(s => s.UserName.Display == channel);

            var uploads = LocalServices.Wait<GoogleFeedResponse<Video>>(cb => _client.GetUploadsAsync(subscription.UserName.Value, null, VideoFields, 1, 25, null, cb));
            Assert.Equal(new[] { "song.mp4" }, uploads.Result.Select(v => v.VideoId));
        }

        #endregion

        #region Playlists

        [Fact]
        public void CreatesUpdatesAndDeletesPlaylist()
        {
            // The & and <> in the title check that such characters come back unchanged.
            string title = NewName("Trip & <more>");
            var created = LocalServices.Wait<AsyncResult<Playlist>>(cb => _client.CreatePlaylistAsync(title, "first", cb));
            Assert.Null(created.Error);
            Assert.Equal(title, created.Result.Title);
            Assert.Equal("first", created.Result.Summary);
            // A new playlist appears as a folder under the account, named by its id.
            Assert.True(Directory.Exists(Path.Combine(Account, created.Result.Id)));

            var updated = LocalServices.Wait<AsyncResult<Playlist>>(cb => _client.UpdatePlaylistAsync(created.Result.Id, title + "!", "second", cb));
            Assert.Null(updated.Error);
            var listed = LocalServices.Wait<GoogleFeedResponse<Playlist>>(cb => _client.GetPlaylistsAsync(null, 1, 50, null, cb));
            var playlist = listed.Result.Single(p => p.Id == created.Result.Id);
            Assert.Equal(new[] { title + "!", "second" }, new[] { playlist.Title, playlist.Summary });

            var deleted = LocalServices.Wait<AsyncResult>(cb => _client.DeletePlaylistAsync(created.Result.Id, cb));
            Assert.Null(deleted.Error);
            Assert.False(Directory.Exists(Path.Combine(Account, created.Result.Id)));
            // After deletion the playlist's videos cannot be listed: the answer is a WebException,
            // not an empty feed.
            var gone = LocalServices.Wait<GoogleFeedResponse<Video>>(cb => _client.GetVideosAsync(created.Result.Id, null, null, null, null, cb));
            Assert.IsType<WebException>(gone.Error);
        }

        #endregion

        #region Videos

        /// <summary>
        /// The app's two-step upload: an upload token for the metadata, then the file posted as
        /// form data with the token; then the video is edited and deleted.
        /// </summary>
        [Fact]
        public void UploadsUpdatesAndDeletesVideo()
        {
            string title = NewName("Clip");
            var where = new GeoPoint { Latitude = 52.5, Longitude = 13.4 };
            // Step one sends the metadata and returns an upload address and token; with a null
            // among the arguments, the video still comes back in category People, and the first
            // flag comes back as IsPrivate.
            var token = LocalServices.Wait<AsyncResult<UploadToken>>(cb => _client.CreateFormUploadTokenAsync(title, "at the sea", null, "sea, sun", "Berlin", true, false, where, cb));
            Assert.Null(token.Error);

            string name = title + ".mp4";
            // Step two posts the file as multipart form data to the token's address, with nexturl
            // added as the query and the token sent as a form field beside the file part.
            var uploaded = LocalServices.Wait<AsyncResult<Stream>>(cb => new MultiPartPostRequest().BeginUpload(
                new Uri(string.Format("{0}?nexturl={1}", token.Result.Url, Uri.EscapeDataString("http://www.google.com"))), "multipart/form-data", null,
                new[] { new MultiPartPostPart { Parameter = new KeyValuePair<string, string>("token", token.Result.Token) },
                        new MultiPartPostPart { FileName = name, FileStream = new MemoryStream(Encoding.UTF8.GetBytes("frames")), ContentType = "photo/mpeg" } },
                d => { }, cb));
            Assert.Null(uploaded.Error);
            // The file is stored under the account by the name given in its form part.
            Assert.Equal("frames", File.ReadAllText(Path.Combine(Account, name)));

            // Found by searching the account's uploads for the unique title; Single requires this
            // to be the only match.
            var found = LocalServices.Wait<GoogleFeedResponse<Video>>(cb => _client.GetUploadsAsync("default", title, null, null, null, null, cb));
            var video = Assert.Single(found.Result);
            Assert.Equal(new[] { name, title, "at the sea", "sea, sun", "Berlin", "People" },
                new[] { video.VideoId, video.Title, video.Description, video.Keywords, video.Location, video.Category.Value });
            Assert.True(video.IsPrivate);
            Assert.Equal(52.5, video.Where.Latitude);

            // Keeps the category, turns privacy off and sets the no-embed flag.
            var updated = LocalServices.Wait<AsyncResult<Video>>(cb => _client.UpdateVideoAsync(video.VideoId, "Renamed", "d", video.Category, "k", null, false, true, null, cb));
            Assert.Null(updated.Error);
            Assert.Equal("Renamed", updated.Result.Title);
            Assert.False(updated.Result.IsPrivate);
            Assert.True(updated.Result.NoEmbeded);

            var deleted = LocalServices.Wait<AsyncResult>(cb => _client.DeleteVideoAsync(video.VideoId, cb));
            Assert.Null(deleted.Error);
            // Deleting the video removes its file from the account folder.
            Assert.False(File.Exists(Path.Combine(Account, name)));
        }

        #endregion

        [Fact]
        public void UnknownTokenIsRefused()
        {
            LocalServices.Folder("youtube");
            // The named argument leaves out every optional parameter except the callback.
            var r = LocalServices.Wait<GoogleFeedResponse<Playlist>>(cb => new YouTubeClient("unknown").GetPlaylistsAsync(completed: cb));
            var error = Assert.IsType<WebException>(r.Error);
            // An unknown token is refused with HTTP 401, reported as a WebException whose response
            // carries the status.
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
        }
    }
}
