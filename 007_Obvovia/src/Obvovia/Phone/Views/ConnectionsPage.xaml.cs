/*
 * Code-behind for the connections page, bound to the shared ConnectionsViewModel. It asks each
 * provider to load when its button loads. On a tap, it disables the page and all providers while
 * that provider connects. A successful connection is added to the global file system and the app
 * goes to the main page; an error shows a message and re-enables everything.
 */
using System.Windows;
using System.Windows.Controls;

using Obvovia.Phone.Common;

namespace Obvovia.Phone
{
    public partial class ConnectionsPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        public ConnectionsPage()
        {
            InitializeComponent();

            this.DataContext = ConnectionsViewModel.Instance;

            this.Loaded += new RoutedEventHandler(ConnectionsPage_Loaded);
        }

        /// <summary>
        /// Re-enables the page and providers on every load, which restores the buttons after a
        /// connect that left them disabled.
        /// </summary>
        void ConnectionsPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = true;
            ConnectionsViewModel.Instance.IsEnabled = true;
        }

        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the ProviderViewModel taken from the bound Providers
            // list.
            var provider = (sender as FrameworkElement).DataContext as ProviderViewModel;
            provider.Provider.Load(r =>
                {
                });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The as cast gives null if the global manager's file system is not a
            // GlobalFileSystem.
            var globalFileSystem = MainViewModel.Instance.GlobalManager.FileSystem as Obvovia.Phone.FileSystem.GlobalFileSystem;
            var provider = (sender as FrameworkElement).DataContext as ProviderViewModel;

            // Disabling before the connect starts keeps the other providers from being tapped
            // while this one is in progress.
            this.IsEnabled = false;
            ConnectionsViewModel.Instance.IsEnabled = false;

            provider.Provider.Connect(new Obvovia.Phone.FileExplorer.UIDispatcher(this), r =>
                {
                    if (r.Success)
                    {
                        // With no error, the string form of Result is stored as the access token
                        // under the provider's name. The page stays disabled until the navigation.
                        if (r.Error == null)
                        {
                            string accessToken = r.Result.ToString();
                            globalFileSystem.AddConnection(provider.Name, provider.Provider, accessToken,
                                r2 =>
                                {
                                    (Application.Current as IAppService).GoToMain(new Obvovia.Phone.FileExplorer.UIDispatcher(this), "");
                                });
                        }
                        else
                        {
                            // The error path moves to the UI thread before showing the message and
                            // re-enabling the page and providers.
                            this.Dispatcher.BeginInvoke(() =>
                                {
                                    MessageBox.Show(Obvovia.Phone.UI.Resources.ApplicationResources.AddConnectionError);
                                    this.IsEnabled = true;
                                    ConnectionsViewModel.Instance.IsEnabled = true;
                                });
                        }
                    }
                    else
                    {
                        this.IsEnabled = true;
                        ConnectionsViewModel.Instance.IsEnabled = true;
                    }
                });
        }

    }
}
