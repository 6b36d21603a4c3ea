/*
 * Builds HTTP requests against the Picasa feed and entry URLs and turns the Atom replies into the
 * model types. FeedUrl serves reads and new items, and EntryUrl serves updates and deletes. Most
 * public methods pick a URL and hand it to one of three helpers: GetFeedAsync for pages,
 * SendEntryAsync for a POST or PUT of an XML entry, and DeleteAsync. GetMetadataAsync and
 * UploadFileAsync drive the request themselves. Every path starts at CreateRequest, which adds the
 * version and token headers; the token is the only state, set in the constructor. Each call chains
 * request stream, then response, asynchronously and turns any exception into an error result for
 * completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Text;
using System.Xml.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google.Picasa.Models;

namespace Obvovia.Phone.Google.Picasa
{
    /// <summary>
    /// Wraps the Picasa Web Albums GData feeds of the signed-in user ("default"). Every request
    /// carries the OAuth 2 bearer token and GData protocol version 2. Each call reports back
    /// through its completed callback, on the thread that finished the HTTP operation, which is
    /// not necessarily the UI thread.
    /// </summary>
    public class PicasaClient : GoogleClient
    {
        private const string FeedUrl = "https://picasaweb.google.com/data/feed/api/user/default";

        private const string EntryUrl = "https://picasaweb.google.com/data/entry/api/user/default";

        /// <summary>
        /// Sent as the Bearer credential on every request and never changed after construction. A
        /// token the service rejects reaches completed as the exception thrown by EndGetResponse.
        /// </summary>
        string _oauth2Token;

        public PicasaClient(string oauth2Token)
        {
            _oauth2Token = oauth2Token;
        }

        #region Account
        /// <summary>
        /// Reads the quota from the user feed.
        /// </summary>
        public void GetMetadataAsync(Action<AsyncResult<Metadata>> completed)
        {
            // The bare user feed, with no query, is enough here, because Metadata.Parse reads only
            // the quota elements of its root.
            var client = CreateRequest(new Uri(FeedUrl, UriKind.Absolute));

            client.BeginGetResponse(r2 =>
            {
                try
                {
                    // EndGetResponse throws a WebException for an HTTP error status, so a refused
                    // request lands in the catch below.
                    var resp = client.EndGetResponse(r2);

                    XDocument XmlResult = XDocument.Load(resp.GetResponseStream());

                    completed(new AsyncResult<Metadata>(Metadata.Parse(XmlResult.Root)));
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult<Metadata>(exc));
                }
            }, null);
        }
        #endregion

        #region Album
        /// <summary>
        /// kind=album limits the user feed to album entries. For example, startIndex 11 with
        /// maxResults 10 produces "?kind=album&amp;start-index=11&amp;max-results=10", which is the
        /// second page of ten.
        /// </summary>
        public void GetAlbumsAsync(string fields = null, int? startIndex = new int?(), int? maxResults = new int?(), string orderby = null, Action<GoogleFeedResponse<Album>> completed = null)
        {
            GetFeedAsync(GoogleClient.BuildUri(FeedUrl, null, "album", fields, startIndex, maxResults, orderby), Album.Parse, completed);
        }

        /// <summary>
        /// The timestamp (milliseconds since 1970) is left out when null or empty, and so is each
        /// other value that is null.
        /// </summary>
        public void CreateAlbumAsync(string title, string description, string location, string access, string timestamp, string keywords, Action<AsyncResult<Album>> completed)
        {
            // Posting to the user feed itself creates the album. No If-Match is sent, since a new
            // entry has no etag yet.
            SendEntryAsync(new Uri(FeedUrl, UriKind.Absolute), "POST", null, GetAlbumXml(title, description, location, access, timestamp, keywords), Album.Parse, completed);
        }

        /// <summary>
        /// PUT replaces the album's values with those given. The service refuses it with 412 when
        /// etag is no longer the album's.
        /// </summary>
        public void UpdateAlbumAsync(string albumId, string etag, string title, string description, string location, string access, string timestamp, string keywords, Action<AsyncResult<Album>> completed)
        {
            SendEntryAsync(GetAlbumUri(albumId), "PUT", etag, GetAlbumXml(title, description, location, access, timestamp, keywords), Album.Parse, completed);
        }

        public void DeleteAlbumAsync(string albumId, string etag, Action<AsyncResult> completed)
        {
            // The etag lets the service refuse the delete when the album has changed since it was
            // read. A null etag sends no If-Match header.
            DeleteAsync(GetAlbumUri(albumId), etag, completed);
        }

        /// <summary>
        /// The description is written as atom:summary. XElement skips null children, so a null
        /// location or access leaves out that element. Title and summary are always written, with
        /// no text when null. The media:group is always present, and it is empty when keywords is
        /// null. Declaring the media and gphoto prefixes on the root stops each child from carrying
        /// its own xmlns.
        /// </summary>
        private static string GetAlbumXml(string title, string description, string location, string access, string timestamp, string keywords)
        {
            return new XElement(XName.Get("entry", Ns.Atom),
                new XAttribute(XNamespace.Xmlns + "media", Ns.Media),
                new XAttribute(XNamespace.Xmlns + "gphoto", Ns.GPhoto),
                new XElement(XName.Get("title", Ns.Atom), new XAttribute("type", "text"), title),
                new XElement(XName.Get("summary", Ns.Atom), new XAttribute("type", "text"), description),
                location != null ? new XElement(XName.Get("location", Ns.GPhoto), location) : null,
                access != null ? new XElement(XName.Get("access", Ns.GPhoto), access) : null,
                !string.IsNullOrEmpty(timestamp) ? new XElement(XName.Get("timestamp", Ns.GPhoto), timestamp) : null,
                new XElement(XName.Get("group", Ns.Media), keywords != null ? new XElement(XName.Get("keywords", Ns.Media), keywords) : null),
                Kind("album")).ToString();
        }

        private Uri GetAlbumUri(string albumId)
        {
            // For example, albumId "123" gives .../entry/api/user/default/albumid/123.
            return new Uri(string.Format("{0}/albumid/{1}", EntryUrl, albumId), UriKind.Absolute);
        }
        #endregion

        #region Photo
        public void GetPhotosFromAlbumAsync(string albumId, string fields = null, int? startIndex = new int?(), int? maxResults = new int?(), string orderby = null, Action<GoogleFeedResponse<Photo>> completed = null)
        {
            // kind=photo on an album's feed lists that album's photos. The paging and orderby
            // values work as in GetAlbumsAsync.
            GetFeedAsync(GoogleClient.BuildUri(string.Format("{0}/albumid/{1}", FeedUrl, albumId), null, "photo", fields, startIndex, maxResults, orderby), Photo.Parse, completed);
        }

        /// <summary>
        /// Searches the photos of every album for q.
        /// </summary>
        public void GetPhotosAsync(string q = null, string fields = null, int? startIndex = new int?(), int? maxResults = new int?(), string orderby = null, Action<GoogleFeedResponse<Photo>> completed = null)
        {
            // Without an albumid path, the user feed with kind=photo spans all albums. BuildUri
            // escapes q, so "red car" is sent as q=red%20car.
            GetFeedAsync(GoogleClient.BuildUri(FeedUrl, q, "photo", fields, startIndex, maxResults, orderby), Photo.Parse, completed);
        }

        /// <summary>
        /// Posts the photo as multipart/related: the Atom entry with its title (the file name),
        /// summary and keywords, then the image bytes. progressChanged gets the percentage of the
        /// image sent.
        /// </summary>
        public void UploadFileAsync(string albumId, string name, string summary, string keywords, string contentType, Stream stream, Action<double> progressChanged, Action<AsyncResult<Photo>> completed)
        {
            // The image is posted to the album's feed URL, so it becomes a new entry in that
            // album.
            var client = CreateRequest(new Uri(string.Format("{0}/albumid/{1}", FeedUrl, albumId), UriKind.Absolute));

            // A fresh GUID in the boundary keeps it from appearing in the image bytes. The "N"
            // format gives 32 hex digits with no dashes.
            string boundary = "END_OF_PART_" + Guid.NewGuid().ToString("N");
            client.ContentType = "multipart/related; boundary=\"" + boundary + "\"";
            client.Method = "POST";

            // ContentType and Method are set before the request stream is asked for, because the
            // request's headers are fixed once its stream is opened.
            client.BeginGetRequestStream(r =>
            {
                try
                {
                    var requestStream = client.EndGetRequestStream(r);

                    // The body starts with a preamble line that parsers skip, then the first
                    // boundary and the Atom part, then the second boundary and the media part's
                    // Content-Type header. WriteMediaPart adds the image bytes and the closing
                    // boundary. Each blank line (\r\n\r\n) ends a part's headers.
                    var head = Encoding.UTF8.GetBytes("Media multipart posting\r\n--" + boundary + "\r\nContent-Type: application/atom+xml\r\n\r\n"
                        + GetPhotoXml(name, summary, keywords) + "\r\n--" + boundary + "\r\nContent-Type: " + contentType + "\r\n\r\n");
                    requestStream.Write(head, 0, head.Length);

                    // Reads stream from its current position to the end. The stream is not closed
                    // here, so the caller still owns it.
                    WriteMediaPart(requestStream, stream, boundary, progressChanged);
                    // Closing the request stream ends the body, and only then is the response
                    // requested.
                    requestStream.Close();

                    client.BeginGetResponse(r2 =>
                    {
                        try
                        {
                            var resp = client.EndGetResponse(r2);

                            XDocument XmlResult = XDocument.Load(resp.GetResponseStream());

                            completed(new AsyncResult<Photo>(Photo.Parse(XmlResult.Root)));
                        }
                        catch (Exception exc)
                        {
                            completed(new AsyncResult<Photo>(exc));
                        }
                    }, null);
                }
                catch (Exception exc)
                {
                    // Reached when the request stream cannot be opened or written. This includes
                    // an exception from reading stream or from progressChanged, since both run
                    // inside this try.
                    completed(new AsyncResult<Photo>(exc));
                }
            }, null);
        }

        /// <summary>
        /// PUT replaces the photo's title, summary and keywords. The service refuses it with 412
        /// when etag is no longer the photo's.
        /// </summary>
        public void UpdateFileAsync(string photoId, string albumId, string etag, string title, string summary, string keywords, Action<AsyncResult<Photo>> completed)
        {
            // Photo entries are addressed under their album, as
            // .../albumid/{albumId}/photoid/{photoId}.
            var uri = new Uri(string.Format("{0}/albumid/{1}/photoid/{2}", EntryUrl, albumId, photoId), UriKind.Absolute);

            SendEntryAsync(uri, "PUT", etag, GetPhotoXml(title, summary, keywords), Photo.Parse, completed);
        }

        /// <summary>
        /// The photo is addressed by its id alone, which is unique across the user's albums.
        /// </summary>
        public void DeletePhotoAsync(string photoId, string etag, Action<AsyncResult> completed)
        {
            DeleteAsync(new Uri(string.Format("{0}/photoid/{1}", EntryUrl, photoId), UriKind.Absolute), etag, completed);
        }

        /// <summary>
        /// Unlike GetAlbumXml, this declares only the media prefix, because no gphoto element is
        /// written. A null keywords still leaves an empty media:group.
        /// </summary>
        private static string GetPhotoXml(string title, string summary, string keywords)
        {
            return new XElement(XName.Get("entry", Ns.Atom),
                new XAttribute(XNamespace.Xmlns + "media", Ns.Media),
                new XElement(XName.Get("title", Ns.Atom), new XAttribute("type", "text"), title),
                new XElement(XName.Get("summary", Ns.Atom), new XAttribute("type", "text"), summary),
                new XElement(XName.Get("group", Ns.Media), keywords != null ? new XElement(XName.Get("keywords", Ns.Media), keywords) : null),
                Kind("photo")).ToString();
        }
        #endregion

        #region Comment
        public void GetPhotoCommentsAsync(string photoId, int? startIndex = new int?(), int? maxResults = new int?(), string orderby = null, Action<GoogleFeedResponse<Comment>> completed = null)
        {
            // Comments are listed from the user feed by photo id alone. fields is fixed to null,
            // so the entries come back whole.
            GetFeedAsync(GoogleClient.BuildUri(string.Format("{0}/photoid/{1}", FeedUrl, photoId), null, "comment", null, startIndex, maxResults, orderby), Comment.Parse, completed);
        }

        public void AddCommentAsync(string albumId, string photoId, string message, Action<AsyncResult> completed)
        {
            // A new comment is posted to the photo's feed URL, which needs both the album id and
            // the photo id.
            var uri = new Uri(string.Format("{0}/albumid/{1}/photoid/{2}", FeedUrl, albumId, photoId), UriKind.Absolute);
            // The entry carries only the text and the comment kind. No prefix declarations are
            // needed, since both are Atom elements.
            var post = new XElement(XName.Get("entry", Ns.Atom),
                new XElement(XName.Get("content", Ns.Atom), message),
                Kind("comment")).ToString();

            // The parsed comment is dropped, and only whether an error occurred reaches completed.
            SendEntryAsync<Comment>(uri, "POST", null, post, Comment.Parse, r => completed(r.Error == null ? new AsyncResult() : new AsyncResult(r.Error)));
        }
        #endregion

        /// <summary>
        /// Gets a feed and parses its entries. Both transport and parse failures reach the callback
        /// as an error response; a missing OpenSearch value is -1.
        /// </summary>
        private void GetFeedAsync<T>(Uri uri, Func<XElement, T> parse, Action<GoogleFeedResponse<T>> completed)
        {
            var client = CreateRequest(uri);

            client.BeginGetResponse(r2 =>
            {
                try
                {
                    var resp = client.EndGetResponse(r2);

                    XDocument XmlResult = XDocument.Load(resp.GetResponseStream());

                    // Element on the document matches the root only when it is an Atom feed. Any
                    // other root leaves feed null, and the next line then throws into the catch.
                    var feed = XmlResult.Element(XName.Get("feed", Ns.Atom));
                    // The OpenSearch elements carry the paging numbers. For example, totalResults
                    // 45, startIndex 11 and itemsPerPage 10 mean this page holds results 11 to 20
                    // of 45.
                    var total = feed.Element(XName.Get("totalResults", "http://a9.com/-/spec/opensearch/1.1/"));
                    var start = feed.Element(XName.Get("startIndex", "http://a9.com/-/spec/opensearch/1.1/"));
                    var count = feed.Element(XName.Get("itemsPerPage", "http://a9.com/-/spec/opensearch/1.1/"));

                    var totalC = total != null ? int.Parse(total.Value) : -1;
                    var startC = start != null ? int.Parse(start.Value) : -1;
                    var countC = count != null ? int.Parse(count.Value) : -1;

                    // ToList runs parse on every entry here, inside the try. A parse exception
                    // therefore becomes an error response instead of surfacing later, when the
                    // caller enumerates the list.
                    var list = feed.Elements(XName.Get("entry", Ns.Atom)).Select(e => parse(e)).ToList();
                    completed(new GoogleFeedResponse<T>(totalC, startC, countC, list));
                }
                catch (Exception exc)
                {
                    completed(new GoogleFeedResponse<T>(exc));
                }
            }, null);
        }

        /// <summary>
        /// Sends an Atom entry (POST or PUT, with If-Match when etag is given) and parses the entry
        /// the service answers with.
        /// </summary>
        private void SendEntryAsync<T>(Uri uri, string method, string etag, string post, Func<XElement, T> parse, Action<AsyncResult<T>> completed)
        {
            var client = CreateRequest(uri);

            client.ContentType = "application/atom+xml";
            client.Method = method;
            if (etag != null)
            {
                client.Headers["If-Match"] = etag;
            }

            client.BeginGetRequestStream(r =>
            {
                try
                {
                    var requestStream = client.EndGetRequestStream(r);

                    // The body is UTF-8. The XML text from ToString carries no declaration that
                    // would name another encoding.
                    byte[] byteArray = Encoding.UTF8.GetBytes(post);

                    requestStream.Write(byteArray, 0, byteArray.Length);
                    // Closing the stream before BeginGetResponse completes the request body.
                    requestStream.Close();

                    client.BeginGetResponse(r2 =>
                    {
                        try
                        {
                            var resp = client.EndGetResponse(r2);

                            XDocument XmlResult = XDocument.Load(resp.GetResponseStream());

                            // The root of the reply is parsed as a single entry, so the result
                            // carries the values it holds, such as a new etag.
                            completed(new AsyncResult<T>(parse(XmlResult.Root)));
                        }
                        catch (Exception exc)
                        {
                            completed(new AsyncResult<T>(exc));
                        }
                    }, null);
                }
                catch (Exception exc)
                {
                    // Catches failures in opening or writing the request stream; in that case the
                    // response step never starts.
                    completed(new AsyncResult<T>(exc));
                }
            }, null);
        }

        /// <summary>
        /// No body is sent, so the response is requested straight away, and its content is not
        /// read.
        /// </summary>
        private void DeleteAsync(Uri uri, string etag, Action<AsyncResult> completed)
        {
            var client = CreateRequest(uri);

            client.Method = "DELETE";
            if (etag != null)
            {
                client.Headers["If-Match"] = etag;
            }

            client.BeginGetResponse(r2 =>
            {
                try
                {
                    var resp = client.EndGetResponse(r2);

                    completed(new AsyncResult());
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult(exc));
                }
            }, null);
        }

        private static XElement Kind(string kind)
        {
            return new XElement(XName.Get("category", Ns.Atom),
                new XAttribute("scheme", "http://schemas.google.com/g/2005#kind"),
                new XAttribute("term", "http://schemas.google.com/photos/2007#" + kind));
        }

        private HttpWebRequest CreateRequest(Uri uri)
        {
            // ClientHttp selects the client HTTP stack, which allows PUT and DELETE and headers
            // such as Authorization to be set.
            var request = WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
            // GData-Version 2 selects the protocol version whose entries carry gd:etag, which the
            // If-Match headers above rely on.
            request.Headers["GData-Version"] = "2";
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _oauth2Token;

            return request;
        }
    }
}
