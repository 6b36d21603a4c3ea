using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Browser;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Flickr
{
    /// <summary>
    /// An OAuth token and its secret: a request token during sign-in, then the access token.
    /// </summary>
    public class OAuthToken
    {
        public string Token { get; set; }

        public string TokenSecret { get; set; }
    }

    /// <summary>
    /// A text the service wraps in an object: {"_content": "..."}.
    /// </summary>
    [DataContract]
    public class FlickrText
    {
        [DataMember(Name = "_content")]
        public string Content { get; set; }
    }

    [DataContract]
    public class Photoset
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "primary")]
        public string Primary { get; set; }

        /// <summary>
        /// The number of photos in the set.
        /// </summary>
        [DataMember(Name = "photos")]
        public int Photos { get; set; }

        [DataMember(Name = "title")]
        public FlickrText Title { get; set; }

        [DataMember(Name = "description")]
        public FlickrText Description { get; set; }
    }

    /// <summary>
    /// A photo of a set, with the extras GetPhotosetPhotosAsync asks for (description, the
    /// thumbnail and the original with its size).
    /// </summary>
    [DataContract]
    public class Photo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "description")]
        public FlickrText Description { get; set; }

        /// <summary>
        /// 1 when everyone may see the photo, else 0.
        /// </summary>
        [DataMember(Name = "ispublic")]
        public int IsPublic { get; set; }

        [DataMember(Name = "url_t")]
        public string ThumbnailUrl { get; set; }

        [DataMember(Name = "url_o")]
        public string OriginalUrl { get; set; }

        [DataMember(Name = "width_o")]
        public int OriginalWidth { get; set; }

        [DataMember(Name = "height_o")]
        public int OriginalHeight { get; set; }
    }

    /// <summary>
    /// One page of a list: its number (from 1), the number of pages and the total of items.
    /// </summary>
    [DataContract]
    public class FlickrPage
    {
        [DataMember(Name = "page")]
        public int Page { get; set; }

        [DataMember(Name = "pages")]
        public int Pages { get; set; }

        [DataMember(Name = "total")]
        public int Total { get; set; }
    }

    [DataContract]
    public class PhotosetList : FlickrPage
    {
        [DataMember(Name = "photoset")]
        public List<Photoset> Photosets { get; set; }
    }

    [DataContract]
    public class PhotosetPhotos : FlickrPage
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "owner")]
        public string Owner { get; set; }

        [DataMember(Name = "photo")]
        public List<Photo> Photos { get; set; }
    }

    /// <summary>
    /// Every answer of the REST API: stat "ok", or "fail" with the error's code and message.
    /// </summary>
    [DataContract]
    public class FlickrResponse
    {
        [DataMember(Name = "stat")]
        public string Stat { get; set; }

        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    [DataContract]
    public class FlickrUser
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract]
    public class LoginResponse : FlickrResponse
    {
        [DataMember(Name = "user")]
        public FlickrUser User { get; set; }
    }

    [DataContract]
    public class PhotosetListResponse : FlickrResponse
    {
        [DataMember(Name = "photosets")]
        public PhotosetList Photosets { get; set; }
    }

    [DataContract]
    public class PhotosetPhotosResponse : FlickrResponse
    {
        [DataMember(Name = "photoset")]
        public PhotosetPhotos Photoset { get; set; }
    }

    [DataContract]
    public class PhotosetResponse : FlickrResponse
    {
        [DataMember(Name = "photoset")]
        public Photoset Photoset { get; set; }
    }

    /// <summary>
    /// A failure the service reported, with its code (98: the token is not valid).
    /// </summary>
    public class FlickrException : Exception
    {
        public const int InvalidAuthToken = 98;

        public FlickrException(int code, string message)
            : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    /// <summary>
    /// Runs the OAuth 1.0a sign-in steps (static) and, with the consumer key and an access token,
    /// the REST calls (JSON) and the upload. Every call reports exactly once through its callback,
    /// on a background thread.
    /// </summary>
    public class FlickrClient : OAuthClient
    {
        #region Url
        private const string RequestTokenUri = @"http://www.flickr.com/services/oauth/request_token";
        private const string AuthorizeUri = @"http://www.flickr.com/services/oauth/authorize";
        private const string AccessTokenUri = @"http://www.flickr.com/services/oauth/access_token";
        private const string RestUri = @"http://api.flickr.com/services/rest/";
        private const string UploadUri = @"http://up.flickr.com/services/upload/";
        #endregion

        /// <summary>
        /// The extras a set's photos are asked with.
        /// </summary>
        private const string PhotoExtras = "description,url_t,url_o";

        private string _consumerKey;
        private string _consumerSecret;
        private string _token;
        private string _tokenSecret;

        public FlickrClient(string consumerKey, string consumerSecret, string token, string tokenSecret)
        {
            _consumerKey = consumerKey;
            _consumerSecret = consumerSecret;
            _token = token;
            _tokenSecret = tokenSecret;
        }

        #region oAuth
        /// <summary>
        /// Step 1 of sign-in: a request token for the callback the user's approval returns to.
        /// </summary>
        public static void GetRequestTokenAsync(string consumerKey, string consumerSecret, string callbackUrl, Action<AsyncResult<OAuthToken>> completed)
        {
            GetTokenAsync(CreateOAuthUrl(RequestTokenUri, consumerKey, consumerSecret, callback: callbackUrl), completed);
        }

        /// <summary>
        /// Step 2 of sign-in: the page where the user approves the request token, asking for the
        /// permission perms ("read", "write" or "delete"; with none given, isWrite asks for
        /// "write", else "read"). No request is sent here.
        /// </summary>
        public static string GetAuthorizeUrl(string consumerKey, string consumerSecret, string requestToken, string perms, bool isWrite)
        {
            var parameters = new Dictionary<string, string>
            {
                { "perms", string.IsNullOrWhiteSpace(perms) ? (isWrite ? "write" : "read") : perms }
            };
            return CreateOAuthUrl(AuthorizeUri, consumerKey, consumerSecret, requestToken, extraParameters: parameters);
        }

        /// <summary>
        /// Step 3 of sign-in: trades the approved request token, its secret and the verifier the
        /// callback carried for the access token.
        /// </summary>
        public static void GetAccessTokenAsync(string consumerKey, string consumerSecret, string token, string tokenSecret, string verifier, Action<AsyncResult<OAuthToken>> completed)
        {
            GetTokenAsync(CreateOAuthUrl(AccessTokenUri, consumerKey, consumerSecret, token, tokenSecret, verifier: verifier), completed);
        }

        /// <summary>
        /// Reads the form-encoded answer of a token step (oauth_token, oauth_token_secret, ...).
        /// </summary>
        private static void GetTokenAsync(string url, Action<AsyncResult<OAuthToken>> completed)
        {
            HttpWebRequest request = CreateRequest(new Uri(url));
            request.BeginGetResponse(asyncResponse =>
            {
                AsyncResult<OAuthToken> result;
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var parameters = AuthenticationViewModel.ProcessFragments(new StreamReader(response.GetResponseStream()).ReadToEnd());
                    result = new AsyncResult<OAuthToken>(new OAuthToken { Token = parameters["oauth_token"], TokenSecret = parameters["oauth_token_secret"] });
                }
                catch (Exception ex)
                {
                    result = new AsyncResult<OAuthToken>(ex);
                }
                completed(result);
            }, null);
        }
        #endregion

        #region API
        /// <summary>
        /// The id of the user the access token belongs to.
        /// </summary>
        public void TestLoginAsync(Action<AsyncResult<string>> completed)
        {
            CallAsync<LoginResponse>("flickr.test.login", null, "GET",
                r => completed(r.Error == null ? new AsyncResult<string>(r.Result.User.Id) : new AsyncResult<string>(r.Error)));
        }

        /// <summary>
        /// One page (from 1) of the user's photosets.
        /// </summary>
        public void GetPhotosetsAsync(int page, int perPage, Action<AsyncResult<PhotosetList>> completed)
        {
            var parameters = new Dictionary<string, string> { { "page", page.ToString() }, { "per_page", perPage.ToString() } };
            CallAsync<PhotosetListResponse>("flickr.photosets.getList", parameters, "GET",
                r => completed(r.Error == null ? new AsyncResult<PhotosetList>(r.Result.Photosets) : new AsyncResult<PhotosetList>(r.Error)));
        }

        /// <summary>
        /// One page (from 1) of a set's photos.
        /// </summary>
        public void GetPhotosetPhotosAsync(string photosetId, int page, int perPage, Action<AsyncResult<PhotosetPhotos>> completed)
        {
            var parameters = new Dictionary<string, string>
            {
                { "photoset_id", photosetId }, { "extras", PhotoExtras }, { "page", page.ToString() }, { "per_page", perPage.ToString() }
            };
            CallAsync<PhotosetPhotosResponse>("flickr.photosets.getPhotos", parameters, "GET",
                r => completed(r.Error == null ? new AsyncResult<PhotosetPhotos>(r.Result.Photoset) : new AsyncResult<PhotosetPhotos>(r.Error)));
        }

        /// <summary>
        /// A set can't be empty: it is made with its first (primary) photo. The answer carries the
        /// new set's id.
        /// </summary>
        public void CreatePhotosetAsync(string title, string description, string primaryPhotoId, Action<AsyncResult<Photoset>> completed)
        {
            var parameters = new Dictionary<string, string> { { "title", title ?? "" }, { "description", description ?? "" }, { "primary_photo_id", primaryPhotoId } };
            CallAsync<PhotosetResponse>("flickr.photosets.create", parameters, "POST",
                r => completed(r.Error == null ? new AsyncResult<Photoset>(r.Result.Photoset) : new AsyncResult<Photoset>(r.Error)));
        }

        public void AddPhotoToSetAsync(string photosetId, string photoId, Action<AsyncResult> completed)
        {
            PostAsync("flickr.photosets.addPhoto", new Dictionary<string, string> { { "photoset_id", photosetId }, { "photo_id", photoId } }, completed);
        }

        /// <summary>
        /// Deletes the set; its photos stay in the user's photos.
        /// </summary>
        public void DeletePhotosetAsync(string photosetId, Action<AsyncResult> completed)
        {
            PostAsync("flickr.photosets.delete", new Dictionary<string, string> { { "photoset_id", photosetId } }, completed);
        }

        public void DeletePhotoAsync(string photoId, Action<AsyncResult> completed)
        {
            PostAsync("flickr.photos.delete", new Dictionary<string, string> { { "photo_id", photoId } }, completed);
        }

        /// <summary>
        /// Sets a photo's title and description.
        /// </summary>
        public void SetMetaAsync(string photoId, string title, string description, Action<AsyncResult> completed)
        {
            PostAsync("flickr.photos.setMeta", new Dictionary<string, string> { { "photo_id", photoId }, { "title", title ?? "" }, { "description", description ?? "" } }, completed);
        }

        /// <summary>
        /// Makes a photo public or private (neither friends nor family then see a private one).
        /// </summary>
        public void SetPermsAsync(string photoId, bool isPublic, Action<AsyncResult> completed)
        {
            var parameters = new Dictionary<string, string>
            {
                { "photo_id", photoId }, { "is_public", isPublic ? "1" : "0" }, { "is_friend", "0" }, { "is_family", "0" }
            };
            PostAsync("flickr.photos.setPerms", parameters, completed);
        }

        /// <summary>
        /// The safety level: 1 safe, 2 moderate, 3 restricted.
        /// </summary>
        public void SetSafetyLevelAsync(string photoId, int safetyLevel, Action<AsyncResult> completed)
        {
            PostAsync("flickr.photos.setSafetyLevel", new Dictionary<string, string> { { "photo_id", photoId }, { "safety_level", safetyLevel.ToString() } }, completed);
        }

        /// <summary>
        /// Uploads a photo (to no set) with its title, description, visibility and safety level,
        /// and reports the new photo's id. The arguments are signed in the URL; the body carries
        /// the photo only.
        /// </summary>
        public void UploadPhotoAsync(string fileName, string title, string description, bool isPublic, int safetyLevel, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<string>> completed)
        {
            var parameters = new Dictionary<string, string>
            {
                { "title", title ?? "" }, { "description", description ?? "" }, { "is_public", isPublic ? "1" : "0" }, { "safety_level", safetyLevel.ToString() }
            };
            string url = CreateOAuthUrl(UploadUri, _consumerKey, _consumerSecret, _token, _tokenSecret, httpMethod: "POST", extraParameters: parameters);

            var post = new MultiPartPostRequest();
            post.BeginUpload(new Uri(url), "multipart/form-data", null,
                new List<MultiPartPostPart> { new MultiPartPostPart { FileStream = fileStream, FileName = fileName } },
                progressChanged,
                r =>
                {
                    // The answer is XML: <rsp stat="ok"><photoid>..</photoid></rsp>, or
                    // <rsp stat="fail"><err code=".." msg=".."/></rsp>.
                    AsyncResult<string> result = new AsyncResult<string>(r.Error);
                    if (r.Error == null)
                    {
                        try
                        {
                            XElement rsp = XElement.Load(r.Result);
                            XElement err = rsp.Element("err");
                            result = err == null ? new AsyncResult<string>((string)rsp.Element("photoid"))
                                : new AsyncResult<string>(new FlickrException((int)err.Attribute("code"), (string)err.Attribute("msg")));
                        }
                        catch (Exception ex)
                        {
                            result = new AsyncResult<string>(ex);
                        }
                    }
                    completed(result);
                });
        }
        #endregion

        #region Helper
        /// <summary>
        /// A write call whose answer carries nothing but its stat.
        /// </summary>
        private void PostAsync(string method, IDictionary<string, string> parameters, Action<AsyncResult> completed)
        {
            CallAsync<FlickrResponse>(method, parameters, "POST", r => completed(r.Error == null ? new AsyncResult() : new AsyncResult(r.Error)));
        }

        /// <summary>
        /// Signs and sends a REST call (the arguments in the URL, answers in plain JSON) and reads
        /// its answer as T; a "fail" answer is reported as a FlickrException.
        /// </summary>
        private void CallAsync<T>(string method, IDictionary<string, string> parameters, string httpMethod, Action<AsyncResult<T>> completed)
            where T : FlickrResponse
        {
            var arguments = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>())
            {
                { "method", method }, { "format", "json" }, { "nojsoncallback", "1" }
            };
            string url = CreateOAuthUrl(RestUri, _consumerKey, _consumerSecret, _token, _tokenSecret, httpMethod: httpMethod, extraParameters: arguments);

            HttpWebRequest request = CreateRequest(new Uri(url));
            request.Method = httpMethod;
            if (httpMethod == "POST")
            {
                request.ContentLength = 0;
            }
            request.BeginGetResponse(asyncResponse =>
            {
                AsyncResult<T> result;
                try
                {
                    WebResponse response = request.EndGetResponse(asyncResponse);
                    var jsonSerializer = new DataContractJsonSerializer(typeof(T));
                    T answer = (T)jsonSerializer.ReadObject(response.GetResponseStream());
                    result = answer.Stat == "ok" ? new AsyncResult<T>(answer) : new AsyncResult<T>(new FlickrException(answer.Code, answer.Message));
                }
                catch (Exception ex)
                {
                    result = new AsyncResult<T>(ex);
                }
                completed(result);
            }, null);
        }

        /// <summary>
        /// Every request uses the client HTTP stack.
        /// </summary>
        private static HttpWebRequest CreateRequest(Uri uri)
        {
            return WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
        }
        #endregion
    }
}
