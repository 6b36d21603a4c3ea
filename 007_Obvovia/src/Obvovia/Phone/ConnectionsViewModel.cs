/*
 * Holds one shared list of seven provider view models for the connections page, along with the
 * application name and connect message from ApplicationResources. The page binds to Instance, and
 * each ProviderViewModel reads IsEnabled back from Instance. Changing IsEnabled here therefore
 * disables and dims every provider at once, through the change notices the setter raises.
 */
using System.Windows;
using System.Collections.Generic;

using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone
{
    public class ConnectionsViewModel
    {
        private static ConnectionsViewModel _instance;
        private List<ProviderViewModel> _providers = new List<ProviderViewModel>();
        private bool _isEnabled = true;

        /// <summary>
        /// Created on first read and kept from then on. ProviderViewModel reads this same object,
        /// so only this instance's IsEnabled affects the provider buttons.
        /// </summary>
        public static ConnectionsViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ConnectionsViewModel();
                }

                return _instance;
            }
        }

        /// <summary>
        /// The order of these Add calls sets the order of Providers.
        /// </summary>
        public ConnectionsViewModel()
        {
            _providers.Add(new ProviderViewModel(new Obvovia.Phone.FileSystem.FacebookProvider()));
            _providers.Add(new ProviderViewModel(new Obvovia.Phone.FileSystem.FlickrProvider()));
            _providers.Add(new ProviderViewModel(new Obvovia.Phone.FileSystem.DropBoxProvider()));
            _providers.Add(new ProviderViewModel(new Obvovia.Phone.FileSystem.PicasaProvider()));
            _providers.Add(new ProviderViewModel(new Obvovia.Phone.FileSystem.GoogleDriveProvider()));
            _providers.Add(new ProviderViewModel(new Obvovia.Phone.FileSystem.YouTubeProvider()));
            _providers.Add(new ProviderViewModel(new Obvovia.Phone.FileSystem.SkyDriveProvider()));
        }

        public string ApplicationName
        {
            get { return ApplicationResources.ApplicationName; }
        }

        public string ConnectMessage
        {
            get { return ApplicationResources.ConnectMessage; }
        }

        public List<ProviderViewModel> Providers
        {
            get { return _providers; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Notifies every provider even when the value is unchanged, because providers hold no
            // copy of it and must re-read it.
            set 
            { 
                _isEnabled = value;

                foreach (var item in Providers)
                {
                    item.RaiseIsEnabledChanged();
                }
            }
        }
    }
}
