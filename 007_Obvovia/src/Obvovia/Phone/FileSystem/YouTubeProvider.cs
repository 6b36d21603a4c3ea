using System;
using System.ComponentModel;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.Google;
using Obvovia.Phone.Google.YouTube;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Sign-in provider for the video service, through the same account sign-in as the photo
    /// service; Connect hands back the refresh token, which YouTubeFileSystem.Load turns into
    /// access tokens.
    /// </summary>
    public class YouTubeProvider : IProvider, INotifyPropertyChanged
    {
        private DataTemplate _icon;
        private Uri _authenticationUrl;
        private string _callbackUrl;
        private bool? _isLoaded = false;

        public string Name
        {
            get { return "YouTube"; }
        }

        public DataTemplate Icon
        {
            get
            {
                // Looked up once in the shared resources and cached.
                if (_icon == null)
                {
                    _icon = MainViewModel.Instance.Resources["YouTubeIcon"] as DataTemplate;
                }
                return _icon;
            }
        }

        /// <summary>
        /// The number of videos, playlists or subscriptions asked for in one page.
        /// </summary>
        public int PageSize
        {
            get { return 25; }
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
            return new YouTubeFileSystem(this, directory);
        }

        public IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
        {
            return new YouTubeActionManager(appService, currencyManager, fileSystem, visualsManager, selectionManager);
        }

        /// <summary>
        /// Builds the sign-in address for the video scope; Connect needs it, so it runs after Load.
        /// </summary>
        public void Load(Action<AsyncResult> completed)
        {
            _callbackUrl = "http://localhost";
            _authenticationUrl = new Uri(YouTubeClient.GetRequestUrl(YouTubeFileSystem.ClientId, _callbackUrl), UriKind.Absolute);
            IsLoaded = true;
            completed(new AsyncResult());
        }

        public void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> completed)
        {
            MainViewModel.Instance.App.AuthenticationBrokerAsync(dispatcher, _authenticationUrl, new Uri(_callbackUrl), true, 590, 470, resp =>
            {
                // The code arrives in the callback's query; without one (a refusal) the sign-in
                // ends as a plain failure.
                string code;
                if (resp.Success && AuthenticationViewModel.ProcessFragments(resp.Result.Query).TryGetValue("code", out code))
                {
                    GoogleClient.ExchangeCodeForAccessTokenAsync(code, YouTubeFileSystem.ClientId, YouTubeFileSystem.ClientSecret, _callbackUrl,
                        r => completed(r.Error == null ? new AsyncResponse<string>(r.Result.RefreshToken) : new AsyncResponse<string>(r.Error)));
                }
                else
                {
                    completed(new AsyncResponse<string>(false));
                }
            });
        }

        public IVisualsManager GetVisualsManager()
        {
            return new YouTubeVisualsManager();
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
