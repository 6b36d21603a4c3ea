using System.Collections.Generic;
using Microsoft.Phone.BackgroundTransfer;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone
{
    public class TransactionsViewModel : BaseViewModel
    {
        /// <summary>
        /// Created lazily on first use; the check is not locked, so two threads could each create
        /// one.
        /// </summary>
        private static TransactionsViewModel _instance = null;
        public static TransactionsViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TransactionsViewModel();
                }
                
                return _instance;
            }
        }

        /// <summary>
        /// Reads straight through to the file system's list, so it always reflects the current
        /// transfers.
        /// </summary>
        public IEnumerable<Transaction> Transactions { get { return MainViewModel.Instance.GlobalManager.FileSystem.Transactions; } }

        /// <summary>
        /// Removes the request from the background transfer service, then raises a change
        /// notification for Transactions, so the bound list reads it again.
        /// </summary>
        public void RemoveTransfer(BackgroundTransferRequest request)
        {
            BackgroundTransferService.Remove(request);
            RaisePropertyChanged("Transactions");
        }
    }
}
