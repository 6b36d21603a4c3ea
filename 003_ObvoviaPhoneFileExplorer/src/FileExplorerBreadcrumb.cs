/*
 * Shows the current directory's path as a horizontally scrolling row of breadcrumb items: a fixed
 * root entry, then one item per folder. Assigning GlobalManager subscribes to its currency
 * manager. Each CurrentDirectoryChanged rebuilds the items through UpdateSource, which fetches the
 * full path asynchronously and drops replies for a directory that is no longer current. After a
 * rebuild, the view animates so the last item is visible, through a HorizontalOffset property that
 * forwards to the scroll viewer. Clicking an item asks the currency manager to make its directory
 * current.
 */
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using C1.Phone;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileExplorer
{    
    /// <summary>
    /// Breadcrumb for the current directory of GlobalManager. The first item is always the fixed
    /// "Obvovia" root entry, followed by one item per folder in the path.
    /// </summary>
    public class FileExplorerBreadcrumb : Obvovia.Phone.FileExplorer.MCBreadcrumb
    {        
        /// <summary>
        /// Copy of GlobalManager, kept so the old manager can be detached on change; FileSystem and
        /// Currency read through it and are null without one.
        /// </summary>
        IFileSystemManager _fileSystemManager;
        /// <summary>
        /// Id of the directory whose path was last requested; UpdateSource compares against it to
        /// skip an unchanged directory and to discard stale replies.
        /// </summary>
        string _currentDirectoryId;

        public FileExplorerBreadcrumb()
        {
            DefaultStyleKey = typeof(FileExplorerBreadcrumb); 
            base.ItemClick += FileExplorerBreadcrumb_ItemClick;
        }        

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate(); 
            // UpdateSource returns at once without a manager or when this directory was already
            // requested, so this repeat call does no extra work.
            UpdateSource();            
        }

        public IFileSystemAsync FileSystem { get { return _fileSystemManager == null ? null : _fileSystemManager.FileSystem; } }

        public IFileSystemCurrency Currency { get { return _fileSystemManager == null ? null : _fileSystemManager.CurrencyManager; } }        

        public IActionManager ActionManager
        {
            get
            {
                return _fileSystemManager.ActionManager;
            }
        }

        #region GlobalManager
        /// <summary>
        /// Identifies the GlobalManager dependency property.
        /// </summary>
        public static readonly DependencyProperty GlobalManagerProperty =
            DependencyProperty.Register("GlobalManager", typeof(IFileSystemManager), typeof(FileExplorerBreadcrumb), new PropertyMetadata(null, (d, a) =>
            {
                var b = d as FileExplorerBreadcrumb;
                var fileSystemManager = a.NewValue as IFileSystemManager;
                b.OnFileSystemManagerChanged(fileSystemManager);
            }));

        /// <summary>
        /// Gets or sets the manager giving access to the file system and its current directory.
        /// </summary>
        public IFileSystemManager GlobalManager
        {
            get { return (IFileSystemManager)GetValue(GlobalManagerProperty); }
            set { SetValue(GlobalManagerProperty, value); }
        }                

        void OnFileSystemManagerChanged(IFileSystemManager fileSystemManager)
        {
            // Detach must run before the field is reassigned, because DetachFileSystemManager
            // reaches the currency manager through Currency, which reads this field; reversed, it
            // would unsubscribe from the new manager instead of the old one.
            if (_fileSystemManager != null)
                DetachFileSystemManager(_fileSystemManager);
            _fileSystemManager = fileSystemManager;
            if (_fileSystemManager != null)
                AttachFileSystemManager(_fileSystemManager);
        }

        void AttachFileSystemManager(IFileSystemManager fileSystemManager)
        {
            Currency.CurrentDirectoryChanged += fileSystem_CurrentDirectoryChanged;
            // Loads the new manager's current path at once instead of waiting for its first change
            // event.
            UpdateSource();
        }

        void DetachFileSystemManager(IFileSystemManager fileSystemManager)
        {
            Currency.CurrentDirectoryChanged -= fileSystem_CurrentDirectoryChanged;
        }

        void fileSystem_CurrentDirectoryChanged(object sender, EventArgs e)
        {
            new UIDispatcher(this).BeginInvoke(() =>
            {
                // Panel width for the old path, captured before the items are replaced and later
                // compared with the new width to detect a shorter path.
                var actualNodeTotalWidth = Panel != null ? Panel.ActualWidth : 0;     
                // The rest runs once the new path's items are in place.
                UpdateSource(() =>
                {
                    // Forces a layout pass so the new item containers have positions and sizes to
                    // measure.
                    UpdateLayout();
                    if (Panel != null)
                    {
                        var currentNodeTotalWidth = Panel.ActualWidth;
                        if (Items.Count > 0)
                        {
                            var lastItem = ItemContainerGenerator.ContainerFromIndex(Items.Count - 1) as MCBreadcrumbItem;
                            var point = lastItem.C1TransformToVisual(Panel).Transform(new Point());

                            var offset = ScrollViewer.HorizontalOffset;
                            Action completed = () =>
                            {
                                Panel.Width = double.NaN;
                            };
                            // The last item starts left of the visible range (offset to offset +
                            // ActualWidth), so scroll to its start. In the next case its right
                            // edge is past the view, so scroll until it ends at the right edge, or
                            // only to its start if it is wider than the view: point.X 500, width
                            // 150, offset 200, ActualWidth 300 gives 350; width 400 gives 500. If
                            // no case applies, nothing scrolls and completed never runs.
                            if (point.X < offset)
                            {
                                ScrollToHorizontalOffset(point.X, completed);
                            }
                            else if (point.X + lastItem.ActualWidth - offset > ActualWidth)
                            {
                                ScrollToHorizontalOffset(point.X + Math.Min(lastItem.ActualWidth,ActualWidth) - ActualWidth, completed);
                            }
                            else if (currentNodeTotalWidth < actualNodeTotalWidth)
                            {
                                // A shorter path shrinks the panel and would make the scroll jump;
                                // pinning the old width keeps the span while the view animates to
                                // the new end, and completed restores auto width. Old width 600,
                                // new 400, ActualWidth 300: pin at 600, scroll to 100.
                                Panel.Width = actualNodeTotalWidth;
                                UpdateLayout();
                                ScrollToHorizontalOffset(currentNodeTotalWidth - ActualWidth, completed);
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// ScrollViewer.HorizontalOffset is read-only, so the storyboard animates this property
        /// instead and its callback passes each value to the scroll viewer.
        /// </summary>
        internal static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(FileExplorerBreadcrumb), new PropertyMetadata(0.0, (d, a) =>
                {
                    var ctrl = d as FileExplorerBreadcrumb;
                    ctrl.ScrollViewer.ScrollToHorizontalOffset((double)a.NewValue);
                }));                

        /// <summary>
        /// Animates from the current offset to the target over one second with a quartic ease-out,
        /// then calls completed; each caller here passes one.
        /// </summary>
        void ScrollToHorizontalOffset(double offset, Action completed)
        {
            var storyboard = new Storyboard();
            storyboard.Completed += (s, e) =>
                {
                    completed();
                };
            var offsetAnimation = new DoubleAnimation();
            storyboard.Children.Add(offsetAnimation);
            offsetAnimation.Duration = TimeSpan.FromSeconds(1);
            offsetAnimation.From = ScrollViewer.HorizontalOffset;
            offsetAnimation.To = offset;
            offsetAnimation.EasingFunction = new QuarticEase{EasingMode = EasingMode.EaseOut};
            Storyboard.SetTarget(storyboard, this);
            Storyboard.SetTargetProperty(storyboard, new PropertyPath("HorizontalOffset"));
            storyboard.Begin();
        }

        /// <summary>
        /// No-op without a manager or when the directory is unchanged. The path is loaded
        /// asynchronously; on error only the root entry is shown. completed runs once the items
        /// are replaced, unless another directory became current meanwhile.
        /// </summary>
        void UpdateSource(Action completed = null)
        {
            if (Currency != null)
            {
                string curCurrentDirectoryId = Currency.GetCurrentDirectory();
                if (_currentDirectoryId != curCurrentDirectoryId)
                {
                    _currentDirectoryId = curCurrentDirectoryId;
                    // On the first load the root entry appears at once, so the breadcrumb is not
                    // blank while the path is fetched; later loads keep the old items until the
                    // new path arrives.
                    if (Items.Count == 0)
                    {
                        base.ItemsSource = new FileExplorerBreadcrumbItem[] 
                                                { 
                                                    new FileExplorerBreadcrumbItem()
                                                    {
                                                        Name = "Obvovia",
                                                        DirectoryId = ""
                                                    }, 
                                                };
                    }
                    
                    FileSystem.GetFullPathAsync(curCurrentDirectoryId, r => new UIDispatcher(this).BeginInvoke(()=>
                    {
                        // A path asked for an older directory is dropped.
                        if (_currentDirectoryId != curCurrentDirectoryId)
                            return;
                        if (r.Error == null)
                        {
                            string path = r.Result;
                            // The folder items come from a deferred Select, so each one, and its
                            // GetDirectory lookup, is created when the items control enumerates
                            // the source.
                            base.ItemsSource = new FileExplorerBreadcrumbItem[] 
                                                { 
                                                    new FileExplorerBreadcrumbItem()
                                                    {
                                                        Name = "Obvovia",
                                                        DirectoryId = ""
                                                    }, 
                                                }.Concat(Path.DecomposePath(path).Select(str =>
                                                {
                                                    // The item first shows the last path segment; a
                                                    // successful GetDirectory replaces Name with the
                                                    // directory's own name.
                                                    var id = FileSystem.GetDirectoryId(str);
                                                    var breadcrumbItem = new FileExplorerBreadcrumbItem()
                                                    {
                                                        Name = Path.GetFileName(str),
                                                        DirectoryId = id
                                                    };
                                                    FileSystem.GetDirectory(id, r2 => 
                                                    { 
                                                        if (r2.Error == null && r2.Result != null) 
                                                            breadcrumbItem.Name = r2.Result.Name; 
                                                    });
                                                    return breadcrumbItem;
                                                })
                                            );
                        }
                        else
                        {
                            base.ItemsSource = new FileExplorerBreadcrumbItem[] 
                                                { 
                                                    new FileExplorerBreadcrumbItem()
                                                    {
                                                        Name = "Obvovia",
                                                        DirectoryId = ""
                                                    }, 
                                                };
                        }
                        // Runs after the success and the error branch alike, but not when the
                        // reply was dropped as stale.
                        if (completed != null)
                            completed();
                    }));
                }
            }
        }

        void FileExplorerBreadcrumb_ItemClick(object sender, RoutedEventArgs e)
        {
            var dirId = ((sender as MCBreadcrumbItem).Content as FileExplorerBreadcrumbItem).DirectoryId;
            // Clicking the item of the already current directory does nothing; the items
            // themselves change only through CurrentDirectoryChanged.
            if (Currency.GetCurrentDirectory() != dirId)
                Currency.SetCurrentDirectory(dirId, true, r =>
                {
                });
        }
        #endregion
    }    
}
