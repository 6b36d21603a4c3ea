/*
 * Backs a photo viewer that shows either a whole album or a single photo, and lets the user post a
 * comment on the photo on screen. LoadAlbum or LoadPhoto fetches items asynchronously from the
 * app's file system using AlbumPath or PhotoPath. Each item is wrapped as a PhotoViewModel, and
 * then UpdatePhotos runs; any later change to CurrentIndex runs it again. UpdatePhotos spreads the
 * previous, current and next photos over three fixed slots, giving each slot a sign of -1, 0 or
 * +1, so a swipe only reloads the one slot whose photo changed. The Comment text, the
 * IsCommitingComment flag and AddCommentCommand together control posting a comment on
 * CurrentPhoto.
 */
namespace Obvovia.Phone
{
    using System;
    using System.Collections.Generic;
    using Obvovia.Phone.Common;
    using Obvovia.Phone.FileSystem;
    using Obvovia.Phone.UI;
    using Obvovia.Phone.UI.Resources;
    using System.Windows;
    using System.IO.IsolatedStorage;
    using Obvovia.Phone.FileExplorer;
    using Microsoft.Phone.Shell;

    public partial class PhotoViewerViewModel : BaseViewModel
    {
        // Singleton
        private static PhotoViewerViewModel _instance = null;

        /// <summary>
        /// Starts at -1 until LoadPhoto sets 0 or a caller sets CurrentIndex; while the index is
        /// outside the list, CurrentPhoto is Empty.
        /// </summary>
        private int _currentIndex = -1;
        private IList<PhotoViewModel> _photos;
        /// <summary>
        /// Taken from the item list when the collection is built, and used by UpdatePhotos for
        /// every bounds check before Photos is indexed.
        /// </summary>
        private int _photosCount;
        private PhotoViewModel _firstPhoto = PhotoViewModel.Empty;
        private PhotoViewModel _secondPhoto = PhotoViewModel.Empty;
        private PhotoViewModel _thirdPhoto = PhotoViewModel.Empty;
        private PhotoViewModel _currentPhoto = PhotoViewModel.Empty;
        /// <summary>
        /// A sign tells the view where a slot sits: -1 is the previous photo, 0 the current one and
        /// +1 the next. These defaults are what UpdatePhotos computes for index 0: first 0, second
        /// +1, third -1.
        /// </summary>
        private int _firstPhotoSign;
        private int _secondPhotoSign = 1; // entre -1 et 1
        private int _thirdPhotoSign = -1; // entre -1 et 1
        private Visibility _firstPhotoVisibility = Visibility.Collapsed;
        private Visibility _secondPhotoVisibility = Visibility.Collapsed;
        private Visibility _thirdPhotoVisibility = Visibility.Collapsed;
        private string _comment = "";
        private bool _isAddingComment;
        private Visibility _commentEditorVisibility = Visibility.Collapsed;
        private Visibility _commentsVisibility = Visibility.Collapsed;

        /// <summary>
        /// The command runs AddComment, and CanAddComment decides when it is enabled; the Comment
        /// setter, UpdatePhotos and AddComment refresh that state.
        /// </summary>
        public PhotoViewerViewModel()
        {
            AddCommentCommand = new DelegateCommand((object message) =>
            {
                AddComment(message);
            }, (object message) =>
            {
                return CanAddComment(message);
            });
        }

        public static PhotoViewerViewModel Instance
        {
            get
            {
                // Delay creation of the view model until necessary
                if (_instance == null)
                    _instance = new PhotoViewerViewModel();

                return _instance;
            }
        }

        public string ApplicationName
        {
            get { return ApplicationResources.ApplicationName; }
        }

        /// <summary>
        /// The as-cast yields null if the shared manager's file system is of another type.
        /// </summary>
        public GlobalFileSystem FileSystem
        {
            get { return MainViewModel.Instance.GlobalManager.FileSystem as GlobalFileSystem; }
        }

        public string HomeLabel
        {
            get { return ApplicationResources.HomeLabel; }
        }

        public string BackLabel
        {
            get { return Obvovia.Phone.FileExplorer.Resources.GlobalResources.BackLabel; }
        }

        protected virtual IList<PhotoViewModel> Photos
        {
            get { return _photos; }
        }

        public virtual int PhotosCount
        {
            get { return _photosCount; }
        }

        public string AlbumPath { get; set; }

        public string PhotoPath { get; set; }

        public int CurrentIndex
        {
            get { return _currentIndex; }
            // There is no bounds check here; UpdatePhotos turns an out-of-range index into Empty
            // slots and Collapsed visibility.
            set
            {
                _currentIndex = value;
                UpdatePhotos();
            }
        }

        public PhotoViewModel FirstPhoto
        {
            get { return _firstPhoto; }
        }

        public PhotoViewModel SecondPhoto
        {
            get { return _secondPhoto; }
        }

        public PhotoViewModel ThirdPhoto
        {
            get { return _thirdPhoto; }
        }

        public PhotoViewModel CurrentPhoto
        {
            get { return _currentPhoto; }
        }

        public int FirstPhotoSign
        {
            get { return _firstPhotoSign; }
        }

        public int SecondPhotoSign
        {
            get { return _secondPhotoSign; }
        }

        public int ThirdPhotoSign
        {
            get { return _thirdPhotoSign; }
        }

        public Visibility FirstPhotoVisibility
        {
            get { return _firstPhotoVisibility; }
        }

        public Visibility SecondPhotoVisibility
        {
            get { return _secondPhotoVisibility; }
        }

        public Visibility ThirdPhotoVisibility
        {
            get { return _thirdPhotoVisibility; }
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                RaisePropertyChanged("Comment");
                // CanAddComment reads Comment, so the command must re-query its state after every
                // edit.
                AddCommentCommand.RaiseCanExecuteChanged();
            }
        }

        public Visibility CommentsVisibility
        {
            get { return _commentsVisibility; }
            set
            {
                _commentsVisibility = value;
                RaisePropertyChanged("CommentsVisibility");
            }
        }

        public Visibility CommentEditorVisibility
        {
            get { return _commentEditorVisibility; }
            set
            {
                _commentEditorVisibility = value;
                RaisePropertyChanged("CommentEditorVisibility");
            }
        }

        public bool AddingCommentEnabled
        {
            get
            {
                return !IsCommitingComment;
            }
        }

        public bool IsCommitingComment
        {
            get
            {
                return _isAddingComment;
            }
            set
            {
                _isAddingComment = value;
                RaisePropertyChanged("IsCommitingComment");
                // AddingCommentEnabled is derived from this flag, so both changes are announced
                // together.
                RaisePropertyChanged("AddingCommentEnabled");
            }
        }

        public event EventHandler CommentAdded;

        public DelegateCommand AddCommentCommand { get; private set; }

        /// <summary>
        /// AlbumPath must be set before the call. The listing arrives asynchronously; if it fails,
        /// nothing changes. The index is not reset, so whatever _currentIndex holds picks the photo
        /// shown.
        /// </summary>
        public void LoadAlbum()
        {
            FileSystem.GetFiles(AlbumPath, r =>
            {
                if (r.Error == null)
                {
                    CreatePhotosCollection(AlbumPath, r.Result);
                    UpdatePhotos();
                }
            });
        }

        /// <summary>
        /// Builds a one-item collection whose album id is the parent of PhotoPath. The index is
        /// written to the field rather than through CurrentIndex, so UpdatePhotos runs only once.
        /// </summary>
        public void LoadPhoto()
        {
            FileSystem.GetFile(PhotoPath, r =>
            {
                if (r.Error == null)
                {
                    CreatePhotosCollection(Obvovia.Phone.FileSystem.Path.GetParentPath(PhotoPath), new FileSystemItem[] { r.Result });
                    _currentIndex = 0;
                    UpdatePhotos();
                }
            });
        }

        protected void CreatePhotosCollection(string albumId, IList<FileSystemItem> photos)
        {
            // Each wrapped photo gets this view model's Context, which it needs for its own UI
            // work.
            _photos = new ConvertCollection<FileSystemItem, PhotoViewModel>(photos, item => new PhotoViewModel(albumId, item) { Context = this.Context });
            _photosCount = photos.Count;
        }

        protected void UpdatePhotos()
        {
            // For x ≥ 0, y=1 gives 3*floor((x+1)/3), y=2 gives 3*floor(x/3)+1 and y=3 gives
            // 3*floor((x+2)/3)-1. Among x-1, x and x+1, slot 1 therefore holds the index that is 0
            // mod 3, slot 2 the one that is 1 mod 3, and slot 3 the one that is 2 mod 3. Example:
            // x=4 gives 3, 4, 5 and x=5 gives 6, 4, 5, so moving from 4 to 5 replaces only slot 1.
            Func<int, int, int> calculPos = (x, y) => x + ((-y + 5) % 3) - ((x + ((-y + 5) % 3)) % 3) + ((y % 3) - 1);

            // The old slot contents are kept so that only the slots whose photo changed are
            // announced.
            var last = new PhotoViewModel[] { _firstPhoto, _secondPhoto, _thirdPhoto };
            var posPhotoM1 = calculPos(_currentIndex, 1);
            var posPhotoM2 = calculPos(_currentIndex, 2);
            var posPhotoM3 = calculPos(_currentIndex, 3);

            // Positions before the first photo (such as -1) or past the last become Empty, and
            // below they are Collapsed.
            _firstPhoto = posPhotoM1 >= 0 && posPhotoM1 < PhotosCount ? Photos[posPhotoM1] : PhotoViewModel.Empty;
            _secondPhoto = posPhotoM2 >= 0 && posPhotoM2 < PhotosCount ? Photos[posPhotoM2] : PhotoViewModel.Empty;
            _thirdPhoto = posPhotoM3 >= 0 && posPhotoM3 < PhotosCount ? Photos[posPhotoM3] : PhotoViewModel.Empty;
            _currentPhoto = _currentIndex >= 0 && _currentIndex < PhotosCount ? Photos[_currentIndex] : PhotoViewModel.Empty;

            // Worked case: at x=4, slot 1 (index 3) gets -1, slot 2 (index 4) gets 0 and slot 3
            // (index 5) gets +1. At x=0, the slots get 0, +1 and -1.
            Func<int, int, int> calculSens = (x, y) => (y + 3 - (x % 3)) % 3 - 1;

            _firstPhotoSign = calculSens(_currentIndex, 1);
            _secondPhotoSign = calculSens(_currentIndex, 2);
            _thirdPhotoSign = calculSens(_currentIndex, 3);

            _firstPhotoVisibility = posPhotoM1 >= 0 && posPhotoM1 < PhotosCount ? Visibility.Visible : Visibility.Collapsed;
            _secondPhotoVisibility = posPhotoM2 >= 0 && posPhotoM2 < PhotosCount ? Visibility.Visible : Visibility.Collapsed;
            _thirdPhotoVisibility = posPhotoM3 >= 0 && posPhotoM3 < PhotosCount ? Visibility.Visible : Visibility.Collapsed;

            // Photo and visibility notices are raised only for slots whose photo changed. Slots
            // that were left alone keep their bound views as they are, but each slot's place may
            // change, so the signs are always notified.
            if (!_firstPhoto.Equals(last[0]))
            {
                RaisePropertyChanged("FirstPhoto");
                RaisePropertyChanged("FirstPhotoVisibility");
            }
            if (!_secondPhoto.Equals(last[1]))
            {
                RaisePropertyChanged("SecondPhoto");
                RaisePropertyChanged("SecondPhotoVisibility");
            }
            if (!_thirdPhoto.Equals(last[2]))
            {
                RaisePropertyChanged("ThirdPhoto");
                RaisePropertyChanged("ThirdPhotoVisibility");
            }
            RaisePropertyChanged("FirstPhotoSign");
            RaisePropertyChanged("SecondPhotoSign");
            RaisePropertyChanged("ThirdPhotoSign");
            RaisePropertyChanged("CurrentPhoto");
 
            if (_firstPhoto != null)
            {
                var thumbUp = _firstPhoto.ThumbUp;
                var comments = _firstPhoto.Comments;
            }
            if (_secondPhoto != null)
            {
                var thumbUp = _secondPhoto.ThumbUp;
                var comments = _secondPhoto.Comments;
            }
            if (_thirdPhoto != null)
            {
                var thumbUp = _thirdPhoto.ThumbUp;
                var comments = _thirdPhoto.Comments;
            }

            // Moving to another photo discards any draft comment. The field is set directly, so
            // the change notice and the command refresh are raised by hand.
            _comment = "";
            RaisePropertyChanged("Comment");
            AddCommentCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Both checks defer to the photo on screen, so their answers follow CurrentIndex.
        /// </summary>
        public bool AddingCommentsEnabled()
        {
            return CurrentPhoto.AddingCommentsEnabled();
        }

        public bool ThumbingUpEnabled()
        {
            return CurrentPhoto.ThumbingUpEnabled();
        }

        private bool CanAddComment(object p)
        {
            // Requires non-blank text and no post already pending; clearing the text after success
            // or on a photo change disables the command.
            return !String.IsNullOrWhiteSpace(Comment) && CurrentPhoto != null && !IsCommitingComment;
        }

        private void AddComment(object p)
        {
            // The flag is set before the request, so CanAddComment is false while the post is
            // pending, and the command is told to re-query.
            IsCommitingComment = true;
            AddCommentCommand.RaiseCanExecuteChanged();

            CurrentPhoto.AddComment(Comment, r =>
            {
                // The flag is cleared whatever the outcome, before the dispatched UI work runs.
                IsCommitingComment = false;

                if (r.Error == null)
                {
                    Context.BeginInvoke(() =>
                    {
                        // Setting null goes through the setter, which refreshes the command; null
                        // counts as blank, so the command stays disabled until new text is typed.
                        Comment = null;
                        CommentEditorVisibility = Visibility.Collapsed;

                        if (CommentAdded != null)
                            CommentAdded(this, new EventArgs());
                    });
                }
                else
                {
                    Context.BeginInvoke(() =>
                    {
                        var appService = MainViewModel.Instance.GlobalManager.AppService;
                        appService.ShowErrorAsync(Context, Obvovia.Phone.FileExplorer.Resources.GlobalResources.AddCommentError, null, null);
                        // On failure the text is kept, and since IsCommitingComment is now false,
                        // refreshing the command re-enables it for a retry.
                        AddCommentCommand.RaiseCanExecuteChanged();
                    });
                }
            });
        }
    }
}
