using System;
using System.ComponentModel;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.SkyDrive;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Sign-in provider for the cloud drive; Connect hands back the refresh token, which
    /// SkyDriveFileSystem.Load turns into access tokens.
    /// </summary>
    public class SkyDriveProvider : IProvider, INotifyPropertyChanged
    {
        private DataTemplate _icon;
        private Uri _authenticationUrl;
        private string _callbackUrl;
        private bool? _isLoaded = false;

        public string Name
        {
            get { return "SkyDrive"; }
        }

        public DataTemplate Icon
        {
            get
            {
                // Looked up once in the shared resources and cached.
                if (_icon == null)
                {
                    _icon = MainViewModel.Instance.Resources["SkyDriveIcon"] as DataTemplate;
                }
                return _icon;
            }
        }

        public bool? IsLoaded
        {
            get { return _isLoaded; }
            private set
            {
                _isLoaded = value;
                RaisePropertyChanged("IsLoaded");
            }
        }

        public IFileSystemAsync CreateFileSystem(GlobalDirectory directory)
        {
            return new SkyDriveFileSystem(this, directory);
        }

        public IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
        {
            return new SkyDriveActionManager(appService, currencyManager, fileSystem, visualsManager, selectionManager);
        }

        /// <summary>
        /// Builds the sign-in address; Connect needs it, so it runs after Load.
        /// </summary>
        public void Load(Action<AsyncResult> completed)
        {
            // The code exchange repeats the redirect address that the code was issued for, so both
            // read it from this one field.
            _callbackUrl = "https://oauth.live.com/desktop";
            _authenticationUrl = new Uri(SkyDriveClient.GetRequestUrl(SkyDriveFileSystem.ClientId, SkyDriveFileSystem.Scopes, _callbackUrl), UriKind.Absolute);
            IsLoaded = true;
            completed(new AsyncResult());
        }

        public void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> completed)
        {
            Action<AsyncResponse<Uri>> authenticated = resp =>
            {
                // The browser ends on the callback address with the code in its query; a refusal
                // carries no code and ends as a plain failure.
                string code;
                if (!resp.Success || !AuthenticationViewModel.ProcessFragments(resp.Result.Query).TryGetValue("code", out code))
                {
                    completed(new AsyncResponse<string>(false));
                    return;
                }

                SkyDriveClient.ExchangeCodeForAccessTokenAsync(code, SkyDriveFileSystem.ClientId, SkyDriveFileSystem.ClientSecret, _callbackUrl, r =>
                {
                    // Only the lasting refresh token is kept; the access token is asked for
                    // again at each Load.
                    if (r.Error == null)
                    {
                        completed(new AsyncResponse<string>(r.Result.RefreshToken));
                    }
                    else
                    {
                        completed(new AsyncResponse<string>(r.Error));
                    }
                });
            };
            MainViewModel.Instance.App.AuthenticationBrokerAsync(dispatcher, _authenticationUrl, new Uri(_callbackUrl), true, 480, 320, authenticated);
        }

        public IVisualsManager GetVisualsManager()
        {
            return new SkyDriveVisualsManager();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
