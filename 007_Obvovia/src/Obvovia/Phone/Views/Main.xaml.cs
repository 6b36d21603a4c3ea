/*
 * The main page binds to the shared MainViewModel. It builds its application bar from the
 * file-system actions available for the current directory and rebuilds the bar whenever that
 * directory changes. While the page is loaded, it listens to the directory and selection managers,
 * and it stops listening on unload. The back key first walks the directory history, then returns
 * to the root. A basket slides in and out as the selection becomes non-empty or empty. Tapping the
 * basket offers the selection's actions in a context menu, and the selection is cleared after an
 * action succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Obvovia.Phone.Common;
using System.Linq;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Obvovia.Phone.FileExplorer;
using C1.Phone;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI;
using Obvovia.Phone.UI.Resources;
using System.Collections.Generic;
using AdDuplex;

namespace Obvovia.Phone.Views
{
    public partial class Main : PhoneApplicationPage
    {
        public Main()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;

            // The bar starts empty and hidden; UpdateApplicationBar fills it and shows it.
            ApplicationBar.Buttons.Clear();
            ApplicationBar.MenuItems.Clear();
            ApplicationBar.IsVisible = false;

            // ADS
            adDuplexAd.SetBinding(VisibilityProperty, new Binding("IsTrial") { Source = Application.Current, Converter = new VisibilityConverter() });

            // The shared managers are subscribed to in OnLoaded and released in OnUnloaded, so
            // they keep no handler of this page after it leaves. Returning to the page subscribes
            // again and rebuilds the bar.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.GlobalManager.CurrencyManager.CurrentDirectoryChanged += OnCurrentDirectoryChanged;
            MainViewModel.Instance.GlobalManager.SelectionManager.SelectionChanged += OnSelectionChanged;

            UpdateApplicationBar();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.GlobalManager.CurrencyManager.CurrentDirectoryChanged -= OnCurrentDirectoryChanged;
            MainViewModel.Instance.GlobalManager.SelectionManager.SelectionChanged -= OnSelectionChanged;
        }

        private void OnCurrentDirectoryChanged(object sender, EventArgs e)
        {
            UpdateApplicationBar();
        }

        private void UpdateApplicationBar()
        {
            var actionManager = MainViewModel.Instance.GlobalManager.ActionManager;
            var currencyManager = MainViewModel.Instance.GlobalManager.CurrencyManager;
            var appService = MainViewModel.Instance.GlobalManager.AppService;

            // Actions are requested for a context with one group whose base directory is the
            // current directory.
            var actions = actionManager.GetActions(new FileSystemActionContext()
            {
                Groups = new List<FileSystemActionContextGroup>()
                {
                    new FileSystemActionContextGroup() { BaseDirectory = currencyManager.GetCurrentDirectory() }
                }
            }, currencyManager.GetCurrentDirectory())
                .ToList();

            ApplicationBar.Buttons.Clear();
            // Up to four actions with an icon become buttons. Every other action, including icon
            // actions past the fourth, goes to the menu, keeping the order in which they were
            // returned.
            var buttons = actions.Where(a => a.ApplicationBarIcon != null).Take(4).ToArray();
            var menus = actions.Except(buttons).ToArray();
            foreach (var action in buttons)
            {
                var button = new ApplicationBarIconButton()
                {
                    Text = action.DisplayName,
                    IsEnabled = action.IsEnabled,
                    IconUri = action.ApplicationBarIcon
                };
                // The handler finds its action by the button's position in the bar. That position
                // matches the buttons array because the bar was cleared and the buttons were added
                // in the array's order. The empty callback means the result is ignored.
                button.Click += (s, e) =>
                {
                    var _button = s as ApplicationBarIconButton;
                    buttons[ApplicationBar.Buttons.IndexOf(_button)].ExecuteAction(new UIDispatcher(this), appService, r =>
                    {
                    });
                };
                ApplicationBar.Buttons.Add(button);
            }
            // The search button is always added after the action buttons.
            var searchButton = new ApplicationBarIconButton()
            {
                Text = Obvovia.Phone.FileExplorer.Resources.GlobalResources.SearchLabel,
                IconUri = new Uri("/icons/appbar.feature.search.rest.png", UriKind.RelativeOrAbsolute)
            };
            searchButton.Click += (s, e) =>
            {
                (Application.Current as App).GoToSearch(new UIDispatcher(this));
            };
            ApplicationBar.Buttons.Add(searchButton);

            ApplicationBar.MenuItems.Clear();
            foreach (var action in menus)
            {
                var menuItem = new ApplicationBarMenuItem()
                {
                    Text = action.DisplayName,
                    IsEnabled = action.IsEnabled
                };
                menuItem.Click += (s, e) =>
                {
                    var _menuItem = s as ApplicationBarMenuItem;
                    // Same position lookup: MenuItems was cleared just before and filled in the
                    // order of menus. The feedback item, added after them, has its own handler.
                    menus[ApplicationBar.MenuItems.IndexOf(_menuItem)].ExecuteAction(new UIDispatcher(this), appService, r =>
                    {
                    });
                };
                ApplicationBar.MenuItems.Add(menuItem);
            }

            // Feedback & Rate
            {
                var menuItem = new ApplicationBarMenuItem(ApplicationResources.FeedbackAndRateLabel);
                menuItem.Click += (s, e) =>
                {
                    var task = new MarketplaceReviewTask();
                    task.Show();
                };
                ApplicationBar.MenuItems.Add(menuItem);
                // The bar is shown only once all buttons and menu items are in place.
                ApplicationBar.IsVisible = true;
            }
        }

        /// <summary>
        /// Back first pops one step of the directory history. With no history but a non-root
        /// directory, it jumps to the root (the empty path). Only at the root with no history does
        /// the normal back navigation go ahead; setting e.Cancel keeps the page.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            var currencyManager = MainViewModel.Instance.GlobalManager.CurrencyManager;

            if (currencyManager.GetBackwardPaths().Count() > 0)
            {
                currencyManager.Back(1);
                e.Cancel = true;
                return;
            }

            if (!String.IsNullOrWhiteSpace(currencyManager.GetCurrentDirectory()))
            {
                currencyManager.SetCurrentDirectory("", false, r => { });
                e.Cancel = true;
                return;
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // The work is posted to this page's dispatcher, where the storyboards and the flag are
            // used.
            new UIDispatcher(this).BeginInvoke(() =>
            {
                var selectionManager = MainViewModel.Instance.GlobalManager.SelectionManager;

                // The selection size is the sum of items across all groups.
                int selectionCount = selectionManager.Selection.Groups.Sum(g => g.Items.Count());

                // The storyboards run only on transitions: a count going from 0 to more shows the
                // basket, and a count going back to 0 hides it. Changes between non-zero counts
                // start nothing.
                if (!isShowingBasket && selectionCount > 0)
                {
                    isShowingBasket = true;
                    var sb = this.Resources["ShowBasket"] as Storyboard;
                    sb.Begin();
                }
                if (isShowingBasket && selectionCount == 0)
                {
                    isShowingBasket = false;
                    var sb = this.Resources["HideBasket"] as Storyboard;
                    sb.Begin();
                };
            });
        }

        /// <summary>
        /// True from ShowBasket until HideBasket; it starts false, so the first non-empty selection
        /// shows the basket.
        /// </summary>
        private bool isShowingBasket = false;

        private void basket_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var dispatcher = new UIDispatcher(this);
            var actionManager = MainViewModel.Instance.GlobalManager.ActionManager;
            var selectionManager = MainViewModel.Instance.GlobalManager.SelectionManager;
            var currencyManager = MainViewModel.Instance.GlobalManager.CurrencyManager;

            // These are the actions for the current selection; a clear-selection action is
            // appended last.
            var actions = actionManager.GetActions(selectionManager.Selection, currencyManager.GetCurrentDirectory()).ToList();

            // The clear action empties the selection and reports success at once.
            var clearSelectionAction = new FileSystemAction(ApplicationResources.ClearSelectionLabel, selectionManager.Selection, (a1, args, completed) =>
            {
                selectionManager.Clear();
                completed(new AsyncResponse(true));
            });
            actions.Add(clearSelectionAction);

            var contextMenu = new C1ContextMenu();
            foreach (var action in actions)
            {
                var menuItem = new C1MenuItem { Header = action.DisplayName };
                // The tag carries the action, so ItemTap can run it without an index lookup.
                menuItem.Tag = action;
                contextMenu.Items.Add(menuItem);
            }
            contextMenu.Show(basket, new Point(0d, 0d));
            // The layout pass makes ActualHeight hold the measured menu height before the menu is
            // moved above the basket.
            contextMenu.UpdateLayout();
            // The lift is capped at the space between the top of the page and the basket's top.
            // For example, a 600 px menu with the basket top at 500 px on an 800 px page is lifted
            // only 500 px.
            var menuHeight = Math.Min(contextMenu.ActualHeight, basket.C1TransformToVisual(this).Transform(new Point(0d, 0d)).Y);
            contextMenu.RenderTransform = new TranslateTransform() { Y = -menuHeight };

            contextMenu.ItemTap += (s, e2) =>
            {
                var action = (s as C1MenuItem).Tag as FileSystemAction;
                // This call passes MainViewModel.Instance.App, where the application bar passes
                // the GlobalManager's AppService.
                action.ExecuteAction(dispatcher, MainViewModel.Instance.App, r =>
                {
                    dispatcher.BeginInvoke(() =>
                    {
                        // The selection is cleared on the dispatcher only when the action succeeds
                        // without error; after a failure the selection stays for another attempt.
                        if (r.Success && r.Error == null)
                        {
                            selectionManager.Clear();
                        }
                    });
                });
            };
        }
    }
}
