using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.ComponentModel;
using System.Windows.Resources;
using Obvovia.Phone.Common;
using Obvovia.Phone.Facebook;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Represents the Facebook file system.
    /// </summary>
    public class FacebookProvider : IProvider, INotifyPropertyChanged
    {

        private DataTemplate _icon;

        #region Properties
        /// <summary>
        /// Gets the provider's name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get {
                return "Facebook"; 
            }
        }

        /// <summary>
        /// Gets the provider's icon.
        /// </summary>
        /// <value>The icon.</value>
        public DataTemplate Icon
        {
            get
            {
                // Looked up on first use. If the resource is missing or is not a DataTemplate, the
                // field stays null and the lookup repeats on every get.
                if (_icon == null)
                    _icon = MainViewModel.Instance.Resources["FacebookIcon"] as DataTemplate;
                
                return _icon;
            }
        }

        /// <summary>
        /// Gets the size of the page.
        /// </summary>
        /// <value>The size of the page.</value>
        public int PageSize
        {
            get
            {
                // Facebook photo selection page size = 25.
                return 25;
            }
        }

        /// <summary>
        /// Provider is loaded by default.
        /// </summary>
        public bool? IsLoaded
        {
            get
            {     
                // Always reports loaded, so Load has nothing to fetch.
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Loads the file system.
        /// </summary>
        public void Load(Action<AsyncResult> completed)
        {

            // Completes synchronously with a default result, so the callback runs before Load
            // returns.
            completed(new AsyncResult());

      

        }


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Creates the file system.
        /// </summary>
        /// <returns></returns>
        public IFileSystemAsync CreateFileSystem(GlobalDirectory directory)
        {
            // A new file system is created on every call.
            return new FacebookFileSystem(this, directory);
        }

        /// <summary>
        /// Returns the action manager of the file system.
        /// </summary>
        /// <returns></returns>
        public IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
        {
            // The constructor takes appService first and fileSystem third, which differs from this
            // method's parameter order.
            return new FacebookActionManager(appService, currencyManager, fileSystem, visualsManager, selectionManager);
        }

        /// <summary>
        /// Connects to the Facebook service.
        /// </summary>
        /// <returns></returns>
        public void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> connectCompleted)
        {
            // The same address is given to the broker as the end URI. The broker hands back the
            // final URI, and the token is read from its fragment.
            string redirectUri = "https://www.facebook.com/connect/login_success.html";
            var startUri = new Uri(FacebookClient.GetRequestUrl(FacebookFileSystem.ClientId, FacebookFileSystem.Permissions, redirectUri, "touch"));

            var appService = MainViewModel.Instance.App;

            // Invokes AuthenticationBroker.
            appService.AuthenticationBrokerAsync(dispatcher, 
                startUri, new Uri(redirectUri), true, 480, 320, (r) =>
            {

                // Every path calls connectCompleted exactly once. It gets the token on success, or
                // a failed response when sign-in fails, the fragment is empty or whitespace, or
                // access_token is absent.
                if (r.Success)
                {
                    if (!string.IsNullOrWhiteSpace(r.Result.Fragment))
                    {

                        // Parse fragments.
                        Dictionary<string, string> fragmentData = AuthenticationViewModel.ProcessFragments(r.Result.Fragment);

                        string accessToken;

                        // Get access token.
                        if (fragmentData.TryGetValue("access_token", out accessToken))
                        {
                            connectCompleted(
                                new AsyncResponse<string>(accessToken));
                        }
                        else
                        {
                            connectCompleted(
                              new AsyncResponse<string>(false));
                        }

                    }
                    else
                    {
                        connectCompleted(
                            new AsyncResponse<string>(false));
                    }
                }
                else
                {
                    connectCompleted(new AsyncResponse<string>(false));
                }

            });

        }

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // Raise event.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gives the Visuals Manager.
        /// </summary>
        /// <returns></returns>
        public IVisualsManager GetVisualsManager()
        {
            // A new visuals manager is created on every call.
            return new FacebookVisualsManager();
        }
    }
}
