using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Facebook
{
    #region Graph objects

    /// <summary>
    /// A user, as /me and the likes and comment authors give it.
    /// </summary>
    [DataContract]
    public class User
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// A photo album; Privacy is the lower-case privacy value (everyone, all_friends, self).
    /// </summary>
    [DataContract]
    public class Album
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }

        [DataMember(Name = "count")]
        public int? Count { get; set; }

        [DataMember(Name = "privacy")]
        public string Privacy { get; set; }
    }

    /// <summary>
    /// A photo: Name is its caption, Picture its thumbnail and Source the full image.
    /// </summary>
    [DataContract]
    public class Photo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "picture")]
        public string Picture { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "width")]
        public double Width { get; set; }

        [DataMember(Name = "height")]
        public double Height { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }
    }

    /// <summary>
    /// A comment; CreatedTime is the service's time text (2012-04-22T00:36:30+0000).
    /// </summary>
    [DataContract]
    public class Comment
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "from")]
        public User From { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "created_time")]
        public string CreatedTime { get; set; }
    }

    [DataContract]
    internal class GraphList<T>
    {
        [DataMember(Name = "data")]
        public List<T> Data { get; set; }
    }

    [DataContract]
    internal class GraphId
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract]
    internal class GraphErrorResponse
    {
        [DataMember(Name = "error")]
        public GraphError Error { get; set; }
    }

    [DataContract]
    internal class GraphError
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "code")]
        public int Code { get; set; }
    }

    /// <summary>
    /// An error the service answered: its message, type (OAuthException for a token it doesn't
    /// take) and code (190 for an invalid token).
    /// </summary>
    public class FacebookException : Exception
    {
        internal FacebookException(GraphError error, Exception innerException)
            : base(error.Message, innerException)
        {
            Type = error.Type;
            Code = error.Code;
        }

        public string Type { get; private set; }

        public int Code { get; private set; }
    }

    #endregion

    /// <summary>
    /// Wraps the Graph API; every call sends the access token given to the constructor as the
    /// access_token query parameter. Callbacks run on a background thread.
    /// </summary>
    public class FacebookClient : OAuth2Client
    {
        private static readonly string ApiUrl = "https://graph.facebook.com/";

        private static readonly string DialogUrl = "https://www.facebook.com/dialog/oauth";

        private string _accessToken;

        public FacebookClient(string accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>
        /// The sign-in dialog's address for the implicit flow (response_type=token): the service
        /// ends at redirectUri with #access_token=... in the fragment.
        /// </summary>
        public static string GetRequestUrl(string clientId, string permissions, string redirectUri, string display)
        {
            return GetRequestUrl(DialogUrl, clientId, permissions, redirectUri, "token", null, null, display);
        }

        #region Graph calls

        /// <summary>
        /// The signed-in user (/me); fails when the token is not taken.
        /// </summary>
        public void GetUserAsync(Action<AsyncResult<User>> completed)
        {
            Send<User>("GET", "me", null, null, completed);
        }

        /// <summary>
        /// One page of the user's albums, from offset.
        /// </summary>
        public void GetAlbumsAsync(int offset, int limit, Action<AsyncResult<IList<Album>>> completed)
        {
            GetListAsync<Album>("me/albums", offset, limit, completed);
        }

        /// <summary>
        /// One page of an album's photos, from offset.
        /// </summary>
        public void GetPhotosAsync(string albumId, int offset, int limit, Action<AsyncResult<IList<Photo>>> completed)
        {
            GetListAsync<Photo>(albumId + "/photos", offset, limit, completed);
        }

        public void GetAlbumAsync(string albumId, Action<AsyncResult<Album>> completed)
        {
            Send<Album>("GET", albumId, null, null, completed);
        }

        public void GetPhotoAsync(string photoId, Action<AsyncResult<Photo>> completed)
        {
            Send<Photo>("GET", photoId, null, null, completed);
        }

        /// <summary>
        /// Creates an album; privacy is the privacy value (EVERYONE, ALL_FRIENDS or SELF). Gives
        /// the new album's id.
        /// </summary>
        public void CreateAlbumAsync(string name, string message, string privacy, Action<AsyncResult<string>> completed)
        {
            var form = new Dictionary<string, string>
            {
                { "name", name },
                { "message", message },
                { "privacy", "{\"value\":\"" + privacy + "\"}" }
            };
            Send<GraphId>("POST", "me/albums", null, form, Map(completed, (GraphId r) => r.Id));
        }

        /// <summary>
        /// Uploads a photo into an album with message as its caption. Gives the new photo's id.
        /// </summary>
        public void UploadPhotoAsync(string albumId, string message, string fileName, string contentType, Stream fileStream,
            Action<double> progressChanged, Action<AsyncResult<string>> completed)
        {
            var values = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(message)) values.Add("message", message);

            new MultiPartPostRequest().BeginUpload(BuildApiUri(albumId + "/photos"), "multipart/form-data", values,
                new MultiPartPostPart[] {
                    new MultiPartPostPart {
                        FileStream = fileStream,
                        FileName = fileName,
                        ContentType = contentType
                    }
                },
                progressChanged,
                r =>
                {
                    if (r.Error == null)
                    {
                        try
                        {
                            completed(new AsyncResult<string>(Read<GraphId>(r.Result).Id));
                        }
                        catch (Exception exception)
                        {
                            completed(new AsyncResult<string>(exception));
                        }
                    }
                    else
                    {
                        completed(new AsyncResult<string>(ProcessException(r.Error)));
                    }
                });
        }

        /// <summary>
        /// The bytes at a photo's source, in a stream at its start.
        /// </summary>
        public void DownloadAsync(Uri source, Action<AsyncResult<Stream>> completed)
        {
            var request = CreateRequest(source);
            request.BeginGetResponse(asyncResponse =>
            {
                try
                {
                    var memoryStream = new MemoryStream();
                    using (var response = request.EndGetResponse(asyncResponse))
                    {
                        response.GetResponseStream().CopyTo(memoryStream);
                    }
                    memoryStream.Position = 0;
                    completed(new AsyncResult<Stream>(memoryStream));
                }
                catch (Exception exception)
                {
                    completed(new AsyncResult<Stream>(ProcessException(exception)));
                }
            }, null);
        }

        public void GetCommentsAsync(string objectId, Action<AsyncResult<IList<Comment>>> completed)
        {
            Send<GraphList<Comment>>("GET", objectId + "/comments", null, null, Map(completed, (GraphList<Comment> r) => r.Data));
        }

        public void AddCommentAsync(string objectId, string message, Action<AsyncResult> completed)
        {
            Send<GraphId>("POST", objectId + "/comments", null, new Dictionary<string, string> { { "message", message } }, completed);
        }

        /// <summary>
        /// The users who like the object.
        /// </summary>
        public void GetLikesAsync(string objectId, Action<AsyncResult<IList<User>>> completed)
        {
            Send<GraphList<User>>("GET", objectId + "/likes", null, null, Map(completed, (GraphList<User> r) => r.Data));
        }

        /// <summary>
        /// The signed-in user likes the object.
        /// </summary>
        public void AddLikeAsync(string objectId, Action<AsyncResult> completed)
        {
            Send<bool>("POST", objectId + "/likes", null, new Dictionary<string, string>(), completed);
        }

        /// <summary>
        /// The signed-in user no longer likes the object.
        /// </summary>
        public void RemoveLikeAsync(string objectId, Action<AsyncResult> completed)
        {
            Send<bool>("DELETE", objectId + "/likes", null, null, completed);
        }

        #endregion

        #region Requests

        private void GetListAsync<T>(string path, int offset, int limit, Action<AsyncResult<IList<T>>> completed)
        {
            var parameters = new Dictionary<string, string> { { "limit", limit.ToString() }, { "offset", offset.ToString() } };
            Send<GraphList<T>>("GET", path, parameters, null, Map(completed, (GraphList<T> r) => r.Data));
        }

        /// <summary>
        /// A callback for a T answer that hands on the part of it that select picks.
        /// </summary>
        private static Action<AsyncResult<T>> Map<T, R>(Action<AsyncResult<R>> completed, Func<T, R> select)
        {
            return r => completed(r.Error == null ? new AsyncResult<R>(select(r.Result)) : new AsyncResult<R>(r.Error));
        }

        /// <summary>
        /// The parameters, then access_token, in the query of the path on the API host.
        /// </summary>
        private Uri BuildApiUri(string path, IDictionary<string, string> parameters = null)
        {
            var query = (parameters ?? new Dictionary<string, string>())
                .Select(pair => pair.Key + "=" + HttpUtility.UrlEncode(pair.Value))
                .Concat(new[] { "access_token=" + HttpUtility.UrlEncode(_accessToken) });
            return new Uri(ApiUrl + path + "?" + string.Join("&", query.ToArray()));
        }

        /// <summary>
        /// Sends the request (with the form, when given, as its url-encoded body) and reads the
        /// answer as T; an error answer becomes a FacebookException.
        /// </summary>
        private void Send<T>(string method, string path, IDictionary<string, string> parameters, IDictionary<string, string> form, Action<AsyncResult<T>> completed)
        {
            var request = CreateRequest(BuildApiUri(path, parameters));
            request.Method = method;

            Action getResponse = () => request.BeginGetResponse(asyncResponse =>
            {
                try
                {
                    T result;
                    using (var response = request.EndGetResponse(asyncResponse))
                    {
                        result = Read<T>(response.GetResponseStream());
                    }
                    completed(new AsyncResult<T>(result));
                }
                catch (Exception exception)
                {
                    completed(new AsyncResult<T>(ProcessException(exception)));
                }
            }, null);

            if (form == null)
            {
                getResponse();
                return;
            }

            request.ContentType = "application/x-www-form-urlencoded";
            request.BeginGetRequestStream(asyncRequest =>
            {
                try
                {
                    var body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(pair => pair.Key + "=" + HttpUtility.UrlEncode(pair.Value ?? "")).ToArray()));
                    using (var stream = request.EndGetRequestStream(asyncRequest))
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    getResponse();
                }
                catch (Exception exception)
                {
                    completed(new AsyncResult<T>(ProcessException(exception)));
                }
            }, null);
        }

        private static T Read<T>(Stream stream)
        {
            var ser = new DataContractJsonSerializer(typeof(T));
            return (T)ser.ReadObject(stream);
        }

        private static HttpWebRequest CreateRequest(Uri uri)
        {
            return WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
        }

        /// <summary>
        /// An error answer with Graph's error body becomes a FacebookException; anything else is
        /// passed on as it is.
        /// </summary>
        private static Exception ProcessException(Exception exc)
        {
            var webException = exc as WebException;
            if (webException != null && webException.Response != null)
            {
                try
                {
                    var response = Read<GraphErrorResponse>(webException.Response.GetResponseStream());
                    if (response.Error != null)
                    {
                        return new FacebookException(response.Error, exc);
                    }
                }
                catch { }
            }
            return exc;
        }

        #endregion
    }
}
