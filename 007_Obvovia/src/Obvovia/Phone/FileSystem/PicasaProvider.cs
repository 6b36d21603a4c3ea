/*
 * Picasa storage provider that supplies a display name, an icon, a fixed page size of 25 and new
 * file-system, action-manager and visuals-manager objects. Load builds the Google OAuth request
 * URL with a localhost callback and marks the provider loaded. Connect reads the URL and callback
 * that Load sets, so Load must run first. Connect opens the app's authentication broker and takes
 * the "code" value from the redirect query. It exchanges that code for tokens and reports the
 * refresh token through the callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using System.ComponentModel;

namespace Obvovia.Phone.FileSystem
{
    public class PicasaProvider : IProvider, INotifyPropertyChanged
    {
        public string Name
        {
            get { return "Picasa"; }
        }
        private DataTemplate _icon;
        public DataTemplate Icon
        {
            get
            {
                // The icon is fetched from MainViewModel resources on first read and cached; if
                // the lookup yields no DataTemplate, the field stays null and the lookup repeats
                // on every read.
                if (this._icon == null)
                {
                    this._icon = MainViewModel.Instance.Resources["PicasaIcon"] as DataTemplate;
                }

                return this._icon;
            }
        }

        /// <summary>
        /// Nullable, but the shown code only moves it from false to true, in Load.
        /// </summary>
        private bool? _isLoaded = false;

        public int PageSize
        {
            get { return 25; }
        }

        public bool? IsLoaded
        {
            get { return _isLoaded; }
            // The setter raises PropertyChanged so bindings observe the change that Load makes.
            private set
            {
                _isLoaded = value;
                this.RaisePropertyChanged("IsLoaded");
            }
        }

        public bool HasElevatedPermissions
        {
            get { return true; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IFileSystemAsync CreateFileSystem(GlobalDirectory directory)
        {
            return new PicasaFileSystem(this, directory);
        }

        /// <summary>
        /// The fileSystem argument is passed third to PicasaActionManager, after appService and
        /// currencyManager.
        /// </summary>
        public IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
        {
            return new PicasaActionManager(appService, currencyManager, fileSystem, visualsManager, selectionManager);
        }

        private Uri _authenticationUrl;
        private string _callbackUrl;
        
        /// <summary>
        /// Completes synchronously: completed is invoked before Load returns.
        /// </summary>
        public void Load(Action<AsyncResult> completed)
        {
            this._callbackUrl = "http://localhost";
            this._authenticationUrl = new Uri(Google.GoogleClient.GetRequestUrl(PicasaFileSystem.ClientId, PicasaFileSystem.Scopes, this._callbackUrl), UriKind.Absolute);

            this.IsLoaded = true;

            completed(new AsyncResult());
        }

        public void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> completed)
        {
            IAppService app = MainViewModel.Instance.App;

            double width = 590;
            double height = 470;

            Action<AsyncResponse<Uri>> responseAuth = (resp) =>
            {
                if (resp.Success)
                {
                    // The redirect URI's query string is parsed into a dictionary; a missing
                    // "code" key reports failure below.
                    var dico = AuthenticationViewModel.ProcessFragments(resp.Result.Query);
                    string authCode;
                    if (dico.TryGetValue("code", out authCode))
                    {
                        // HasElevatedPermissions always returns true, so the exchange always runs
                        // once a code is found.
                        if (this.HasElevatedPermissions)
                        {
                            Google.GoogleClient.ExchangeCodeForAccessTokenAsync(
                                authCode,
                                PicasaFileSystem.ClientId, PicasaFileSystem.ClientSecret,
                                this._callbackUrl,
                                (r) =>
                                {
                                    // On success only the refresh token is passed on, not the
                                    // access token.
                                    if (r.Error == null)
                                        completed(new AsyncResponse<string>(r.Result.RefreshToken));
                                    else
                                        completed(new AsyncResponse<string>(r.Error));
                                });
                        }
                    }
                    else
                    {
                        completed(new AsyncResponse<string>(false));
                    }
                }
                else
                {
                    // A failed or cancelled broker response is reported as an unsuccessful result
                    // with no error object.
                    completed(new AsyncResponse<string>(false));
                }
            };

            app.AuthenticationBrokerAsync(
                dispatcher,
                this._authenticationUrl,
                new Uri(this._callbackUrl),
                true, width, height,
                responseAuth);
        }

        /// <summary>
        /// Invokes PropertyChanged for the named property only when a handler is attached.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each call returns a new PicasaVisualsManager.
        /// </summary>
        public IVisualsManager GetVisualsManager()
        {
            return new PicasaVisualsManager();
        }


    }
}
