using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone
{
    public class FakeMainViewModel
    {
        private int _selectedCount;
        private BasketItem _lastSelectedItem;
        private BasketItem _lastTwoSelectedItem;
        private BasketItem _lastThreeSelectedItem;

        public FakeMainViewModel()
        {
            // SelectedItems builds a new list on each call. Reversing it puts the last item first.
            // With items A, B and C it gives C, B, A, so LastSelectedItem is C,
            // LastTwoSelectedItem is B and LastThreeSelectedItem is A. The count checks leave a
            // slot null when there are fewer than three items.
            List<BasketItem> selectedItems = SelectedItems.Reverse().ToList();
            _selectedCount = selectedItems.Count;
            _lastSelectedItem = selectedItems.Count > 0 ? selectedItems[0] : null;
            _lastTwoSelectedItem = selectedItems.Count > 1 ? selectedItems[1] : null;
            _lastThreeSelectedItem = selectedItems.Count > 2 ? selectedItems[2] : null;
        }
        
        public IFileSystemManager GlobalManager
        {
            get { return new FakeFileSystemManager(); }
        }

        public IAppService AppService
        {
            // Always null, so anything reading AppService from this model gets no service.
            get { return null; }
        }

        public string HomeLabel
        {
            get { return UI.Resources.ApplicationResources.HomeLabel; }
        }

        public IEnumerable<BasketItem> SelectedItems
        {
            get 
            {
                // All three items share Id "1" and the name "First.jpg" and differ only in
                // thumbnail. Each get returns new instances, so reads never compare equal by
                // reference.
                return new List<BasketItem>()
                       { 
                            new BasketItem { ItemViewModel = new FileSystemItemViewModel { Data = new FakeFile { Id = "1", Name = "First.jpg", Thumbnail = "http://gallery.example/photos/sample-1.jpg" } }, ItemTemplate = VisualsManager.SmallPhotoTemplate},
                            new BasketItem { ItemViewModel = new FileSystemItemViewModel { Data = new FakeFile { Id = "1", Name = "First.jpg", Thumbnail = "http://gallery.example/photos/sample-2.jpg" } }, ItemTemplate = VisualsManager.SmallPhotoTemplate},
                            new BasketItem { ItemViewModel = new FileSystemItemViewModel { Data = new FakeFile { Id = "1", Name = "First.jpg", Thumbnail = "http://gallery.example/photos/sample-4.jpg" } }, ItemTemplate = VisualsManager.SmallPhotoTemplate}
                       }; 
            }
        }

        public string SelectedMessage 
        {
            // A fixed string that is not computed from SelectedItems.
            get { return "5 seleccionados"; }
        }

        public BasketItem LastSelectedItem 
        {
            get { return _lastSelectedItem; }
        }

        public BasketItem LastTwoSelectedItem
        {
            get { return _lastTwoSelectedItem; }
        }

        public BasketItem LastThreeSelectedItem
        {
            get { return _lastThreeSelectedItem; }
        }

    }

    public class FakeFileSystemManager : FileSystemManager
    {
        public FakeFileSystemManager() : base(null)
        {
        }

        public override IActionManager ActionManager
        {
            // All five dependencies are passed as null, so the action manager has nothing behind
            // it.
            get { return new FakeActionManager(null, null, null, null, null); }
        }

        public override IFileSystemAsync FileSystem
        {
            get { return new FakeFileSystem(); }
        }

        public override IFileSystemCurrency CurrencyManager
        {
            // this.FileSystem creates a new FakeFileSystem here, separate from any instance an
            // earlier FileSystem read returned.
            get { return new FakeCurrencyManager(this.FileSystem); }
        }

        public override IVisualsManager VisualsManager
        {
            get { return new FakeVisualsManager(); }
        }
    }

    public class FakeActionManager : FileSystemActionManager
    {
        public FakeActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        {
        }
    }

    public class FakeFileSystem : FileSystemAsync
    {
        public FakeFileSystem()
        {
            // The transaction manager is assigned up front, before any query runs.
            TransactionManager = new TransactionManager();
        }

        /// <summary>
        /// Ignores path and returns the same four directories, invoking the callback before this
        /// method returns.
        /// </summary>
        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            List<FileSystemItem> items = new List<FileSystemItem>()
            {
                new FakeDirectory { Id = "1", Name = "My public files", Permissions="Public", Count=15 },
                new FakeDirectory { Id = "2", Name = "My documents", Permissions="Private", Count=60 },
                new FakeDirectory { Id = "3", Name = "Pictures", Permissions="Shared", Count=44 },
                new FakeDirectory { Id = "4", Name = "Videos", Permissions="", Count=2 }
            };

            completed(new AsyncResult<IList<FileSystemItem>>(items));
        }

        /// <summary>
        /// Ignores path. Only the four .jpg files carry a Thumbnail, and the other four leave it
        /// unset.
        /// </summary>
        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            List<FileSystemItem> items = new List<FileSystemItem>()
            {
                new FakeFile { Id = "1", Name = "First.jpg", Thumbnail="http://gallery.example/photos/sample-1.jpg" },
                new FakeFile { Id = "2", Name = "Second.jpg", Thumbnail = "http://gallery.example/photos/sample-2.jpg" },
                new FakeFile { Id = "3", Name = "Third.jpg", Thumbnail = "http://gallery.example/photos/sample-3.jpg" },
                new FakeFile { Id = "4", Name = "Forth.jpg", Thumbnail = "http://gallery.example/photos/sample-4.jpg" },
                new FakeFile { Id = "5", Name = "Fifth.pdf" },
                new FakeFile { Id = "6", Name = "Sixth.ppt" },
                new FakeFile { Id = "7", Name = "Seventh.doc" },
                new FakeFile { Id = "8", Name = "Eighth.xls" }
            };

            completed(new AsyncResult<IList<FileSystemItem>>(items));
        }
    }

    public class FakeCurrencyManager : FileSystemCurrency
    {
        public FakeCurrencyManager(IFileSystemAsync fileSystem)
            : base(fileSystem)
        {
        }

        /// <summary>
        /// The same path is returned whatever has been browsed.
        /// </summary>
        public override string GetCurrentDirectory()
        {
            return "Dropbox/Summer 86";
        }
    }

    /// <summary>
    /// Overrides only the background template. Every other template comes from VisualsManager.
    /// </summary>
    public class FakeVisualsManager : VisualsManager
    {
        public override DataTemplate GetBackgroundTemplate(string path)
        {
            // Every path gets the ObvoviaIcon resource as its background.
            return Application.Current.Resources["ObvoviaIcon"] as DataTemplate;
        }
    }

    public class FakeDirectory : Obvovia.Phone.FileSystem.FileSystemItem
    {
        /// <summary>
        /// Passes true to the base constructor, where FakeFile passes false.
        /// </summary>
        public FakeDirectory()
            : base(true)
        {
        }

        public int Count { get; set; }
    }

    public class FakeFile : Obvovia.Phone.FileSystem.FileSystemItem
    {
        public FakeFile()
            : base(false)
        {
        }
    }
}
