/*
 * Lists file-system transactions in an ItemsControl whose data comes from the IFileSystemManager
 * bound to GlobalManager. Changing that property detaches from the previous manager, stores the
 * new one in a private field and attaches to it. The FileSystem, CurrencyManager, ActionManager
 * and VisualsManager properties all read through that field and return null when no manager is
 * set. Attaching creates a fresh Transactions collection as ItemsSource and subscribes to change
 * notifications from the file system's own transaction list when it offers them; detaching
 * unsubscribes and clears both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class MCFileExplorerTransactionsViewer : ItemsControl
    {

        #region Public Properties

        public IFileSystemAsync FileSystem
        {
            get
            {
                return _globalManager == null ? null : _globalManager.FileSystem;
            }
        }

        public IFileSystemCurrency CurrencyManager
        {
            get
            {
                return _globalManager == null ? null : _globalManager.CurrencyManager;
            }
        }

        public IActionManager ActionManager
        {
            get
            {
                return _globalManager == null ? null : _globalManager.ActionManager;
            }
        }

        public IVisualsManager VisualsManager
        {
            get
            {
                return _globalManager == null ? null : _globalManager.VisualsManager;
            }
        }

        /// <summary>
        /// The callback forwards every new value, including null, so clearing the binding also
        /// detaches the old manager.
        /// </summary>
        public static readonly DependencyProperty GlobalManagerProperty =
             DependencyProperty.Register("GlobalManager", typeof(IFileSystemManager), typeof(MCFileExplorerTransactionsViewer), new PropertyMetadata(null,
                 (d, a) =>
                 {
                     var viewer = d as MCFileExplorerTransactionsViewer;
                     var newValue = a.NewValue as IFileSystemManager;

                     viewer.OnGlobalManagerChanged(newValue);
                 }));

        public IFileSystemManager GlobalManager
        {
            get { return (IFileSystemManager)GetValue(GlobalManagerProperty); }
            set { SetValue(GlobalManagerProperty, value); }
        }
                
        private IFileSystemManager _globalManager;

        private void OnGlobalManagerChanged(IFileSystemManager globalManager)
        {
            // Detaching happens before the field is replaced because DetachGlobalManager reaches
            // the old file system through the FileSystem property, which reads this field.
            if (_globalManager != null)
            {
                DetachGlobalManager(_globalManager);
            }

            _globalManager = globalManager;

            if (_globalManager != null)
            {
                AttachGlobalManager(_globalManager);
            }
        }

        public ObservableCollection<Transaction> Transactions { get; private set; }

        #endregion

        #region Private Properties

        private void AttachGlobalManager(IFileSystemManager globalManager)
        {
            // Each attach starts from an empty collection, so nothing from a previous manager
            // carries over. The subscription below runs only after the field is set, so FileSystem
            // resolves to the new manager.
            Transactions = new ObservableCollection<Transaction>();
            ItemsSource = Transactions;

            if (this.FileSystem.Transactions is INotifyCollectionChanged)
            {
                (this.FileSystem.Transactions as INotifyCollectionChanged).CollectionChanged += OnTransactionsCollectionChanged;
            }
        }

        private void DetachGlobalManager(IFileSystemManager globalManager)
        {
            if (this.FileSystem.Transactions is INotifyCollectionChanged)
            {
                (this.FileSystem.Transactions as INotifyCollectionChanged).CollectionChanged -= OnTransactionsCollectionChanged;
            }
            this.ItemsSource = null;
            this.Transactions = null;
        }

        private void OnTransactionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Work is queued through the dispatcher so it runs on the UI thread, whatever thread
            // raised the notification.
            Dispatcher.BeginInvoke(() =>
                {                   
                });
        }
        #endregion

        #region Constructor

        public MCFileExplorerTransactionsViewer()
        {
            // Ties the control to its implicit style, which supplies the template.
            this.DefaultStyleKey = typeof(MCFileExplorerTransactionsViewer);
        }
        #endregion

        /// <summary>
        /// The container overrides all defer to ItemsControl's default behaviour.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return base.IsItemItsOwnContainerOverride(item);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return base.GetContainerForItemOverride();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }
    }
}
