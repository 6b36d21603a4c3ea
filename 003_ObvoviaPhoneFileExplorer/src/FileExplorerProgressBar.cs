/*
 * Shows or hides an indeterminate progress bar depending on whether the watched file system has
 * pending transactions. Setting GlobalManager runs a change callback that detaches the previous
 * manager and attaches the new one. Attaching subscribes to change notifications on the
 * transaction collection and to a timer tick. Each notification or tick calls Update, which queues
 * SetProgressBar through UIDispatcher so that it rereads the transaction count and sets Opacity.
 * The current manager is kept in _fileSystemManager, which both the FileSystem property and the
 * queued refresh read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using System.Linq;
using System.Collections.Generic;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Affiche la barre de progression du fileexplorer qui vient de débuter une transaction.
    /// </summary>
    public class FileExplorerProgressBar : PerformanceProgressBar
    {
        private IFileSystemManager _fileSystemManager;
        private DateTime beginTime;

        private DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// Construit la barre de progression
        /// </summary>
        public FileExplorerProgressBar()
        {
            // The bar starts in indeterminate mode, so it animates with no progress value.
            IsIndeterminate = true;
        }

        /// <summary>
        /// Gestionnaire de fichiers à surveiller.
        /// </summary>
        public IFileSystemManager GlobalManager
        {
            get
            {
                return (IFileSystemManager)GetValue(GlobalManagerProperty);

            }
            set
            {
                SetValue(GlobalManagerProperty, value);
            }

        }

        /// <summary>
        /// Dépendance de la propriété GlobalManager
        /// </summary>
        public static readonly DependencyProperty GlobalManagerProperty =
            DependencyProperty.Register("GlobalManager", typeof(IFileSystemManager), typeof(FileExplorerProgressBar), new PropertyMetadata(null,
                (d, a) =>
                {
                    // Runs on every change of GlobalManager; a new value that is null, or not an
                    // IFileSystemManager, leaves the bar with no manager after the old one is
                    // detached.
                    var owner = d as FileExplorerProgressBar;
                    var fileSystemManager = a.NewValue as IFileSystemManager;
                    owner.OnFileSystemManagerChanged(fileSystemManager);
                }));

        /// <summary>
        /// Système de fichiers
        /// </summary>
        public Obvovia.Phone.FileSystem.IFileSystemAsync FileSystem
        {
            get
            {
                // Goes through the current manager, so reading it while no manager is set throws.
                return _fileSystemManager.FileSystem;
            }
        }

        private void OnFileSystemManagerChanged(IFileSystemManager fileSystemManager)
        {
            if (_fileSystemManager != null)
            {
                // Detaching must happen before the field is replaced, because
                // DetachFileSystemManager reaches the old collection through FileSystem, which
                // reads _fileSystemManager.
                DetachFileSystemManager(_fileSystemManager);
            }

            _fileSystemManager = fileSystemManager;
            if (_fileSystemManager != null)
            {
                // Likewise, attaching runs after the assignment so that FileSystem resolves to the
                // new manager.
                AttachFileSystemManager(_fileSystemManager);

            }
        }

        /// <summary>
        /// Stratégie de monitoring des transactions sur fichiers.
        /// </summary>
        public MCFileExplorerProgressBarStrategy Strategy
        {
            get { return (MCFileExplorerProgressBarStrategy)GetValue(StrategyProperty); }
            set { SetValue(StrategyProperty, value); }
        }

        /// <summary>
        /// Dépendance pour la propriété nommée Strategy.
        /// </summary>
        public static readonly DependencyProperty StrategyProperty =
            DependencyProperty.Register("Strategy", typeof(MCFileExplorerProgressBarStrategy), typeof(FileExplorerProgressBar), new PropertyMetadata(MCFileExplorerProgressBarStrategy.Network));
        #region private

        private void AttachFileSystemManager(IFileSystemManager fileSystemManager)
        {
            // Only a transaction collection that raises CollectionChanged gets a subscription; any
            // other collection is refreshed only by timer ticks and the initial Update.
            if (this.FileSystem.Transactions is INotifyCollectionChanged)
            {
                (this.FileSystem.Transactions as INotifyCollectionChanged).CollectionChanged += OnTransactionCollectionChanged;
            }

            _timer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            _timer.Tick += _timer_Tick;

            // Refreshes at once so the bar reflects transactions that already exist when the
            // manager is attached.
            Update();
        }
        private void DetachFileSystemManager(IFileSystemManager fileSystemManager)
        {
            if (this.FileSystem.Transactions is INotifyCollectionChanged)
            {
                (this.FileSystem.Transactions as INotifyCollectionChanged).CollectionChanged -= OnTransactionCollectionChanged;
            }
            // Removing the handler keeps each attach paired with one detach, so handlers do not
            // accumulate across manager changes.
            _timer.Tick -= _timer_Tick;
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            Update();
        }

        private void OnTransactionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Update();
        }


        private void Update()
        {
            // SetProgressBar is queued rather than run directly, so the manager can be cleared
            // before it executes.
            new UIDispatcher(this).BeginInvoke(SetProgressBar);
        }
        private static void LinearRegression(IList<double> x, IList<double> y, out double a, out double b)
        {
            double sum_x = 0.0;
            double sum_xy = 0.0;
            double sum_y = 0.0;
            double sum_x2 = 0.0;
            double sum_y2 = 0.0;
            // Iterates over x's count, so y must hold at least as many items.
            double count = x.Count();
            for (int i = 0; i < count; i++)
            {
                sum_x += x[i];
                sum_y += y[i];
                sum_x2 += x[i] * x[i];
                sum_y2 += y[i] * y[i];
                sum_xy += x[i] * y[i];
            }
            // Least-squares slope a and intercept b. For x = {0,1,2} and y = {1,3,5}, the sums
            // give a = 2 and b = 1. When all x are equal, the shared denominator is zero.
            a = (count * sum_xy - sum_x * sum_y) / (count * sum_x2 - sum_x * sum_x);
            b = (sum_x2 * sum_y - sum_x * sum_xy) / (count * sum_x2 - sum_x * sum_x);
        }

        private void SetProgressBar()
        {
            // The manager may have been cleared since the update was queued.
            if (_fileSystemManager == null)
            {
                return;
            }

            // Visibility comes only from opacity, so the bar keeps its layout space. For example,
            // three pending transactions give 1 and none gives 0.
            Opacity = _fileSystemManager.FileSystem.Transactions.Count > 0 ? 1 : 0;

            IsIndeterminate = true;
        }
        #endregion

    }
}
