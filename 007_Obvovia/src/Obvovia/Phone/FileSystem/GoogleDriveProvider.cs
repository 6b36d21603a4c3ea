/*
 * Connects the file explorer to Google Drive through an OAuth sign-in. Load builds the
 * authorization URL from the Drive file system's client id and scopes, using a localhost callback,
 * then marks the provider loaded and signals completion. Connect relies on that stored URL and
 * callback, so Load must run first. Connect opens the app's authentication broker, reads a code
 * from the redirect and exchanges it for a token, then hands back the refresh token. The provider
 * also creates the Drive file system, action manager and visuals manager, and raises IsLoaded
 * changes for bound views.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Google;

namespace Obvovia.Phone.FileSystem
{
    public class GoogleDriveProvider : IProvider, System.ComponentModel.INotifyPropertyChanged
    {
        private DataTemplate _icon;

        private Uri _authenticationUrl;

        private string _callbackUrl;

        public string Name
        {
            get
            {
                return "Google Drive";
            }
        }

        public DataTemplate Icon
        {
            get
            {
                if (this._icon == null)
                {
                    // The template is fetched from the shared resources on first use and cached.
                    // If the resource is missing or is not a DataTemplate, the field stays null
                    // and the lookup runs again on the next get.
                    this._icon = (MainViewModel.Instance.Resources["GoogleDriveIcon"] as DataTemplate);
                }
                return this._icon;
            }
        }

        public bool? IsLoaded
        {
            get
            {
                return this._isLoaded;
            }
            private set
            {
                this._isLoaded = value;
                // Views bound to IsLoaded only update because of this notification.
                this.RaisePropertyChanged("IsLoaded");
            }
        }

        public int Limit
        {
            get
            {
                return 25;
            }
        }

        public bool HasElevatedPermissions
        {
            get
            {
                return true;
            }
        }

        public IFileSystemAsync CreateFileSystem(GlobalDirectory directory)
        {
            return new GoogleDriveFileSystem(this, directory);
        }

        public IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
        {
            return new GoogleDriveActionManager(appService, currencyManager, fileSystem, visualsManager, selectionManager);
        }

        public void Load(Action<AsyncResult> completed)
        {
            // The same callback string is used in three places: the request URL, the broker's end
            // URI in Connect, and the redirect passed to the code exchange.
            this._callbackUrl = "http://localhost";
            // HasElevatedPermissions returns true, so this branch is taken on every call.
            if (this.HasElevatedPermissions)
            {
                this._authenticationUrl = new Uri(GoogleClient.GetRequestUrl(GoogleDriveFileSystem.ClientId, GoogleDriveFileSystem.Scopes, this._callbackUrl), UriKind.Absolute);
                this.IsLoaded = true;
                completed.Invoke(new AsyncResult());
            }
        }

        public void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> completed)
        {
            IAppService app = MainViewModel.Instance.App;
            double width = 590.0;
            double height = 470.0;
            Action<AsyncResponse<Uri>> authenticated = delegate(AsyncResponse<Uri> resp)
            {
                if (resp.Success)
                {
                    // The returned URI's query is parsed into key-value pairs, and only the "code"
                    // entry is used.
                    Dictionary<string, string> fragments = AuthenticationViewModel.ProcessFragments(resp.Result.Query);
                    string code;
                    if (fragments.TryGetValue("code", out code))
                    {
                        if (this.HasElevatedPermissions)
                        {
                            // The exchange repeats the client id and callback from Load and adds
                            // the client secret.
                            GoogleClient.ExchangeCodeForAccessTokenAsync(code, GoogleDriveFileSystem.ClientId, GoogleDriveFileSystem.ClientSecret, this._callbackUrl, delegate(AsyncResult<OAuth2Token> r)
                            {
                                if (r.Error == null)
                                {
                                    // Only the refresh token from the OAuth2 result reaches the
                                    // caller.
                                    completed.Invoke(new AsyncResponse<string>(r.Result.RefreshToken));
                                    return;
                                }
                                // An exchange error is forwarded to the caller inside the
                                // response.
                                completed.Invoke(new AsyncResponse<string>(r.Error));
                            });
                            return;
                        }
                    }
                    else
                    {
                        // A redirect without a code is reported as a plain unsuccessful response,
                        // with no error object.
                        completed.Invoke(new AsyncResponse<string>(false));
                    }
                }
                else
                {
                    completed.Invoke(new AsyncResponse<string>(false));
                }
            };
            // The broker opens a 590 by 470 window and calls authenticated once it finishes.
            app.AuthenticationBrokerAsync(dispatcher, this._authenticationUrl, new Uri(this._callbackUrl), true, width, height, authenticated);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The field starts as false rather than null, so IsLoaded reads false until Load sets it
        /// to true.
        /// </summary>
        private bool? _isLoaded = false;

        public IVisualsManager GetVisualsManager()
        {
            return new GoogleDriveVisualsManager();
        }
    }
}
