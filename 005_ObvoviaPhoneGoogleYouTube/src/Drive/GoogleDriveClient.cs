using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Browser;
using System.Runtime.Serialization.Json;
using System.Text;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Google.Drive
{
    /// <summary>
    /// Wraps the Drive v2 files API (JSON) for the signed-in user. Every request carries the OAuth 2
    /// bearer token given to the constructor. Each call reports back through its completed
    /// callback, on the thread that finished the HTTP operation, which is not necessarily the UI
    /// thread. A failure reaches the callback as an error whose message is the service's own.
    /// </summary>
    public class GoogleDriveClient
    {
        private static readonly string ApiServiceUri = "https://www.googleapis.com/drive/v2/files";

        private static readonly string UploadServiceUri = "https://www.googleapis.com/upload/drive/v2/files";

        private static readonly string Boundary = "obvovia_drive_upload_boundary";

        private string _authToken;

        public GoogleDriveClient(string authToken)
        {
            _authToken = authToken;
        }

        #region Files

        /// <summary>
        /// Lists the files that match a Drive query (q), e.g. "'root' in parents and trashed=false".
        /// fields is a partial-response field list such as "items(id,title)"; null asks for all.
        /// </summary>
        public void GetFilesAsync(string q, string fields, Action<AsyncResult<IList<File>>> completed)
        {
            var client = CreateRequest(BuildUri(ApiServiceUri, "q", q, fields));

            client.BeginGetResponse(r =>
            {
                try
                {
                    var response = client.EndGetResponse(r);

                    var ser = new DataContractJsonSerializer(typeof(FileList));
                    var list = (FileList)ser.ReadObject(response.GetResponseStream());
                    // A query without matches may leave "items" out.
                    completed(new AsyncResult<IList<File>>(list.Items ?? new File[0]));
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult<IList<File>>(ProcessException(exc)));
                }
            }, null);
        }

        /// <summary>
        /// Gets one file or folder by id ("root" is the drive's top folder).
        /// </summary>
        public void GetFileAsync(string id, string fields, Action<AsyncResult<File>> completed)
        {
            var client = CreateRequest(BuildUri(GetFileUri(id), null, null, fields));

            client.BeginGetResponse(r => ReadFile(client, r, completed), null);
        }

        /// <summary>
        /// Gets a file's content from its downloadUrl.
        /// </summary>
        public void DownloadFileAsync(Uri downloadUri, Action<AsyncResult<Stream>> completed)
        {
            var client = CreateRequest(downloadUri);

            client.BeginGetResponse(r =>
            {
                try
                {
                    var response = client.EndGetResponse(r);

                    completed(new AsyncResult<Stream>(response.GetResponseStream()));
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult<Stream>(ProcessException(exc)));
                }
            }, null);
        }

        /// <summary>
        /// Creates a file with the metadata (title, mimeType, parents) and the content of the stream
        /// in one multipart/related request. progressChanged gets the percentage of the content
        /// written so far.
        /// </summary>
        public void UploadFileAsync(File file, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<File>> completed)
        {
            var client = CreateRequest(new Uri(UploadServiceUri + "?uploadType=multipart"));
            client.Method = "POST";
            client.ContentType = "multipart/related; boundary=\"" + Boundary + "\"";

            client.BeginGetRequestStream(r =>
            {
                try
                {
                    var requestStream = client.EndGetRequestStream(r);

                    // The first part is the metadata as JSON, the second the content.
                    var head = Encoding.UTF8.GetBytes(
                        "--" + Boundary + "\r\nContent-Type: application/json; charset=UTF-8\r\n\r\n" + GetFileJson(file) +
                        "\r\n--" + Boundary + "\r\nContent-Type: " + file.MimeType + "\r\n\r\n");
                    requestStream.Write(head, 0, head.Length);

                    GoogleClient.WriteMediaPart(requestStream, fileStream, Boundary, progressChanged);
                    requestStream.Close();

                    client.BeginGetResponse(r2 => ReadFile(client, r2, completed), null);
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult<File>(ProcessException(exc)));
                }
            }, null);
        }

        /// <summary>
        /// Creates a file from metadata alone; with the folder mime type this creates a folder.
        /// </summary>
        public void InsertFileAsync(File file, string fields, Action<AsyncResult<File>> completed)
        {
            SendFileAsync("POST", BuildUri(ApiServiceUri, null, null, fields), file, completed);
        }

        /// <summary>
        /// Copies a file; the body gives the copy's metadata, e.g. its parents (target folder).
        /// </summary>
        public void CopyFileAsync(string id, File file, string fields, Action<AsyncResult<File>> completed)
        {
            SendFileAsync("POST", BuildUri(GetFileUri(id) + "/copy", null, null, fields), file, completed);
        }

        /// <summary>
        /// Updates the metadata of the file whose id the body holds: a new title renames it, new
        /// parents move it. Members left null stay as they are.
        /// </summary>
        public void UpdateFileAsync(File file, string fields, Action<AsyncResult<File>> completed)
        {
            SendFileAsync("PUT", BuildUri(GetFileUri(file.Id), null, null, fields), file, completed);
        }

        /// <summary>
        /// Deletes a file or a folder with all it holds, for good (not to the trash).
        /// </summary>
        public void DeleteFileAsync(string id, Action<AsyncResult> completed)
        {
            var client = CreateRequest(new Uri(GetFileUri(id)));
            client.Method = "DELETE";

            client.BeginGetResponse(r =>
            {
                try
                {
                    client.EndGetResponse(r).Close();

                    completed(new AsyncResult());
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult(ProcessException(exc)));
                }
            }, null);
        }

        #endregion

        #region Internal methods

        private static string GetFileUri(string id)
        {
            return ApiServiceUri + "/" + Uri.EscapeDataString(id);
        }

        /// <summary>
        /// Adds the optional query parameter (name=value) and the optional fields parameter, each
        /// value encoded.
        /// </summary>
        private static Uri BuildUri(string baseUri, string name, string value, string fields)
        {
            var query = new List<string>();
            if (value != null) query.Add(name + "=" + Uri.EscapeDataString(value));
            if (fields != null) query.Add("fields=" + Uri.EscapeDataString(fields));

            return new Uri(query.Count > 0 ? baseUri + "?" + string.Join("&", query) : baseUri);
        }

        /// <summary>
        /// Sends the file as a JSON body with the given method and reads the file the service
        /// answers with.
        /// </summary>
        private void SendFileAsync(string method, Uri uri, File file, Action<AsyncResult<File>> completed)
        {
            var client = CreateRequest(uri);
            client.Method = method;
            client.ContentType = "application/json";

            client.BeginGetRequestStream(r =>
            {
                try
                {
                    var requestStream = client.EndGetRequestStream(r);
                    var requestBuffer = Encoding.UTF8.GetBytes(GetFileJson(file));

                    requestStream.Write(requestBuffer, 0, requestBuffer.Length);
                    requestStream.Close();

                    client.BeginGetResponse(r2 => ReadFile(client, r2, completed), null);
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult<File>(ProcessException(exc)));
                }
            }, null);
        }

        private static void ReadFile(HttpWebRequest client, IAsyncResult r, Action<AsyncResult<File>> completed)
        {
            try
            {
                var response = client.EndGetResponse(r);

                var ser = new DataContractJsonSerializer(typeof(File));
                var file = (File)ser.ReadObject(response.GetResponseStream());
                completed(new AsyncResult<File>(file));
            }
            catch (Exception exc)
            {
                completed(new AsyncResult<File>(ProcessException(exc)));
            }
        }

        /// <summary>
        /// Only the members that were set are written (EmitDefaultValue = false).
        /// </summary>
        private static string GetFileJson(File file)
        {
            var ser = new DataContractJsonSerializer(typeof(File));
            var memoryStream = new MemoryStream();
            ser.WriteObject(memoryStream, file);
            return Encoding.UTF8.GetString(memoryStream.ToArray());
        }

        private HttpWebRequest CreateRequest(Uri uri)
        {
            var request = (HttpWebRequest)WebRequestCreator.ClientHttp.Create(uri);
            // The token is sent as given. An expired token shows up as the service's 401 error.
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _authToken;
            return request;
        }

        /// <summary>
        /// An error answer with a JSON body becomes an exception with the service's message (e.g.
        /// one that says the name "already exists"); anything else is passed on as it is.
        /// </summary>
        private static Exception ProcessException(Exception exc)
        {
            var webException = exc as WebException;
            if (webException != null && webException.Response != null)
            {
                try
                {
                    var ser = new DataContractJsonSerializer(typeof(ErrorResponse));
                    var response = (ErrorResponse)ser.ReadObject(webException.Response.GetResponseStream());

                    return new Exception(response.Error.Message, exc);
                }
                catch { }
            }
            return exc;
        }

        #endregion
    }
}
