namespace Obvovia.Phone.SkyDrive
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Windows;

    using Obvovia.Phone.Common;

    /// <summary>
    /// Wraps the Live Connect REST API; every API call appends the access token given to the
    /// constructor as a query parameter.
    /// </summary>
    public class SkyDriveClient : OAuth2Client
    {
        private static readonly string ApiServiceUri = "https://apis.live.net/v5.0/";

        private static readonly string OAuthUri = "https://oauth.live.com/token";

        private string _accessToken;

        /// <summary>
        /// Leaves the access token null, so API calls send an empty access_token value until a
        /// token is supplied.
        /// </summary>
        public SkyDriveClient()
        {
        }

        public SkyDriveClient(string accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>
        /// Defaults the redirect to the desktop callback page and asks for the "code" response
        /// type, so the result is an authorization code to pass to ExchangeCodeForAccessTokenAsync.
        /// </summary>
        public static string GetRequestUrl(string clientId, string scope, string callbackUrl = "https://oauth.live.com/desktop", string display = null)
        {
            return GetRequestUrl("https://login.live.com/oauth20_authorize.srf", clientId, scope, callbackUrl, "code", null, null, display);
        }

        /// <summary>
        /// Sends the exchange to the fixed token endpoint in OAuthUri.
        /// </summary>
        public static void ExchangeCodeForAccessTokenAsync(string code, string clientId, string clientSecret, string callbackUrl, Action<AsyncResult<OAuth2Token>> completed)
        {
            ExchangeCodeForAccessTokenAsync(OAuthUri, code, clientId, clientSecret, callbackUrl, completed);
        }

        /// <summary>
        /// Uses the same token endpoint as the code exchange.
        /// </summary>
        public static void RefreshAccessTokenAsync(string refreshToken, string clientId, string clientSecret, Action<AsyncResult<OAuth2Token>> completed)
        {
            RefreshAccessTokenAsync(OAuthUri, refreshToken, clientId, clientSecret, completed);
        }

        /// <summary>
        /// Build an authorization URI.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh826557.aspx#auth_request">Authorization request</seealso>
        /// <param name="ClientId">The client ID you received when you registered your app with Microsoft account.</param>
        /// <param name="oauthAuthorizeUri">An OAuth authorize URI that is appropriate for the your user's locale.
        /// <para>For example: https://login.live.com/oauth20_authorize.srf</para></param>
        /// <param name="redirectUri">A URI that the user will be redirected to after they're authenticated.</param>
        /// <param name="scopes"></param>
        /// <returns>URI that display an authorization page</returns>
        internal static Uri BuildOAuthUri(string ClientId,
            string oauthAuthorizeUri, string redirectUri, params string[] scopes)
        {
            // Each value is URL-encoded on its own, and the scopes are joined with spaces before
            // encoding, so "wl.basic" and "wl.skydrive" become "wl.basic%20wl.skydrive".
            var queryString = new List<string>();
            queryString.Add("client_id=" + HttpUtility.UrlEncode(ClientId));
            queryString.Add("scope=" + HttpUtility.UrlEncode(string.Join(" ", scopes)));
            queryString.Add("response_type=code");
            queryString.Add("redirect_uri=" + HttpUtility.UrlEncode(redirectUri));

            // Setting Query replaces any query string already on oauthAuthorizeUri.
            return new UriBuilder(oauthAuthorizeUri) { Query = string.Join("&", queryString.ToArray()) }.Uri;
        }

        /// <summary>
        /// Build an authorization token exchange URI.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh826557.aspx#auth_code">Authorization code</seealso>
        /// <param name="ClientId">The client ID you received when you registered your app with Microsoft account.</param>
        /// <param name="ClientSecret"></param>
        /// <param name="code"></param>
        /// <param name="redirectUri">A URI that the user will be redirected to after they're authenticated.</param>
        /// <returns></returns>
        internal static Uri BuildOAuthTokenUri(string ClientId, string ClientSecret,
            string code, string redirectUri)
        {
            // The secret and the code are added without URL encoding, so the caller must pass
            // values that are already safe in a query string.
            string[] qs = new string[]{
                "client_id=" + HttpUtility.UrlEncode(ClientId),
                "redirect_uri=" + HttpUtility.UrlEncode(redirectUri),
                "client_secret=" + ClientSecret,
                "code=" + code,
                "grant_type=authorization_code"
            };

            return new UriBuilder(OAuthUri) { Query = string.Join("&", qs) }.Uri;
        }

        /// <summary>
        /// The access token is always the last query parameter; other parameters come first, joined
        /// by "&amp;" with their values encoded. For example, "q" set to "cat" gives
        /// "q=cat&amp;access_token=...".
        /// </summary>
        private Uri BuildApiUri(string path, IDictionary<string, string> parameters = null)
        {
            var uriBuilder = new UriBuilder(ApiServiceUri);
            // The path is appended to the "v5.0/" base path, so "me/skydrive" gives
            // "/v5.0/me/skydrive".
            uriBuilder.Path += path;
            // When parameters is null or empty, the query holds only access_token and no leading
            // "&".
            uriBuilder.Query =
                ((parameters != null && parameters.Count() > 0) ?
                string.Join("&", parameters.Select(pair => pair.Key + "=" + HttpUtility.UrlEncode(pair.Value)).ToArray())
                 + "&" : "")
                + "access_token=" + HttpUtility.UrlEncode(_accessToken);
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Gets the collection of children of a folder.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243641.aspx">Get a folder's contents</seealso>
        /// <param name="folderId">
        /// The folder ID. The default behavior is to return subfolders and files contained within the user's SkyDrive root folder.
        /// <para>
        /// To get subfolders and files of a folder other than the user root folder, set this parameter to the following format:
        /// folder.&lt;cid&gt;.&lt;resource_id&gt;.
        /// </para>
        /// </param>
        /// <param name="offset">Offset of the first result returned (currently not implemented).</param>
        /// <param name="limit">Limit the number of results returned (currently not implemented).</param>
        /// <param name="sortBy">
        /// Sort returned properties (currently not implemented).
        /// <para>
        /// For example, you can set this parameter to name,created_time or 
        /// size.desc to sort by file name in ascending order and then 
        /// file size in descending order.
        /// </para>
        /// Sortable properties include: name, size, created_time, and updated_time.
        /// </param>
        /// <param name="filter">Filter the returned items.</param>
        /// <param name="completed"></param>
        public void GetItemsAsync(string folderId,
            int? offset = null, int? limit = null,
            string sortBy = null,
            string filter = null,
            Action<AsyncResult<IList<Item>>> completed = null)
        {
            // Only the filter is sent; offset, limit and sortBy are accepted but never added to
            // the query.
            var queryBuilder = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(filter)) queryBuilder.Add("filter", filter);

            // An empty or whitespace folderId lists the root through "me/skydrive/files".
            var uri = BuildApiUri(GetFolderPath(folderId) + "/files", queryBuilder);

            HttpWebRequest client = CreateRequest(uri);
            // The callback runs on a background thread, so completed is called off the UI thread
            // and the caller has to dispatch any UI work.
            client.BeginGetResponse(r =>
            {
                try
                {
                    var response = client.EndGetResponse(r);

                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SkyDriveItems));
                    var result = ((SkyDriveItems)ser.ReadObject(response.GetResponseStream()));
                    var itemCollection = result.data;
                    // completed is optional in the signature; without it the answer is dropped.
                    completed?.Invoke(new AsyncResult<IList<Item>>(itemCollection));
                }
                catch (Exception exception)
                {
                    // Every failure, including one while reading the JSON, reaches the caller as a
                    // result that holds a SkyDriveException and is never thrown.
                    completed?.Invoke(new AsyncResult<IList<Item>>(ProcessException(exception)));
                }
            }, null);
        }

        /// <summary>
        /// Get details about an item.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243648.aspx">Get folder details</seealso>
        /// <param name="folderId">The folder ID. When you get a folder, this is the ID for the folder being returned.</param>
        /// <param name="completed"></param>
        public void GetItemAsync(string folderId, Action<AsyncResult<Item>> completed = null)
        {
            var queryBuilder = new Dictionary<string, string>();

            // An empty query dictionary adds no parameters, so only the access token is sent.
            var uri = BuildApiUri(GetFolderPath(folderId), queryBuilder);

            HttpWebRequest client = CreateRequest(uri);
            client.BeginGetResponse(r =>
            {
                try
                {
                    var response = client.EndGetResponse(r);

                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Item));
                    var result = ((Item)ser.ReadObject(response.GetResponseStream()));
                    completed?.Invoke(new AsyncResult<Item>(result));
                }
                catch (Exception exception)
                {
                    completed?.Invoke(new AsyncResult<Item>(ProcessException(exception)));
                }
            }, null);
        }

        /// <summary>
        /// Search for content.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243645.aspx">Search folders</seealso>
        /// <param name="query">The query string.</param>
        /// <param name="offset">
        /// Limit the number of results returned.
        /// <para>For example, if you want to get 20 results at a time, set this value to 0 to get enumerate results 1-20, then set this value to 20 to get results 21-40, then 40, then 60, 
        /// and so on.
        /// </para></param>
        /// <param name="limit">Limit the number of objects returned.</param>
        /// <param name="sortBy">
        /// Sort returned properties (currently not implemented).
        /// <para>
        /// For example, you can set this parameter to name,created_time or 
        /// size.desc to sort by file name in ascending order and then 
        /// file size in descending order.
        /// </para>
        /// Sortable properties include: name, size, created_time, and updated_time.
        /// </param>
        /// <param name="filter">Filter the returned items.</param>
        /// <param name="completed"></param>
        public void SearchAsync(string query,
            int? offset = null, int? limit = null,
            string sortBy = null,
            string filter = null,
            Action<AsyncResult<IList<Item>>> completed = null)
        {
            var queryBuilder = new Dictionary<string, string>();
            // offset and limit are sent only when they have a value; sortBy is never sent.
            if (offset.HasValue) queryBuilder.Add("offset", offset.Value.ToString());
            if (limit.HasValue) queryBuilder.Add("limit", limit.Value.ToString());
            // q is always added; a null query is encoded as an empty value.
            queryBuilder.Add("q", query);
            if (!string.IsNullOrEmpty(filter)) queryBuilder.Add("filter", filter);

            var uri = BuildApiUri("me/skydrive/search", queryBuilder);

            HttpWebRequest client = CreateRequest(uri);
            client.BeginGetResponse(r =>
            {
                try
                {
                    var response = client.EndGetResponse(r);

                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SkyDriveItems));
                    var result = ((SkyDriveItems)ser.ReadObject(response.GetResponseStream()));
                    var itemCollection = result.data;
                    completed?.Invoke(new AsyncResult<IList<Item>>(itemCollection));
                }
                catch (Exception exception)
                {
                    completed?.Invoke(new AsyncResult<IList<Item>>(ProcessException(exception)));
                }
            }, null);
        }

        /// <summary>
        /// Gets the comments for a file.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243638.aspx">Get file comments</seealso>
        /// <param name="itemId">The file ID. </param>
        /// <param name="offset">Offset of the first result returned (currently not implemented).</param>
        /// <param name="limit">Limit the number of objects returned (currently not implemented).</param>
        /// <param name="sortBy">
        /// Sort returned properties (currently not implemented).
        /// <para>
        /// For example, you can set this parameter to name,created_time or 
        /// size.desc to sort by file name in ascending order and then 
        /// file size in descending order.
        /// </para>
        /// Sortable properties include: name, size, created_time, and updated_time.
        /// </param>
        /// <param name="filter">Filter the returned items.</param>
        /// <param name="completed"></param>
        public void GetCommentsAsync(string itemId,
            int? offset = null, int? limit = null,
            string sortBy = null,
            string filter = null,
            Action<AsyncResult<IList<Comment>>> completed = null)
        {
            var queryBuilder = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(filter)) queryBuilder.Add("filter", filter);

            // An empty itemId falls back to "me/skydrive", giving "me/skydrive/comments".
            var uri = BuildApiUri(GetFolderPath(itemId) + "/comments", queryBuilder);

            HttpWebRequest client = CreateRequest(uri);
            client.BeginGetResponse(r =>
            {
                try
                {
                    var response = client.EndGetResponse(r);

                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SkyDriveComments));
                    var result = ((SkyDriveComments)ser.ReadObject(response.GetResponseStream()));
                    var itemCollection = result.data;
                    completed?.Invoke(new AsyncResult<IList<Comment>>(itemCollection));
                }
                catch (Exception exception)
                {
                    completed?.Invoke(new AsyncResult<IList<Comment>>(ProcessException(exception)));
                }
            }, null);
        }

        /// <summary>
        /// Get the storage quota information for the signed in user's SkyDrive.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243633.aspx">Get storage quota for the signed in user's SkyDrive</seealso>
        /// <param name="completed"></param>
        public void GetQuotaAsync(Action<AsyncResult<Quota>> completed = null)
        {
            // No parameter dictionary is passed, so the query holds only access_token.
            var uri = BuildApiUri("me/skydrive/quota");

            HttpWebRequest client = CreateRequest(uri);
            client.BeginGetResponse(r =>
            {
                try
                {
                    var response = client.EndGetResponse(r);

                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Quota));
                    var result = ((Quota)ser.ReadObject(response.GetResponseStream()));
                    completed?.Invoke(new AsyncResult<Quota>(result));
                }
                catch (Exception exception)
                {
                    completed?.Invoke(new AsyncResult<Quota>(ProcessException(exception)));
                }
            }, null);
        }

        /// <summary>
        /// Upload a new file to a folder.
        /// </summary>
        /// <remarks>
        /// NOTE: Executing this method will upload the specified file to the specified folder on SkyDrive. 
        /// If there is already a file with the specified name in the specified folder it will be replaced 
        /// by this method call. 
        ///
        /// The maximum file size that can be uploaded in a single command is 100 MB for individual 
        /// accounts and 50 MB for users with free accounts. If you need to quickly upload files of larger sizes, 
        /// you may want to use the Background Transfer Service to copy from a local file to the folder. 
        /// You can use BackgroundTransferPreferences to check to see if the user is using a Wifi network to connect.
        /// </remarks>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243646.aspx">Upload a file</seealso>
        /// <param name="folderId"></param>
        /// <param name="fileName"></param>
        /// <param name="contentType"></param>
        /// <param name="fileStream"></param>
        /// <param name="progressChanged"></param>
        /// <param name="completed"></param>
        public void UploadFileAsync(string folderId,
            string fileName, string contentType, Stream fileStream,
            Action<double> progressChanged,
            Action<AsyncResult<Item>> completed)
        {
            var multipartRequest = new MultiPartPostRequest();
            // Sent as the query parameter overwrite=false.
            var parameters = new Dictionary<string, string> { { "overwrite", "false" } };

            // The parameters are built into the URI, so the multipart body carries only the file
            // part.
            multipartRequest.BeginUpload(BuildApiUri(string.Format("{0}/files", GetFolderPath(folderId)), parameters),
                 "multipart/form-data",
                 null,
                 new MultiPartPostPart[] {
                new MultiPartPostPart {
                    FileStream = fileStream,
                    ContentType = contentType,
                    FileName = fileName
                }
             },
             progressChanged,
            (r) =>
            {
                // The result stream is read only on success; an error from the upload is
                // translated in the same way as the other calls.
                if (r.Error == null)
                {
                    var ser = new DataContractJsonSerializer(typeof(Item));
                    var item = ser.ReadObject(r.Result) as Item;
                    completed(new AsyncResult<Item>(item));
                }
                else
                {
                    completed(new AsyncResult<Item>(ProcessException(r.Error)));
                }
            });
        }

        /// <summary>
        /// Deletes a file or a folder on SkyDrive.
        /// </summary>
        /// <param name="itemId">The ID of the item being deleted.</param>
        /// <param name="completed"></param>
        public void DeleteItemAsync(string itemId, Action<AsyncResult> completed)
        {
            // The itemId is used as the API path as given; it is not replaced with the root path
            // when empty.
            UriBuilder uriBuilder = new UriBuilder(BuildApiUri(itemId, null));
            HttpWebRequest client = CreateRequest(uriBuilder.Uri);
            // DELETE sends no body, so the response is requested directly without opening a
            // request stream.
            client.Method = "DELETE";
            client.BeginGetResponse(r =>
            {
                try
                {
                    client.EndGetResponse(r);

                    // The response body is not read; a success result means only that the request
                    // returned without error.
                    completed(new AsyncResult());
                }
                catch (Exception exception)
                {
                    completed(new AsyncResult(ProcessException(exception)));
                }
            }, null);
        }

        /// <summary>
        /// Creates a new folder in a specified parent folder.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243640.aspx">Create a folder in a folder</seealso>
        /// <param name="folderId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="completed"></param>
        public void CreateFolderAsync(string folderId,
            string name, string description,
            Action<AsyncResult<Item>> completed)
        {
            // The new folder is POSTed to the parent's own path; an empty folderId creates it
            // under the root.
            var uri = BuildApiUri(GetFolderPath(folderId));

            HttpWebRequest client = CreateRequest(uri);
            client.Method = "POST";
            client.ContentType = "application/json";
            // The body has to be written and the stream closed before BeginGetResponse; the
            // request is sent only after the stream is closed.
            client.BeginGetRequestStream(delegate(IAsyncResult r)
            {
                try
                {
                    var stream = client.EndGetRequestStream(r);
                    var requestJson = GetDirectoryJson(name, description);
                    var requestBuffer = Encoding.UTF8.GetBytes(requestJson);

                    stream.Write(requestBuffer, 0, requestBuffer.Length);
                    stream.Close();

                    client.BeginGetResponse((r2) =>
                    {
                        try
                        {
                            var wr = client.EndGetResponse(r2);
                            var ser = new DataContractJsonSerializer(typeof(Item));
                            var item = ser.ReadObject(wr.GetResponseStream()) as Item;
                            completed(new AsyncResult<Item>(item));
                        }
                        catch (Exception e)
                        {
                            completed(new AsyncResult<Item>(ProcessException(e)));
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    // Catches failures in opening or writing the request stream; failures after
                    // the response is requested are reported by the inner handler.
                    completed(new AsyncResult<Item>(ProcessException(e)));
                }

            }, null);
        }

        /// <summary>
        /// Creates a new album in a specified folder.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243640.aspx">Create a folder in a folder</seealso>
        /// <param name="folderId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="completed"></param>
        public void CreateAlbumAsync(string folderId,
            string name, string description,
            Action<AsyncResult<Item>> completed)
        {
            // An empty folderId posts to "me/albums", which creates an album at the top level
            // instead of a folder.
            var uri = BuildApiUri(GetAlbumPath(folderId));

            HttpWebRequest client = CreateRequest(uri);
            client.Method = "POST";
            client.ContentType = "application/json";
            client.BeginGetRequestStream(delegate(IAsyncResult r)
            {
                try
                {
                    var stream = client.EndGetRequestStream(r);
                    var requestJson = GetDirectoryJson(name, description);
                    var requestBuffer = Encoding.UTF8.GetBytes(requestJson);

                    stream.Write(requestBuffer, 0, requestBuffer.Length);
                    stream.Close();

                    client.BeginGetResponse((r2) =>
                    {
                        try
                        {
                            var wr = client.EndGetResponse(r2);
                            var ser = new DataContractJsonSerializer(typeof(Item));
                            var item = ser.ReadObject(wr.GetResponseStream()) as Item;
                            completed(new AsyncResult<Item>(item));
                        }
                        catch (Exception e)
                        {
                            completed(new AsyncResult<Item>(ProcessException(e)));
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    completed(new AsyncResult<Item>(ProcessException(e)));
                }

            }, null);
        }

        /// <summary>
        /// Move a file from one folder to another on SkyDrive.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243641.aspx">Move a file</seealso>
        /// <param name="fileId">The ID of the file being moved.</param>
        /// <param name="folderDestinationId">The ID of the folder file is to be moved to.</param>
        /// <param name="completed"></param>
        public void MoveFileAsync(string fileId, string folderDestinationId,
            Action<AsyncResult<Item>> completed)
        {
            var uri = BuildApiUri(fileId);

            HttpWebRequest client = CreateRequest(uri);
            // MOVE is not a standard HTTP verb; it is sent through the client HTTP stack created
            // in CreateRequest.
            client.Method = "MOVE";
            client.ContentType = "application/json";
            client.BeginGetRequestStream(delegate(IAsyncResult r)
            {
                try
                {
                    var stream = client.EndGetRequestStream(r);
                    // The JSON is built by concatenation with an unquoted key; the ID is not
                    // escaped, so a quote or backslash in it changes the body.
                    var requestJson = "{destination: \"" + folderDestinationId + "\"}";
                    var requestBuffer = Encoding.UTF8.GetBytes(requestJson);

                    stream.Write(requestBuffer, 0, requestBuffer.Length);
                    stream.Close();

                    client.BeginGetResponse((r2) =>
                    {
                        try
                        {
                            var wr = client.EndGetResponse(r2);
                            var ser = new DataContractJsonSerializer(typeof(Item));
                            var item = ser.ReadObject(wr.GetResponseStream()) as Item;
                            completed(new AsyncResult<Item>(item));
                        }
                        catch (Exception e)
                        {
                            completed(new AsyncResult<Item>(ProcessException(e)));
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    completed(new AsyncResult<Item>(ProcessException(e)));
                }

            }, null);
        }

        /// <summary>
        /// Copies a file from one folder to another on SkyDrive.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243630.aspx">Copy a file</seealso>
        /// <param name="fileId">The ID of the file being copied.</param>
        /// <param name="folderDestinationId">The ID of the folder file is to be copied to.</param>
        /// <param name="completed"></param>
        public void CopyFileAsync(string fileId, string folderDestinationId,
            Action<AsyncResult<Item>> completed)
        {
            var uri = BuildApiUri(fileId);

            HttpWebRequest client = CreateRequest(uri);
            // COPY, like MOVE, is a nonstandard verb sent with a JSON destination body.
            client.Method = "COPY";
            client.ContentType = "application/json";
            client.BeginGetRequestStream(delegate(IAsyncResult r)
            {
                try
                {
                    var stream = client.EndGetRequestStream(r);
                    var requestJson = "{destination: \"" + folderDestinationId + "\"}";
                    var requestBuffer = Encoding.UTF8.GetBytes(requestJson);

                    stream.Write(requestBuffer, 0, requestBuffer.Length);
                    stream.Close();

                    client.BeginGetResponse((r2) =>
                    {
                        try
                        {
                            var wr = client.EndGetResponse(r2);
                            var ser = new DataContractJsonSerializer(typeof(Item));
                            var item = ser.ReadObject(wr.GetResponseStream()) as Item;
                            completed(new AsyncResult<Item>(item));
                        }
                        catch (Exception e)
                        {
                            completed(new AsyncResult<Item>(ProcessException(e)));
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    completed(new AsyncResult<Item>(ProcessException(e)));
                }

            }, null);
        }

        /// <summary>
        /// Updates the values of an existing folder.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243642.aspx">Update folder</seealso>
        /// <param name="directoryId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="completed"></param>
        public void UpdateDirectoryAsync(string directoryId,
            string name, string description,
            Action<AsyncResult<Item>> completed)
        {
            var uri = BuildApiUri(directoryId);

            HttpWebRequest client = CreateRequest(uri);
            client.Method = "PUT";
            client.ContentType = "application/json";
            client.BeginGetRequestStream(delegate(IAsyncResult r)
            {
                try
                {
                    var stream = client.EndGetRequestStream(r);
                    var requestJson = GetDirectoryJson(name, description);
                    var requestBuffer = Encoding.UTF8.GetBytes(requestJson);

                    stream.Write(requestBuffer, 0, requestBuffer.Length);
                    stream.Close();

                    client.BeginGetResponse((r2) =>
                    {
                        try
                        {
                            var wr = client.EndGetResponse(r2);
                            var ser = new DataContractJsonSerializer(typeof(Item));
                            var item = ser.ReadObject(wr.GetResponseStream()) as Item;
                            completed(new AsyncResult<Item>(item));
                        }
                        catch (Exception e)
                        {
                            completed(new AsyncResult<Item>(ProcessException(e)));
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    completed(new AsyncResult<Item>(ProcessException(e)));
                }

            }, null);
        }

        /// <summary>
        /// Updates the values of an existing file.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/hh243631.aspx">Update file</seealso>
        /// <param name="fileId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="completed"></param>
        public void UpdateFileAsync(string fileId,
            string name, string description,
            Action<AsyncResult<Item>> completed)
        {
            // Files and folders are updated by the same PUT of name and description to the item's
            // ID path.
            UpdateDirectoryAsync(fileId, name, description, completed);
        }

        #region Internal methods

        /// <summary>
        /// Whitespace counts as empty, so "  " also maps to the root folder.
        /// </summary>
        private static string GetFolderPath(string folderId)
        {
            if (!string.IsNullOrWhiteSpace(folderId)) return folderId;
            return "me/skydrive";
        }

        private static string GetAlbumPath(string folderId)
        {
            if (!string.IsNullOrWhiteSpace(folderId)) return folderId;
            return "me/albums";
        }

        /// <summary>
        /// Serializes an Item that holds only a name and a description; Id and the other optional
        /// members are left out because of EmitDefaultValue = false.
        /// </summary>
        private string GetDirectoryJson(string name, string description)
        {
            var folder = new Item() { Name = name, Description = description };
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Item));
            var memoryStream = new MemoryStream();
            // The reader is created before the write but reads only after the seek back to
            // position 0; without the seek ReadToEnd would return an empty string.
            var reader = new StreamReader(memoryStream);
            ser.WriteObject(memoryStream, folder);
            memoryStream.Flush();
            memoryStream.Seek(0, SeekOrigin.Begin);
            var json = reader.ReadToEnd();
            memoryStream.Close();
            return json;
        }

        private HttpWebRequest CreateRequest(Uri uri)
        {
            // The client HTTP stack, unlike the browser stack, allows custom verbs such as MOVE
            // and COPY.
            return System.Net.Browser.WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
        }

        private static SkyDriveException ProcessException(Exception exc)
        {
            // Only a WebException that carries a response body is turned into a service error;
            // anything else is wrapped as it is.
            if (exc is WebException)
            {
                try
                {
                    var webException = exc as WebException;
                    if (webException.Response != null)
                    {
                        var stream = webException.Response.GetResponseStream();
                        var ser = new DataContractJsonSerializer(typeof(ErrorResponse));
                        // If the body is not JSON in the error format, the read throws, the empty
                        // catch swallows it, and the original exception is wrapped instead.
                        var response = ser.ReadObject(stream) as ErrorResponse;

                        return new SkyDriveException(response.Error);
                    }
                }
                catch { }
            }
            return new SkyDriveException(exc);
        }

        #endregion

    }
}
