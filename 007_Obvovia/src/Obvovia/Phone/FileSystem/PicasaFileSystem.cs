/*
 * Exposes a Picasa photo account as an asynchronous file system: the root lists albums as
 * directories, an album path lists its photos as files, and comment and search extensions sit on
 * top. Load stores the refresh token, trades it for an access token and then fetches quota
 * metadata; service calls build a PicasaClient from that access token. Albums and photos that come
 * back in fetched pages are kept in _albumsCache and _photosCache by id, and most Can* checks and
 * operations look paths up there. An item must therefore appear in a fetched page before it can be
 * changed, downloaded or deleted. Mutations end by calling Refresh on the affected path so the
 * next listing fetches again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google;
using Obvovia.Phone.Google.Picasa;
using Obvovia.Phone.Collections;
using System.IO;
using System.Net;
using System.Net.Browser;


namespace Obvovia.Phone.FileSystem
{
    public class PicasaFileSystem : FileSystemAsync, IFileSystemExtension, ISocialExtension, ISearchExtension
    {
        /// <summary>
        /// Google OAuth client credentials and scopes are read once from app settings by the static
        /// constructor and passed when the access token is refreshed.
        /// </summary>
        public static string ClientId { get; private set; }
        public static string ClientSecret { get; private set; }
        public static string Scopes { get; private set; }

        static PicasaFileSystem()
        {
            ClientId = Obvovia.Phone.Common.ConfigurationManager.AppSettings["GoogleId"];
            ClientSecret = Obvovia.Phone.Common.ConfigurationManager.AppSettings["GoogleSecret"];
            Scopes = Obvovia.Phone.Common.ConfigurationManager.AppSettings["PicasaScopes"];
        }

        /// <summary>
        /// Set by Load from its connection argument and sent on each access-token refresh.
        /// </summary>
        private string _refreshToken = "";
        /// <summary>
        /// Replaced on each successful refresh; an empty value makes GetDirectoriesOverride and
        /// GetFilesOverride return empty lists.
        /// </summary>
        private string _accessToken = "";
        /// <summary>
        /// Filled by GetAlbumsQuery and keyed by album id. Directory operations look the whole path
        /// up here, so they match only when the path string equals the album id.
        /// </summary>
        private Dictionary<string, PicasaAlbum> _albumsCache = new Dictionary<string, PicasaAlbum>();
        /// <summary>
        /// Filled by GetPhotosInAlbumQuery and keyed by photo id; file operations look up the last
        /// segment of the path.
        /// </summary>
        private Dictionary<string, PicasaPhoto> _photosCache = new Dictionary<string, PicasaPhoto>();
        /// <summary>
        /// Holds one paged photo collection per album id so repeated GetFilesOverride calls return
        /// the same collection. RefreshOverride removes entries from it directly because these
        /// collections are not stored by ExecuteQuery.
        /// </summary>
        private Dictionary<string, PagedCollection> _photoCollectionCache = new Dictionary<string, PagedCollection>();

        /// <summary>
        /// Field selections passed to the client so the service returns only these parts of each
        /// entry; the search variant differs from _photoFields by also requesting the album id,
        /// which SearchAsync needs.
        /// </summary>
        private string _albumFields = "openSearch:totalResults,entry(gphoto:id,gphoto:location,gphoto:access,title,gphoto:numphotos,media:group(media:thumbnail,media:description,media:keywords),link[@rel='alternate'])";
        private string _photoFields = "openSearch:totalResults,entry(link[@rel='alternate'],gphoto:id,title,gphoto:width,gphoto:height,media:group)";
        private string _photoFieldsWithAlbum = "openSearch:totalResults,entry(link[@rel='alternate'],gphoto:id,gphoto:albumid,title,gphoto:width,gphoto:height,media:group)";

        public PicasaFileSystem(PicasaProvider provider, GlobalDirectory directory)
        {
            this.Provider = provider;
            this.Directory = directory;
        }

        public void Load(string connection, Action<AsyncResult> completed)
        {
            // The token must be stored before the refresh query runs, because RefreshTokenIfNeeded
            // reads it from this field.
            _refreshToken = connection;

            ExecuteQuery<string>(RefreshTokenIfNeeded, r =>
            {
                if (r.Error == null)
                {
                    // The metadata query starts only after a token refresh succeeds, since it
                    // needs the new _accessToken.
                    ExecuteQuery<Metadata>(GetMetadataQuery, r2 =>
                    {
                        if (r2.Error == null)
                        {
                            // The quota values are copied into the directory only when the
                            // metadata call succeeds. The root refresh below runs whether or not
                            // it succeeds.
                            this.Directory.Size = r2.Result.QuotaCurrent;
                            this.Directory.AvailableSize = r2.Result.QuotaLimit;
                        }

                        Refresh("", true, true);
                    }, true);
                    // completed is called right after the metadata query is started, without
                    // waiting for it, so quota values and the root refresh may arrive after Load
                    // reports success.
                    completed(new AsyncResult());
                }
                else
                {
                    // A failed refresh, including AuthenticationDeniedException for a rejected
                    // grant, is handed to the caller, and no metadata is requested.
                    completed(new AsyncResult(r.Error));
                }
            }, false);
        }

        public void Unload()
        {
            _refreshToken = "";
            _accessToken = "";
            _albumsCache.Clear();
            _photosCache.Clear();
        }

        public GlobalDirectory Directory { get; private set; }
        public PicasaProvider Provider { get; private set; }
        /// <summary>
        /// Fixed at true, so every branch guarded by this property always runs.
        /// </summary>
        private bool HasElevatedPermissions { get { return true; } }

        /// <summary>
        /// Builds a lazily loaded list of an album's photos. The first delegate reports the total
        /// count from the first page, and the second loads one page on demand.
        /// </summary>
        private PagedCollection CreatePhotoCollection(string albumId)
        {
            return new PagedCollection(Provider.PageSize
                , completed =>
                {
                    // The count is taken from TotalResults of a request starting at index 1 with
                    // the provider's page size. The photos of that page are cached as a side
                    // effect.
                    ExecuteQuery<string, int, int, GoogleResponse<PicasaPhoto>>(GetPhotosInAlbumQuery, albumId, 1, Provider.PageSize, resp =>
                    {
                        if (resp.Error == null)
                        {
                            completed(new AsyncResult<int>(resp.Result.TotalResults));
                        }
                        else
                        {
                            completed(new AsyncResult<int>(resp.Error));
                        }
                    }, true);
                }
                , (pageIndex, pageSize, completed) =>
                {
                    // The zero-based page index is shifted by one to form the startIndex argument;
                    // for example, pageIndex 0 gives 1, the same start the count delegate uses.
                    ExecuteQuery<string, int, int, GoogleResponse<PicasaPhoto>>(GetPhotosInAlbumQuery, albumId, pageIndex + 1, pageSize, resp =>
                    {
                        if (resp.Error == null)
                        {
                            // Each PicasaPhoto is already a FileSystemItem, so Cast only changes
                            // the static type for the page list.
                            completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Items.Cast<FileSystemItem>().ToList()));
                        }
                        else
                        {
                            completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                        }
                    }, true);
                }
            );
        }

        /// <summary>
        /// Because HasElevatedPermissions is constant true, this asks for a new access token every
        /// time it runs rather than checking whether the current one is still valid.
        /// </summary>
        private void RefreshTokenIfNeeded(Transaction<string> transaction)
        {
            if (HasElevatedPermissions)
            {
                GoogleClient.RefreshAccessTokenAsync(_refreshToken, ClientId, ClientSecret, r =>
                {
                    if (r.Error == null)
                    {
                        _accessToken = r.Result.AccessToken;
                        transaction.End(_accessToken);
                    }
                    else if (r.Error.Message == "invalid_grant")
                    {
                        transaction.End(new AuthenticationDeniedException());
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            //Si path es empty, eso signmfica que estamos pidiendo actualizar el contenido de la raiz y tenemos que invalidar 
            // las paginas con los albumes.
            if (String.IsNullOrWhiteSpace(path))
            {
                // At the root, every cached album page is dropped whatever the two invalidate
                // flags say, and the method returns early, so the collection cache below is not
                // touched.
                RemoveQuery<int, int, GoogleResponse<PicasaAlbum>>(GetAlbumsQuery);
                return;
            }
            //Si existe una entrada en la cache de albumes para el path que nos estan pidiendo actualizar... invalidamos las consultas de paginas de fotos de el album.
            else if (_albumsCache.ContainsKey(path))
            {
                var album = _albumsCache[path];

                // Only cached photo pages whose first query argument, the album id, matches this
                // album are removed; pages of other albums stay.
                RemoveQuery<string, int, int, GoogleResponse<PicasaPhoto>>(GetPhotosInAlbumQuery, (param1) => param1 == album.Id);
            }

            //Limpiamos las cache de coleccion de paginas.
            //Hay que invalidar las colecciones de paginas a parte, pues no vienen del metodo ExecuteQuery.
            if (_photoCollectionCache.ContainsKey(path))
            {
                _photoCollectionCache.Remove(path);
            }
        }

        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> existsCompleted)
        {
            // Every path is reported as an existing directory without asking the service.
            existsCompleted(new AsyncResult<bool>(true));
        }

        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> getDirectoriesCompleted)
        {
            // Albums are listed only for the root and only after a token has been obtained. A new
            // paged collection is built on every call instead of being cached like photo
            // collections.
            if (!String.IsNullOrWhiteSpace(_accessToken) && String.IsNullOrWhiteSpace(path))
            {
                var pagedCollection = new PagedCollection(Provider.PageSize
                    , completed =>
                    {
                        // GetAlbumsQuery takes pageSize before startIndex, the reverse of
                        // GetPhotosInAlbumQuery, so the page size goes first here.
                        ExecuteQuery<int, int, GoogleResponse<PicasaAlbum>>(GetAlbumsQuery, Provider.PageSize, 1, resp =>
                        {
                            if (resp.Error == null)
                            {
                                completed(new AsyncResult<int>(resp.Result.TotalResults));
                            }
                            else
                            {
                                completed(new AsyncResult<int>(resp.Error));
                            }
                        }, true);
                    }
                    , (pageIndex, pageSize, completed) =>
                    {
                        // As with photos, page 0 maps to startIndex 1. Loading a page also
                        // refreshes _albumsCache for its albums.
                        ExecuteQuery<int, int, GoogleResponse<PicasaAlbum>>(GetAlbumsQuery, pageSize, pageIndex + 1, resp =>
                        {
                            if (resp.Error == null)
                            {
                                completed(new AsyncResult<IList<FileSystemItem>>(resp.Result.Items.Cast<FileSystemItem>().ToList()));
                            }
                            else
                            {
                                completed(new AsyncResult<IList<FileSystemItem>>(resp.Error));
                            }
                        }, true);
                    }
                );

                getDirectoriesCompleted(new AsyncResult<IList<FileSystemItem>>(pagedCollection));
                return;
            }

            // Any non-root path, or a missing access token, yields an empty list rather than an
            // error.
            getDirectoriesCompleted(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
        }

        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            if (!String.IsNullOrWhiteSpace(_accessToken) && !String.IsNullOrWhiteSpace(path))
            {
                // The last path segment is treated as the album id, both for the request and as
                // the collection cache key.
                var albumId = Path.GetFileName(path);

                PagedCollection pagedCollection;
                // Reusing a cached collection keeps its already loaded pages until RefreshOverride
                // removes it.
                if (!_photoCollectionCache.TryGetValue(albumId, out pagedCollection))
                {
                    pagedCollection = CreatePhotoCollection(albumId);
                    _photoCollectionCache[albumId] = pagedCollection;
                }

                completed(new AsyncResult<IList<FileSystemItem>>(pagedCollection));
                return;
            }

            // An empty path, meaning the root, or a missing token gives no files, because the root
            // holds only albums.
            completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
        }

        protected override void GetFileOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            // Only the last path segment is used, so any photo cached from any album is found by
            // its id alone.
            var photoId = Path.GetFileName(path);

            // A photo that has not appeared in a fetched page yet is reported as
            // KeyNotFoundException.
            PicasaPhoto photo;
            if (_photosCache.TryGetValue(photoId, out photo))
            {
                completed(new AsyncResult<FileSystemItem>(photo));
                return;
            }

            completed(new AsyncResult<FileSystemItem>(new KeyNotFoundException()));
        }

        /// <summary>
        /// Fetches account metadata with the current access token; Load reads the quota values from
        /// the result.
        /// </summary>
        private void GetMetadataQuery(Transaction<Metadata> response)
        {
            if (HasElevatedPermissions)
            {
                var picasaClient = new PicasaClient(_accessToken);
                picasaClient.GetMetadataAsync(r =>
                {
                    if (r.Error == null)
                    {
                        response.End(r.Result);
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
            }
        }

        [Description("Get Picasa albumes.")]
        private void GetAlbumsQuery(int pageSize, int startIndex, Transaction<GoogleResponse<PicasaAlbum>> response)
        {
            if (HasElevatedPermissions)
            {
                var picasaClient = new PicasaClient(_accessToken);
                picasaClient.GetAlbumsAsync(_albumFields, startIndex, pageSize, null, r =>
                {
                    if (r.Error == null)
                    {
                        var albums = new List<PicasaAlbum>();
                        PicasaAlbum picasaAlbum;

                        foreach (var album in r.Result)
                        {
                            picasaAlbum = new PicasaAlbum(album);
                            _albumsCache[album.Id] = picasaAlbum;
                            albums.Add(picasaAlbum);
                        }

                        response.End(new GoogleResponse<PicasaAlbum>(r.TotalResults, r.StartIndex, r.ItemsPerPage, albums));
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
            }
        }

        [Description("Get Picasa photos.")]
        private void GetPhotosInAlbumQuery(string albumId, int startIndex, int pageSize, Transaction<GoogleResponse<PicasaPhoto>> response)
        {
            if (HasElevatedPermissions)
            {
                var picasaClient = new PicasaClient(_accessToken);
                picasaClient.GetPhotosFromAlbumAsync(albumId, _photoFields, startIndex, pageSize, null, r =>
                {
                    if (r.Error == null)
                    {
                        var photos = new List<PicasaPhoto>();
                        PicasaPhoto picasaPhoto;

                        foreach (var photo in r.Result)
                        {
                            picasaPhoto = new PicasaPhoto(photo);
                            _photosCache[photo.Id] = picasaPhoto;
                            photos.Add(picasaPhoto);
                        }

                        response.End(new GoogleResponse<PicasaPhoto>(r.TotalResults, r.StartIndex, r.ItemsPerPage, photos));
                    }
                    else
                    {
                        response.End(r.Error);
                    }
                });
            }
        }

        protected override void GetDirectoryOverride(string path, Action<AsyncResult<FileSystemItem>> getDirectoryInfoCompleted)
        {
            // A cached album is returned directly; any other path goes to the base implementation.
            if (_albumsCache.ContainsKey(path))
            {
                var album = _albumsCache[path];

                getDirectoryInfoCompleted(new AsyncResult<FileSystemItem>(album));
                return;
            }

            base.GetDirectoryOverride(path, getDirectoryInfoCompleted);
        }

        /// <summary>
        /// Uploads are allowed only into a directory whose path is a cached album id.
        /// </summary>
        protected override bool CanUploadFileOverride(string path)
        {
            return _albumsCache.ContainsKey(path);
        }

        protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> addFileCompleted)
        {
            ExecuteTransaction<string, FileSystemItem, Stream, FileSystemItem>(UploadFileTransaction, path, item, fileStream, progressChanged, addFileCompleted);
        }

        private void UploadFileTransaction(string path, FileSystemItem item, Stream fileStream, Transaction<FileSystemItem> transaction)
        {
            // When the path is not a cached album, the upload goes to the album id "default".
            string albumId = "default";
            if (_albumsCache.ContainsKey(path))
            {
                albumId = _albumsCache[path].Id;
            }

            var photo = item as PicasaPhoto;
            var picasaClient = new PicasaClient(_accessToken);
            // The content type is chosen from the extension of the item's name. Progress
            // percentages from the client are forwarded through the transaction.
            picasaClient.UploadFileAsync(albumId, photo.Name, photo.Summary, photo.Keywords, Path.GetContentTypeFromExtension(Path.GetExtension(photo.Name)), fileStream, percentage => transaction.UpdateProgress(percentage), r =>
            {
                if (r.Error == null)
                {
                    // Refreshing the target path first drops its cached photo pages and
                    // collection, so the next listing includes the new photo.
                    Refresh(path, true, true);
                    transaction.End(new PicasaPhoto(r.Result));
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        protected override bool CanCreateDirectoryOverride(string path)
        {
            // New directories can be created only at the root, because albums cannot be nested.
            return String.IsNullOrWhiteSpace(path);
        }

        protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<FileSystemItem, FileSystemItem>(CreateAlbumTransaction, item, completed);
        }

        private void CreateAlbumTransaction(FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            var album = item as PicasaAlbum;
            if (HasElevatedPermissions)
            {
                var picasaClient = new PicasaClient(_accessToken);
                // The album's Access value is sent as its lowercased enum name.
                picasaClient.CreateAlbumAsync(album.Name, album.Description, album.Location, album.Access.ToString().ToLower(), string.Empty, album.Keywords, r =>
                {
                    if (r.Error == null)
                    {
                        // Refreshing the root drops the cached album pages so the new album
                        // appears on the next listing.
                        Refresh(String.Empty, true, true);
                        transaction.End(new PicasaAlbum(r.Result));
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        protected override bool CanDownloadFileOverride(string path)
        {
            var photoId = Path.GetFileName(path);
            // A photo can be downloaded only after a listing has cached it, because the download
            // needs its Content address.
            return _photosCache.ContainsKey(photoId);
        }

        protected override void DownloadFileOverride(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> openCompleted)
        {
            ExecuteTransaction<string, Stream>(DownloadFileTransaction, path, progressChanged, openCompleted);
        }

        private void DownloadFileTransaction(string path, Transaction<Stream> transaction)
        {
            var photoId = Path.GetFileName(path);
            // The indexer throws if the photo id is not cached; CanDownloadFileOverride is the
            // check that guards this.
            var photo = _photosCache[photoId];

            var content = photo.Content;

            var request = CreateRequest(content);
            request.Method = "GET";
            // With read buffering off, the response body is streamed from the network and then
            // copied below.
            request.AllowReadStreamBuffering = false;

            request.BeginGetResponse(asyncResponse =>
            {
                try
                {
                    var response = (HttpWebResponse)request.EndGetResponse(asyncResponse);
                    var stream = response.GetResponseStream();

                    // The whole image is copied into memory and rewound to position 0, so the
                    // caller gets a seekable stream that reads from the start and no longer
                    // depends on the HTTP response.
                    var memoryStream = new MemoryStream();

                    stream.CopyTo(memoryStream);
                    memoryStream.Position = 0;

                    transaction.End(memoryStream);
                }
                catch (Exception ex)
                {
                    transaction.End(ex);
                }

            }, null);
        }

        /// <summary>
        /// Uses the client HTTP stack from System.Net.Browser rather than the browser stack.
        /// </summary>
        private HttpWebRequest CreateRequest(Uri uri)
        {
            return WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
        }

        protected override bool CanUpdateDirectoryOverride(string path)
        {
            // Only cached albums can be updated, deleted or receive uploads; each of these checks
            // uses the same path-as-id lookup.
            return _albumsCache.ContainsKey(path);
        }

        protected override void UpdateDirectoryOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            // Unlike uploads and creation, updates run through ExecuteQuery with false as its
            // final argument.
            ExecuteQuery<string, FileSystemItem, FileSystemItem>(UpdateDirectoryTransaction, path, item, completed, false);
        }

        private void UpdateDirectoryTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            // The request is built from the cached album at path, including its ETag, and does not
            // read the item argument.
            var album = _albumsCache[path];
            if (HasElevatedPermissions)
            {
                var picasaClient = new PicasaClient(_accessToken);
                picasaClient.UpdateAlbumAsync(album.Id, album.ETag, album.Name, album.Description, album.Location, album.Access.ToString().ToLower(), null, album.Keywords, r =>
                {
                    if (r.Error == null)
                    {
                        // The root is refreshed because album listings come from the root's album
                        // pages.
                        Refresh(String.Empty, true, true);
                        transaction.End(new PicasaAlbum(r.Result));
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        protected override bool CanUpdateFileOverride(string path)
        {
            var fileName = Path.GetFileName(path);
            // A photo can be updated only if its id is cached and its parent path is a cached
            // album id.
            var containerPath = Path.GetParentPath(path);

            return _photosCache.ContainsKey(fileName) && _albumsCache.ContainsKey(containerPath);
        }

        protected override void UpdateFileOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteQuery<string, FileSystemItem, FileSystemItem>(UpdateFileTransaction, path, item, completed, false);
        }

        private void UpdateFileTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            // The parent path serves both as the album id sent to the service and as the path
            // refreshed afterwards.
            var albumId = Path.GetParentPath(path);

            // The photo's own id, ETag, name, summary and keywords come from the item argument,
            // not from _photosCache.
            var photo = item as PicasaPhoto;
            if (HasElevatedPermissions)
            {
                var picasaClient = new PicasaClient(_accessToken);
                picasaClient.UpdateFileAsync(photo.Id, albumId, photo.ETag, photo.Name, photo.Summary, photo.Keywords, r =>
                {
                    if (r.Error == null)
                    {
                        // Refreshing the album drops its cached photo pages and collection so the
                        // edit shows on the next listing.
                        Refresh(albumId, true, true);
                        transaction.End(new PicasaPhoto(r.Result));
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        protected override bool CanDeleteDirectoryOverride(string path)
        {
            return _albumsCache.ContainsKey(path);
        }

        protected override void DeleteDirectoryOverride(string path, Action<AsyncResult> completed)
        {
            ExecuteTransaction<string, bool>(DeleteDirectoryTransaction, path, r =>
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

        private void DeleteDirectoryTransaction(string path, Transaction<bool> transaction)
        {
            var album = _albumsCache[path];
            if (HasElevatedPermissions)
            {
                var picasaClient = new PicasaClient(_accessToken);
                // The cached ETag is sent with the delete, so the album must have been loaded
                // before it can be removed.
                picasaClient.DeleteAlbumAsync(album.Id, album.ETag, r =>
                {
                    if (r.Error == null)
                    {
                        // The album list is refreshed after a delete so the removed album drops
                        // out of the root listing.
                        Refresh(String.Empty, true, true);
                        transaction.End(true);
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        protected override bool CanDeleteFileOverride(string path)
        {
            var photoId = Path.GetFileName(path);
            return _photosCache.ContainsKey(photoId);
        }

        protected override void DeleteFileOverride(string path, Action<AsyncResult> completed)
        {
            ExecuteTransaction<string, bool>(DeleteFileTransaction, path, r =>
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

        private void DeleteFileTransaction(string path, Transaction<bool> transaction)
        {
            // The first path segment names the album whose cached pages are refreshed after the
            // delete; the last segment is the photo id.
            var albumPath = Path.SplitPath(path).FirstOrDefault();
            var photoId = Path.GetFileName(path);
            var photo = _photosCache[photoId];
            if (HasElevatedPermissions)
            {
                var picasaClient = new PicasaClient(_accessToken);
                // The photo's cached ETag is sent with the delete; the entry stays in _photosCache
                // after deletion.
                picasaClient.DeletePhotoAsync(photo.Id, photo.ETag, r =>
                {
                    if (r.Error == null)
                    {
                        Refresh(albumPath, true, true);
                        transaction.End(true);
                    }
                    else
                    {
                        transaction.End(r.Error);
                    }
                });
            }
        }

        #region ISocialExtension Members

        public event EventHandler CommentsChanged;

        public bool CanAddComment(string path)
        {
            var photoId = Path.GetFileName(path);
            // Comments are allowed on any photo that is already in _photosCache.
            return _photosCache.ContainsKey(photoId);
        }

        public void GetCommentsAsync(string path, Action<AsyncResult<IList<FileSystemComment>>> completed)
        {
            var photoId = Path.GetFileName(path);

            // Only the first page of comments is asked for, with the one-based start index 1 and
            // the provider's page size. Later comments are not fetched.
            ExecuteQuery<string, int, int, GoogleResponse<FileSystemComment>>(GetCommentsQuery, photoId, 1, Provider.PageSize, r =>
            {
                if (r.Error == null)
                {
                    completed(new AsyncResult<IList<FileSystemComment>>(r.Result.Items));
                }
                else
                {
                    completed(new AsyncResult<IList<FileSystemComment>>(r.Error));
                }
            }, true);
        }

        public void AddCommentAsync(string path, string message, Action<AsyncResult> completed)
        {
            // The parent path is sent as the album id and the last segment as the photo id.
            var albumId = Path.GetParentPath(path);
            var photoId = Path.GetFileName(path);

            var client = new PicasaClient(_accessToken);

            client.AddCommentAsync(albumId, photoId, message, r =>
            {
                if (r.Error == null)
                {
                    // The photo's cached comments are dropped so the next read shows the new one.
                    RemoveQuery<string, int, int, GoogleResponse<FileSystemComment>>(GetCommentsQuery, id => id == photoId);
                    completed(new AsyncResult());
                }
                else
                {
                    completed(new AsyncResult(r.Error));
                }
            });
        }

        public bool CanThumbUp(string path)
        {
            // Thumbs-up is not offered for this service, so the related methods below throw
            // NotSupportedException.
            return false;
        }

        public void AddThumbUp(string path, Action<AsyncResult> completed)
        {
            throw new NotSupportedException();
        }

        public void RemoveThumbUp(string path, Action<AsyncResult> completed)
        {
            throw new NotSupportedException();
        }

        public void GetThumbsUpAsync(string path, Action<AsyncResult<IList<FileSystemPerson>>> completed)
        {
            throw new NotSupportedException();
        }

        [Description("Get Picasa photo comments.")]
        private void GetCommentsQuery(string photoId, int startIndex, int pageSize, Transaction<GoogleResponse<FileSystemComment>> response)
        {
            var picasaClient = new PicasaClient(_accessToken);
            picasaClient.GetPhotoCommentsAsync(photoId, startIndex, pageSize, null, r =>
            {
                if (r.Error == null)
                {
                    var comments = new List<FileSystemComment>();

                    foreach (var comment in r.Result)
                    {
                        var fileSystemComment = new FileSystemComment()
                        {
                            Id = comment.Id,
                            Message = comment.Value,
                            From = new FileSystemPerson()
                            {
                                Id = comment.Author.User,
                                Name = comment.Author.Name,
                                Thumbnail = comment.Author.Thumbnail
                            },
                            CreatedTime = comment.Published
                        };

                        comments.Add(fileSystemComment);
                    }

                    response.End(new GoogleResponse<FileSystemComment>(r.TotalResults, r.StartIndex, r.ItemsPerPage, comments));
                }
                else
                {
                    response.End(r.Error);
                }
            });
        }

        #endregion

        #region ISearchExtension Members

        public void SearchAsync(string path, string query, Action<AsyncResult<IList<FileSystemSearchItem>>> completed)
        {
            // The path argument is not used; the query searches across the account. No start index
            // or page size is given, so the service's defaults apply.
            var client = new PicasaClient(_accessToken);
            client.GetPhotosAsync(query, _photoFieldsWithAlbum, default(int?), default(int?), null, r =>
            {
                if (r.Error == null)
                {
                    var result = new List<FileSystemSearchItem>();

                    foreach (var photo in r.Result)
                    {
                        // Each hit carries its album id as DirectoryId so callers can find the
                        // containing album. Search hits are not added to _photosCache.
                        result.Add(new FileSystemSearchItem()
                        {
                            DirectoryId = photo.AlbumId,
                            Item = new PicasaPhoto(photo)
                        });
                    }

                    completed(new AsyncResult<IList<FileSystemSearchItem>>(result));
                }
                else
                {
                    completed(new AsyncResult<IList<FileSystemSearchItem>>(r.Error));
                }
            });
        }

        #endregion
    }
}
