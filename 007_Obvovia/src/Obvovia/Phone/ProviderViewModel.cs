/*
 * Wraps one IProvider for the connections list. It passes through the provider's name and icon,
 * and derives enabled state and opacity from the shared ConnectionsViewModel.
 */
using System.Windows;
using Obvovia.Phone.Common;

namespace Obvovia.Phone
{
    public class ProviderViewModel : BaseViewModel
    {
        public Obvovia.Phone.FileSystem.IProvider Provider { get; set; }

        public ProviderViewModel(FileSystem.IProvider provider)
        {
            this.Provider = provider;
        }

        /// <summary>
        /// Name and Icon read Provider on each get, so a null Provider throws
        /// NullReferenceException.
        /// </summary>
        public string Name
        {
            get { return Provider.Name; }
        }

        public DataTemplate Icon
        {
            get { return Provider.Icon; }
        }

        /// <summary>
        /// IsEnabled and Opacity read shared state, so bindings refresh only when
        /// RaiseIsEnabledChanged raises both notices.
        /// </summary>
        public bool IsEnabled
        {
            get { return ConnectionsViewModel.Instance.IsEnabled; }
        }

        /// <summary>
        /// A disabled provider shows at 0.2 opacity and an enabled one at 1.
        /// </summary>
        public double Opacity
        {
            get
            {
                if (!ConnectionsViewModel.Instance.IsEnabled)
                {
                    return 0.2;
                }
                return 1;
            }
        }

        /// <summary>
        /// The ConnectionsViewModel.IsEnabled setter calls this for every provider.
        /// </summary>
        internal void RaiseIsEnabledChanged()
        {
            RaisePropertyChanged("IsEnabled");
            RaisePropertyChanged("Opacity");
        }
    }
}
