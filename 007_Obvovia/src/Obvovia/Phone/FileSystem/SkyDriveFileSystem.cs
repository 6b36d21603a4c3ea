/*
 * Presents a SkyDrive account as an asynchronous file system built on FileSystemAsync, in which a
 * path is a chain of item ids and the segment returned by Path.GetFileName is the id sent to the
 * service. Load stores the refresh token, gets an access token through
 * RefreshAccessTokenIfNecessary, reads the root folder id, then drops the cached root listing.
 * Folder listings run GetItemsQuery, whose ConvertItem step fills _directoriesCache and
 * _filesCache, and most Can* checks and transactions read those caches. An item must therefore
 * have come back from a listing, item lookup or search before it can be downloaded, deleted,
 * updated or moved. After a successful change, Refresh discards the cached listing of each
 * affected folder so the next read goes back to the service.
 */
using Obvovia.Phone.Common;
using Obvovia.Phone.SkyDrive;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;

namespace Obvovia.Phone.FileSystem
{
		/// <summary>
		/// Each Override hook answers a call from the base class, and its Can* partner decides from
		/// cached state whether the operation is offered; the social and search members work
		/// directly against the service.
		/// </summary>
		public class SkyDriveFileSystem : FileSystemAsync, IFileSystemExtension, ISocialExtension, ISearchExtension
		{
				public static string ClientId { get; private set; }
				public static string ClientSecret { get; private set; }
				public static string Scopes { get; private set; }

				/// <summary>
				/// Bearer token handed to every SkyDriveClient created here; set by
				/// RefreshAccessTokenIfNecessary and set to null by Unload.
				/// </summary>
				private string _accessToken;
				/// <summary>
				/// Holds the connection string given to Load; while it is null the directory and
				/// file listings complete with empty lists and make no service call.
				/// </summary>
				private string _refreshToken;
				/// <summary>
				/// Id returned for "me/skydrive"; move and copy use it as the destination when the
				/// target's parent segment is blank.
				/// </summary>
				private string _rootFolderId;

				private const int MAX_SIZE = 720;

				/// <summary>
				/// Runs once before first use of the type, so the three settings are read a single
				/// time and shared by every instance.
				/// </summary>
				static SkyDriveFileSystem()
				{
						ClientId = Common.ConfigurationManager.AppSettings["SkyDriveId"];
						ClientSecret = Common.ConfigurationManager.AppSettings["SkyDriveSecret"];
						Scopes = Common.ConfigurationManager.AppSettings["SkyDriveScopes"];
				}

				public SkyDriveFileSystem(SkyDriveProvider provider, GlobalDirectory directory)
				{
						Provider = provider;
						Directory = directory;
				}

				/// <summary>
				/// Both caches are keyed by item id and written only in ConvertItem; an entry is
				/// overwritten when the same id is converted again, and entries are removed only
				/// when Unload clears the whole cache.
				/// </summary>
				private Dictionary<string, SkyDriveDirectory> _directoriesCache = new Dictionary<string, SkyDriveDirectory>();
				private Dictionary<string, SkyDriveFile> _filesCache = new Dictionary<string, SkyDriveFile>();

				/// <summary>
				/// Moment the current access token expires; DateTime.MinValue is earlier than any
				/// clock time, so it forces a token request on the next query.
				/// </summary>
				private DateTime _refreshedTime = DateTime.MinValue;

				/// <summary>
				/// Steps run in a fixed order: token first, because the root lookup needs it, then
				/// the root id, then the root refresh; completed receives the first error met and
				/// is called once on either path.
				/// </summary>
				public void Load(string connection, Action<Common.AsyncResult> completed)
				{
						_refreshToken = connection;
						ExecuteQuery<string>(RefreshAccessTokenIfNecessary, (resp) =>
						{
								if (resp.Error == null)
								{
										SkyDriveClient client = new SkyDriveClient(_accessToken);
										client.GetItemAsync("me/skydrive", (r) =>
										{
												if (r.Error == null)
												{
														_rootFolderId = r.Result.Id;

														// Discards any cached root listing so the first
														// directory read after Load asks the service again.
														Refresh("");
														completed(new Common.AsyncResult());
												}
												else
												{
														completed(new Common.AsyncResult(r.Error));
												}
										});
								}
								else
								{
										completed(new Common.AsyncResult(resp.Error));
								}
						}, false);
				}

				public void Unload()
				{
						// Only the access token, its expiry time and the item caches are cleared.
						// The refresh token and root id stay, so a later Load or query can sign in
						// again.
						_accessToken = null;
						_refreshedTime = DateTime.MinValue;
						_directoriesCache.Clear();
						_filesCache.Clear();
				}

				public SkyDriveProvider Provider { get; private set; }
				public GlobalDirectory Directory { get; private set; }

				bool HasElevatedPermissions
				{
						get
						{
								return true;
						}
				}

				#region GetFullPath

				/// <summary>
				/// A blank id completes at once with an empty path and makes no service call; any
				/// other id starts the parent walk with a depth allowance of ten.
				/// </summary>
				public override void GetFullPathAsync(string directoryId, Action<Common.AsyncResult<string>> completed)
				{
						if (string.IsNullOrWhiteSpace(directoryId))
						{
								completed(new Common.AsyncResult<string>(""));
								return;
						}

						GetFullPathWithRetriesAsync(directoryId, 10, completed);
				}

				/// <summary>
				/// Walks up through ParentId and appends each id on the way back down, so the
				/// result runs from the top down. Example: C has parent B, B has parent A, and A
				/// has no parent. The call for A returns "", B becomes Combine("", "B") = "B", and
				/// C becomes "B" joined with "C". The top folder's own id is left out. A directory
				/// reached with retries at zero also contributes nothing, which caps the path at
				/// ten segments below the point where the walk stops.
				/// </summary>
				private void GetFullPathWithRetriesAsync(string directoryId, int retries = 10, Action<Common.AsyncResult<string>> completed = null)
				{
						GetDirectory(directoryId, r =>
						{
								if (r.Error == null)
								{
										SkyDriveDirectory directory = r.Result as SkyDriveDirectory;
										string parentId = directory.ParentId;

										if (retries <= 0 || parentId == null)
										{
												completed(new Common.AsyncResult<string>(""));
												return;
										}

										int localRetries = retries - 1;
										GetFullPathWithRetriesAsync(parentId, localRetries, r2 =>
										{
												if (r2.Error == null)
												{
														// directory is captured from the outer lambda, so
														// each level appends its own id after its parent's
														// path is complete.
														completed(new Common.AsyncResult<string>(Path.Combine(r2.Result, directory.Id)));
												}
												else
												{
														completed(new Common.AsyncResult<string>(r2.Error));
												}
										});
								}
								else
								{
										completed(new Common.AsyncResult<string>(r.Error));
								}
						});
				}

				/// <summary>
				/// Inverse of GetFullPathAsync: only the last segment matters, because every
				/// segment is already an item id.
				/// </summary>
				public override string GetDirectoryId(string fullPath)
				{
						return Path.GetFileName(fullPath);
				}

				#endregion

				#region Private Persistence Methods

				/// <summary>
				/// Reuses the held token until _refreshedTime passes; otherwise it asks for a new
				/// one with the refresh token and the static client id and secret. The transaction
				/// always ends with either the token or an error.
				/// </summary>
				public void RefreshAccessTokenIfNecessary(Transaction<string> transaction)
				{
						if (_refreshedTime < DateTime.Now)
						{
								// The time is taken before the request is sent, so the stored
								// expiry is measured from the send. Example: ExpiresIn 3600 gives
								// now plus one hour, slightly earlier than the server's own
								// reckoning.
								DateTime now = DateTime.Now;

								SkyDriveClient.RefreshAccessTokenAsync(_refreshToken, ClientId, ClientSecret, r =>
								{
										if (r.Error == null)
										{
												_accessToken = r.Result.AccessToken;
												_refreshedTime = now + TimeSpan.FromSeconds(r.Result.ExpiresIn);
												transaction.End(_accessToken);
										}
										else
										{
												// "invalid_grant" is the OAuth error for a refresh
												// token the server will not accept; turning it into
												// AuthenticationDeniedException lets callers tell a
												// rejected sign-in from network or service failures.
												if (r.Error.Message == "invalid_grant")
												{
														transaction.End(new AuthenticationDeniedException());
												}
												else
												{
														transaction.End(r.Error);
												}
										}
								});
						}
						else
						{
								transaction.End(_accessToken);
						}
				}

				/// <summary>
				/// Both invalidate flags are passed as true; this override ignores them and drops
				/// the whole listing for the folder.
				/// </summary>
				private void Refresh(string path)
				{
						base.Refresh(path, true, true);
				}

				/// <summary>
				/// Listings are cached per folder id as GetItemsQuery results, so invalidation
				/// removes the query whose key matches. Example: path "A/B" removes the entry keyed
				/// "B". A blank path removes the entry stored under a blank key, which is the root
				/// listing.
				/// </summary>
				protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
				{
						if (string.IsNullOrWhiteSpace(path))
						{
								RemoveQuery<string, IList<FileSystemItem>>(GetItemsQuery, (p) => string.IsNullOrWhiteSpace(p));
						}
						else
						{
								string dirId = Path.GetFileName(path);
								RemoveQuery<string, IList<FileSystemItem>>(GetItemsQuery, (p) => p == dirId);
						}
				}

				#endregion

				#region GetDirectories & GetFiles

				/// <summary>
				/// Reports every path as existing without contacting the service.
				/// </summary>
				protected override void ExistsDirectoryOverride(string path, Action<Common.AsyncResult<bool>> existsCompleted)
				{
						existsCompleted(new Common.AsyncResult<bool>(true));
				}

				/// <summary>
				/// Directories and files for a folder share one GetItemsQuery keyed by folder id.
				/// This method keeps only the SkyDriveDirectory entries of that shared result, so
				/// reading both lists costs a single service call until Refresh drops it.
				/// </summary>
				protected override void GetDirectoriesOverride(string path, Action<Common.AsyncResult<IList<FileSystemItem>>> completed)
				{
						if (_refreshToken != null)
						{
								string folderId = Path.GetFileName(path);

								ExecuteQuery<string, IList<FileSystemItem>>(GetItemsQuery, folderId, (r) =>
								{
										if (r.Error == null)
										{
												completed(new Common.AsyncResult<IList<FileSystemItem>>(r.Result.Where((i) => i is SkyDriveDirectory).ToList()));
										}
										else
										{
												completed(new Common.AsyncResult<IList<FileSystemItem>>(r.Error));
										}
								}, true);
						}
						else
						{
								completed(new AsyncResult<IList<FileSystemItem>>(new FileSystemItem[] { }));
						}
				}

				/// <summary>
				/// Same shared query as GetDirectoriesOverride, keeping only entries that are
				/// SkyDriveFile, photos included when they convert to that type.
				/// </summary>
				protected override void GetFilesOverride(string path, Action<Common.AsyncResult<IList<FileSystemItem>>> completed)
				{
						if (_refreshToken != null)
						{
								string folderId = Path.GetFileName(path);

								ExecuteQuery<string, IList<FileSystemItem>>(GetItemsQuery, folderId, (r) =>
								{
										if (r.Error == null)
										{
												completed(new Common.AsyncResult<IList<FileSystemItem>>(r.Result.Where((i) => i is SkyDriveFile).ToList()));
										}
										else
										{
												completed(new Common.AsyncResult<IList<FileSystemItem>>(r.Error));
										}
								}, true);
						}
						else
						{
								completed(new AsyncResult<IList<FileSystemItem>>(new List<FileSystemItem>()));
						}
				}

				#endregion

				#region GetDirectory & GetFile

				/// <summary>
				/// A non-blank id already in the cache completes with no network call. A blank id
				/// or a cache miss runs GetItemQuery, whose ConvertItem step adds the result to the
				/// cache.
				/// </summary>
				protected override void GetDirectoryOverride(string dirId, Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						if (!string.IsNullOrWhiteSpace(dirId) && _directoriesCache.ContainsKey(dirId)) 
						{
								SkyDriveDirectory directory = _directoriesCache[dirId];
								completed(new AsyncResult<FileSystemItem>(directory));
						}
						else 
						{
								ExecuteQuery(GetItemQuery, dirId, completed, true);
						}
				}

				/// <summary>
				/// Answers only from _filesCache and never calls the service, so a file not yet
				/// listed completes with an error.
				/// </summary>
				protected override void GetFileOverride(string path, System.Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						string fileId = Path.GetFileName(path);

						if (_filesCache.ContainsKey(fileId))
						{
								completed(new AsyncResult<FileSystemItem>(_filesCache[fileId]));
						}
						else
						{
								completed(new AsyncResult<FileSystemItem>(new Exception()));
						}
				}

				#endregion

				#region SkyDrive Queries

				[Description("Gets skydrive directory content.")]
				void GetItemsQuery(string folderId, Transaction<IList<FileSystemItem>> response)
				{
						ExecuteQuery<string>(RefreshAccessTokenIfNecessary, r =>
						{
								if (r.Error == null)
								{
										if (HasElevatedPermissions)
										{
												SkyDriveClient client = new SkyDriveClient(_accessToken);
												client.GetItemsAsync(folderId, null, null, null, null, (r2) =>
												{
														if (r2.Error == null)
														{
																List<FileSystemItem> result = new List<FileSystemItem>();

																foreach (Item item in r2.Result)
																{
																		FileSystemItem fileSystemItem = ConvertItem(item);

																		if (fileSystemItem != null)
																		{
																				result.Add(fileSystemItem);
																		}
																}

																response.End(result);
														}
														else
														{
																response.End(r2.Error);
														}
												});
										}
								}
								else
								{
										response.End(r.Error);
								}
						},false);
				}

				[Description("Gets skydrive item.")]
				void GetItemQuery(string itemId, Transaction<FileSystemItem> response)
				{
						ExecuteQuery<string>(RefreshAccessTokenIfNecessary, r =>
						{
								if (r.Error == null)
								{
										if (HasElevatedPermissions)
										{
												SkyDriveClient client = new SkyDriveClient(_accessToken);
												client.GetItemAsync(itemId, (r2) =>
												{
														if (r2.Error == null)
														{
																response.End(ConvertItem(r2.Result));
														}
														else
														{
																response.End(r2.Error);
														}
												});
										}
								}
								else
								{
										response.End(r.Error);
								}
						},false);
				}

				[Description("Gets skydrive comments.")]
				void GetCommentsQuery(string itemId, Transaction<IList<FileSystemComment>> response)
				{
						ExecuteQuery<string>(RefreshAccessTokenIfNecessary, r =>
						{
								if (r.Error == null)
								{
										SkyDriveClient client = new SkyDriveClient(_accessToken);
										client.GetCommentsAsync(itemId, null, null, null, null, (r2) =>
										{
												if (r2.Error == null)
												{
														List<FileSystemComment> result = new List<FileSystemComment>();

														foreach (var item in r2.Result)
														{
																result.Add(new FileSystemComment() { Id = item.Id, From = new FileSystemPerson() { Id = item.From.Id, Name = item.From.Name }, Message = item.Message, CreatedTime = DateTime.Parse(item.CreatedTime) });
														}

														response.End(result);
												}
												else
												{
														response.End(r2.Error);
												}
										});
								}
								else
								{
										response.End(r.Error);
								}
						},false);
				}

				/// <summary>
				/// "folder" and "album" become SkyDriveDirectory and are cached as directories.
				/// "photo" becomes SkyDrivePhoto, and "file", "audio" and "video" become
				/// SkyDriveFile; all four are stored in _filesCache through an as-cast to
				/// SkyDriveFile. Comparisons are case-sensitive, and any other type returns null
				/// and caches nothing.
				/// </summary>
				private FileSystemItem ConvertItem(Item item)
				{
						FileSystemItem result = null;

						if (item.Type == "folder" || item.Type == "album")
						{
								result = new SkyDriveDirectory(item);
								_directoriesCache[item.Id] = result as SkyDriveDirectory;
						}
						if (item.Type == "file" || item.Type == "audio" || item.Type == "video" || item.Type == "photo")
						{
								if (item.Type == "photo")
								{
										result = new SkyDrivePhoto(item);
								}
								else
								{
										result = new SkyDriveFile(item);
								}

								_filesCache[item.Id] = result as SkyDriveFile;
						}

						return result;
				}

				#endregion

				#region CreateDirectory

				protected override bool CanCreateDirectoryOverride(string path)
				{
						return true;
				}

				/// <summary>
				/// Creation runs as a transaction; like the other transactions here, it uses the
				/// access token already held from an earlier query and does not renew it first.
				/// </summary>
				protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						ExecuteTransaction<string, FileSystemItem, FileSystemItem>(CreateDirectoryTransaction, path, item, completed);
				}

				private void CreateDirectoryTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
				{
						// path is the parent folder, so its last segment is the folder that
						// receives the new directory.
						string parentId = Path.GetFileName(path);

						SkyDriveDirectory directory = item as SkyDriveDirectory;

						// Only a directory whose Type is "album", in any case, is created as an
						// album. Every other value creates an ordinary folder.
						if (string.Equals(directory.Type, "Album", StringComparison.OrdinalIgnoreCase))
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.CreateAlbumAsync(parentId, item.Name, "", r =>
								{
										if (r.Error == null)
										{
												// The new directory appears only after the parent
												// listing is refreshed, because listings are served
												// from the query cache.
												Refresh(path);
												transaction.End(new SkyDriveDirectory(r.Result));
										}
										else
										{
												transaction.End(r.Error);
										}
								});
						}
						else
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.CreateFolderAsync(parentId,item.Name, "", r =>
								{
										if (r.Error == null)
										{
												Refresh(path);
												transaction.End(new SkyDriveDirectory(r.Result));
										}
										else
										{
												if (r.Error is SkyDriveException)
												{
														Error error = (r.Error as SkyDriveException).Error;

														switch (error.Code)
														{
																// "resource_already_exists" becomes
																// DuplicatedDirectoryException so callers can treat
																// a name clash apart from other failures; an album
																// that fails is passed through unchanged.
																case "resource_already_exists":
																		transaction.End(new DuplicatedDirectoryException(error.Message));
																		break;
														default:
																		transaction.End(r.Error);
																break;
														}
												}
												else
												{
														transaction.End(r.Error);
												}
										}
								});
						}
				}

				#endregion

				#region UploadFile

				/// <summary>
				/// Uploads are offered into the root, given by a blank parent id, or into a folder
				/// already in the directory cache.
				/// </summary>
				protected override bool CanUploadFileOverride(string path)
				{
						string parentId = Path.GetFileName(path);

						return string.IsNullOrWhiteSpace(parentId) || _directoriesCache.ContainsKey(parentId);
				}

				/// <summary>
				/// Repeats the CanUploadFileOverride test. A parent that passes uploads to the
				/// service, and any other parent falls through to the base implementation.
				/// </summary>
				protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						string parentId = Path.GetFileName(path);

						if (string.IsNullOrWhiteSpace(parentId) || _directoriesCache.ContainsKey(parentId))
						{
								ExecuteTransaction<string, FileSystemItem, Stream, SkyDriveFile>(UploadFileTransaction, path, item, fileStream, progressChanged, r =>
								{
										if (r.Error == null)
										{
												completed(new AsyncResult<FileSystemItem>(r.Result));
										}
										else
										{
												completed(new AsyncResult<FileSystemItem>(r.Error));
										}
								});
						}
						else
						{
								base.UploadFileOverride(path, item, fileStream, progressChanged, completed);
						}
				}

				private void UploadFileTransaction(string path, FileSystemItem item, Stream fileStream, Transaction<SkyDriveFile> transaction)
				{
						SkyDriveClient client = new SkyDriveClient(_accessToken);

						string parentId = Path.GetFileName(path);

						// Every upload is labelled "image/jpeg", whatever its contents, and
						// progress values from the client are forwarded to the transaction
						// unchanged.
						client.UploadFileAsync(parentId, item.Name, "image/jpeg", fileStream, p => transaction.UpdateProgress(p), (r) =>
						{
								if (r.Error == null)
								{
										Refresh(path);
										transaction.End(new SkyDriveFile(r.Result));
								}
								else
								{
										if (r.Error is SkyDriveException)
										{
												Error error = (r.Error as SkyDriveException).Error;

												switch (error.Code)
												{
														case "resource_already_exists":
																transaction.End(new DuplicatedFileException(error.Message));
																break;
														default:
																transaction.End(r.Error);
																break;
												}
										}
										else
										{
												transaction.End(r.Error);
										}
								}
						});
				}

				#endregion

				#region DownloadFile

				/// <summary>
				/// Downloads need a cached file, because the content URI comes from the cached
				/// item.
				/// </summary>
				protected override bool CanDownloadFileOverride(string path)
				{
						string fileId = Path.GetFileName(path);

						return _filesCache.ContainsKey(fileId);
				}

				protected override void DownloadFileOverride(string path, Action<double> progressChanged, Action<Common.AsyncResult<Stream>> openCompleted)
				{
						ExecuteTransaction<string, Stream>(DownloadFileTransaction, path, progressChanged, openCompleted);
				}

				/// <summary>
				/// Reads the cached file's Content URI and downloads it. The whole response is
				/// copied into a MemoryStream and rewound to position 0, so the caller gets a
				/// stream that reads from the start without the network. The full file is held in
				/// memory.
				/// </summary>
				private void DownloadFileTransaction(string path, Transaction<Stream> transaction)
				{
						string fileId = Path.GetFileName(path);

						if (_filesCache.ContainsKey(fileId))
						{
								SkyDriveFile file = _filesCache[fileId];

								Uri uri = file.Content;
								HttpWebRequest request = CreateRequest(uri);
								request.Method = "GET";
								// With read buffering off, the response stream can be read as it
								// arrives; the CopyTo still reads it completely before the
								// transaction ends.
								request.AllowReadStreamBuffering = false;

								request.BeginGetResponse(asyncResponse =>
									{
											try
											{
													HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResponse);
													Stream downloadStream = response.GetResponseStream();
													MemoryStream stream = new MemoryStream();
													downloadStream.CopyTo(stream);
													stream.Position = 0;
													transaction.End(stream);
											}
											catch (Exception ex)
											{
													transaction.End(ex);
											}
									}, null);
						}
				}

				/// <summary>
				/// Uses the client HTTP stack of Silverlight-based phone networking rather than the
				/// browser stack.
				/// </summary>
				private HttpWebRequest CreateRequest(Uri uri)
				{
						return System.Net.Browser.WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
				}

				#endregion

				#region DeleteDirectory

				/// <summary>
				/// Deletion is offered only for a cached directory, which also guarantees the cache
				/// indexer in DeleteDirectoryTransaction finds the id.
				/// </summary>
				protected override bool CanDeleteDirectoryOverride(string path)
				{
						string dirId = Path.GetFileName(path);

						return _directoriesCache.ContainsKey(dirId);
				}

				protected override void DeleteDirectoryOverride(string path, Action<Common.AsyncResult> completed)
				{
						ExecuteTransaction<string, bool>(DeleteDirectoryTransaction, path, r =>
						{
								if (r.Error == null)
								{
										completed(new Common.AsyncResult());
								}
								else
								{
										completed(new Common.AsyncResult(r.Error));
								}
						});
				}

				/// <summary>
				/// The indexer throws if dirId is not cached; CanDeleteDirectoryOverride is what
				/// guards this. On success the parent folder's listing is dropped so the deleted
				/// folder disappears.
				/// </summary>
				private void DeleteDirectoryTransaction(string path, Transaction<bool> transaction)
				{
						string dirId = Path.GetFileName(path);

						SkyDriveDirectory directory = _directoriesCache[dirId];

						if (HasElevatedPermissions)
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.DeleteItemAsync(directory.Id, r =>
								{
										if (r.Error == null)
										{
												Refresh(Path.GetParentPath(path));
												transaction.End(true);
										}
										else
										{
												transaction.End(r.Error);
										}
								});
						}
				}

				#endregion

				#region DeleteFile

				/// <summary>
				/// Deletion is offered only for a cached file, which also guarantees the cache
				/// lookup in DeleteFileTransaction succeeds.
				/// </summary>
				protected override bool CanDeleteFileOverride(string path)
				{
						string fileId = Path.GetFileName(path);

						return _filesCache.ContainsKey(fileId);
				}

				protected override void DeleteFileOverride(string path, Action<Common.AsyncResult> completed)
				{
						ExecuteTransaction<string, bool>(DeleteFileTransaction, path, r =>
						{
								if (r.Error == null)
								{
										completed(new Common.AsyncResult());
								}
								else
								{
										completed(new Common.AsyncResult(r.Error));
								}
						});
				}

				/// <summary>
				/// Mirrors DeleteDirectoryTransaction: the cached file supplies the id, and the
				/// parent listing is refreshed after the service confirms the delete.
				/// </summary>
				private void DeleteFileTransaction(string path, Transaction<bool> transaction)
				{
						string fileId = Path.GetFileName(path);

						SkyDriveFile file = _filesCache[fileId];

						if (HasElevatedPermissions)
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.DeleteItemAsync(file.Id, r =>
								{
										if (r.Error == null)
										{
												Refresh(Path.GetParentPath(path));
												transaction.End(true);
										}
										else
										{
												transaction.End(r.Error);
										}
								});
						}
				}

				#endregion

				#region UpdateDirectory

				protected override bool CanUpdateDirectoryOverride(string path)
				{
						string dirId = Path.GetFileName(path);

						return _directoriesCache.ContainsKey(dirId);
				}

				/// <summary>
				/// Runs through ExecuteQuery, not ExecuteTransaction, with the same false flag used
				/// for the internal token queries.
				/// </summary>
				protected override void UpdateDirectoryOverride(string path, FileSystemItem item, Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						ExecuteQuery(UpdateDirectoryTransaction, path, item, completed, false);
				}

				#endregion

				#region UpdateFile

				protected override bool CanUpdateFileOverride(string path)
				{
						string fileId = Path.GetFileName(path);

						return _filesCache.ContainsKey(fileId);
				}

				protected override void UpdateFileOverride(string path, FileSystemItem item, Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						ExecuteQuery(UpdateFileTransaction, path, item, completed, false);
				}

				#endregion

				#region UpdateDirectoryTransaction

				/// <summary>
				/// Sends the cached directory's id, name and description. On success it refreshes
				/// the parent listing and returns a new directory built from the service reply, not
				/// the cached object.
				/// </summary>
				private void UpdateDirectoryTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
				{
						string dirId = Path.GetFileName(path);

						SkyDriveDirectory directory = _directoriesCache[dirId];

						if (HasElevatedPermissions)
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.UpdateDirectoryAsync(directory.Id, directory.Name, directory.Description, r =>
								{
										if (r.Error == null)
										{
												Refresh(Path.GetParentPath(path));
												transaction.End(new SkyDriveDirectory(r.Result));
										}
										else
										{
												transaction.End(r.Error);
										}
								});
						}
				}

				/// <summary>
				/// The parent path is computed before the call so the refresh in the callback
				/// targets the folder that lists this file.
				/// </summary>
				private void UpdateFileTransaction(string path, FileSystemItem item, Transaction<FileSystemItem> transaction)
				{
						string fileId = Path.GetFileName(path);
						string folderPath = Path.GetParentPath(path);

						SkyDriveFile file = _filesCache[fileId];

						if (HasElevatedPermissions)
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.UpdateFileAsync(file.Id, file.Name, file.Description, r =>
								{
										if (r.Error == null)
										{
												Refresh(folderPath);
												transaction.End(new SkyDriveFile(r.Result));
										}
										else
										{
												transaction.End(r.Error);
										}
								});
						}
				}

				#endregion

				#region MoveDirectory

				/// <summary>
				/// Only moving a directory onto its own path is rejected; no cache or service check
				/// is made.
				/// </summary>
				protected override bool CanMoveDirectoryOverride(string sourceDirPath, string targetDirPath)
				{
						return sourceDirPath != targetDirPath;
				}

				protected override void MoveDirectoryOverride(string sourceDirPath, string targetDirPath, Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						ExecuteTransaction<string, string, FileSystemItem>(MoveDirectoryTransaction, sourceDirPath, targetDirPath, completed);
				}

				/// <summary>
				/// The destination folder id is the last segment of the target's parent path.
				/// Example: target "A/B/New" gives folder "B", while a target with no parent
				/// segment gives the root id. Both the old and the new parent listings are dropped
				/// so the directory leaves one and appears in the other.
				/// </summary>
				private void MoveDirectoryTransaction(string sourceDirPath, string targetDirPath, Transaction<FileSystemItem> transaction)
				{
						string dirId = Path.GetFileName(sourceDirPath);
						string folderId = GetDirectoryId(Path.GetParentPath(targetDirPath));

						if (string.IsNullOrWhiteSpace(folderId))
						{
								folderId = _rootFolderId;
						}

						if (HasElevatedPermissions)
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.MoveFileAsync(dirId, folderId, r =>
								{
										if (r.Error == null)
										{
												Refresh(Path.GetParentPath(sourceDirPath));
												Refresh(Path.GetParentPath(targetDirPath));
												transaction.End(new SkyDriveDirectory(r.Result));
										}
										else
										{
												transaction.End(r.Error);
										}
								});
						}
				}

				#endregion

				#region MoveFile

				/// <summary>
				/// A move within the same folder is refused: moving changes only the parent and
				/// carries no new name, so a rename cannot be done this way.
				/// </summary>
				protected override bool CanMoveFileOverride(string sourceFilePath, string targetFilePath)
				{
						string sourceFolderPath = Path.GetParentPath(sourceFilePath);
						string targetFolderPath = Path.GetParentPath(targetFilePath);

						return sourceFolderPath != targetFolderPath;
				}

				protected override void MoveFileOverride(string sourceFilePath, string targetFilePath, Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						ExecuteTransaction<string, string, FileSystemItem>(MoveFileTransaction, sourceFilePath, targetFilePath, completed);
				}

				/// <summary>
				/// Resolves the destination the same way as MoveDirectoryTransaction and refreshes
				/// both source and target folders after the move.
				/// </summary>
				private void MoveFileTransaction(string sourceFilePath, string targetFilePath, Transaction<FileSystemItem> transaction)
				{
						string fileId = Path.GetFileName(sourceFilePath);
						string folderId = GetDirectoryId(Path.GetParentPath(targetFilePath));

						if (string.IsNullOrWhiteSpace(folderId))
						{
								folderId = _rootFolderId;
						}

						if (HasElevatedPermissions)
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.MoveFileAsync(fileId, folderId, r =>
								{
										if (r.Error == null)
										{
												Refresh(Path.GetParentPath(sourceFilePath));
												Refresh(Path.GetParentPath(targetFilePath));
												transaction.End(new SkyDriveFile(r.Result));
										}
										else
										{
												transaction.End(r.Error);
										}
								});
						}
				}

				#endregion

				#region CopyFile

				/// <summary>
				/// Copying is always offered; errors such as a name clash surface only from the
				/// service.
				/// </summary>
				protected override bool CanCopyFileOverride(string sourceFilePath, string targetFilePath)
				{
						return true;
				}

				protected override void CopyFileOverride(string sourceFilePath, string targetFilePath, Action<Common.AsyncResult<FileSystemItem>> completed)
				{
						ExecuteTransaction<string, string, FileSystemItem>(CopyFileTransaction, sourceFilePath, targetFilePath, completed);
				}

				/// <summary>
				/// Only the target folder is refreshed, because the source is unchanged.
				/// "resource_already_exists" becomes DuplicatedFileException, as in upload.
				/// </summary>
				private void CopyFileTransaction(string sourceFilePath, string targetFilePath, Transaction<FileSystemItem> transaction)
				{
						string fileId = Path.GetFileName(sourceFilePath);
						string folderId = GetDirectoryId(Path.GetParentPath(targetFilePath));

						if (string.IsNullOrWhiteSpace(folderId))
						{
								folderId = _rootFolderId;
						}

						if (HasElevatedPermissions)
						{
								SkyDriveClient client = new SkyDriveClient(_accessToken);
								client.CopyFileAsync(fileId, folderId, r =>
								{
										if (r.Error == null)
										{
												Refresh(Path.GetParentPath(targetFilePath));
												transaction.End(new SkyDriveFile(r.Result));
										}
										else
										{
												if (r.Error is SkyDriveException && (r.Error as SkyDriveException).Error.Code == "resource_already_exists")
												{
														transaction.End(new DuplicatedFileException(r.Error.Message));
												}
												else
												{
														transaction.End(r.Error);
												}
										}
								});
						}
				}

				#endregion

				#region ISocial Members

				public event EventHandler CommentsChanged;

				/// <summary>
				/// Comments are read-only: this returns false and AddCommentAsync throws
				/// NotSupportedException.
				/// </summary>
				public bool CanAddComment(string path)
				{
						return false;
				}

				/// <summary>
				/// Comments are cached per item id through ExecuteQuery, so repeated reads for one
				/// item reuse the first result.
				/// </summary>
				public void GetCommentsAsync(string path, Action<Common.AsyncResult<IList<FileSystemComment>>> completed)
				{
						string itemId = Path.GetFileName(path);

						ExecuteQuery(GetCommentsQuery, itemId, completed, true);
				}

				public void AddCommentAsync(string path, string message, Action<Common.AsyncResult> completed)
				{
						throw new NotSupportedException();
				}

				public void AddThumbUp(string path, Action<Common.AsyncResult> completed)
				{
						throw new NotSupportedException();
				}

				public void RemoveThumbUp(string path, Action<Common.AsyncResult> completed)
				{
						throw new NotSupportedException();
				}

				/// <summary>
				/// Thumbs-up is not offered, and the three thumbs-up methods throw
				/// NotSupportedException.
				/// </summary>
				public bool CanThumbUp(string path)
				{
						return false;
				}

				public void GetThumbsUpAsync(string path, Action<Common.AsyncResult<IList<FileSystemPerson>>> completed)
				{
						throw new NotSupportedException();
				}

				#endregion

				#region ISearch Members

				/// <summary>
				/// The path argument is not used, and the held access token is used without
				/// renewal. Hits pass through ConvertItem, so found items enter the caches and can
				/// be downloaded or deleted straight from search results.
				/// </summary>
				public void SearchAsync(string path, string query, Action<Common.AsyncResult<System.Collections.Generic.IList<FileSystemSearchItem>>> completed)
				{
						SkyDriveClient client = new SkyDriveClient(_accessToken);
						client.SearchAsync(query, null, null, null, null, r =>
						{
								if (r.Error == null)
								{
										List<FileSystemSearchItem> result = new List<FileSystemSearchItem>();

										foreach (Item item in r.Result)
										{
												FileSystemItem fileSystemItem = ConvertItem(item);

												if (fileSystemItem != null)
												{
														// A directory hit points at itself and a file hit at
														// its parent folder, so the caller can open the
														// folder that holds the result.
														string dirId = fileSystemItem.IsDirectory ? item.Id : item.ParentId;
														result.Add(new FileSystemSearchItem()
														{
																DirectoryId = dirId,
																Item = fileSystemItem,
														});

												}
										}

										completed(new Common.AsyncResult<System.Collections.Generic.IList<FileSystemSearchItem>>(result));
								}
								else
								{
										completed(new Common.AsyncResult<System.Collections.Generic.IList<FileSystemSearchItem>>(r.Error));
								}
						});
				}

				#endregion
		}
}
