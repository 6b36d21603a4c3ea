/*
 * Lists background transfers from the shared TransactionsViewModel and lets the user remove one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.BackgroundTransfer;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Views
{
    public partial class TransactionViewer
    {
        public TransactionViewer()
        {
            InitializeComponent();

            this.DataContext = TransactionsViewModel.Instance;
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // The remove button's DataContext is the transfer request of its row, and that request
            // is passed to RemoveTransfer.
            var transferObject = (sender as FrameworkElement).DataContext as BackgroundTransferRequest;

            TransactionsViewModel.Instance.RemoveTransfer(transferObject);
        }
    }
    
}
