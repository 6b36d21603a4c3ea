/*
 * Wraps the Dropbox REST API, signed with OAuth 1.0, for the phone. Every call signs a URL with
 * CreateOAuthUrl from the inherited OAuthClient, sends it over the client HTTP stack, and reports
 * back through a callback instead of a return value. The consumer pair is fixed at construction,
 * but API calls also need the access pair, so the login runs GetRequestTokenAsync,
 * GetAuthorizeUrl, the user's approval, then GetAccessTokenAsync, and its token goes into the
 * two-token constructor. Replies are either form-encoded token fields parsed by ParseResponse or
 * JSON read into the data contract types. Each callback gets a DropboxAsyncResult holding the
 * value or the exception, and nothing here moves it to another thread before invoking it.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Net.Browser;
using System.Runtime.Serialization.Json;
using Obvovia.Phone.Common;
using System.Linq;
using System.Windows.Resources;
using System.Windows;


namespace Obvovia.Phone.DropBox
{
    public class DropBoxClient : OAuthClient
    {        
        #region oAuth
        /*
         * http://www.dropbox.com/developers/docs q#oauth-request_token
         * https://www.dropbox.com/developers/core/start/java
         * https://www.dropbox.com/developers/apply?cont=/developers/core/start/java
         * https://www.dropbox.com/developers/core/start/java#set-up-your-project
         * 
         * 1) Request token (get key/secret), client -> DropBox
         * 2) User authorize the previous token (the user point of view)
         * 3) Access token (get key/secret), client -> DropBox, using step 2
         * 4) Execute API DropBox
         * 
         * oauth_consumer_key : key dropbox 
         * oauth_signature_method : HMAC-SHA1
         * oauth_signature : append dropbox key whidt "&", and apply hmac sha1
         * oauth_timestamp : in second, from 1970
         * oauth_version : 1.0
         * oauth_token : customer token
         * oauth_callback : callback throw browse
         */

        #region Url
        private string _requestTokenUri = @"https://api.dropbox.com/1/oauth/request_token";
        /// <summary>
        /// Unlike the other endpoints, this one is never requested by the client: GetAuthorizeUrl
        /// only signs it into a URL for the user to open.
        /// </summary>
        private string _authorizeUri = @"https://www.dropbox.com/1/oauth/authorize";
        /// <summary>
        /// Callers can pass this as the redirectUrl of GetAuthorizeUrl when they have no redirect
        /// page of their own.
        /// </summary>
        public const string DesktopCallbackUrl = @"https://www.dropbox.com/1/oauth/oob";
        private string _accessTokenUri = @"https://api.dropbox.com/1/oauth/access_token";
        #endregion

        /// <summary>
        /// Both public constructors set the consumer pair, but only the two-token constructor sets
        /// the access pair. On a client built from the consumer token alone, the API methods sign
        /// with null access values.
        /// </summary>
        private string _consumerToken;
        private string _consumerSecret;
        private string _accessToken;
        private string _accessSecret;

        #region Constructors
        /// <summary>
        /// Registers the client HTTP stack for the content host, so any WebRequest.Create call for
        /// that host uses it. CreateRequest picks that stack directly for every host anyway.
        /// </summary>
        DropBoxClient()
        {
            WebRequest.RegisterPrefix("https://api-content.dropbox.com", WebRequestCreator.ClientHttp);
        }

        /// <summary>
        /// For the login steps, before an access token exists.
        /// </summary>
        public DropBoxClient(DropBoxToken consumerToken)
            : this()
        {
            _consumerToken = consumerToken.Token;
            _consumerSecret = consumerToken.Secret;
        }


        /// <summary>
        /// For the API calls, which all sign with both pairs.
        /// </summary>
        public DropBoxClient(DropBoxToken consumerToken, DropBoxToken accessToken)
            : this()
        {
            _consumerToken = consumerToken.Token;
            _consumerSecret = consumerToken.Secret;
            _accessToken = accessToken.Token;
            _accessSecret = accessToken.Secret;
        }
        #endregion



        #region GetRequestToken
        /// <summary>
        /// Step one of the login. Signs the request-token URL with the consumer pair alone, sends
        /// it as a GET (the HttpWebRequest default), and returns the oauth_token and
        /// oauth_token_secret fields of the form-encoded reply as a DropBoxToken.
        /// </summary>
        public void GetRequestTokenAsync(DropboxAsyncCallback<DropBoxToken> completed)
        {
            string url = CreateOAuthUrl(_requestTokenUri, _consumerToken, _consumerSecret);
            
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    // An error status makes EndGetResponse throw a WebException. A reply lacking
                    // either token field makes the dictionary lookup throw KeyNotFoundException.
                    // Both end in the catch.
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    var parameter = ParseResponse(reader.ReadToEnd());
                                       
                    completed(new DropboxAsyncResult<DropBoxToken>(new DropBoxToken { Token = parameter["oauth_token"], Secret = parameter["oauth_token_secret"] }));
                    
                }
                catch (Exception ex)
                {
                    // If completed itself throws inside the try, this catch invokes it a second
                    // time with that exception.
                    completed(new DropboxAsyncResult<DropBoxToken>(ex));        
                }    
            }, null);
        }

        /// <summary>
        /// Builds the URL only and sends nothing. It signs the request token with no token secret,
        /// puts redirectUrl in the callback slot, and adds display. With display "desktop", the
        /// query carries display=desktop.
        /// </summary>
        public string GetAuthorizeUrl(string requestToken, string redirectUrl, string display = "mobile")
        {
            
            // Optional, "mobile" or "desktop", describes the appearance of the authorization page.
            // use mobile defaut format for mobile application

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Null, empty or whitespace display leaves the parameter out, so the page falls back
            // to its own default layout.
            if (!string.IsNullOrWhiteSpace(display))
            {
                parameters.Add("display", display); // Optional, "mobile" or "desktop", describes the appearance of the authorization page.
            }
            
            return CreateOAuthUrl(
                _authorizeUri,
                _consumerToken,
                _consumerSecret,
                requestToken,
                null,
                redirectUrl,
                null,
                "GET",
                parameters);
        }
        #endregion

        #region GetAccessToken
        /// <summary>
        /// Step three, valid only after the user has approved requestToken. The request is signed
        /// with the request pair in place of an access pair, and the reply is parsed the same way
        /// as in step one.
        /// </summary>
        public void GetAccessTokenAsync(string requestToken, string requestTokenSecret, DropboxAsyncCallback<DropBoxToken> completed)
        {
            string url = CreateOAuthUrl(_accessTokenUri, _consumerToken, _consumerSecret, requestToken, requestTokenSecret);

            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    var parameter = ParseResponse(reader.ReadToEnd());

                    completed(new DropboxAsyncResult<DropBoxToken>(new DropBoxToken { Token = parameter["oauth_token"], Secret = parameter["oauth_token_secret"] }));
                    
                }
                catch (Exception ex)
                {
                    completed(new DropboxAsyncResult<DropBoxToken>(ex));
                }
            }, null);
        }


        /// <summary>
        /// Splits on '&amp;' and then on '='. For example,
        /// "oauth_token_secret=s&amp;oauth_token=t&amp;uid=1" gives three entries. Values are not
        /// URL-decoded here.
        /// </summary>
        static Dictionary<string, string> ParseResponse(string responseString)
        {
            // Sample response string: oauth_token_secret=foo&oauth_token=bar&uid=123456
            var responseParameters = new Dictionary<string, string>();
            foreach (string responseField in responseString.Split('&'))
            {
                string[] nameAndValue = responseField.Split('=');
                // A field without exactly one '=' is dropped. For example, "a=b=c" splits into
                // three parts and is skipped, and so is a bare "a".
                if (nameAndValue.Length == 2)
                {
                    // The indexer, not Add, is used, so a repeated name keeps its last value and
                    // never throws.
                    responseParameters[nameAndValue[0]] = nameAndValue[1];
                }
            }
            return responseParameters;
        }

        #endregion

        #endregion

        #region API

        #region AccountInfo
        string _accountInfoUri = @"https://api.dropbox.com/1/account/info";
        
        /// <summary>
        /// Needs the access pair. ReadObject throws on malformed JSON, and that reaches completed
        /// through the catch.
        /// </summary>
        public void GetAccountInfoAsync(DropboxAsyncCallback<DropBoxAccountInfo> completed)
        {
            string url = CreateOAuthUrl(_accountInfoUri, _consumerToken, _consumerSecret, _accessToken, _accessSecret);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var jsonSerializer = new DataContractJsonSerializer(typeof(DropBoxAccountInfo));
                    // A reply without quota_info leaves Quota null rather than failing.
                    DropBoxAccountInfo info = jsonSerializer.ReadObject(response.GetResponseStream()) as DropBoxAccountInfo;
                    completed(new DropboxAsyncResult<DropBoxAccountInfo>(info));
                    
                }
                catch (Exception ex)
                {
                    completed(new DropboxAsyncResult<DropBoxAccountInfo>(ex));        
                }    
            }, null);
        }
        #endregion

        #region GetFolderContent
        string _folderContentUri = @"https://api.dropbox.com/1/metadata/dropbox/{0}";
        /// <summary>
        /// Asks for the metadata of the folder at path and returns only its contents array, with no
        /// entry for the folder itself.
        /// </summary>
        public void GetFolderContentAsync(string path, DropboxAsyncCallback<IList<DropBoxItem>> completed)
        {
            string url = CreateOAuthUrl(BuildUri(_folderContentUri, path), _consumerToken, _consumerSecret, _accessToken, _accessSecret);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var jsonSerializer = new DataContractJsonSerializer(typeof(DropBoxItem));
                    DropBoxItem item = jsonSerializer.ReadObject(response.GetResponseStream()) as DropBoxItem;
                    // For a file path the reply has no contents, so the result is null and
                    // IsCompleted reports false. A null item throws NullReferenceException here,
                    // which goes to the catch.
                    completed(new DropboxAsyncResult<IList<DropBoxItem>>(item.Contents));
                }
                catch (Exception ex)
                {
                    completed(new DropboxAsyncResult<IList<DropBoxItem>>(ex));        
                }    
            }, null);
        }
        #endregion

        #region Search
        string _searchUri = @"https://api.dropbox.com/1/search/dropbox/{0}";

        // query
        //An unencoded search string. No special characters are supported except spaces, and the search is case insensitive.
                
        // file_limit
        //The max number of file entries to return within the search path. The default is 1000.         
        

        // include_deleted
        // If true, deleted file entries will be included in the search results.
                
        public void SearchAsync(string query, string path = "", int fileLimit=0, bool includeDeleted =false, 
                                DropboxAsyncCallback<IList<DropBoxItem>> completed=null)
        {
            // query is always sent, even when null. The other two parameters are sent only when
            // they differ from the server defaults.
            var parameters = new Dictionary<string, string>();
            parameters.Add("query", query);

            // A zero or negative fileLimit omits file_limit, leaving the server's default.
            if (fileLimit > 0)
            {
                parameters.Add("file_limit", fileLimit.ToString());
            }
            if (includeDeleted)
            {
                parameters.Add("include_deleted", "true");
            }
            // path "Docs\Work" with fileLimit 50 signs the URL ending search/dropbox/Docs/Work,
            // with query and file_limit=50 as extra parameters. An empty path searches from the
            // root.
            string url = CreateOAuthUrl(BuildUri(_searchUri,path), 
                                        _consumerToken,  _consumerSecret, 
                                        _accessToken,     _accessSecret, 
                                        extraParameters: parameters);

            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    // Search replies with a bare JSON array, not a folder object, hence the array
                    // contract.
                    var jsonSerializer = new DataContractJsonSerializer(typeof(DropBoxItem[]));
                    DropBoxItem[] items = jsonSerializer.ReadObject(response.GetResponseStream()) as DropBoxItem[];
                    
                    // completed is optional here; when it is null, the result is simply discarded.
                    completed?.Invoke(new DropboxAsyncResult<IList<DropBoxItem>>(items));
                }
                catch (Exception ex)
                {
                    completed?.Invoke(new DropboxAsyncResult<IList<DropBoxItem>>(ex));        
                }    
            }, null);
        }
        #endregion

        #region GetThumbnail
        /// <summary>
        /// Thumbnails, uploads and downloads go to the content host, the one the private
        /// constructor registers.
        /// </summary>
        string _thumbnailUri = @"https://api-content.dropbox.com/1/thumbnails/dropbox/{0}";
        // size
        // You can request various size thumbnails by passing in the size parameter. 
        // The default is small (32x32). Valid sizes are: xs (32x32), s (64x64), 
        // m (128x128), l (640x480), xl (1024x768). Aspect ratio is preserved in all cases.

        // format
        // JPEG has smaller file sizes than PNG, but imparts loss to the image. 
        // You can request JPEG or PNG thumbnails, by passing in the format parameter. 
        // PNG is the default (small, medium, large and extra large)
        public void GetThumbnailAsync(string path, 
                                                string size = null, string format = null,
                                                Action<DropboxAsyncResult<byte[]>> completed = null)
        {
            // Same parameter rules as GetThumbnailUri, but it fetches the image and returns its
            // raw bytes.
            var parameters = new Dictionary<string, string>();

            if (!string.IsNullOrWhiteSpace(size))
            {
                parameters.Add("size", size);
            }
            if (!string.IsNullOrWhiteSpace(format))
            {
                parameters.Add("format", format);
            }
            string url = CreateOAuthUrl(BuildUri(_thumbnailUri, path), _consumerToken, _consumerSecret, _accessToken, _accessSecret, extraParameters: parameters);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var stream = response.GetResponseStream();
                    // The buffer is sized from the response stream's Length, and the whole body is
                    // taken in a single Read call.
                    byte[] thumbnailBytes = new byte[stream.Length];
                    stream.Read(thumbnailBytes, 0, thumbnailBytes.Length);
                    completed?.Invoke(new DropboxAsyncResult<byte[]>(thumbnailBytes));
                }
                catch (Exception ex)
                {
                    completed?.Invoke(new DropboxAsyncResult<byte[]>(ex));        
                }    
         }, null);
        }

        /// <summary>
        /// Returns the same signed thumbnail URL without sending a request, so the caller can fetch
        /// it elsewhere. Null, empty or whitespace size or format is left out, e.g. size "m" alone
        /// adds only size=m.
        /// </summary>
        public string GetThumbnailUri(string path,
                                        string size = null, string format = null)
        {
            var parameters = new Dictionary<string, string>();

            if (!string.IsNullOrWhiteSpace(size))
            {
                parameters.Add("size", size);
            }
            if (!string.IsNullOrWhiteSpace(format))
            {
                parameters.Add("format", format); 
            }
            return CreateOAuthUrl(BuildUri(_thumbnailUri, path), _consumerToken, _consumerSecret, _accessToken, _accessSecret, extraParameters: parameters);
        }
        #endregion
        #region GetLink Share
        string _sharesUri = @"https://api.dropbox.com/1/shares/dropbox/{0}";

        /// <summary>
        /// Returns the server's share URL and its expiry text for path. The callback is invoked
        /// without a null check.
        /// </summary>
        public void GetLinkAsync(string path, Action<DropboxAsyncResult<DropBoxLink>> completed)
        {
            string url = CreateOAuthUrl(BuildUri(_sharesUri, path), _consumerToken, _consumerSecret, _accessToken, _accessSecret);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var jsonSerializer = new DataContractJsonSerializer(typeof(DropBoxLink));
                    DropBoxLink shareLink = jsonSerializer.ReadObject(response.GetResponseStream()) as DropBoxLink;
                    completed.Invoke(new DropboxAsyncResult<DropBoxLink>(shareLink));
                }
                catch (Exception ex)
                {
                    completed.Invoke(new DropboxAsyncResult<DropBoxLink>(ex));        
                }    
            }, null);
        }
        #endregion

        #region FileOps
        string _moveItemUri = @"https://api.dropbox.com/1/fileops/move";

        // from_path
        // Specifies the file or folder to be moved from.

        // to_path
        // Specifies the destination file or folder to be moved to.

        public void MoveItemAsync(string from, string to, DropboxAsyncCallback<DropBoxItem> completed)
        {
            // root "dropbox" makes both paths relative to the whole Dropbox. The paths go as
            // signed query parameters, not as URL segments.
            var parameters = new Dictionary<string, string>();
            parameters.Add("root", "dropbox");
            // Only backslashes are turned into slashes, so "Docs\a.txt" becomes "Docs/a.txt".
            // Unlike in BuildUri, there is no splitting, trimming or escaping. A null from or to
            // throws to the caller before any request starts.
            parameters.Add("from_path", from.Replace("\\", "/"));
            parameters.Add("to_path", to.Replace("\\", "/"));

            string url = CreateOAuthUrl(_moveItemUri, _consumerToken, _consumerSecret, _accessToken, _accessSecret, 
                           extraParameters: parameters);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var jsonSerializer = new DataContractJsonSerializer(typeof(DropBoxItem));
                    DropBoxItem item = jsonSerializer.ReadObject(response.GetResponseStream()) as DropBoxItem;
                    completed(new DropboxAsyncResult<DropBoxItem>(item));
                    
                }
                catch (WebException wex)
                {
                    // Tries to read the error body as an OAuth2Error and wrap its Error text in a
                    // DropboxException.
                    try
                    {
                        var jsonSerializer = new DataContractJsonSerializer(typeof(OAuth2Error));
                        OAuth2Error errorDesc = jsonSerializer.ReadObject(wex.Response.GetResponseStream()) as OAuth2Error;
                        completed(new DropboxAsyncResult<DropBoxItem>(new DropboxException(errorDesc.Error)));
                    }
                    catch
                    {
                        // If the body is missing, is not that JSON, or deserializes to null, the
                        // original WebException is reported instead.
                        completed(new DropboxAsyncResult<DropBoxItem>(wex));      
                    }
                }
                catch (Exception ex)
                {
                    completed(new DropboxAsyncResult<DropBoxItem>(ex));        
                }    
            }, null);
        }

        string _copyItemUri = @"https://api.dropbox.com/1/fileops/copy";
        /// <summary>
        /// Same request shape as MoveItemAsync, sent to the copy endpoint. Here a WebException
        /// reaches completed unchanged, without the OAuth2Error parsing.
        /// </summary>
        public void CopyItemAsync(string from, string to, DropboxAsyncCallback<DropBoxItem> completed)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("root", "dropbox");
            parameters.Add("from_path", from.Replace("\\", "/"));
            parameters.Add("to_path", to.Replace("\\", "/"));

            string url = CreateOAuthUrl(_copyItemUri, _consumerToken, _consumerSecret, _accessToken, _accessSecret,
                           extraParameters: parameters);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var jsonSerializer = new DataContractJsonSerializer(typeof(DropBoxItem));
                    DropBoxItem item = jsonSerializer.ReadObject(response.GetResponseStream()) as DropBoxItem;
                    completed(new DropboxAsyncResult<DropBoxItem>(item));
                    
                }
                catch (Exception ex)
                {
                    completed(new DropboxAsyncResult<DropBoxItem>(ex));        
                }    
            }, null);
        }

        string _deleteItemUri = @"https://api.dropbox.com/1/fileops/delete";

        // path
        // Specifies the path of the file or directory to delete.
        // Note: This operation cannot be un-done.

        public void DeleteItemAsync(string path, DropboxAsyncCallback completed)
        {
            // path uses the same root and slash rules as the move parameters.
            var parameters = new Dictionary<string, string>();
            parameters.Add("root", "dropbox");
            parameters.Add("path", path.Replace("\\","/"));

            string url = CreateOAuthUrl(_deleteItemUri, _consumerToken, _consumerSecret, _accessToken, _accessSecret,
                extraParameters: parameters);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);

                    var ms = response.GetResponseStream();
                    // Success has no payload: a result whose Error is null means the delete went
                    // through, and the body is never read.
                    completed(new DropboxAsyncResult());

                }
                catch (Exception ex)
                {
                    completed(new DropboxAsyncResult(ex));
                }
            }, null);
        }
        string _createFolderUri = @"https://api.dropbox.com/1/fileops/create_folder";

        /// <summary>
        /// Returns the metadata of the new folder. Errors are handled as in MoveItemAsync: the
        /// server's error text is used when it parses, otherwise the raw WebException.
        /// </summary>
        public void CreateFolderAsync(string path, DropboxAsyncCallback<DropBoxItem> completed)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("root", "dropbox");
            parameters.Add("path", path.Replace("\\", "/"));


            string url = CreateOAuthUrl(_createFolderUri, _consumerToken, _consumerSecret, _accessToken, _accessSecret,
                           extraParameters: parameters);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse((asyncResponse) =>
            {
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var jsonSerializer = new DataContractJsonSerializer(typeof(DropBoxItem));
                    DropBoxItem item = jsonSerializer.ReadObject(response.GetResponseStream()) as DropBoxItem;
                    completed(new DropboxAsyncResult<DropBoxItem>(item));
                }
                catch(WebException wex)
                {
                    try
                    {
                        var jsonSerializer = new DataContractJsonSerializer(typeof(OAuth2Error));
                        OAuth2Error errorDesc = jsonSerializer.ReadObject(wex.Response.GetResponseStream()) as OAuth2Error;
                        completed(new DropboxAsyncResult<DropBoxItem>(new DropboxException(errorDesc.Error)));
                    }
                    catch
                    {
                        completed(new DropboxAsyncResult<DropBoxItem>(wex));      
                    }
                }
                catch (Exception ex)
                {
                    completed(new DropboxAsyncResult<DropBoxItem>(ex));        
                }    
            }, null);
        }
        #endregion

        #region Upload File
        string _uploadFileUri = @"https://api-content.dropbox.com/1/files/dropbox/{0}";

        /// <summary>
        /// The file goes into the folder at folderPath, which BuildUri normalizes. The stream is
        /// posted as a multipart body by MultiPartPostRequest, whose completion carries either a
        /// readable result stream or an error.
        /// </summary>
        public void UploadFileAsync(string folderPath, string fileName, Stream fileStream, Action<double> progressChanged, Action<DropboxAsyncResult<DropBoxItem>> completed)
        {
            // The file name and overwrite=false go in the URL query, so they are covered by the
            // OAuth signature.
            var urlParameters = new Dictionary<string, string>
            {
                {"file", fileName },
                {"overwrite", "false"}
            };
            // The signature is built for POST, matching how the request is actually sent.
            string url = CreateOAuthUrl(BuildUri(_uploadFileUri, folderPath),
                                        _consumerToken, _consumerSecret,
                                        _accessToken, _accessSecret,
                                        httpMethod: "POST",
                                        extraParameters: urlParameters);

            // Add multi part post parameters
            var postParameters = new Dictionary<string, string>();
            // No form fields besides the file part are posted, so postParameters stays empty.
            var post = new MultiPartPostRequest();
            post.BeginUpload(uri: new Uri(url),
                            contentType: "multipart/form-data",
                            values: postParameters,
                            files: new List<MultiPartPostPart>()
                            {
                                new MultiPartPostPart { FileStream = fileStream, FileName = fileName}
                            },
                            progressChanged: progressChanged,
                            completed: (r) =>
                            {
                                // The result is parsed as the uploaded file's metadata. An
                                // exception thrown in this branch is not caught here.
                                if (r.Error == null)
                                {
                                    var jsonSerializer = new DataContractJsonSerializer(typeof(DropBoxItem));
                                    DropBoxItem item = jsonSerializer.ReadObject(r.Result) as DropBoxItem;
                                    completed.Invoke(new DropboxAsyncResult<DropBoxItem>(item));
                                }
                                else if(r.Error is WebException)
                                {
                                    try
                                    {
                                        var jsonSerializer = new DataContractJsonSerializer(typeof(OAuth2Error));
                                        OAuth2Error errorDesc = jsonSerializer.ReadObject((r.Error as WebException).Response.GetResponseStream()) as OAuth2Error;
                                        completed(new DropboxAsyncResult<DropBoxItem>(new DropboxException(errorDesc.Error)));
                                    }
                                    catch
                                    {
                                        completed(new DropboxAsyncResult<DropBoxItem>(r.Error));      
                                    }    
                                }
                                else
                                {
                                    completed(new DropboxAsyncResult<DropBoxItem>(r.Error));        
                                }
                            });
        }
        #endregion      
        #endregion
        
        
        #region Helper

        /// <summary>
        /// Splits path on both slash kinds, drops empty pieces, escapes each piece and joins them
        /// with '/'. For example, "\Photos\My Trip/" becomes "Photos/" followed by the escaped "My
        /// Trip". An empty path leaves the template ending at the root slash, and a null path
        /// throws.
        /// </summary>
        string BuildUri(string baseUri, string path)
        {
            return string.Format(baseUri,
                                string.Join("/", path.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries).Select(str => EscapeUriString(str)).ToArray()));
        }
            
                
                
        /// <summary>
        /// Returns the UTF-8 bytes of s, one to four per character.
        /// </summary>
        private byte[] ConvertToByteArray(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// Returns 20 random decimal digits, such as "48210937565120349871".
        /// </summary>
        private string GetBoundary()
        {
            int length = 20;
            Random rand = new Random();
            char[] boundryChar = new char[length];
            for (int i = 0; i < length; ++i)
            {
                boundryChar[i] = (char)(rand.Next(10) + '0');
            }

            return new string(boundryChar);
        }
        #endregion

        #region DownLoad

        /// <summary>
        /// Fetches the whole file and hands it over as a MemoryStream, so the body is held in
        /// memory in full.
        /// </summary>
        public void DownloadFile(string filePath, Action<double> progressChanged, Action<DropboxAsyncResult<Stream>> completed)
        {
            string url = CreateOAuthUrl(BuildUri(_downloadFileUri, filePath),
                                        _consumerToken, _consumerSecret,
                                        _accessToken, _accessSecret);
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.Method = "GET";
            // Without stack buffering the body is streamed to this code, which then copies all of
            // it into memory.
            request.AllowReadStreamBuffering = false;

            request.BeginGetResponse((asyncResponse) =>
            {
                try
                { 
                    HttpWebResponse response = request.EndGetResponse(asyncResponse) as HttpWebResponse;
                    var stream = response.GetResponseStream();
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    // After CopyTo the stream's Position is at its end, so a reader must reset
                    // Position to zero first.
                    completed.Invoke(new DropboxAsyncResult<Stream>(ms));
                }
                catch (Exception ex)
                {
                    completed.Invoke(new DropboxAsyncResult<Stream>(ex));     
                }
            }, null);
        }

        /// <summary>
        /// Same template as the upload URI. A field initializer is set before any method runs, so
        /// declaring it after DownloadFile is fine.
        /// </summary>
        string _downloadFileUri = @"https://api-content.dropbox.com/1/files/dropbox/{0}";

 
        /// <summary>
        /// Every request goes through the client HTTP stack, whatever the host.
        /// </summary>
        private HttpWebRequest CreateRequest(Uri uri)
        {
            return WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
        }
        #endregion
    }
    

    /// <summary>
    /// Result for operations with no payload: IsCompleted is always true, and success means Error
    /// is null.
    /// </summary>
    public class DropboxAsyncResult : IAsyncResult
    {
        private Exception _error;
        
        public DropboxAsyncResult()
        {}
       
        public DropboxAsyncResult(Exception error)
        {
            _error = error;              
        }
      
        #region IAsyncResult Members

        public object AsyncState
        {
            // Of the IAsyncResult members, only IsCompleted and Error work; the other three throw
            // NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { throw new NotSupportedException(); }
        }

        public bool CompletedSynchronously
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsCompleted
        {
            get { return true; }
        }

        public Exception Error
        {
            get { return _error; }
        }

        #endregion
    }

    /// <summary>
    /// Holds either a result or an exception, set by whichever constructor was used, and never
    /// changes afterwards.
    /// </summary>
    public class DropboxAsyncResult<T> : IAsyncResult
    {
        private T _result;
        private Exception _error;

        public DropboxAsyncResult(T result)
        {
            _result = result;
        }
       
        public DropboxAsyncResult(Exception error)
        {
            _error = error;              
        }
      
        #region IAsyncResult Members

        public object AsyncState
        {
            get { throw new NotSupportedException(); }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { throw new NotSupportedException(); }
        }

        public bool CompletedSynchronously
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsCompleted
        {
            // True only when a value or an error is present, so a finished call that produced a
            // null value, such as folder metadata with no contents, reports false.
            get { return _result != null || _error != null; }
        }
        #endregion

        /// <summary>
        /// Rethrows the stored exception, so callers can check Error first to branch without a try
        /// block.
        /// </summary>
        public T Result
        {
            get
            {
                if (_error != null)
                {
                    throw _error;
                }
                return _result;
            }
        }

        public Exception Error
        {
            get { return _error; }
        }
        
    }
}
