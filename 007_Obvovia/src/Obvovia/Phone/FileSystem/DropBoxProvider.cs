using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.DropBox;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Sign-in provider for the file storage service; Connect hands back the access token and its
    /// secret joined by "&amp;", which DropBoxFileSystem.Load splits again.
    /// </summary>
    public class DropBoxProvider : IProvider, INotifyPropertyChanged
    {
        private DataTemplate _icon;

        public string Name
        {
            get { return "DropBox"; }
        }

        public DataTemplate Icon
        {
            get
            {
                // Looked up once in the shared resources and cached.
                if (_icon == null)
                {
                    _icon = MainViewModel.Instance.Resources["DropBoxIcon"] as DataTemplate;
                }
                return _icon;
            }
        }

        /// <summary>
        /// Nothing needs loading: the sign-in addresses come from the request token of each Connect.
        /// </summary>
        public bool? IsLoaded { get { return true; } }

        public void Load(Action<AsyncResult> completed)
        {
            completed(new AsyncResult());
        }

        public IFileSystemAsync CreateFileSystem(GlobalDirectory directory)
        {
            return new DropBoxFileSystem(this, directory);
        }

        public IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
        {
            return new DropBoxActionManager(appService, currencyManager, fileSystem, visualsManager, selectionManager);
        }

        /// <summary>
        /// Three-step sign-in: request token, the user's approval in the browser broker, then the
        /// exchange for an access token. connectCompleted is called once on every path.
        /// </summary>
        public void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> connectCompleted)
        {
            string callbackUrl = DropBoxClient.DesktopCallbackUrl;
            var client = new DropBoxClient(DropBoxFileSystem.ConsumerToken);

            client.GetRequestTokenAsync(r =>
            {
                if (r.Error != null)
                {
                    connectCompleted(new AsyncResponse<string>(r.Error));
                    return;
                }

                DropBoxToken requestToken = r.Result;
                Uri authorizeUrl = new Uri(client.GetAuthorizeUrl(requestToken.Token, callbackUrl));
                Action<AsyncResponse<Uri>> authorized = r2 =>
                {
                    // The approval comes back as the callback address with the approved
                    // oauth_token in its query; a refusal or a closed page carries none.
                    Dictionary<string, string> fragments = r2.Success ? AuthenticationViewModel.ProcessFragments(r2.Result.Query) : new Dictionary<string, string>();
                    if (!fragments.ContainsKey("oauth_token"))
                    {
                        connectCompleted(new AsyncResponse<string>(false));
                        return;
                    }

                    // The secret of the first step signs the exchange of the approved token.
                    client.GetAccessTokenAsync(fragments["oauth_token"], requestToken.Secret, r3 =>
                    {
                        if (r3.Error == null)
                        {
                            connectCompleted(new AsyncResponse<string>(r3.Result.Token + "&" + r3.Result.Secret));
                        }
                        else
                        {
                            connectCompleted(new AsyncResponse<string>(r3.Error));
                        }
                    });
                };
                // The broker stops at the same callback address that the authorize page was given.
                MainViewModel.Instance.App.AuthenticationBrokerAsync(dispatcher, authorizeUrl, new Uri(callbackUrl), false, 480, 320, authorized);
            });
        }

        public IVisualsManager GetVisualsManager()
        {
            return new VisualsManager();
        }

        /// <summary>
        /// IsLoaded never changes, so nothing is raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
