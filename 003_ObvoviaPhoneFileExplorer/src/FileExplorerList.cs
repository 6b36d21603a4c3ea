/*
 * Shows the entries of the current directory of an IFileSystemManager as a tile list, with an
 * animated reload, selection kept in step with the manager, and action menus. Setting
 * GlobalManager subscribes the control to currency, file-system and selection events. Refresh does
 * nothing until OnApplyTemplate sets IsLoaded and a manager exists. Each reload plays an out
 * storyboard, loads directories and files asynchronously, swaps ItemsSource, then plays an in
 * storyboard. Tap and hold gestures ask the ActionManager for actions, which BeforeShowContextMenu
 * handlers can edit, and then run the default action or show the list as a context menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Windows;
using C1.Phone;
using Obvovia.Phone.FileSystem;
using System.Windows.Controls;
using System.Windows.Data;
using Obvovia.Phone.Common;
using Obvovia.Phone.Collections;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections;
using System.Windows.Media.Animation;
using Path = Obvovia.Phone.FileSystem.Path;

namespace Obvovia.Phone.FileExplorer
{
	public class FileExplorerList : C1TileListBox
	{
		/// <summary>
		/// Every change of the value goes to OnGlobalManagerChanged, which unsubscribes from the
		/// old manager before it subscribes to the new one.
		/// </summary>
		public static readonly DependencyProperty GlobalManagerProperty =
			DependencyProperty.Register("GlobalManager", typeof(IFileSystemManager), typeof(FileExplorerList),
				new PropertyMetadata(null, (d, a) =>
				    {
				    	var c = d as FileExplorerList;
				    	var globalManager = a.NewValue as IFileSystemManager;

				    	c.OnGlobalManagerChanged(globalManager);
				    }));

		public static readonly DependencyProperty DragModeProperty =
			DependencyProperty.Register("DragMode", typeof(DragMode), typeof(FileExplorerList), new PropertyMetadata(DragMode.MoveTopOfEachOther));

		/// <summary>
		/// UpdateStyles sets this from the VisualsManager for each directory it shows.
		/// </summary>
		public static readonly DependencyProperty BackgroundTemplateProperty =
			DependencyProperty.Register("BackgroundTemplate", typeof(DataTemplate), typeof(FileExplorerList), new PropertyMetadata(null));

		/// <summary>
		/// UpdateStyles sets this per directory from the VisualsManager's empty-directory message.
		/// </summary>
		public static readonly DependencyProperty EmptyFolderTextProperty =
			DependencyProperty.Register("EmptyFolderText", typeof(string), typeof(FileExplorerList), new PropertyMetadata(null));

		#region Private fields
		private IFileSystemManager _globalManager;
		private C1ContextMenu _contextMenu = new C1ContextMenu();
		/// <summary>
		/// The four storyboards come from template parts. The Enter pair plays when _enter is true
		/// and the Exit pair plays otherwise.
		/// </summary>
		private Storyboard _storyboardEnterOut;
		private Storyboard _storyboardEnterIn;
		private Storyboard _storyboardExitOut;
		private Storyboard _storyboardExitIn;
		/// <summary>
		/// Refresh makes this visible in place of the ScrollViewer when a directory loads with no
		/// items.
		/// </summary>
		private TextBlock _emptyFolderTextBlock;
		private bool _isAnimationCompleted = true;
		/// <summary>
		/// Holds the directory seen at the last currency change, so the next change can compare old
		/// and new to pick the animation direction.
		/// </summary>
		private string _currentDirectory;
		/// <summary>
		/// Starts true, so loads that run before any directory change use the Enter storyboards.
		/// </summary>
		private bool _enter = true;
		/// <summary>
		/// Each Refresh raises this by one and lowers it when it ends: when the directory changed
		/// under it, when the load fails, or after its in animation. While it is above zero,
		/// OnSelectionChanged ignores the clears and resets that the reload makes to the list
		/// selection.
		/// </summary>
		protected int _refreshingCount = 0;
		/// <summary>
		/// Set while OnSelectionChanged writes the list selection into SelectionManager.
		/// OnSelectionManagerChanged checks it before it reloads the selection.
		/// </summary>
		private bool _updatingSelectionManager = false;
		#endregion

		/// <summary>
		/// Taps on context menu items run their actions. The application bar of the current page is
		/// hidden while the menu is open and shown again when it closes.
		/// </summary>
		public FileExplorerList()
		{
			this.DefaultStyleKey = typeof(FileExplorerList);

			_contextMenu.ItemTap += OnContextMenuItemClick;
			_contextMenu.Opened += (s, e) =>
			{
				// If the root visual is a frame whose content is not a PhoneApplicationPage, page
				// is null and the bar is left alone.
				var frame = global::System.Windows.Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
				var page = frame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
				if (page != null)
					if (page.ApplicationBar != null)
						page.ApplicationBar.IsVisible = false;
			};
			_contextMenu.Closed += (s, e) =>
			{
				var frame = global::System.Windows.Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
				var page = frame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
				if (page != null)
					if (page.ApplicationBar != null)
						page.ApplicationBar.IsVisible = true;
			};
		}

		/// <summary>
		/// The template parts are fetched before base.OnApplyTemplate. IsLoaded is set next,
		/// because without it Refresh does nothing. The first load then runs on the dispatcher with
		/// no out animation, since nothing is shown yet, and with the in animation. It is skipped
		/// in the designer.
		/// </summary>
		public override void OnApplyTemplate()
		{
			_storyboardEnterIn = GetTemplateChild("EnterIn") as Storyboard;
			_storyboardEnterOut = GetTemplateChild("EnterOut") as Storyboard;
			_storyboardExitIn = GetTemplateChild("ExitIn") as Storyboard;
			_storyboardExitOut = GetTemplateChild("ExitOut") as Storyboard;
			_emptyFolderTextBlock = GetTemplateChild("EmptyFolderTextBlock") as TextBlock;

			base.OnApplyTemplate();

			InitializeListBox();

			// Fires a refresh
			IsLoaded = true;
			if (!IsInDesignMode(this))
				this.Dispatcher.BeginInvoke(() =>
				{
					Refresh(false, true);
				});
		}

		private void InitializeListBox()
		{
			// A hold on the list outside any item opens the menu with a null container, so the
			// action context holds only the current directory.
			this.Hold += (s, e) =>
			{
				ShowContextMenu(e, null);
				e.Handled = true;
			};
		}

		#region Properties
		/// <summary>
		/// Refresh checks this, so items load only after the template is applied.
		/// </summary>
		private bool IsLoaded { get; set; }

		public IFileSystemManager GlobalManager
		{
			get { return (IFileSystemManager)GetValue(GlobalManagerProperty); }
			set { SetValue(GlobalManagerProperty, value); }
		}

		/// <summary>
		/// This and the other manager-derived properties return null while no GlobalManager is set.
		/// </summary>
		public IFileSystemAsync FileSystem
		{
			get
			{
				if (_globalManager == null)
					return null;
				return _globalManager.FileSystem;
			}
		}

		public IFileSystemCurrency CurrencyManager
		{
			get
			{
				if (_globalManager == null)
					return null;
				return _globalManager.CurrencyManager;
			}
		}

		public IActionManager ActionManager
		{
			get
			{
				if (_globalManager == null)
					return null;
				return _globalManager.ActionManager;
			}
		}

		public IFileSystemSelectionManager SelectionManager
		{
			get
			{
				if (_globalManager == null)
					return null;
				return _globalManager.SelectionManager;
			}
		}

		public IVisualsManager VisualsManager
		{
			get
			{
				if (_globalManager == null)
					return null;
				return _globalManager.VisualsManager;
			}
		}

		private C1TileListBoxPanel Panel
		{
			get { return base.Panel as C1TileListBoxPanel; }
		}

		public DragMode DragMode
		{
			get { return (DragMode)GetValue(DragModeProperty); }
			set { SetValue(DragModeProperty, value); }
		}

		public DataTemplate BackgroundTemplate
		{
			get { return (DataTemplate)GetValue(BackgroundTemplateProperty); }
			set { SetValue(BackgroundTemplateProperty, value); }
		}

		public string EmptyFolderText
		{
			get { return (string)GetValue(EmptyFolderTextProperty); }
			set { SetValue(EmptyFolderTextProperty, value); }
		}
		#endregion

		#region Events
		public event EventHandler<BeforeShowContextMenuEventArgs> BeforeShowContextMenu;
		public event EventHandler ErrorFound;
		public event EventHandler ContextChanged;
		#endregion

		private void OnGlobalManagerChanged(IFileSystemManager globalManager)
		{
			if (_globalManager != null)
				DetachGlobalManager(_globalManager);

			_globalManager = globalManager;

			if (_globalManager != null)
				AttachGlobalManager(_globalManager);
		}

		/// <summary>
		/// The immediate Refresh does nothing if the template is not applied yet. In that case
		/// OnApplyTemplate starts the first load.
		/// </summary>
		private void AttachGlobalManager(IFileSystemManager globalManager)
		{
			CurrencyManager.CurrentDirectoryChanging += OnCurrentDirectoryChanging;
			CurrencyManager.CurrentDirectoryChanged += OnCurrentDirectoryChanged;
			FileSystem.DirectoryChanged += OnInvalidatedDirectory;

			SelectionManager.SelectionChanged += OnSelectionManagerChanged;

			Refresh(false, true);
		}

		/// <summary>
		/// The properties used here still read the old manager, because OnGlobalManagerChanged
		/// replaces _globalManager only after this returns.
		/// </summary>
		private void DetachGlobalManager(IFileSystemManager globalManager)
		{
			CurrencyManager.CurrentDirectoryChanged -= OnCurrentDirectoryChanged;
			CurrencyManager.CurrentDirectoryChanging -= OnCurrentDirectoryChanging;
			FileSystem.DirectoryChanged -= OnInvalidatedDirectory;

			SelectionManager.SelectionChanged -= OnSelectionManagerChanged;
		}

		#region Virtualization
		/// <summary>
		/// Items that are already ListViewItem are shown as they are. Every other item gets a new
		/// ListViewItem.
		/// </summary>
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return (item is ListViewItem);
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ListViewItem();
		}

		/// <summary>
		/// After the base preparation, the view model goes into the container's Tag and its
		/// IsEnabled is bound to the view model's IsEnabled.
		/// </summary>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			var lvi = element as ListViewItem;
			var itemViewModel = item as FileSystemItemViewModel;

			InitializeListViewItem(lvi, itemViewModel);
		}

		/// <summary>
		/// The Tag is cleared before the base call releases the container.
		/// </summary>
		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
			var lvi = element as ListViewItem;
			FinalizeListViewItem(lvi, item as FileSystemItemViewModel);
			base.ClearContainerForItemOverride(element, item);
		}
		#endregion

		#region Models
		/// <summary>
		/// The VisualsManager builds the view model for the item within the current directory. A
		/// null item gives null. FileViewCollection and UpdateSelection both use this.
		/// </summary>
		private FileSystemItemViewModel GetViewModel(Obvovia.Phone.FileSystem.FileSystemItem item)
		{
			if (item == null)
				return null;
			return GlobalManager.VisualsManager.GetViewModel(CurrencyManager.GetCurrentDirectory(), item);
		}

		private void OnCurrentDirectoryChanging(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The result of Path.IsSubDirectory for the previous and new directory chooses Enter or
		/// Exit storyboards for the reload that follows. On the first change the previous directory
		/// is null.
		/// </summary>
		private void OnCurrentDirectoryChanged(object sender, EventArgs e)
		{
			var previousDirectory = this._currentDirectory;
			this._currentDirectory = CurrencyManager.GetCurrentDirectory();
			this._enter = Path.IsSubDirectory(previousDirectory, _currentDirectory);

			Refresh(true, true);

			this.RaiseContextChanged();
		}

		private bool IsRefreshing
		{
			get
			{
				return this._refreshingCount > 0;
			}
		}

		/// <summary>
		/// Vuelve a cargar.
		/// </summary>
		private void Refresh(bool executeOutAnimation = true, bool executeInAnimation = true)
		{
			// Both gates return before the counter is raised, so a skipped refresh leaves
			// _refreshingCount unchanged.
			if (!IsLoaded)
				return;
			if (this.FileSystem == null)
				return;

			_refreshingCount++;

			var currentDir = CurrencyManager.GetCurrentDirectory();
			// The out storyboard plays only when this is the only refresh in flight. For example,
			// a second refresh started mid-animation sees a count of 2 and skips its out
			// animation.
			ExecuteOutAnimation(executeOutAnimation && _refreshingCount == 1, _enter, () =>
			{
				// OUT
				if (CurrencyManager.GetCurrentDirectory() != currentDir)
				{
					_refreshingCount--;
					return;
				}
				// The list is emptied, deselected and scrolled to the top while hidden by the out
				// animation. Because the counter is raised, OnSelectionChanged ignores the
				// ClearSelection.
				ItemsSource = null;
				ClearSelection();
				ScrollToVerticalOffset(0);
				UpdateStyles(); // AFTER OUT and BEFORE IN

				// The load completes through a callback, and the reply goes back onto the UI
				// thread before it touches the list.
				GetItemsAsync(FileSystem, currentDir,
					(r) =>
					{
						new UIDispatcher(this).BeginInvoke(() =>
						{
							if (CurrencyManager.GetCurrentDirectory() != currentDir)
							{
								_refreshingCount--;
								return;
							}

							// On a load error the list stays empty from the earlier clear, no in
							// animation runs, and ErrorFound is raised.
							if (r.Error != null)
							{
								_refreshingCount--;
								OnErrorFound(r.Error);
								return;
							}

							// Items are wrapped as view models through GetViewModel in a
							// collection bound to the UI dispatcher.
							var itemViewModels = new UIThreadCollection<FileSystemItemViewModel>(new UIDispatcher(this),
								new FileViewCollection(r.Result, GetViewModel));

							ItemsSource = itemViewModels;
							// The selection is applied after ItemsSource is set, so the selected
							// view models belong to the new list.
							UpdateSelection();

							// An empty directory hides the scroll viewer and shows the
							// empty-folder text. Any item reverses this.
							ScrollViewer.Visibility = itemViewModels.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
							_emptyFolderTextBlock.Visibility = itemViewModels.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

							ExecuteInAnimation(executeInAnimation, _enter, () =>
							{
								// The counter drops only after the in animation, so selection
								// changes during the animation are also ignored.
								_refreshingCount--;
							});
						});
					});
			});
		}

		/// <summary>
		/// The selection group whose BaseDirectory is the current directory is mapped to view
		/// models and becomes the list selection. With no such group, the list selection is
		/// cleared.
		/// </summary>
		private void UpdateSelection()
		{
			var currentDirId = CurrencyManager.GetCurrentDirectory();
			var group = SelectionManager.Selection.Groups.FirstOrDefault(g => g.BaseDirectory == currentDirId);
			if (group != null)
			{
				this.SelectedItems = group.Items.Select(i => GetViewModel(i)).ToList();
			}
			else
				ClearSelection();
		}

		/// <summary>
		/// Directories and files are requested separately. pendings starts at 2, and whichever
		/// reply brings it to 0 loads the combined collection. Directory results are inserted at
		/// index 0 and file results at index 1. If either request failed, the caller gets the first
		/// recorded error. For example, a failed directory request and a successful file request
		/// end with the directory error.
		/// </summary>
		private static void GetItemsAsync(IFileSystemAsync fileSystem, string dirId, Action<AsyncResponse<ConcatCollection<Obvovia.Phone.FileSystem.FileSystemItem>>> completed)
		{
			if (fileSystem != null)
			{
				var pendings = 2;
				var errors = new List<Exception>();
				var items = new ConcatCollection<Obvovia.Phone.FileSystem.FileSystemItem>(false);

				Action<AsyncResponse> afterDirAndFilesAreGot = r =>
					{
						items.LoadAsync(r2 =>
							{
								if (errors.Count == 0)
									completed(new AsyncResponse<ConcatCollection<Obvovia.Phone.FileSystem.FileSystemItem>>(items));
								else
									completed(new AsyncResponse<ConcatCollection<Obvovia.Phone.FileSystem.FileSystemItem>>(errors.First()));
							});
					};

				fileSystem.GetDirectories(dirId, r =>
					{
						pendings--;
						if (r.Error == null)
							items.InsertList(0, r.Result);
						else
							errors.Add(r.Error);

						if (pendings == 0)
							afterDirAndFilesAreGot(new AsyncResponse(true));
					});
				fileSystem.GetFiles(dirId, r =>
					{
						pendings--;
						if (r.Error == null)
							items.InsertList(1, r.Result);
						else
							errors.Add(r.Error);

						if (pendings == 0)
							afterDirAndFilesAreGot(new AsyncResponse(true));
					});
			}
			else
				completed(new AsyncResponse<ConcatCollection<Obvovia.Phone.FileSystem.FileSystemItem>>(false));
		}

		/// <summary>
		/// This runs between the out and in animations, so the template selector, background and
		/// empty text change while the list is hidden.
		/// </summary>
		private void UpdateStyles()
		{
			var currentDir = CurrencyManager.GetCurrentDirectory();
			this.ItemTemplateSelector = this.VisualsManager.GetTemplateSelector(currentDir);
			this.BackgroundTemplate = this.VisualsManager.GetBackgroundTemplate(currentDir);
			this.EmptyFolderText = this.VisualsManager.GetEmptyDirectoryMessage(currentDir);
		}

		private void InitializeListViewItem(ListViewItem lvi, FileSystemItemViewModel itemViewModel)
		{
			// Containers for null view models, or for view models without Data, keep no Tag and no
			// binding.
			if (itemViewModel != null && itemViewModel.Data != null)
			{
				lvi.Tag = itemViewModel;

				// Set data bindings
				lvi.SetBinding(IsEnabledProperty, new Binding()
				{
					Path = new PropertyPath("IsEnabled"),
					Source = itemViewModel
				});
			}
		}

		private void FinalizeListViewItem(ListViewItem lvi, FileSystemItemViewModel itemViewModel)
		{
			if (itemViewModel != null)
			{
				lvi.Tag = null;
			}
		}

		private void OnInvalidatedDirectory(object sender, DirectoryChangedEventArgs e)
		{
			// Only content changes (as Refresh raises) of the directory being shown reload it; changes
			// elsewhere are ignored.
			if (e.Action != DirectoryChangedAction.ContentChanged)
				return;
			if (e.FullPath != CurrencyManager.GetCurrentDirectory())
				return;

			// The reload runs on the UI thread with no animations, since the directory being shown
			// did not change.
			new UIDispatcher(this).BeginInvoke(() =>
			{
				Refresh(false, false);
			});
		}

		private void OnSelectionManagerChanged(object sender, EventArgs e)
		{
			// Selection events are handled on the UI thread.
			new UIDispatcher(this).BeginInvoke(() =>
			{
				// Si se está actualizando la selección, no hay nada que hacer porque todos los cambios
				// han sido provocados por el cambio en el viewmanager
				if (_updatingSelectionManager)
					return;

				UpdateSelection();
			});
		}
		#endregion

		/// <summary>
		/// The list selection is compared with the manager's group for the current directory, and
		/// the manager is updated to match. For example, a group {A, B} with list selection {B, C}
		/// removes A and adds C.
		/// </summary>
		protected override void OnSelectionChanged(object sender, EventArgs e)
		{
			base.OnSelectionChanged(sender, e);

			if (IsRefreshing)				// Si se está refrescando, no se tienen en cuenta los cambios en el selection
				return;

			// selection is a deferred query, so each Contains and loop below evaluates it again
			// from SelectedItems.
			var selection = SelectedItems.Cast<FileSystemItemViewModel>()				// LA selección enla ListBox
				.Where(i => i != null)
				.Select(i => i.Data);

			var currentDirectoryId = CurrencyManager.GetCurrentDirectory();

			var group = SelectionManager.Selection.Groups.FirstOrDefault(g => g.BaseDirectory == currentDirectoryId);

			this._updatingSelectionManager = true;

			// Selección en Selection
			if (group != null)
				foreach (var fileItem in group.Items)
					if (!selection.Contains(fileItem))
						// No está como seleccionado en el selectedlist, así que se actualiza el
						// API para quitarlo como seleccionado
						SelectionManager.RemoveItem(currentDirectoryId, fileItem);

			// With no group yet, every selected item is added.
			foreach (var selectedItem in selection)
				if (group == null || !group.Items.Contains(selectedItem))
					// No está como seleccionado en el selectedlist, así que se actualiza el
					// API para ponerlo como seleccionado
					SelectionManager.AddItem(currentDirectoryId, selectedItem);

			this._updatingSelectionManager = false;

			RaiseContextChanged();
		}

		/// <summary>
		/// Raised after a directory change and after each list selection change that is pushed to
		/// the manager.
		/// </summary>
		private void RaiseContextChanged()
		{
			if (this.ContextChanged != null)
				this.ContextChanged(this, new EventArgs());
		}

		#region Animations
		/// <summary>
		/// With no animation, completed runs at once, on the caller's thread. Otherwise the
		/// storyboard starts later through the dispatcher, and completed runs when it finishes.
		/// </summary>
		private void ExecuteOutAnimation(bool executeOutAnimation, bool enteringInfolder, Action completed)
		{
			if (!executeOutAnimation)
			{
				completed();
			}
			else
			{
				base.Dispatcher.BeginInvoke(() =>
				{
					var storyboard = enteringInfolder ? _storyboardEnterOut : _storyboardExitOut;

					ExecuteStoryboard(storyboard, () =>
					{
						completed();							// Estamos en la misma hebra, no hace falta el BeginInvoke
					});
				});
			}
		}

		private void ExecuteInAnimation(bool executeInAnimation, bool enteringInfolder, Action completed)
		{
			if (!executeInAnimation)
			{
				completed();
			}
			else
			{
				// Layout is updated first, so the new items are measured before the in storyboard
				// plays.
				base.UpdateLayout();
				base.Dispatcher.BeginInvoke(() =>
				{
					var storyboard = enteringInfolder ? _storyboardEnterIn : _storyboardExitIn;
					ExecuteStoryboard(storyboard, () =>
					{
						completed();							// Estamos en la misma hebra, no hace falta el BeginInvoke
					});
				});
			}
		}
		#endregion

		/// <summary>
		/// Holding an item opens the menu for that container. Marking the gesture handled keeps it
		/// from being processed further.
		/// </summary>
		protected override void OnItemHold(object sender, GestureEventArgs e)
		{
			var lvi = sender as ListViewItem;

			ShowContextMenu(e, lvi);

			e.Handled = true;
		}

		#region Tap
		/// <summary>
		/// The tapped item alone forms the action context, sorted into Files or Directories by
		/// IsDirectory. Only the first action flagged IsDefault runs, and its result is ignored.
		/// Without such an action the tap does nothing.
		/// </summary>
		protected override void OnItemTap(object sender, GestureEventArgs e)
		{
			var lvi = sender as ListViewItem;
			e.Handled = true;

			var itemViewModel = base.ItemContainerGenerator.ItemFromContainer(lvi) as FileSystemItemViewModel;
			if (itemViewModel != null)
			{
				var baseDir = CurrencyManager.GetCurrentDirectory();
				List<Obvovia.Phone.FileSystem.FileSystemItem> items = new List<FileSystemItem>() { itemViewModel.Data };
				FileSystemActionContext context = new FileSystemActionContext()
				{
					Groups = new List<FileSystemActionContextGroup>()
					{
						new FileSystemActionContextGroup()
						{
							BaseDirectory = baseDir,
							Files = items.Where(item => item != null && item.IsDirectory == false).ToList(),
							Directories = items.Where(item => item != null && item.IsDirectory == true).ToList()
						}
					}
				};

				var action = (GetActualFileActions(context, baseDir))
					.FirstOrDefault(act => act.IsDefault);
				if (action != null)
				{

					action.ExecuteAction(new UIDispatcher(this),
						this.GlobalManager.AppService,
						r => { });
				}
			}
		}

		#endregion

		private void OnBeforeShowContextMenu(BeforeShowContextMenuEventArgs e)
		{
			if (BeforeShowContextMenu != null)
				BeforeShowContextMenu(this, e);
		}

		#region Context menu

		/// <summary>
		/// Actions are ordered by Category so that PopulateActionList can put separators between
		/// categories. The menu opens at the gesture position, relative to the held item or to the
		/// list.
		/// </summary>
		private void ShowContextMenu(GestureEventArgs a, ListViewItem lvi)
		{
			_contextMenu.Tag = lvi;
			_contextMenu.Items.Clear();

			var context = GetActionContext(lvi);
			var actionsInList = GetActualFileActions(context, CurrencyManager.GetCurrentDirectory()).OrderBy(act => act.Category);

			PopulateActionList(_contextMenu.Items, actionsInList);

			if (lvi == null)
				_contextMenu.Show(this, a.GetPosition(this));
			else
				_contextMenu.Show(lvi, a.GetPosition(lvi));
		}
		/// <summary>
		/// A separator is added each time the category differs from the previous action's category,
		/// never before the first action. For example, categories A, A, B give A, A, separator, B.
		/// FileSystemActionList entries get a submenu filled by the same method, and the default
		/// action is shown in bold.
		/// </summary>
		internal static void PopulateActionList(ItemCollection itemCollection, IEnumerable<FileSystemAction> actions)
		{
			itemCollection.Clear();

			FileSystemActionCategory actionCategory = null;
			foreach (var action in actions)
			{
				if (action.Category != actionCategory && actionCategory != null)
					itemCollection.Add(new C1Separator());

				var menuItem = new C1MenuItem()
				{
					Header = action.DisplayName,
					Tag = action,
					IsEnabled = action.IsEnabled,
					FontWeight = action.IsDefault ? FontWeights.Bold : FontWeights.Normal
				};
				itemCollection.Add(menuItem);
				if (action is FileSystemActionList)
					PopulateActionList(menuItem.Items, (action as FileSystemActionList).Actions);

				actionCategory = action.Category;
			}
		}

		/// <summary>
		/// The action stored in the Tag by PopulateActionList runs with this control's dispatcher
		/// and the manager's AppService. Its result is ignored.
		/// </summary>
		private void OnContextMenuItemClick(object sender, GestureEventArgs e)
		{
			var menuItem = sender as C1MenuItem;
			var action = menuItem.Tag as FileSystemAction;

			if (action != null)
			{
				action.ExecuteAction(
					new UIDispatcher(this),
					this.GlobalManager.AppService,
					r => { });
			}
		}
		#endregion

		/// <summary>
		/// The result is one group for the current directory. With no container, or an item without
		/// Data, the group gets the items of selectedItems. Otherwise it holds just that item.
		/// </summary>
		private FileSystemActionContext GetActionContext(ListViewItem lvi = null)
		{
			var item = (lvi == null) ? null : base.ItemContainerGenerator.ItemFromContainer(lvi) as FileSystemItemViewModel;
			var data = (item == null) ? null : item.Data;

			List<FileSystemItem> allItems;
			var selectedItems = new List<FileSystemItem>();
			if (data == null || selectedItems.Any(selectedItem => selectedItem.Id == data.Id))
				allItems = selectedItems;
			else
				allItems = new List<FileSystemItem>() { data };

			return new FileSystemActionContext()
			{
				Groups = new List<FileSystemActionContextGroup>()
				    {
				        new FileSystemActionContextGroup()
				        {
				            BaseDirectory = CurrencyManager.GetCurrentDirectory(),
				            Directories = allItems.Where(i => i.IsDirectory).ToList(),
				            Files = allItems.Where(i => !i.IsDirectory).ToList()
				        }
				    }
			};
		}

		/// <summary>
		/// Lista de acciones posibles según el contexto con los añadidos de BeforeShowContextMenu.
		/// </summary>
		private List<FileSystemAction> GetActualFileActions(FileSystemActionContext context, string targetDirectoryId)
		{
			var actions = ActionManager.GetActions(context, targetDirectoryId).ToList();

			var e = new BeforeShowContextMenuEventArgs(context, actions);
			OnBeforeShowContextMenu(e);

			return e.Actions;
		}

		/// <summary>
		/// Raised when a directory load fails, with empty event args.
		/// </summary>
		private void OnErrorFound(Exception exception)
		{
			if (ErrorFound != null)
				ErrorFound(this, new EventArgs());
		}

		/// <summary>
		/// The handler detaches itself before it calls completed, so the next run of the same
		/// storyboard does not call an earlier callback.
		/// </summary>
		private static void ExecuteStoryboard(Storyboard storyboard, Action completed)
		{
			EventHandler storyboardCompleted = null;
			storyboardCompleted = (s, e) =>
				{
					storyboard.Completed -= storyboardCompleted;
					completed();
				};
			storyboard.Completed += storyboardCompleted;
			storyboard.Begin();
		}

		/// <summary>
		/// OnApplyTemplate uses this to skip loading items on the design surface.
		/// </summary>
		internal static bool IsInDesignMode(DependencyObject obj)
		{
			return DesignerProperties.GetIsInDesignMode(obj);
		}
	}
}
