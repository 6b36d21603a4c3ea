/*
 * Presents a YouTube account as an asynchronous file system. Playlists and subscriptions are the
 * directories under the root path, and videos are the files: uploads at the root, and the contents
 * of a playlist or subscription inside it. Load stores a refresh token and trades it for an access
 * token. Listings and changes then run through the inherited ExecuteQuery and ExecuteTransaction
 * helpers into private query and transaction methods, which call YouTubeClient. The query
 * callbacks fill three dictionaries, and the lookups, Can* checks, updates and deletes read only
 * those dictionaries, so an item must have been listed before it can be found or changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.IO;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google;
using Microsoft.Phone.Controls;
using Obvovia.Phone.Google.YouTube;
using Obvovia.Phone.Collections;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Paths follow the cache keys. The root is an empty or whitespace path. A playlist or
    /// subscription directory is its id. A root upload is its bare video id, and a video inside a
    /// directory is Path.Combine of the directory id and the video id.
    /// </summary>
    public class YouTubeFileSystem : FileSystemAsync, IFileSystemExtension, ISearchExtension
    {

        /// <summary>
        /// Read once by the static constructor and sent with the refresh token when a new access
        /// token is requested.
        /// </summary>
        public static string ClientId { get; private set; }
        public static string ClientSecret { get; private set; }
        /// <summary>
        /// Passed to YouTubeClient only by the write operations and by search; the listing queries
        /// build their client from the access token alone.
        /// </summary>
        public static string DeveloperKey { get; private set; }

        static YouTubeFileSystem()
        {
            ClientId = ConfigurationManager.AppSettings["GoogleId"];
            ClientSecret = ConfigurationManager.AppSettings["GoogleSecret"];
            DeveloperKey = ConfigurationManager.AppSettings["YouTubeDeveloperKey"];
        }

        /// <summary>
        /// Set from the connection string in Load and kept by Unload, so a later Load can be given
        /// the same value again.
        /// </summary>
        private string _refreshToken = "";
        /// <summary>
        /// Stays empty until a token refresh succeeds, and is emptied again by Unload; while it is
        /// blank, GetDirectoriesOverride and GetFilesOverride return empty lists.
        /// </summary>
        private string _accessToken = "";
        /// <summary>
        /// Keyed by playlist id, which is also the playlist's directory path. Entries are added or
        /// overwritten each time a playlists page arrives, and they are removed only by Unload.
        /// </summary>
        private Dictionary<string, YoutubePlaylist> _playlistsCache = new Dictionary<string, YoutubePlaylist>();
        /// <summary>
        /// Keyed by subscription id, which is also the directory path. Filled by
        /// GetSubscriptionsQuery and needed later by GetVideosForSubscriptionQuery to find the
        /// subscribed user.
        /// </summary>
        private Dictionary<string, YouTubeSubscription> _subscriptionsCache = new Dictionary<string, YouTubeSubscription>();
        /// <summary>
        /// Keyed by file path, so the same video can appear several times: once under its bare id
        /// if it came from the root uploads, and once per playlist or subscription it was listed
        /// in.
        /// </summary>
        private Dictionary<string, YouTubeVideo> _videosCache = new Dictionary<string, YouTubeVideo>();
        /// <summary>
        /// Sent as the fields argument of each listing request to limit what each returned entry
        /// carries; every selector asks for the total result count, which the paged collections
        /// read.
        /// </summary>
        private string _playlistFields = "openSearch:totalResults,entry(yt:playlistId,title,yt:countHint,media:group(media:thumbnail[@yt:name='default']),link[@rel='alternate'])";
        private string _subscriptionFields = "openSearch:totalResults,entry(id,yt:username)";
        private string _videoFields = "openSearch:totalResults,entry(title,media:group(yt:videoid,media:thumbnail[@yt:name='default'],media:description,media:keywords),link[@rel='alternate'])";

        public YouTubeFileSystem(YouTubeProvider provider, GlobalDirectory directory)
        {
            this.Provider = provider;
            this.Directory = directory;
        }

        /// <summary>
        /// The connection string is the refresh token. It is exchanged for an access token before
        /// completed is called, so a caller may list folders as soon as a success result arrives.
        /// </summary>
        public void Load(string connection, Action<AsyncResult> completed)
        {
            _refreshToken = connection;
            this.ExecuteQuery<string>(RefreshTokenIfNeeded, (r) =>
            {
                if (r.Error == null)
                {
                    // Invalidates the root listings before success is reported, so that no listing
                    // cached under an earlier token is served again.
                    this.Refresh("", true, true);
                    completed(new AsyncResult());
                }
                else
                {
                    // The refresh error is passed on unchanged, including the
                    // AuthenticationDeniedException that RefreshTokenIfNeeded produces.
                    completed(new AsyncResult(r.Error));
                }
            }, false);
        }

        /// <summary>
        /// Drops the access token and all three caches. Listing returns empty results, and path
        /// lookups fail, until Load runs again.
        /// </summary>
        public void Unload()
        {
            _accessToken = "";
            _playlistsCache.Clear();
            _subscriptionsCache.Clear();
            _videosCache.Clear();
        }


        public YouTubeProvider Provider { get; private set; }

        public GlobalDirectory Directory { get; private set; }

        /// <summary>
        /// Returns true, so the guarded branch in each query and transaction method runs.
        /// </summary>
        private bool HasElevatedPermissions
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The count callback answers from videoCount and makes no request. Only the page callback
        /// calls the service.
        /// </summary>
        private PagedCollection CreatePlaylistVideoCollection(string playlistId, int videoCount)
        {
            return new PagedCollection(Provider.PageSize,
                (completed) =>
                {
                    completed(new AsyncResult<int>(videoCount));
                },
                (pageIndex, pageSize, completed) =>
                {
                    // The page index plus one becomes the start index, so page index 0 asks for
                    // start index 1. That is the same value the other collections' count callbacks
                    // send.
                    this.ExecuteQuery<string, int, int, GoogleResponse<YouTubeVideo>>(GetPlaylistVideosQuery, playlistId, pageSize, pageIndex + 1,
                        resp =>
                        {
                            if (resp.Error == null) completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Items.Cast<FileSystemItem>().ToList()));
                            else completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                        });
                });
        }

        /// <summary>
        /// Unlike the playlist collection, the total is not known in advance. The count callback
        /// fetches a first page and keeps only TotalResults from the response.
        /// </summary>
        private PagedCollection CreateSubscriptionVideoCollection(string subscriptionId)
        {
            return new PagedCollection(Provider.PageSize,
                (completed) =>
                {
                    // Uses the same arguments the page callback builds for page index 0 when
                    // pageSize equals Provider.PageSize.
                    this.ExecuteQuery<string, int, int, GoogleResponse<YouTubeVideo>>(GetVideosForSubscriptionQuery, subscriptionId, Provider.PageSize, 1,
                        resp =>
                        {
                            if (resp.Error == null) completed(new AsyncResult<int>(resp.Result.TotalResults));
                            else completed(new AsyncResult<int>(resp.Error));
                        });
                },
                (pageIndex, pageSize, completed) =>
                {
                    this.ExecuteQuery<string, int, int, GoogleResponse<YouTubeVideo>>(GetVideosForSubscriptionQuery, subscriptionId, pageSize, pageIndex + 1,
                        resp =>
                        {
                            if (resp.Error == null) completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Items.Cast<FileSystemItem>().ToList()));
                            else completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                        });
                });
        }

        /// <summary>
        /// Refreshes on every call and does not check whether the current access token is still
        /// valid. The new token is stored before the transaction ends, so continuations of Load
        /// already see it.
        /// </summary>
        private void RefreshTokenIfNeeded(Transaction<string> transaction)
        {
            GoogleClient.RefreshAccessTokenAsync(_refreshToken, ClientId, ClientSecret, r =>
                {
                    if (r.Error == null)
                    {
                        _accessToken = r.Result.AccessToken;
                        transaction.End(_accessToken);
                    }
                    else
                    {
                        // The OAuth error for a refresh token that the service no longer accepts
                        // is turned into AuthenticationDeniedException. This lets callers tell a
                        // needed sign-in apart from other failures.
                        if (r.Error.Message == "invalid_grant") transaction.End(new AuthenticationDeniedException());
                        else transaction.End(r.Error);
                    }
                });
        }

        /// <summary>
        /// The checks are independent and not chained with else. A path can match none of them, and
        /// then nothing is invalidated.
        /// </summary>
        protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                // At the root, every stored result of the three root-level queries is removed,
                // whatever page and size arguments it was stored under.
                this.RemoveQuery<int, int, GoogleResponse<YoutubePlaylist>>(GetPlaylistsQuery);
                this.RemoveQuery<string, int, int, GoogleResponse<YouTubeVideo>>(GetUploadsQuery);
                this.RemoveQuery<int, int, GoogleResponse<YouTubeSubscription>>(GetSubscriptionsQuery);
            }
            if (_playlistsCache.ContainsKey(path))
            {
                var playlist = _playlistsCache[path];
                // Removes only the playlist-video queries whose first argument equals this
                // playlist's id, so other playlists keep their stored pages.
                this.RemoveQuery<string, int, int, GoogleResponse<YouTubeVideo>>(GetPlaylistVideosQuery, p => p == playlist.Id);
            }
            if (_subscriptionsCache.ContainsKey(path))
            {
                // The predicate reads the subscription from the cache each time it is evaluated
                // and matches on the first query argument.
                this.RemoveQuery<string, int, int, GoogleResponse<YouTubeVideo>>(GetVideosForSubscriptionQuery, p => p == _subscriptionsCache[path].Id);
            }

        }
        /// <summary>
        /// Reports every path as an existing directory, without a request or a cache check.
        /// </summary>
        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> existsCompleted)
        {
            existsCompleted(new AsyncResult<bool>(true));
        }

        /// <summary>
        /// Only the root has subdirectories, and only while an access token is held. This method
        /// builds lazy collections, and their count and page callbacks issue the requests later.
        /// </summary>
        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> getDirectoriesCompleted)
        {
            if (!string.IsNullOrWhiteSpace(_accessToken) && string.IsNullOrWhiteSpace(path))
            {
                var collection = new ConcatCollection<FileSystemItem>(false);

                //Create Playlists PagedCollection
                var playlistsCollection = new PagedCollection(
                    Provider.PageSize,
                    (completed) =>
                    {
                        // The count callback sends a first-page request and keeps only the total
                        // from it.
                        this.ExecuteQuery<int, int, GoogleResponse<YoutubePlaylist>>(GetPlaylistsQuery, Provider.PageSize, 1,
                            resp =>
                            {
                                if (resp.Error == null) completed(new AsyncResult<int>(resp.Result.TotalResults));
                                else completed(new AsyncResult<int>(resp.Error));
                            });
                    },
                    (pageIndex, pageSize, completed) =>
                    {
                        // Each playlist that arrives is also stored in _playlistsCache by
                        // GetPlaylistsQuery. That store is what later makes the playlist's path
                        // usable.
                        this.ExecuteQuery<int, int, GoogleResponse<YoutubePlaylist>>(GetPlaylistsQuery, pageSize, pageIndex + 1,
                            resp =>
                            {
                                if (resp.Error == null) completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Items.Cast<FileSystemItem>().ToList()));
                                else completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                            });
                    });

                //Create Subscriptions PagedCollection
                var subscriptionsCollection = new PagedCollection(
                    Provider.PageSize,
                    (completed) =>
                    {
                        // The total number of subscriptions comes from the first page, as it does
                        // for playlists.
                        this.ExecuteQuery<int, int, GoogleResponse<YouTubeSubscription>>(GetSubscriptionsQuery, Provider.PageSize, 1,
                            resp =>
                            {
                                if (resp.Error == null) completed(new AsyncResult<int>(resp.Result.TotalResults));
                                else completed(new AsyncResult<int>(resp.Error));
                            });
                    },
                    (pageIndex, pageSize, completed) =>
                    {
                        this.ExecuteQuery<int, int, GoogleResponse<YouTubeSubscription>>(GetSubscriptionsQuery, pageSize, pageIndex + 1,
                            resp =>
                            {
                                if (resp.Error == null) completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Items.Cast<FileSystemItem>().ToList()));
                                else completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                            });
                    });

                // The index order puts all playlists before all subscriptions in the combined
                // list.
                collection.InsertList(0, playlistsCollection);
                collection.InsertList(1, subscriptionsCollection);

                getDirectoriesCompleted(new AsyncResult<IList<FileSystemItem>>(collection));
            }
            else
            {
                // A non-root path, or a missing token, gives an empty array rather than an error.
                getDirectoriesCompleted(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
            }
        }

        /// <summary>
        /// The path decides the source. The root gives the account's uploads, a cached subscription
        /// id gives that user's uploads, and any other path is treated as a playlist id.
        /// </summary>
        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> getFilesCompleted)
        {
            if (!string.IsNullOrWhiteSpace(_accessToken))
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    var collection = new PagedCollection(
                        Provider.PageSize,
                        (completed) =>
                        {
                            // An empty user string is passed through to GetUploadsAsync for the
                            // root listing.
                            this.ExecuteQuery<string, int, int, GoogleResponse<YouTubeVideo>>(GetUploadsQuery, "", Provider.PageSize, 1,
                                resp =>
                                {
                                    if (resp.Error == null) completed(new AsyncResult<int>(resp.Result.TotalResults));
                                    else completed(new AsyncResult<int>(resp.Error));
                                });
                        },
                        (pageIndex, pageSize, completed) =>
                        {
                            this.ExecuteQuery<string, int, int, GoogleResponse<YouTubeVideo>>(GetUploadsQuery, "", pageSize, pageIndex + 1,
                                resp =>
                                {
                                    if (resp.Error == null) completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Items.Cast<FileSystemItem>().ToList()));
                                    else completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                                });
                        });

                    getFilesCompleted(new AsyncResult<IList<FileSystemItem>>(collection));
                }
                else if (_subscriptionsCache.ContainsKey(path))
                {
                    YouTubeSubscription subscription = _subscriptionsCache[path];
                    getFilesCompleted(new AsyncResult<IList<FileSystemItem>>(CreateSubscriptionVideoCollection(subscription.Id)));
                }
                else
                {
                    // Requires the path to be in _playlistsCache, so the playlists must have been
                    // listed. An unlisted path makes the dictionary indexer throw
                    // KeyNotFoundException before any callback runs.
                    YoutubePlaylist playlist = _playlistsCache[path];
                    // The playlist's Count is used as the collection size. When it is null, the
                    // count callback reports 0.
                    getFilesCompleted(new AsyncResult<IList<FileSystemItem>>(CreatePlaylistVideoCollection(playlist.Id, playlist.Count.HasValue ? playlist.Count.Value : 0)));
                }
            }
            else
            {
                getFilesCompleted(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
            }
        }

        /// <summary>
        /// Answers only from the caches. Playlists are checked before subscriptions, and any other
        /// path, including the root, gets a NotImplementedException as its error result.
        /// </summary>
        protected override void GetDirectoryOverride(string path, Action<AsyncResult<FileSystemItem>> getDirectoryInfoCompleted)
        {
            if (_playlistsCache.ContainsKey(path))
            {
                var playlist = _playlistsCache[path];
                getDirectoryInfoCompleted(new AsyncResult<FileSystemItem>(playlist));
            }
            else if (_subscriptionsCache.ContainsKey(path))
            {
                var subscription = _subscriptionsCache[path];
                getDirectoryInfoCompleted(new AsyncResult<FileSystemItem>(subscription));
            }
            else
            {
                getDirectoryInfoCompleted(new AsyncResult<FileSystemItem>(new NotImplementedException()));
            }
        }

        /// <summary>
        /// Succeeds only for a key that was cached by a listing. This is the bare id for a root
        /// upload, or the Path.Combine key for a video in a playlist or subscription.
        /// </summary>
        protected override void GetFileOverride(string path, Action<AsyncResult<FileSystemItem>> getFileInfoCompleted)
        {
            if (_videosCache.ContainsKey(path))
            {
                getFileInfoCompleted(new AsyncResult<FileSystemItem>(_videosCache[path]));
            }
            else
            {
                getFileInfoCompleted(new AsyncResult<FileSystemItem>(new NotImplementedException()));
            }
        }

        /// <summary>
        /// Wraps each entry as a YoutubePlaylist and caches it by id. The counts from the response
        /// are passed on, so the paged collection can size itself.
        /// </summary>
        [Description("Get YouTube playlists.")]
        private void GetPlaylistsQuery(int pageSize, int startIndex, Transaction<GoogleResponse<YoutubePlaylist>> response)
        {
            if (HasElevatedPermissions)
            {
                new YouTubeClient(_accessToken).GetPlaylistsAsync(_playlistFields, startIndex, pageSize, null, r =>
                {
                    if (r.Error == null)
                    {
                        var list = new List<YoutubePlaylist>();
                        foreach (var p in r.Result)
                        {
                            var item = new YoutubePlaylist(p);
                            // Assigning through the indexer replaces any object cached earlier for
                            // this id, so the cache holds the latest fetch.
                            _playlistsCache[p.Id] = item;
                            list.Add(item);
                        }
                        response.End(new GoogleResponse<YoutubePlaylist>(r.TotalResults, r.StartIndex, r.ItemsPerPage, list));
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Works the same way as the playlists query. Each subscription is cached by id before the
        /// page is returned, and it stays there for GetVideosForSubscriptionQuery to find later.
        /// </summary>
        [Description("Get YouTube subscriptions.")]
        private void GetSubscriptionsQuery(int pageSize, int startIndex, Transaction<GoogleResponse<YouTubeSubscription>> response)
        {
            if (HasElevatedPermissions)
            {
                new YouTubeClient(_accessToken).GetSubscriptionsAsync(_subscriptionFields, startIndex, pageSize, null, r =>
                {
                    if (r.Error == null)
                    {
                        var list = new List<YouTubeSubscription>();
                        foreach (var s in r.Result)
                        {
                            var item = new YouTubeSubscription(s);
                            _subscriptionsCache[s.Id] = item;
                            list.Add(item);
                        }
                        response.End(new GoogleResponse<YouTubeSubscription>(r.TotalResults, r.StartIndex, r.ItemsPerPage, list));
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Fetches the uploads of the given user. ConvertVideos caches the results under their bare
        /// video ids.
        /// </summary>
        [Description("Get YouTube videos.")]
        private void GetUploadsQuery(string user, int pageSize, int startIndex, Transaction<GoogleResponse<YouTubeVideo>> response)
        {
            if (HasElevatedPermissions)
            {
                new YouTubeClient(_accessToken).GetUploadsAsync(user, null, _videoFields, startIndex, pageSize, null, r =>
                {
                    if (r.Error == null)
                    {
                        var list = ConvertVideos(r.Result);
                        response.End(new GoogleResponse<YouTubeVideo>(r.TotalResults, r.StartIndex, r.ItemsPerPage, list));
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Used only for uploads. The key is the video id alone, so a later page holding the same
        /// id replaces the cached object.
        /// </summary>
        private List<YouTubeVideo> ConvertVideos(IList<Video> videos)
        {
            var list = new List<YouTubeVideo>();
            foreach (var v in videos)
            {
                string id = v.VideoId;
                var item = new YouTubeVideo(v);
                _videosCache[id] = item;
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Each video is cached under the Path.Combine of the playlist id and the video id. The
        /// same video in two playlists therefore gets two separate entries.
        /// </summary>
        [Description("Get YouTube videos.")]
        private void GetPlaylistVideosQuery(string playlistId, int pageSize, int startIndex, Transaction<GoogleResponse<YouTubeVideo>> response)
        {
            if (HasElevatedPermissions)
            {
                new YouTubeClient(_accessToken).GetVideosAsync(playlistId, _videoFields, startIndex, pageSize, null, r =>
                {
                    if (r.Error == null)
                    {
                        var list = new List<YouTubeVideo>();
                        foreach (var v in r.Result)
                        {
                            var id = Path.Combine(playlistId, v.VideoId);
                            var item = new YouTubeVideo(v);
                            _videosCache[id] = item;
                            list.Add(item);
                        }
                        response.End(new GoogleResponse<YouTubeVideo>(r.TotalResults, r.StartIndex, r.ItemsPerPage, list));
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Maps a subscription id to its user and fetches that user's uploads, caching each video
        /// under the Path.Combine of the subscription id and the video id.
        /// </summary>
        [Description("Get YouTube videos.")]
        private void GetVideosForSubscriptionQuery(string subscriptionId, int pageSize, int startIndex, Transaction<GoogleResponse<YouTubeVideo>> response)
        {
            // Runs before any request, so the subscription must have been listed first; a missing
            // id throws here rather than ending the transaction with an error.
            var subscription = _subscriptionsCache[subscriptionId];
            if (HasElevatedPermissions)
            {
                new YouTubeClient(_accessToken).GetUploadsAsync(subscription.User, null, _videoFields, startIndex, pageSize, null, r =>
                {
                    if (r.Error == null)
                    {
                        var list = new List<YouTubeVideo>();
                        foreach (var v in r.Result)
                        {
                            var id = Path.Combine(subscriptionId, v.VideoId);
                            var item = new YouTubeVideo(v);
                            _videosCache[id] = item;
                            list.Add(item);
                        }
                        response.End(new GoogleResponse<YouTubeVideo>(r.TotalResults, r.StartIndex, r.ItemsPerPage, list));
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Uploads are allowed only at the root or into a cached playlist; subscription folders are
        /// excluded.
        /// </summary>
        protected override bool CanUploadFileOverride(string path)
        {
            return string.IsNullOrWhiteSpace(path) || _playlistsCache.ContainsKey(path);
        }

        /// <summary>
        /// The Action&lt;double&gt; argument is handed to ExecuteTransaction, and
        /// UploadFileTransaction reports progress through transaction.UpdateProgress.
        /// </summary>
        protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> addFileCompleted)
        {
            this.ExecuteTransaction(UploadFileTransaction, path, item, fileStream, progressChanged, addFileCompleted);
        }

        /// <summary>
        /// Uploads in two steps. It first requests a form upload token carrying the video's
        /// metadata, then posts the file as a multipart form to the URL that came back with that
        /// token. The result callback is built first and then started by CreateFormUploadTokenAsync
        /// at the end of the method.
        /// </summary>
        private void UploadFileTransaction(string path, FileSystemItem item, Stream fileStream, Transaction<FileSystemItem> transaction)
        {
            var result = new Action<AsyncResult<UploadToken>>(e =>
            {
                if (e.Error == null)
                {
                    string url = e.Result.Url;
                    string token = e.Result.Token;
                    string redirectUrl = "http://www.google.com";
                    var request = new MultiPartPostRequest();
                    // The redirect value is escaped with Uri.EscapeDataString so that it stays a
                    // single query-string value after the nexturl parameter.
                    request.BeginUpload(new Uri(string.Format("{0}?nexturl={1}", url, Uri.EscapeDataString(redirectUrl)), UriKind.Absolute), "multipart/form-data", null,
                        new[] {new MultiPartPostPart{ Parameter=new KeyValuePair<string, string>("token", token)},
                               new MultiPartPostPart { FileName=item.Name, FileStream=fileStream, ContentType = "photo/mpeg"} },
                        (d) => transaction.UpdateProgress(d),
                        r =>
                    {
                        if (r.Error == null)
                        {
                            // The parent of path is invalidated so that its next listing comes
                            // from the service and includes the new video.
                            this.Refresh(Path.GetParentPath(path), true, true);
                            // The upload's answer carries no video, so the item passed in is
                            // returned. Callers get no id from it until the folder is listed again.
                            transaction.End(item);
                        }
                        else
                        {
                            transaction.End(r.Error);
                        }
                    });
                }
                else
                {
                    transaction.End(e.Error);
                }
            });
            // The item must be a YouTubeVideo. Any other type makes the as cast give null, and
            // then reading its Name below throws NullReferenceException.
            var video = item as YouTubeVideo;
            if (HasElevatedPermissions)
            {
                var client = new YouTubeClient(_accessToken, DeveloperKey);
                client.CreateFormUploadTokenAsync(video.Name, video.Description, video.Category, video.Keywords, video.Location, video.IsPrivate, video.NoEmbed, video.Where, result);
            }
        }

        /// <summary>
        /// Playlists are the only directories that can be created, and they are created only at the
        /// root.
        /// </summary>
        protected override bool CanCreateDirectoryOverride(string path)
        {
            return string.IsNullOrWhiteSpace(path);
        }

        protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            this.ExecuteTransaction(CreatePlaylistTransaction, path, item, completed);
        }

        /// <summary>
        /// The item must be a YoutubePlaylist, because its Summary is sent. On success the returned
        /// value is built from the server's response, not from the item passed in.
        /// </summary>
        private void CreatePlaylistTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            if (HasElevatedPermissions)
            {
                var client = new YouTubeClient(_accessToken, DeveloperKey);
                client.CreatePlaylistAsync(item.Name, (item as YoutubePlaylist).Summary, r =>
                {
                    if (r.Error == null)
                    {
                        // Invalidates the parent so that the new playlist shows up in the next
                        // root listing.
                        this.Refresh(Path.GetParentPath(path), true, true);
                        transaction.End(new YoutubePlaylist(r.Result));
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Returns true whenever any playlist is cached, and does not look at either path.
        /// </summary>
        protected override bool CanMoveFileOverride(string sourceFilePath, string destDirPath)
        {
            return _playlistsCache.Count > 0;
        }

        protected override void MoveFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
        }

        /// <summary>
        /// Only cached playlists qualify, so subscription folders and the root cannot be updated.
        /// </summary>
        protected override bool CanUpdateDirectoryOverride(string path)
        {
            return _playlistsCache.ContainsKey(path);
        }

        protected override void UpdateDirectoryOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            this.ExecuteQuery(UpdateDirectoryTransaction, path, item, completed, false);
        }

        /// <summary>
        /// Sends the id, name and summary from item, which must be a YoutubePlaylist. On success
        /// the item passed in is returned, and _playlistsCache keeps the object stored under path.
        /// </summary>
        private void UpdateDirectoryTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            var playlist = item as YoutubePlaylist;
            if (HasElevatedPermissions)
            {
                var client = new YouTubeClient(_accessToken, DeveloperKey);
                client.UpdatePlaylistAsync(playlist.Id, playlist.Name, playlist.Summary, r =>
                {
                    if (r.Error == null)
                    {
                        transaction.End(item);
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// A video can be edited only if it is cached and sits at the root or in a cached playlist.
        /// For a key built from a subscription id, the parent is not in _playlistsCache, so the
        /// result is false.
        /// </summary>
        protected override bool CanUpdateFileOverride(string path)
        {
            var parentDirPath = Path.GetParentPath(path);
            return _videosCache.ContainsKey(path) && 
                (string.IsNullOrWhiteSpace(parentDirPath) || _playlistsCache.ContainsKey(parentDirPath));
        }

        protected override void UpdateFileOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            this.ExecuteQuery(UpdateFileTransaction, path, item, completed, false); 
        }

        /// <summary>
        /// The cached video at path supplies the server-side id. All the new metadata is read from
        /// item, which must be a YouTubeVideo.
        /// </summary>
        private void UpdateFileTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            var parentDirPath = Path.GetParentPath(path);
            YouTubeVideo sourceFile = _videosCache[path];
            YouTubeVideo targetFile = item as YouTubeVideo;
            if (HasElevatedPermissions)
            {
                var client = new YouTubeClient(_accessToken, DeveloperKey);
                client.UpdateVideoAsync(sourceFile.Id, targetFile.Name, targetFile.Description, targetFile.Category, targetFile.Keywords,
                                        targetFile.Location, targetFile.IsPrivate, targetFile.NoEmbed, targetFile.Where, r =>
                    {
                        if (r.Error == null)
                        {
                            transaction.End(item);
                        }
                        else
                        {
                            transaction.End(r.Error);
                        }
                    });
            }
        }

        /// <summary>
        /// Uses the same rule as CanUpdateFileOverride, so videos reached through a subscription
        /// cannot be deleted.
        /// </summary>
        protected override bool CanDeleteFileOverride(string path)
        {
            var parentDirPath = Path.GetParentPath(path);
            return _videosCache.ContainsKey(path) &&
                (string.IsNullOrWhiteSpace(parentDirPath) || _playlistsCache.ContainsKey(parentDirPath));
        }

        /// <summary>
        /// The bool result of the transaction is dropped, and only whether an error occurred
        /// reaches completed.
        /// </summary>
        protected override void DeleteFileOverride(string path, Action<AsyncResult> completed)
        {
            this.ExecuteTransaction<string, bool>(DeleteVideoTransaction, path, r =>
                {
                    if (r.Error == null)
                    {
                        completed(new AsyncResult());
                    }
                    else
                    {
                        completed(new AsyncResult(r.Error));
                    }
                });
        }

        /// <summary>
        /// Deletes by the cached video's Id. The same delete call is made whether the path lies at
        /// the root or inside a playlist.
        /// </summary>
        private void DeleteVideoTransaction(string path, Transaction<bool> transaction)
        {
            YouTubeVideo sourceFile = _videosCache[path];
            if (HasElevatedPermissions)
            {
                var client = new YouTubeClient(_accessToken, DeveloperKey);
                client.DeleteVideoAsync(sourceFile.Id, r =>
                {
                    if (r.Error == null)
                    {
                        // Invalidates the parent listing; the entry in _videosCache for this path
                        // is left in place.
                        this.Refresh(Path.GetParentPath(path), true, true);
                        transaction.End(true);
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Only cached playlists can be deleted, so the root and subscriptions are excluded.
        /// </summary>
        protected override bool CanDeleteDirectoryOverride(string path)
        {
            return _playlistsCache.ContainsKey(path);
        }

        protected override void DeleteDirectoryOverride(string path, Action<AsyncResult> completed)
        {
            this.ExecuteTransaction<string, bool>(DeletePlaylistTransaction, path, r =>
                {
                    if (r.Error == null)
                    {
                        completed(new AsyncResult());
                    }
                    else
                    {
                        completed(new AsyncResult(r.Error));
                    }
                });
        }

        /// <summary>
        /// Looks up the playlist from path before the request, so an uncached path throws here. On
        /// success the parent listing is invalidated so the playlist disappears from the next root
        /// listing.
        /// </summary>
        private void DeletePlaylistTransaction(string path, Transaction<bool> transaction)
        {
            YoutubePlaylist sourceDirectory = _playlistsCache[path];
            if (HasElevatedPermissions)
            {
                var client = new YouTubeClient(_accessToken, DeveloperKey);
                client.DeletePlaylistAsync(sourceDirectory.Id, r =>
                {
                    if (r.Error == null)
                    {
                        this.Refresh(Path.GetParentPath(path), true, true);
                        transaction.End(true);
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Searches the uploads of the user named "default" for the query text, without start or
        /// size arguments. The hits are not added to _videosCache, and each one is reported with an
        /// empty DirectoryId, which places it at the root.
        /// </summary>
        public void SearchAsync(string path, string query, Action<AsyncResult<IList<FileSystemSearchItem>>> completed)
        {
            var client = new YouTubeClient(_accessToken, DeveloperKey);
            client.GetUploadsAsync("default", query, _videoFields, null, null, null, r =>
            {
                if (r.Error == null)
                {
                    var list = new List<FileSystemSearchItem>();
                    foreach (var v in r.Result)
                    {
                        var item = new YouTubeVideo(v);
                        list.Add(new FileSystemSearchItem { DirectoryId = "", Item = item });
                    }
                    completed(new AsyncResult<IList<FileSystemSearchItem>>(list));
                }
                else
                {
                    completed(new AsyncResult<IList<FileSystemSearchItem>>(r.Error));
                }
            });
        }
    }
}
