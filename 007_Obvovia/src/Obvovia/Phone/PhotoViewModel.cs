/*
 * Wraps one file-system item, which may be a photo, for display: it scales the photo to fit 800 by
 * 800 and loads the full image, comments and thumbs-up state lazily. The Content, Comments and
 * ThumbUp getters start asynchronous calls on the global file system and return the cached field,
 * null until a callback fills it and raises a property change that makes bindings read again.
 * FileId joins the album id and the item id and is the key for every file-system call. Equality
 * depends only on the wrapped item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Obvovia.Phone.FileSystem;
using System.Windows.Media.Imaging;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone
{
    public class PhotoViewModel : BaseViewModel
    {
        /// <summary>
        /// Builds a shared placeholder with no item, whose item-dependent getters return empty
        /// values.
        /// </summary>
        static PhotoViewModel()
        {
            Empty = new PhotoViewModel("", null);
        }

        public static PhotoViewModel Empty { get; set; }

        readonly double MAX_WIDTH = 800;
        readonly double MAX_HEIGHT = 800;

        private FileSystemItem _item;
        private IFileSystemPhoto _photo;
        private string _albumId;

        /// <summary>
        /// Display scale, never above 1; it stays 0 when the item is not a photo.
        /// </summary>
        private double _scale;
        private IList<CommentViewModel> _comments;
        private bool _downloadingContent;
        private BitmapImage _content;
        /// <summary>
        /// A null value means not loaded yet; _updatingThumbUp stops the getter from reloading
        /// while an add or remove is pending.
        /// </summary>
        private bool? _thumbUp;
        private bool _updatingThumbUp;

        public PhotoViewModel(string albumId, FileSystemItem item)
            : base()
        {
            _item = item;
            _albumId = albumId;
            // The is-check also rejects null. Example: a 1600x1200 photo gives min(800/1600,
            // 800/1200) = 0.5, so it shows at 800x600; a 400x300 photo gives 2, which is capped to
            // 1.
            if (item != null && item is IFileSystemPhoto)
            {
                _photo = item as IFileSystemPhoto;
                _scale = Math.Min(1, Math.Min(MAX_WIDTH / _photo.Width, MAX_HEIGHT / _photo.Height));
            }
        }

        public string Title
        {
            get
            {
                if (_item == null) return "";
                return this._item.Name;
            }
        }

        public ImageSource Thumbnail
        {
            get
            {
                if (_item == null || string.IsNullOrWhiteSpace(_item.Thumbnail))
                    return null;

                // new Uri throws UriFormatException for a relative string, so the thumbnail must
                // be an absolute URI.
                return Extensions.CreateBitmapImage(new Uri(_item.Thumbnail));

            }
        }

        public ImageSource Content
        {
            get
            {
                // Downloads only when the photo has content and nothing is cached.
                // _downloadingContent blocks a second request while one is pending. On error the
                // flag is cleared and _content stays null, so the next read tries again. Progress
                // percentages are ignored.
                if (_photo != null && _photo.Content != null && _content == null)
                {
                    if (!_downloadingContent)
                    {
                        _downloadingContent = true;
                        RaisePropertyChanged("ProgressBarVisibility");

                        FileSystem.DownloadFile(FileId, (percentage) =>
                        {
                        }, (t) =>
                            {
                                // BitmapImage creation and change notifications run on the UI
                                // thread through Context.
                                Context.BeginInvoke(() =>
                               {
                                   _downloadingContent = false;
                                   RaisePropertyChanged("ProgressBarVisibility");

                                   if (t.Error == null)
                                   {
                                       _content = new BitmapImage();
                                       _content.SetSource(t.Result);
                                       RaisePropertyChanged("Content");
                                       RaisePropertyChanged("ContentStream");
                                   }
                               });
                            });
                    }
                }

                return _content;
            }
        }

        public Visibility ProgressBarVisibility
        {
            get
            {
                if (_downloadingContent)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Width and Height return 0 without a photo; otherwise the original size times _scale.
        /// </summary>
        public double Width
        {
            get
            {
                if (_photo == null) return 0;
                return _photo.Width * _scale;
            }
        }

        public double Height
        {
            get
            {
                if (_photo == null) return 0;
                return _photo.Height * _scale;
            }
        }

        public string SafeFileName
        {
            get
            {
                // Falls back to a localized label when there is no item or its name is blank.
                if ((_item == null) || string.IsNullOrWhiteSpace(_item.Name))
                    return GlobalResources.UnknownFileLabel;

                return _item.Name;
            }
        }

        public string SafeFileNameWithExtension
        {
            get
            {
                // Example: a name "beach" on an item that is not a FileSystemFile, or whose
                // content type maps to nothing, becomes "beach.jpeg". Otherwise the first
                // extension mapped from the content type is appended.
                if (!Path.HasExtension(SafeFileName))
                {
                    string extension = null;
                    var file = _item as FileSystemFile;
                    if (file != null && !string.IsNullOrWhiteSpace(file.ContentType))
                    {
                        extension = Path.GetExtensionsFromContentType(file.ContentType).FirstOrDefault();
                    }
                    return SafeFileName + (string.IsNullOrWhiteSpace(extension) ? ".jpeg" : extension);
                }
                return SafeFileName;
            }
        }

        public GlobalFileSystem FileSystem
        {
            // The as-cast yields null when the global manager's file system is not a
            // GlobalFileSystem.
            get { return MainViewModel.Instance.GlobalManager.FileSystem as GlobalFileSystem; }
        }

        public IFileSystemCurrency Currency
        {
            get
            {
                return MainViewModel.Instance.GlobalManager.CurrencyManager;
            }
        }

        public IList<CommentViewModel> Comments
        {
            get
            {
                // No in-flight flag exists here, so each read while _comments is null and
                // commenting is allowed issues a new request. A failed request leaves the field
                // null.
                if (_comments == null && _item != null)
                {
                    var fileId = FileId;
                    if (FileSystem.CanAddComment(fileId))
                    {
                        FileSystem.GetCommentsAsync(fileId, (r) =>
                        {
                            if (r.Error == null)
                            {
                                // Bindings expect the notification on the UI thread.
                                Context.BeginInvoke(() =>
                                {
                                    _comments = ConvertCollection(r.Result);

                                    RaisePropertyChanged("Comments");
                                });
                            }
                        });
                    }
                }

                return _comments;
            }
            private set
            {
                _comments = value;
                RaisePropertyChanged("Comments");
            }
        }

        public void AddComment(string comment, Action<AsyncResult> completed)
        {
            // Adds the comment, then refetches the whole list so the view shows the stored
            // comments. On success, completed runs on the UI thread after the Comments change is
            // raised. On either error it runs directly in the file-system callback.
            FileSystem.AddCommentAsync(FileId, comment, r =>
               {
                   if (r.Error == null)
                   {
                       FileSystem.GetCommentsAsync(FileId, r2 =>
                          {
                              if (r2.Error == null)
                              {
                                  Context.BeginInvoke(() =>
                                  {
                                      _comments = ConvertCollection(r2.Result);

                                      RaisePropertyChanged("Comments");
                                      completed(new AsyncResult());
                                  });
                              }
                              else
                              {
                                  completed(new AsyncResult(r2.Error));
                              }
                          });
                   }
                   else
                   {
                       completed(new AsyncResult(r.Error));
                   }
               });
        }

        private IList<CommentViewModel> ConvertCollection(IList<FileSystemComment> comments)
        {
            // Each comment must have a non-null From. A null thumbnail collapses the image, and
            // the date becomes relative text.
            return comments.Select(c => new CommentViewModel
               {
                   Message = c.Message,
                   UserName = c.From.Name,
                   UserImage = c.From.Thumbnail,
                   UserImageVisibility = c.From.Thumbnail == null ? Visibility.Collapsed : Visibility.Visible,                   
                   CreatedDate = GetFriendlyTime(c.CreatedTime)
               }).ToList();
        }

        public bool? ThumbUp
        {
            get
            {
                // Loads at most one answer. It is true when any returned thumb-up belongs to the
                // authenticated user, and it is set directly in the callback without going through
                // Context.
                if (_thumbUp == null && !_updatingThumbUp && _item != null)
                {
                    if (FileSystem.CanThumbUp(FileId))
                    {
                        FileSystem.GetThumbsUpAsync(FileId, r =>
                                                                {
                                                                    if (r.Error == null)
                                                                    {
                                                                        _thumbUp = r.Result.Any(p => p.IsAuthenticatedUser);
                                                                        RaisePropertyChanged("ThumbUp");
                                                                    }
                                                                });
                    }
                }

                return _thumbUp;
            }
            set
            {
                // Null is ignored. The field changes only after the add or remove succeeds, so the
                // binding keeps the old value until then; on error only the pending flag is
                // cleared.
                if (value != null)
                {
                    _updatingThumbUp = true;
                    if (value.Value)
                    {
                        FileSystem.AddThumbUp(FileId, r =>
                        {
                            _updatingThumbUp = false;
                            if (r.Error == null)
                            {
                                _thumbUp = true;
                                RaisePropertyChanged("ThumbUp");
                            }
                        });
                    }
                    else
                    {
                        FileSystem.RemoveThumbUp(FileId, r =>
                        {
                            _updatingThumbUp = false;
                            if (r.Error == null)
                            {
                                _thumbUp = false;
                                RaisePropertyChanged("ThumbUp");
                            }
                        });
                    }
                }
            }
        }

        public string FileId
        {
            get
            {
                // Needs a non-null item; reading it with no item throws NullReferenceException.
                return Path.Combine(_albumId, _item.Id);
            }
        }

        public bool ThumbingUpEnabled()
        {
            return _item != null && FileSystem.CanThumbUp(FileId);
        }

        private string GetFriendlyTime(DateTime dateTime)
        {
            // ToLocalTime treats an Unspecified-kind value as UTC. A future time falls back to the
            // short date.
            TimeSpan age = DateTime.Now - dateTime.ToLocalTime();
            if (age < TimeSpan.Zero)
            {
                return dateTime.ToString("d");
            }
            // The thresholds run in order. Examples: 90 seconds shows seconds 90; 30 hours shows
            // hours 30; 40 days gives floor(40/7) = 5 weeks; 100 days gives floor(100/31) = 3
            // months; 800 days gives 2 years.
            if (age < TimeSpan.FromMinutes(2))
            {
                return string.Format(ApplicationResources.TimeSpanSeconds, (int)age.TotalSeconds);
            }
            if (age < TimeSpan.FromHours(1))
            {
                return string.Format(ApplicationResources.TimeSpanMinutes, (int)age.TotalMinutes);
            }
            if (age < TimeSpan.FromDays(2))
            {
                return string.Format(ApplicationResources.TimeSpanHours, (int)age.TotalHours);
            }
            if (age < TimeSpan.FromDays(14))
            {
                return string.Format(ApplicationResources.TimeSpanDays, (int)age.TotalDays);
            }
            if (age < TimeSpan.FromDays(62))
            {
                return string.Format(ApplicationResources.TimeSpanWeeks, (int)Math.Floor(age.TotalDays / 7));
            }
            if (age < TimeSpan.FromDays(730))
            {
                return string.Format(ApplicationResources.TimeSpanMonths, (int)Math.Floor(age.TotalDays / 31));
            }
            return string.Format(ApplicationResources.TimeSpanYears, (int)Math.Floor(age.TotalDays / 365));
        }

        /// <summary>
        /// Wrappers are equal when they hold the same item by ==, whatever their album id.
        /// </summary>
        public override bool Equals(object obj)
        {
            var photo = obj as PhotoViewModel;

            return photo != null && photo._item == _item;
        }

        public override int GetHashCode()
        {
            // Uses the item's hash so that wrappers judged equal by Equals hash alike.
            if (_item == null) return base.GetHashCode();

            return _item.GetHashCode();
        }

        /// <summary>
        /// Uses the same gate that the Comments getter checks before fetching.
        /// </summary>
        internal bool AddingCommentsEnabled()
        {
            return _item != null && FileSystem.CanAddComment(FileId);
        }
    }
}
