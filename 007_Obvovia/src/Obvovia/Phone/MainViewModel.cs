/*
 * Shared main-screen view model. Setting App builds the GlobalFileSystemManager and wires its
 * events: a directory change refreshes the back command's enabled state, and a selection change
 * recomputes the count and the three most recent basket items, then raises change notifications.
 * SelectedItems turns each group's selected files into BasketItem objects through the visuals
 * manager. The back command steps through directory history, or moves to the empty directory id
 * once history is used up. App must be set before GlobalManager is read, since the manager is
 * created only there.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.UI.Resources;


namespace Obvovia.Phone
{
    public class MainViewModel : BaseViewModel
    {
        static private MainViewModel _instance;
        private GlobalFileSystemManager _globalManager;
        private ResourceDictionary _resources;
        private IAppService _app;
        private DelegateCommand _goBack;
        private int _selectedCount = 0;
        private BasketItem _lastSelectedItem, _lastTwoSelectedItem, _lastThreeSelectedItem;

        public MainViewModel()
        {
            _goBack = new DelegateCommand(GoBack, CanGoBack);
        }

        /// <summary>
        /// Created on the first get and reused afterwards; the public constructor can still make
        /// separate instances.
        /// </summary>
        public static MainViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MainViewModel();
                }
                return _instance;
            }
        }

        public GlobalFileSystemManager GlobalManager
        {
            get
            {
                return _globalManager;
            }
        }

        public IAppService App
        {
            get
            {
                return _app;
            }
            set
            {
                _app = value;
                // Each assignment builds a new manager and subscribes to its directory and
                // selection events.
                _globalManager = new GlobalFileSystemManager(_app);
                _globalManager.CurrencyManager.HistoryStackSize = 3;
                _globalManager.CurrencyManager.CurrentDirectoryChanged += OnDirectoryChanged;
                _globalManager.SelectionManager.SelectionChanged += (s, e) =>
                {
                    // Reversing puts the last item in group order first. For a selection A, B, C,
                    // D the reversed list is D, C, B, A, so the count is 4, LastSelectedItem is D,
                    // LastTwoSelectedItem is C and LastThreeSelectedItem is B. With one item, the
                    // other two become null.
                    var items = SelectedItems.Reverse().ToList();
                    // The count is cached here, and SelectedCount reads this field instead of
                    // enumerating the selection.
                    _selectedCount = items.Count;
                    _lastSelectedItem = items.Count > 0 ? items[0] : null;
                    _lastTwoSelectedItem = items.Count > 1 ? items[1] : null;
                    _lastThreeSelectedItem = items.Count > 2 ? items[2] : null;
                    RaisePropertyChanged("SelectedItems");
                    RaisePropertyChanged("SelectedCount");
                    RaisePropertyChanged("SelectedMessage");
                    RaisePropertyChanged("LastSelectedItem");
                    RaisePropertyChanged("LastTwoSelectedItem");
                    RaisePropertyChanged("LastThreeSelectedItem");
                };
                RaisePropertyChanged("FileSystem");
                RaisePropertyChanged("ActionManager");
            }
        }

        public System.Windows.ResourceDictionary Resources
        {
            get
            {
                if (_resources == null)
                {
                    // Reads the application-wide resources on first access and keeps the
                    // reference.
                    _resources = Application.Current.Resources;
                }
                return _resources;
            }
        }

        public string ApplicationName
        {
            get
            {
                return ApplicationResources.ApplicationName;
            }
        }

        public string HomeLabel
        {
            get
            {
                return ApplicationResources.HomeLabel;
            }
        }



        public ICommand GoBackCommand
        {
            get
            {
                return _goBack;
            }
        }

        private void OnDirectoryChanged(object sender, EventArgs e)
        {
            _goBack.RaiseCanExecuteChanged();
        }

        private bool CanGoBack(object obj)
        {
            // Back is enabled while history has entries or the current directory is not blank;
            // with no history at the empty directory id it is disabled.
            return GlobalManager.CurrencyManager.GetBackwardPaths().Length > 0 || !String.IsNullOrWhiteSpace(GlobalManager.CurrencyManager.GetCurrentDirectory());
        }

        private void GoBack(object obj)
        {
            // History is used first; only when it is empty does the command switch to the empty
            // directory id, passing a callback that does nothing.
            if (GlobalManager.CurrencyManager.GetBackwardPaths().Length > 0)
            {
                GlobalManager.CurrencyManager.Back(1);
            }
            else
            {
                GlobalManager.CurrencyManager.SetCurrentDirectory("", false, r=>{});
            }
        }

        public IEnumerable<BasketItem> SelectedItems
        {
            get
            {
                // This is a lazy iterator, so each enumeration walks the current selection again
                // and creates new BasketItem objects.
                var selection = GlobalManager.SelectionManager.Selection;
                var visuals = GlobalManager.VisualsManager;
                foreach (var group in selection.Groups)
                {
                    foreach (var file in group.Items)
                    {
                        var vm = visuals.GetViewModel(group.BaseDirectory, file);
                        var template = visuals.GetSmallItemTemplate(group.BaseDirectory, file);
                        yield return new BasketItem()
                        {
                            DirectoryId = group.BaseDirectory,
                            ItemViewModel = vm,
                            ItemTemplate = template
                        };
                    }
                }
            }
        }

        public int SelectedCount
        {
            get
            {
                return _selectedCount;
            }
        }

        public string SelectedMessage
        {
            get
            {
                // A count of zero gives an empty string, one uses the singular message format and
                // any larger count uses the plural one, with the count substituted.
                if (SelectedCount > 0)
                {
                    if (SelectedCount == 1)
                    {
                        return String.Format(ApplicationResources.SelectedItemMessage, SelectedCount);
                    }
                    return String.Format(ApplicationResources.SelectedItemsMessage, SelectedCount);
                }
                return "";
            }
        }

        public BasketItem LastSelectedItem
        {
            get
            {
                return _lastSelectedItem;
            }
        }

        public BasketItem LastTwoSelectedItem
        {
            get
            {
                return _lastTwoSelectedItem;
            }
        }

        public BasketItem LastThreeSelectedItem
        {
            get
            {
                return _lastThreeSelectedItem;
            }
        }

    }
}
