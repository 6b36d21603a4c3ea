using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;
using Obvovia.Phone.Flickr;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Presents the user's photosets as top-level folders and their photos as files; paths are the
    /// service's ids. The service has no empty sets, so a new album is kept here, with an id of
    /// its own, until its first photo is uploaded, which creates the set.
    /// </summary>
    public class FlickrFileSystem : FileSystemAsync, IFileSystemExtension
    {
        public static string ConsumerToken { get; private set; }
        public static string ConsumerTokenSecret { get; private set; }

        /// <summary>
        /// The app's key and secret are read once for every instance; every call is signed with
        /// them.
        /// </summary>
        static FlickrFileSystem()
        {
            ConsumerToken = Obvovia.Phone.Common.ConfigurationManager.AppSettings["FlickrKey"];
            ConsumerTokenSecret = Obvovia.Phone.Common.ConfigurationManager.AppSettings["FlickrSecret"];
        }

        private string _token = "";
        private string _tokenSecret = "";
        /// <summary>
        /// The signed-in user's id, which the albums' and photos' links need.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Keyed by set id (a new album by its own id), so a directory path is its key. It is filled
        /// as set pages are fetched. A new album made a set stays under its own id too, as the
        /// path the user is in.
        /// </summary>
        private Dictionary<string, FlickrAlbum> _albumsCache = new Dictionary<string, FlickrAlbum>();
        /// <summary>
        /// The albums made here whose set is not on the service yet, listed before the sets.
        /// </summary>
        private List<FileSystemItem> _newAlbums = new List<FileSystemItem>();
        /// <summary>
        /// Keyed by photo id, the last segment of a file path.
        /// </summary>
        private Dictionary<string, FlickrPhoto> _photosCache = new Dictionary<string, FlickrPhoto>();
        /// <summary>
        /// Paged photo collections by set id, kept until RefreshOverride drops them.
        /// </summary>
        private Dictionary<string, PagedCollection> _photoCollectionCache = new Dictionary<string, PagedCollection>();

        public FlickrFileSystem(FlickrProvider provider, GlobalDirectory directory)
        {
            this.Provider = provider;
            this.Directory = directory;
        }

        public GlobalDirectory Directory { get; private set; }
        public FlickrProvider Provider { get; private set; }

        #region IFileSystemExtension Members

        /// <summary>
        /// The connection string is the access token and its secret joined by the first '&amp;'.
        /// The token is checked by asking whose it is; a token the service rejects gives
        /// AuthenticationDeniedException.
        /// </summary>
        public void Load(string connection, Action<AsyncResult> completed)
        {
            var parts = connection.Split(new[] { '&' }, 2);
            _token = parts[0];
            _tokenSecret = parts.Length > 1 ? parts[1] : "";

            ExecuteQuery<string>(GetUserIdQuery, r =>
            {
                if (r.Error == null)
                {
                    _userId = r.Result;
                    Refresh("", true, true);
                    completed(new AsyncResult());
                }
                else
                {
                    completed(new AsyncResult(r.Error));
                }
            }, false);
        }

        public void Unload()
        {
            _token = "";
            _tokenSecret = "";
            _userId = null;
            _albumsCache.Clear();
            _newAlbums.Clear();
            _photosCache.Clear();
            _photoCollectionCache.Clear();
        }

        #endregion

        private FlickrClient CreateClient()
        {
            return new FlickrClient(ConsumerToken, ConsumerTokenSecret, _token, _tokenSecret);
        }

        private void GetUserIdQuery(Transaction<string> transaction)
        {
            CreateClient().TestLoginAsync(r =>
            {
                if (r.Error == null)
                {
                    transaction.End(r.Result);
                }
                else if (r.Error is FlickrException && ((FlickrException)r.Error).Code == FlickrException.InvalidAuthToken)
                {
                    transaction.End(new AuthenticationDeniedException());
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        #region Listing

        /// <summary>
        /// A list that reads its count and its pages through getPage (page number from 1, page
        /// size); the collection asks by the offset of a page's first item.
        /// </summary>
        private PagedCollection CreatePagedCollection<T>(Action<int, int, Action<AsyncResult<GoogleResponse<T>>>> getPage)
            where T : FileSystemItem
        {
            return new PagedCollection(Provider.PageSize
                , completed => getPage(1, Provider.PageSize, r =>
                    completed(r.Error == null ? new AsyncResult<int>(r.Result.TotalResults) : new AsyncResult<int>(r.Error)))
                , (offset, pageSize, completed) => getPage(offset / pageSize + 1, pageSize, r =>
                    completed(r.Error == null ? new AsyncResult<IList<FileSystemItem>>(r.Result.Items.Cast<FileSystemItem>().ToList())
                        : new AsyncResult<IList<FileSystemItem>>(r.Error))));
        }

        protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                RemoveQuery<int, int, GoogleResponse<FlickrAlbum>>(GetAlbumsQuery);
                return;
            }
            path = SetIdOf(path);
            RemoveQuery<string, int, int, GoogleResponse<FlickrPhoto>>(GetPhotosQuery, setId => setId == path);
            _photoCollectionCache.Remove(path);
        }

        /// <summary>
        /// The set id of a directory path: the album's id, which a new album's path keeps no more
        /// once its first upload has made it a set.
        /// </summary>
        private string SetIdOf(string path)
        {
            FlickrAlbum album;
            return _albumsCache.TryGetValue(Path.GetFileName(path), out album) ? album.Id : Path.GetFileName(path);
        }

        /// <summary>
        /// Every path is reported as existing, with no request to the service.
        /// </summary>
        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> completed)
        {
            completed(new AsyncResult<bool>(true));
        }

        /// <summary>
        /// Only the root holds directories, and only once signed in: the new albums, then the sets.
        /// </summary>
        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            if (_userId != null && String.IsNullOrWhiteSpace(path))
            {
                var collection = new ConcatCollection<FileSystemItem>(false);
                collection.InsertList(0, _newAlbums.ToList());
                collection.InsertList(1, CreatePagedCollection<FlickrAlbum>((page, pageSize, c) =>
                    ExecuteQuery<int, int, GoogleResponse<FlickrAlbum>>(GetAlbumsQuery, page, pageSize, c, true)));
                completed(new AsyncResult<IList<FileSystemItem>>(collection));
                return;
            }

            completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
        }

        /// <summary>
        /// A set's photos; a new album has none yet.
        /// </summary>
        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            var setId = SetIdOf(path);
            if (_userId != null && !String.IsNullOrWhiteSpace(path) && !_newAlbums.Any(a => a.Id == setId))
            {
                PagedCollection pagedCollection;
                if (!_photoCollectionCache.TryGetValue(setId, out pagedCollection))
                {
                    pagedCollection = CreatePagedCollection<FlickrPhoto>((page, pageSize, c) =>
                        ExecuteQuery<string, int, int, GoogleResponse<FlickrPhoto>>(GetPhotosQuery, setId, page, pageSize, c, true));
                    _photoCollectionCache[setId] = pagedCollection;
                }

                completed(new AsyncResult<IList<FileSystemItem>>(pagedCollection));
                return;
            }

            completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
        }

        protected override void GetDirectoryOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            FlickrAlbum album;
            if (_albumsCache.TryGetValue(path, out album))
            {
                completed(new AsyncResult<FileSystemItem>(album));
                return;
            }

            base.GetDirectoryOverride(path, completed);
        }

        /// <summary>
        /// A photo that has been listed, else null.
        /// </summary>
        protected override void GetFileOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            FlickrPhoto photo;
            _photosCache.TryGetValue(Path.GetFileName(path), out photo);
            completed(new AsyncResult<FileSystemItem>(photo));
        }

        [Description("Get Flickr photosets.")]
        private void GetAlbumsQuery(int page, int pageSize, Transaction<GoogleResponse<FlickrAlbum>> transaction)
        {
            CreateClient().GetPhotosetsAsync(page, pageSize, r =>
            {
                if (r.Error == null)
                {
                    var albums = new List<FlickrAlbum>();
                    foreach (var photoset in r.Result.Photosets)
                    {
                        var album = new FlickrAlbum(_userId, photoset);
                        _albumsCache[album.Id] = album;
                        albums.Add(album);
                    }
                    transaction.End(new GoogleResponse<FlickrAlbum>(r.Result.Total, page, pageSize, albums));
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        [Description("Get Flickr photos.")]
        private void GetPhotosQuery(string setId, int page, int pageSize, Transaction<GoogleResponse<FlickrPhoto>> transaction)
        {
            CreateClient().GetPhotosetPhotosAsync(setId, page, pageSize, r =>
            {
                if (r.Error == null)
                {
                    var photos = new List<FlickrPhoto>();
                    foreach (var item in r.Result.Photos)
                    {
                        var photo = new FlickrPhoto(_userId, item);
                        _photosCache[photo.Id] = photo;
                        photos.Add(photo);
                    }
                    transaction.End(new GoogleResponse<FlickrPhoto>(r.Result.Total, page, pageSize, photos));
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        #endregion

        #region Albums

        /// <summary>
        /// Albums can be created only at the root, because sets cannot nest.
        /// </summary>
        protected override bool CanCreateDirectoryOverride(string path)
        {
            return String.IsNullOrWhiteSpace(path);
        }

        /// <summary>
        /// The album is kept here (listed first in the root) until a photo is uploaded into it.
        /// </summary>
        protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            var album = item as FlickrAlbum;
            album.Id = Guid.NewGuid().ToString("N");
            _newAlbums.Add(album);
            _albumsCache[album.Id] = album;
            Refresh(String.Empty, true, true);
            completed(new AsyncResult<FileSystemItem>(album));
        }

        protected override bool CanDeleteDirectoryOverride(string path)
        {
            return _albumsCache.ContainsKey(path);
        }

        protected override void DeleteDirectoryOverride(string path, Action<AsyncResult> completed)
        {
            ExecuteTransaction<string, bool>(DeleteDirectoryTransaction, path, r => completed(r.Error == null ? new AsyncResult() : new AsyncResult(r.Error)));
        }

        /// <summary>
        /// Deletes the set (its photos stay in the user's photos); a new album is only dropped.
        /// </summary>
        private void DeleteDirectoryTransaction(string path, Transaction<bool> transaction)
        {
            var album = _albumsCache[path];
            Action deleted = () =>
            {
                _albumsCache.Remove(path);
                Refresh(String.Empty, true, true);
                transaction.End(true);
            };
            if (_newAlbums.Remove(album))
            {
                deleted();
                return;
            }
            CreateClient().DeletePhotosetAsync(album.Id, r =>
            {
                if (r.Error == null)
                {
                    deleted();
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        #endregion

        #region Photos

        /// <summary>
        /// Uploads are allowed only into a listed set or a new album.
        /// </summary>
        protected override bool CanUploadFileOverride(string path)
        {
            return _albumsCache.ContainsKey(path);
        }

        protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, Stream, FileSystemItem>(UploadFileTransaction, path, item, fileStream, progressChanged, completed);
        }

        /// <summary>
        /// Uploads the photo, then adds it to the set; into a new album, it creates the set with
        /// the photo as its first. The photo comes back with its new id.
        /// </summary>
        private void UploadFileTransaction(string path, FileSystemItem item, Stream fileStream, Transaction<FileSystemItem> transaction)
        {
            var album = _albumsCache[path];
            var photo = item as FlickrPhoto;
            var client = CreateClient();
            client.UploadPhotoAsync(photo.Name ?? "photo.jpg", photo.Name, photo.Description, photo.IsPublic, photo.SafetyLevel, fileStream, percentage => transaction.UpdateProgress(percentage), r =>
            {
                if (r.Error != null)
                {
                    transaction.End(r.Error);
                    return;
                }
                photo.Id = r.Result;
                Action<AsyncResult> added = r2 =>
                {
                    if (r2.Error == null)
                    {
                        Refresh(path, true, true);
                        transaction.End(photo);
                    }
                    else
                    {
                        transaction.End(r2.Error);
                    }
                };
                if (_newAlbums.Contains(album))
                {
                    client.CreatePhotosetAsync(album.Name, null, photo.Id, r2 =>
                    {
                        if (r2.Error == null)
                        {
                            _newAlbums.Remove(album);
                            album.Id = r2.Result.Id;
                            _albumsCache[album.Id] = album;
                            Refresh(String.Empty, true, true);
                        }
                        added(r2);
                    });
                }
                else
                {
                    client.AddPhotoToSetAsync(album.Id, photo.Id, added);
                }
            });
        }

        protected override bool CanDeleteFileOverride(string path)
        {
            return _photosCache.ContainsKey(Path.GetFileName(path));
        }

        protected override void DeleteFileOverride(string path, Action<AsyncResult> completed)
        {
            ExecuteTransaction<string, bool>(DeleteFileTransaction, path, r => completed(r.Error == null ? new AsyncResult() : new AsyncResult(r.Error)));
        }

        private void DeleteFileTransaction(string path, Transaction<bool> transaction)
        {
            var photoId = Path.GetFileName(path);
            CreateClient().DeletePhotoAsync(photoId, r =>
            {
                if (r.Error == null)
                {
                    _photosCache.Remove(photoId);
                    Refresh(Path.GetParentPath(path), true, true);
                    transaction.End(true);
                }
                else
                {
                    transaction.End(r.Error);
                }
            });
        }

        protected override bool CanUpdateFileOverride(string path)
        {
            return _photosCache.ContainsKey(Path.GetFileName(path));
        }

        protected override void UpdateFileOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            ExecuteTransaction<string, FileSystemItem, FileSystemItem>(UpdateFileTransaction, path, item, completed);
        }

        /// <summary>
        /// Sends the title and description, the visibility, then the safety level when one is
        /// known (a listed photo's is not).
        /// </summary>
        private void UpdateFileTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
        {
            var photo = item as FlickrPhoto;
            var client = CreateClient();
            Action<AsyncResult> done = r =>
            {
                if (r.Error == null)
                {
                    Refresh(Path.GetParentPath(path), true, true);
                    transaction.End(photo);
                }
                else
                {
                    transaction.End(r.Error);
                }
            };
            client.SetMetaAsync(photo.Id, photo.Name, photo.Description, r =>
            {
                if (r.Error != null)
                {
                    done(r);
                    return;
                }
                client.SetPermsAsync(photo.Id, photo.IsPublic, r2 =>
                {
                    if (r2.Error != null || photo.SafetyLevel == 0)
                    {
                        done(r2);
                        return;
                    }
                    client.SetSafetyLevelAsync(photo.Id, photo.SafetyLevel, done);
                });
            });
        }

        protected override bool CanDownloadFileOverride(string path)
        {
            FlickrPhoto photo;
            return _photosCache.TryGetValue(Path.GetFileName(path), out photo) && photo.Content != null;
        }

        protected override void DownloadFileOverride(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            ExecuteTransaction<string, Stream>(DownloadFileTransaction, path, progressChanged, completed);
        }

        /// <summary>
        /// Reads the original image into memory and hands it back from its start.
        /// </summary>
        private void DownloadFileTransaction(string path, Transaction<Stream> transaction)
        {
            var photo = _photosCache[Path.GetFileName(path)];
            var request = WebRequestCreator.ClientHttp.Create(photo.Content) as HttpWebRequest;
            request.AllowReadStreamBuffering = false;
            request.BeginGetResponse(asyncResponse =>
            {
                try
                {
                    var response = request.EndGetResponse(asyncResponse);
                    var memoryStream = new MemoryStream();
                    response.GetResponseStream().CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    transaction.End(memoryStream);
                }
                catch (Exception ex)
                {
                    transaction.End(ex);
                }
            }, null);
        }

        #endregion
    }
}
