using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Facebook;


namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Presents the user's albums as top-level folders and their photos as files. Album and photo
    /// paths are the service's own ids, because the caches below are keyed by those ids. Albums
    /// can be created and photos uploaded, commented on and liked; nothing is renamed, moved or
    /// deleted.
    /// </summary>
    public class FacebookFileSystem : FileSystemAsync, IFileSystemExtension, ISocialExtension
    {
        public static string ClientId { get; private set; }
        public static string Permissions { get; private set; }

        /// <summary>
        /// The client id and the permissions asked for at sign-in are read once for every
        /// instance.
        /// </summary>
        static FacebookFileSystem()
        {
            ClientId = Obvovia.Phone.Common.ConfigurationManager.AppSettings["FacebookId"];
            Permissions = Obvovia.Phone.Common.ConfigurationManager.AppSettings["FacebookPermissions"];
        }

        private string _accessToken = "";
        /// <summary>
        /// The signed-in user's id, so that a like of the user's own is known as such.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Keyed by album id, so a directory path of an album is its id. It is filled as album
        /// pages are fetched.
        /// </summary>
        private Dictionary<string, FacebookAlbum> _albumsCache = new Dictionary<string, FacebookAlbum>();
        /// <summary>
        /// Keyed by photo id, the last segment of a file path. It is filled as photo pages are
        /// fetched.
        /// </summary>
        private Dictionary<string, FacebookPhoto> _photosCache = new Dictionary<string, FacebookPhoto>();
        /// <summary>
        /// Paged photo collections by album id, so pages already loaded survive repeated listings
        /// until RefreshOverride drops them.
        /// </summary>
        private Dictionary<string, PagedCollection> _photoCollectionCache = new Dictionary<string, PagedCollection>();

        public FacebookFileSystem(FacebookProvider provider, GlobalDirectory directory)
        {
            this.Provider = provider;
            this.Directory = directory;
        }

        public GlobalDirectory Directory { get; private set; }
        public FacebookProvider Provider { get; private set; }

        #region IFileSystemExtension Members

        /// <summary>
        /// The connection string is the access token. It is checked by asking for the current
        /// user, whose id is kept; a token the service no longer takes fails with
        /// AuthenticationDeniedException, so the user can be asked to sign in again.
        /// </summary>
        public void Load(string connection, Action<AsyncResult> completed)
        {
            new FacebookClient(connection).GetUserAsync(r =>
            {
                if (r.Error == null)
                {
                    _accessToken = connection;
                    _userId = r.Result.Id;
                    Refresh("", true, true);
                    completed(new AsyncResult());
                }
                else
                {
                    var facebookException = r.Error as FacebookException;
                    completed(new AsyncResult(facebookException != null && facebookException.Type == "OAuthException"
                        ? new AuthenticationDeniedException() : r.Error));
                }
            });
        }

        /// <summary>
        /// Forgets the token, the user and the item caches. With an empty access token, the
        /// listing methods return empty lists.
        /// </summary>
        public void Unload()
        {
            _accessToken = "";
            _userId = null;
            _albumsCache.Clear();
            _photosCache.Clear();
            _photoCollectionCache.Clear();
        }

        #endregion

        #region Listings

        /// <summary>
        /// A paged collection over getPage, which gives the page at an offset. The service gives
        /// no totals, so the count walks the pages (the same cached queries the collection reads)
        /// until one comes back short.
        /// </summary>
        private PagedCollection CreateCollection(Action<int, Action<AsyncResult<IList<FileSystemItem>>>> getPage)
        {
            return new PagedCollection(Provider.PageSize
                , completed => CountItems(getPage, 0, completed)
                , (offset, pageSize, completed) => getPage(offset, completed));
        }

        private void CountItems(Action<int, Action<AsyncResult<IList<FileSystemItem>>>> getPage, int offset, Action<AsyncResult<int>> completed)
        {
            getPage(offset, r =>
            {
                if (r.Error != null)
                {
                    completed(new AsyncResult<int>(r.Error));
                }
                else if (r.Result.Count < Provider.PageSize)
                {
                    completed(new AsyncResult<int>(offset + r.Result.Count));
                }
                else
                {
                    CountItems(getPage, offset + Provider.PageSize, completed);
                }
            });
        }

        protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            // The root holds the album pages; an album its photo pages and its collection.
            if (String.IsNullOrWhiteSpace(path))
            {
                RemoveQuery<int, int, IList<FileSystemItem>>(GetAlbumsQuery, offset => true, limit => true);
                return;
            }

            var albumId = Path.GetFileName(path);
            RemoveQuery<string, int, int, IList<FileSystemItem>>(GetPhotosQuery, id => id == albumId, offset => true, limit => true);
            _photoCollectionCache.Remove(albumId);
        }

        /// <summary>
        /// Every path is reported as existing, with no request to the service.
        /// </summary>
        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> existsCompleted)
        {
            existsCompleted(new AsyncResult<bool>(true));
        }

        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            // Only the root holds directories (the albums), and only once signed in.
            if (!String.IsNullOrWhiteSpace(_accessToken) && String.IsNullOrWhiteSpace(path))
            {
                var pagedCollection = CreateCollection((offset, pageCompleted) =>
                    ExecuteQuery<int, int, IList<FileSystemItem>>(GetAlbumsQuery, offset, Provider.PageSize, pageCompleted, true));

                completed(new AsyncResult<IList<FileSystemItem>>(pagedCollection));
                return;
            }

            completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
        }

        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            // Files exist only below an album path, and only while signed in.
            if (!String.IsNullOrWhiteSpace(_accessToken) && !String.IsNullOrWhiteSpace(path))
            {
                var albumId = Path.GetFileName(path);

                PagedCollection pagedCollection;
                if (!_photoCollectionCache.TryGetValue(albumId, out pagedCollection))
                {
                    pagedCollection = CreateCollection((offset, pageCompleted) =>
                        ExecuteQuery<string, int, int, IList<FileSystemItem>>(GetPhotosQuery, albumId, offset, Provider.PageSize, pageCompleted, true));
                    _photoCollectionCache[albumId] = pagedCollection;
                }

                completed(new AsyncResult<IList<FileSystemItem>>(pagedCollection));
                return;
            }

            completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
        }

        protected override void GetDirectoryOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            FacebookAlbum album;
            if (_albumsCache.TryGetValue(path, out album))
            {
                completed(new AsyncResult<FileSystemItem>(album));
                return;
            }

            base.GetDirectoryOverride(path, completed);
        }

        /// <summary>
        /// A photo not fetched in a page yet is asked for by its id.
        /// </summary>
        protected override void GetFileOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            var photoId = Path.GetFileName(path);

            FacebookPhoto photo;
            if (_photosCache.TryGetValue(photoId, out photo))
            {
                completed(new AsyncResult<FileSystemItem>(photo));
                return;
            }

            ExecuteQuery<string, FileSystemItem>(GetPhotoQuery, photoId, completed, true);
        }

        [Description("Get Facebook albums.")]
        private void GetAlbumsQuery(int offset, int limit, Transaction<IList<FileSystemItem>> transaction)
        {
            new FacebookClient(_accessToken).GetAlbumsAsync(offset, limit, r => EndPage(r, album => new FacebookAlbum(album), _albumsCache, transaction));
        }

        [Description("Get Facebook photos.")]
        private void GetPhotosQuery(string albumId, int offset, int limit, Transaction<IList<FileSystemItem>> transaction)
        {
            new FacebookClient(_accessToken).GetPhotosAsync(albumId, offset, limit, r => EndPage(r, photo => new FacebookPhoto(photo), _photosCache, transaction));
        }

        /// <summary>
        /// Ends a page query with the items made from the service's objects, each kept in the
        /// cache by its id (a later fetch replaces an earlier one).
        /// </summary>
        private static void EndPage<TSource, TItem>(AsyncResult<IList<TSource>> r, Func<TSource, TItem> create, Dictionary<string, TItem> cache, Transaction<IList<FileSystemItem>> transaction) where TItem : FileSystemItem
        {
            if (r.Error == null)
            {
                var items = new List<FileSystemItem>();
                foreach (var source in r.Result)
                {
                    var item = create(source);
                    cache[item.Id] = item;
                    items.Add(item);
                }

                transaction.End(items);
            }
            else
            {
                transaction.End(r.Error);
            }
        }

        [Description("Get Facebook photo.")]
        private void GetPhotoQuery(string photoId, Transaction<FileSystemItem> transaction)
        {
            new FacebookClient(_accessToken).GetPhotoAsync(photoId, r =>
            {
                if (r.Error == null)
                {
                    var photo = new FacebookPhoto(r.Result);
                    _photosCache[photo.Id] = photo;
                    transaction.End(photo);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        #endregion

        #region Create album, upload and download

        /// <summary>
        /// Albums can be created only at the root, because albums cannot nest.
        /// </summary>
        protected override bool CanCreateDirectoryOverride(string path)
        {
            return String.IsNullOrWhiteSpace(path);
        }

        protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<FileSystemItem, FileSystemItem>(CreateAlbumTransaction, item, completed);
        }

        private void CreateAlbumTransaction(FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            var album = item as FacebookAlbum;
            var client = new FacebookClient(_accessToken);
            // The album pages are invalidated so the new album shows up in the root.
            client.CreateAlbumAsync(album.Name, album.Description, album.Privacy, r => EndCreated<Album>(r, client.GetAlbumAsync, created => new FacebookAlbum(created), String.Empty, transaction));
        }

        /// <summary>
        /// The service answers a create with the new id alone, so the item is read back with get
        /// (the result then carries its link and sizes) and the listing at refreshPath is
        /// refreshed before the transaction ends.
        /// </summary>
        private void EndCreated<T>(AsyncResult<string> r, Action<string, Action<AsyncResult<T>>> get, Func<T, FileSystemItem> create, string refreshPath, Transaction<FileSystemItem> transaction)
        {
            if (r.Error != null)
            {
                transaction.End(r.Error);
                return;
            }

            get(r.Result, r2 =>
            {
                if (r2.Error == null)
                {
                    Refresh(refreshPath, true, true);
                    transaction.End(create(r2.Result));
                }
                else
                {
                    transaction.End(r2.Error);
                }
            });
        }

        /// <summary>
        /// Uploads are allowed only into an album that has been listed.
        /// </summary>
        protected override bool CanUploadFileOverride(string path)
        {
            return _albumsCache.ContainsKey(Path.GetFileName(path));
        }

        protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, Stream, FileSystemItem>(UploadFileTransaction, path, item, fileStream, progressChanged, completed);
        }

        private void UploadFileTransaction(string path, FileSystemItem item, Stream fileStream, Transaction<FileSystemItem> transaction)
        {
            var albumId = Path.GetFileName(path);
            var photo = item as FacebookPhoto;
            var client = new FacebookClient(_accessToken);
            // The description is the photo's caption. The album is refreshed before completion, so
            // the next listing includes the new photo.
            client.UploadPhotoAsync(albumId, photo.Description, photo.Name, photo.ContentType, fileStream, percentage => transaction.UpdateProgress(percentage),
                r => EndCreated<Photo>(r, client.GetPhotoAsync, created => new FacebookPhoto(created), albumId, transaction));
        }

        protected override bool CanDownloadFileOverride(string path)
        {
            return _photosCache.ContainsKey(Path.GetFileName(path));
        }

        protected override void DownloadFileOverride(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            ExecuteTransaction<string, Stream>(DownloadFileTransaction, path, progressChanged, completed);
        }

        private void DownloadFileTransaction(string path, Transaction<Stream> transaction)
        {
            var photo = _photosCache[Path.GetFileName(path)];

            new FacebookClient(_accessToken).DownloadAsync(photo.Content, r =>
            {
                if (r.Error == null)
                {
                    transaction.End(r.Result);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        #endregion

        #region ISocialExtension Members

        public event EventHandler CommentsChanged;

        public bool CanAddComment(string path)
        {
            return _photosCache.ContainsKey(Path.GetFileName(path));
        }

        public void GetCommentsAsync(string path, Action<AsyncResult<IList<FileSystemComment>>> completed)
        {
            ExecuteQuery<string, IList<FileSystemComment>>(GetCommentsQuery, Path.GetFileName(path), completed, true);
        }

        /// <summary>
        /// After the comment is posted, the photo's cached comments are dropped so the next read
        /// shows it.
        /// </summary>
        public void AddCommentAsync(string path, string message, Action<AsyncResult> completed)
        {
            var photoId = Path.GetFileName(path);

            new FacebookClient(_accessToken).AddCommentAsync(photoId, message, r =>
            {
                if (r.Error == null)
                {
                    RemoveQuery<string, IList<FileSystemComment>>(GetCommentsQuery, id => id == photoId);
                    if (CommentsChanged != null)
                    {
                        CommentsChanged(this, EventArgs.Empty);
                    }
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
            return _photosCache.ContainsKey(Path.GetFileName(path));
        }

        public void AddThumbUp(string path, Action<AsyncResult> completed)
        {
            var photoId = Path.GetFileName(path);
            new FacebookClient(_accessToken).AddLikeAsync(photoId, r => ThumbUpChanged(photoId, r, completed));
        }

        public void RemoveThumbUp(string path, Action<AsyncResult> completed)
        {
            var photoId = Path.GetFileName(path);
            new FacebookClient(_accessToken).RemoveLikeAsync(photoId, r => ThumbUpChanged(photoId, r, completed));
        }

        /// <summary>
        /// The likers; the signed-in user is marked IsAuthenticatedUser.
        /// </summary>
        public void GetThumbsUpAsync(string path, Action<AsyncResult<IList<FileSystemPerson>>> completed)
        {
            ExecuteQuery<string, IList<FileSystemPerson>>(GetThumbsUpQuery, Path.GetFileName(path), completed, true);
        }

        /// <summary>
        /// A like added or removed drops the photo's cached likers.
        /// </summary>
        private void ThumbUpChanged(string photoId, AsyncResult r, Action<AsyncResult> completed)
        {
            if (r.Error == null)
            {
                RemoveQuery<string, IList<FileSystemPerson>>(GetThumbsUpQuery, id => id == photoId);
                completed(new AsyncResult());
            }
            else
            {
                completed(new AsyncResult(r.Error));
            }
        }

        [Description("Get Facebook photo comments.")]
        private void GetCommentsQuery(string photoId, Transaction<IList<FileSystemComment>> transaction)
        {
            new FacebookClient(_accessToken).GetCommentsAsync(photoId, r =>
            {
                if (r.Error == null)
                {
                    transaction.End(r.Result.Select(comment => new FileSystemComment()
                    {
                        Id = comment.Id,
                        Message = comment.Message,
                        From = ToPerson(comment.From),
                        CreatedTime = DateTime.Parse(comment.CreatedTime, CultureInfo.InvariantCulture)
                    }).ToList());
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        [Description("Get Facebook photo likes.")]
        private void GetThumbsUpQuery(string photoId, Transaction<IList<FileSystemPerson>> transaction)
        {
            new FacebookClient(_accessToken).GetLikesAsync(photoId, r =>
            {
                if (r.Error == null)
                {
                    transaction.End(r.Result.Select(ToPerson).ToList());
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        private FileSystemPerson ToPerson(User user)
        {
            return new FileSystemPerson()
            {
                Id = user.Id,
                Name = user.Name,
                IsAuthenticatedUser = user.Id == _userId
            };
        }

        #endregion
    }
}
