/*
 * Connects Flickr to the app's provider model. It supplies a lazily cached icon template, a fixed
 * name and page size, reports itself as already loaded, and creates a Flickr file system, action
 * manager and visuals manager on request. Connect runs an OAuth sign-in as a chain of callbacks:
 * it gets a request token, shows the authorize page in the app's authentication broker, and then
 * trades the returned token and verifier for an access token. Every path ends in exactly one call
 * to connectCompleted, with a token string, an error or false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obvovia.Phone;
using Obvovia.Phone.Common;
using Obvovia.Phone.Flickr;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone.FileSystem 
{
    public class FlickrProvider : IProvider, INotifyPropertyChanged 
    {

        private DataTemplate _icon;
        public DataTemplate Icon
        {
            get
            {
                // The template is looked up in MainViewModel's resources on the first read only.
                // If the entry is missing or is not a DataTemplate, _icon stays null and the
                // lookup runs again on the next read.
                if (_icon == null)
                {
                    _icon = MainViewModel.Instance.Resources["FlickrIcon"] as DataTemplate;
                }
                return _icon;
            }
        }

        public string Name
        {
            get { return "Flickr"; }
        }

        public int PageSize
        {
            get { return 100;}
        }

        /// <summary>
        /// Always true, so callers have nothing to wait for, and Load calls completed at once with
        /// an empty AsyncResult.
        /// </summary>
        public bool? IsLoaded { get { return true; } }

        public void Load(Action<AsyncResult> completed)
        {
            completed(new AsyncResult());
        }

        public IFileSystemAsync CreateFileSystem(GlobalDirectory directory)
        {
            // Each call builds a new FlickrFileSystem that holds this provider and the given
            // directory.
            return new FlickrFileSystem(this, directory);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
        {
            // The fileSystem argument moves from first position here to third in the
            // FlickrActionManager constructor.
            return new FlickrActionManager(appService, currencyManager, fileSystem, visualsManager, selectionManager);
        }

        public void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> connectCompleted)
        {
            // The same address is sent with the request token and given to the broker as the end
            // URI, so the two must stay identical.
            string callbackUrl = "http://www.obvovia.com";
            
            Action<AsyncResult<OAuthToken>> requestTokenCompleted = r =>
            {
                if (r.Error == null)
                {
                    OAuthToken oauthToken = r.Result;
                    // These values go to GetAuthorizeUrl together with the request token, while
                    // oauthToken.TokenSecret is kept for the access-token step.
                    string perms = "delete";
                    bool isWrite = false;
                    Uri authorizeUrl = new Uri(FlickrClient.GetAuthorizeUrl(FlickrFileSystem.ConsumerToken, FlickrFileSystem.ConsumerTokenSecret, oauthToken.Token, perms, isWrite));
                    Action<AsyncResponse<Uri>> authorized =
                        r2 =>
                        {
                            if (r2.Success)
                            {
                                // The broker hands back the final redirect URI, and its query is
                                // parsed into pairs. Both oauth_token and oauth_verifier are
                                // needed, and an empty query or a missing key reports false rather
                                // than an error.
                                if (!string.IsNullOrWhiteSpace(r2.Result.Query))
                                {
                                    Dictionary<string, string> fragments = AuthenticationViewModel.ProcessFragments(r2.Result.Query);
                                    if (fragments.ContainsKey("oauth_token") && fragments.ContainsKey("oauth_verifier"))
                                    {
                                        // The token and verifier come from the redirect, but the
                                        // secret is the one issued with the request token.
                                        FlickrClient.GetAccessTokenAsync(FlickrFileSystem.ConsumerToken, FlickrFileSystem.ConsumerTokenSecret, fragments["oauth_token"], oauthToken.TokenSecret, fragments["oauth_verifier"], r3 =>
                                        {
                                            if (r3.Error == null)
                                            {
                                                AsyncResponse<string> response;
                                                try
                                                {
                                                    // For example, token "abc" and secret "xyz" give
                                                    // "abc&xyz", so a consumer has to split on the first
                                                    // '&' to get both parts back.
                                                    response = new AsyncResponse<string>(r3.Result.Token + "&" + r3.Result.TokenSecret);
                                                }
                                                catch (Exception e)
                                                {
                                                    // Only a failure to build the result is passed on as
                                                    // an error; connectCompleted runs once either way.
                                                    response = new AsyncResponse<string>(e);
                                                }
                                                connectCompleted(response);
                                            }
                                            else
                                            {
                                                connectCompleted(new AsyncResponse<string>(r3.Error));
                                            }
                                        });
                                    }
                                    else
                                    {
                                        connectCompleted(new AsyncResponse<string>(false));
                                    }
                                }
                                else
                                {
                                    connectCompleted(new AsyncResponse<string>(false));
                                }
                            }
                            else
                            {
                                connectCompleted(new AsyncResponse<string>(false));
                            }
                        };
                    // The broker is opened at 480 by 320, and authorized runs with its outcome.
                    MainViewModel.Instance.App.AuthenticationBrokerAsync(dispatcher, authorizeUrl, new Uri(callbackUrl), false, 480, 320, authorized);
                }
                else
                {
                    connectCompleted(new AsyncResponse<string>(r.Error));
                }
            };
            // This starts the chain, and connectCompleted is reached only through one of the
            // branches above.
            FlickrClient.GetRequestTokenAsync(FlickrFileSystem.ConsumerToken, FlickrFileSystem.ConsumerTokenSecret, callbackUrl, requestTokenCompleted);
        }

        public IVisualsManager GetVisualsManager()
        {
            // Each call returns a new, separate visuals manager.
            return new FlickrVisualsManager();
        }
    }
}
