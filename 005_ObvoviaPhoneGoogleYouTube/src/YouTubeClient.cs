/*
 * Wraps YouTube's GData Atom feeds over HTTP so callers can list playlists, playlist videos,
 * uploads and subscriptions, create, update and delete playlists and videos, and request a browser
 * upload token. Every operation gets its HttpWebRequest from CreateRequest, which stamps it with
 * the OAuth 2.0 bearer token and optional developer key held since construction. Operations with a
 * body first open the request stream, write a UTF-8 Atom entry built by GetPlaylistXml or
 * GetVideoXml, close the stream, and only then ask for the response. Results and exceptions both
 * go back through the caller's completed callback, never as return values or thrown errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Text;
using System.Xml.Linq;
using Obvovia.Phone.Common;
using System.Globalization;

namespace Obvovia.Phone.Google.YouTube
{
    /// <summary>
    /// Builds on GoogleClient, whose BuildUri composes the feed query strings and whose
    /// GetRequestUrl overload builds the authorization address.
    /// </summary>
    public class YouTubeClient : GoogleClient
    {
        /// <summary>
        /// Scope passed to the authorization URL when the caller doesn't give one; it is static, so
        /// every instance shares it.
        /// </summary>
        internal static string _defaultScope = "https://gdata.youtube.com";

        /// <summary>
        /// Sent as a Bearer credential on every request; it is set once in the constructor and this
        /// class never refreshes it.
        /// </summary>
        string _oauth2Token;

        /// <summary>
        /// Blank means no X-GData-Key header is sent, as CreateRequest checks with
        /// IsNullOrWhiteSpace.
        /// </summary>
        string _developerKey = "";

        /// <summary>
        /// Passes an empty developer key, so requests from this client carry no key header.
        /// </summary>
        public YouTubeClient(string oauth2Token)
            : this(oauth2Token, "")
        {
        }

        public YouTubeClient(string oauth2Token, string developerKey)
        {
            _oauth2Token = oauth2Token;

            _developerKey = developerKey;

            // Makes WebRequest.Create use the client HTTP stack for addresses under this prefix;
            // CreateRequest uses that stack directly, so this affects other code that creates
            // requests through WebRequest.Create.
            WebRequest.RegisterPrefix("https://gdata.youtube.com/", WebRequestCreator.ClientHttp);
        }

        /// <summary>
        /// Returns the authorization URL for the YouTube scope by handing _defaultScope to the base
        /// overload.
        /// </summary>
        public static string GetRequestUrl(string clientId, string callbackUrl)
        {
            return GetRequestUrl(clientId, _defaultScope, callbackUrl);
        }

        #region Playlist
        /// <summary>
        /// Lists the signed-in user's playlists, passing the optional field selection, paging and
        /// ordering values to BuildUri; completed may be null.
        /// </summary>
        public void GetPlaylistsAsync(string fields = null, int? startIndex = new int?(), int? maxResults = new int?(), string orderby = null, Action<GoogleFeedResponse<Playlist>> completed = null)
        {
            // No search query is given, since a user's playlists feed is listed rather than
            // searched.
            Uri uri = GoogleClient.BuildUri("https://gdata.youtube.com/feeds/api/users/default/playlists", null, null, fields, startIndex, maxResults, orderby);

            var client = CreateRequest(uri);

            // Both transport and parse failures reach the callback as an error response. Without a
            // completed callback the answer is dropped.
            client.BeginGetResponse(r2 =>
            {
                try
                {
                    var resp = client.EndGetResponse(r2);

                    // The whole response stream is parsed at once; malformed XML throws here and
                    // reaches the catch below.
                    XDocument XmlResult = XDocument.Load(resp.GetResponseStream());

                    // If the root isn't an Atom feed this is null and the next line throws a
                    // NullReferenceException, which is reported as an error response.
                    var feed = XmlResult.Element(XName.Get("feed", "http://www.w3.org/2005/Atom"));
                    var total = feed.Element(XName.Get("totalResults", "http://a9.com/-/spec/opensearch/1.1/"));
                    var start = feed.Element(XName.Get("startIndex", "http://a9.com/-/spec/opensearch/1.1/"));
                    var count = feed.Element(XName.Get("itemsPerPage", "http://a9.com/-/spec/opensearch/1.1/"));

                    // A missing paging element becomes -1, so callers can tell absent from zero;
                    // for example totalResults of "42" gives 42, while a feed without itemsPerPage
                    // gives -1. Non-numeric text throws FormatException and is reported as an
                    // error.
                    var totalC = total != null ? int.Parse(total.Value) : -1;
                    var startC = start != null ? int.Parse(start.Value) : -1;
                    var countC = count != null ? int.Parse(count.Value) : -1;

                    // ToList forces every entry to be parsed inside the try, so an exception from
                    // Playlist.Parse becomes an error response instead of surfacing later when the
                    // caller enumerates.
                    var list = feed.Elements(XName.Get("entry", "http://www.w3.org/2005/Atom")).Select(e => Playlist.Parse(e)).ToList();
                    completed?.Invoke(new GoogleFeedResponse<Playlist>(totalC, startC, countC, list));
                }
                catch (Exception exc)
                {
                    completed?.Invoke(new GoogleFeedResponse<Playlist>(exc));
                }
            }, null);
        }

        /// <summary>
        /// Creates a playlist by POSTing an Atom entry to the user's playlists feed, then parses
        /// the entry the server returns. completed is called without a null check, so it must be
        /// supplied.
        /// </summary>
        public void CreatePlaylistAsync(string title, string summary, Action<AsyncResult<Playlist>> completed)
        {
            var builder = new UriBuilder(new Uri("https://gdata.youtube.com/feeds/api/users/default/playlists", UriKind.Absolute));

            var client = CreateRequest(builder.Uri);

            client.ContentType = "application/atom+xml";
            client.Method = "POST";

            // Read data from request, attach to request stream
            client.BeginGetRequestStream(r =>
            {
                try
                {
                    var requestStream = client.EndGetRequestStream(r);

                    // Write the XML message to the stream
                    string post = GetPlaylistXml(title, summary);
                    byte[] byteArray = Encoding.UTF8.GetBytes(post);

                    requestStream.Write(byteArray, 0, byteArray.Length);
                    // The body must be complete and the stream closed before the response is
                    // requested.
                    requestStream.Close();

                    // Failures from here on are caught by the inner handler; the outer catch
                    // covers only opening the stream, building the XML and writing it.
                    client.BeginGetResponse(r2 =>
                    {
                        try
                        {
                            var resp = client.EndGetResponse(r2);

                            XDocument XmlResult = XDocument.Load(resp.GetResponseStream());
                            // The response root is read as the new playlist's entry, so the result
                            // carries the values the server stored.
                            var newPlaylist = Playlist.Parse(XmlResult.Root);

                            completed(new AsyncResult<Playlist>(newPlaylist));
                        }
                        catch (Exception exc)
                        {
                            completed(new AsyncResult<Playlist>(exc));
                        }
                    }, null);
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult<Playlist>(exc));
                }

            }, null);
        }

        /// <summary>
        /// Builds the entry body for create and update, escaping the title and summary first; for
        /// example a title of "A&lt;B" is written as "A&amp;lt;B". Re-parsing with XDocument.Parse
        /// throws XmlException on malformed text, which the caller's try reports, and
        /// XDocument.ToString drops the XML declaration.
        /// </summary>
        private string GetPlaylistXml(string title, string summary)
        {
            var post = string.Format(@"<?xml version='1.0' encoding='UTF-8'?>
                                        <entry xmlns='http://www.w3.org/2005/Atom'
                                            xmlns:yt='http://gdata.youtube.com/schemas/2007'>
                                          <title type='text'>{0}</title>
                                          <summary>{1}</summary>
                                        </entry>", EscapeXml(title), EscapeXml(summary));

            return XDocument.Parse(post).ToString();
        }

        /// <summary>
        /// Deletes a playlist with a DELETE and no body. Success means only that EndGetResponse
        /// didn't throw; a non-success status raises a WebException there, which is passed back as
        /// the failure. The response content is not read.
        /// </summary>
        public void DeletePlaylistAsync(string playlistId, Action<AsyncResult> completed)
        {
            var builder = new UriBuilder(GetPlaylistUri(playlistId));

            var client = CreateRequest(builder.Uri);

            client.ContentType = "application/atom+xml";
            client.Method = "DELETE";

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

        /// <summary>
        /// Replaces a playlist's title and summary with a PUT of the same entry XML used for
        /// creation, then returns the entry the server sends back.
        /// </summary>
        public void UpdatePlaylistAsync(string playlistId, string title, string summary, Action<AsyncResult<Playlist>> completed)
        {
            var builder = new UriBuilder(GetPlaylistUri(playlistId));

            var client = CreateRequest(builder.Uri);

            client.ContentType = "application/atom+xml";
            client.Method = "PUT";

            client.BeginGetRequestStream(r =>
            {
                try
                {
                    var requestStream = client.EndGetRequestStream(r);

                    string post = GetPlaylistXml(title, summary);
                    byte[] byteArray = Encoding.UTF8.GetBytes(post);

                    requestStream.Write(byteArray, 0, byteArray.Length);
                    requestStream.Close();

                    client.BeginGetResponse(r2 =>
                    {
                        try
                        {
                            var resp = client.EndGetResponse(r2);

                            XDocument XmlResult = XDocument.Load(resp.GetResponseStream());
                            var newPlaylist = Playlist.Parse(XmlResult.Root);

                            completed(new AsyncResult<Playlist>(newPlaylist));
                        }
                        catch (Exception exc)
                        {
                            completed(new AsyncResult<Playlist>(exc));
                        }
                    }, null);
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult<Playlist>(exc));
                }

            }, null);
        }
        #endregion

        #region Video
        /// <summary>
        /// Lists the videos in one playlist; playlistId is placed into the path as given, and the
        /// parsing matches GetPlaylistsAsync except that entries become Video objects.
        /// </summary>
        public void GetVideosAsync(string playlistId, string fields = null, int? startIndex = new int?(), int? maxResults = new int?(), string orderby = null, Action<GoogleFeedResponse<Video>> completed = null)
        {
            Uri uri = GoogleClient.BuildUri(string.Format("https://gdata.youtube.com/feeds/api/playlists/{0}", playlistId), null, null, fields, startIndex, maxResults, orderby);

            var client = CreateRequest(uri);

            client.BeginGetResponse(r2 =>
            {
                try
                {
                    var resp = client.EndGetResponse(r2);

                    XDocument XmlResult = XDocument.Load(resp.GetResponseStream());

                    var feed = XmlResult.Element(XName.Get("feed", "http://www.w3.org/2005/Atom"));
                    var total = feed.Element(XName.Get("totalResults", "http://a9.com/-/spec/opensearch/1.1/"));
                    var start = feed.Element(XName.Get("startIndex", "http://a9.com/-/spec/opensearch/1.1/"));
                    var count = feed.Element(XName.Get("itemsPerPage", "http://a9.com/-/spec/opensearch/1.1/"));

                    var totalC = total != null ? int.Parse(total.Value) : -1;
                    var startC = start != null ? int.Parse(start.Value) : -1;
                    var countC = count != null ? int.Parse(count.Value) : -1;

                    var list = feed.Elements(XName.Get("entry", "http://www.w3.org/2005/Atom")).Select(e => Video.Parse(e)).ToList();
                    completed?.Invoke(new GoogleFeedResponse<Video>(totalC, startC, countC, list));
                }
                catch (Exception exc)
                {
                    completed?.Invoke(new GoogleFeedResponse<Video>(exc));
                }
            }, null);
        }

        /// <summary>
        /// Lists a user's uploads, optionally filtered by the search text q. A null, empty or
        /// whitespace user falls back to "default"; for example "  " gives
        /// ".../users/default/uploads".
        /// </summary>
        public void GetUploadsAsync(string user = "default", string q = null, string fields = null, int? startIndex = new int?(), int? maxResults = new int?(), string orderby = null, Action<GoogleFeedResponse<Video>> completed = null)
        {
            Uri uri = GoogleClient.BuildUri(string.Format("https://gdata.youtube.com/feeds/api/users/{0}/uploads", string.IsNullOrWhiteSpace(user) ? "default" : user), q, null, fields, startIndex, maxResults, orderby);

            var client = CreateRequest(uri);

            client.BeginGetResponse(r2 =>
            {
                try
                {
                    var resp = client.EndGetResponse(r2);

                    XDocument XmlResult = XDocument.Load(resp.GetResponseStream());

                    var feed = XmlResult.Element(XName.Get("feed", "http://www.w3.org/2005/Atom"));
                    var total = feed.Element(XName.Get("totalResults", "http://a9.com/-/spec/opensearch/1.1/"));
                    var start = feed.Element(XName.Get("startIndex", "http://a9.com/-/spec/opensearch/1.1/"));
                    var count = feed.Element(XName.Get("itemsPerPage", "http://a9.com/-/spec/opensearch/1.1/"));

                    var totalC = total != null ? int.Parse(total.Value) : -1;
                    var startC = start != null ? int.Parse(start.Value) : -1;
                    var countC = count != null ? int.Parse(count.Value) : -1;

                    var list = feed.Elements(XName.Get("entry", "http://www.w3.org/2005/Atom")).Select(e => Video.Parse(e)).ToList();
                    completed?.Invoke(new GoogleFeedResponse<Video>(totalC, startC, countC, list));
                }
                catch (Exception exc)
                {
                    completed?.Invoke(new GoogleFeedResponse<Video>(exc));
                }
            }, null);
        }

        /// <summary>
        /// Lists the signed-in user's subscriptions, reading the paging values and entries as the
        /// other feed methods do.
        /// </summary>
        public void GetSubscriptionsAsync(string fields = null, int? startIndex = new int?(), int? maxResults = new int?(), string orderby = null, Action<GoogleFeedResponse<Subscription>> completed = null)
        {
            Uri uri = GoogleClient.BuildUri("https://gdata.youtube.com/feeds/api/users/default/subscriptions", null, null, fields, startIndex, maxResults, orderby);

            var client = CreateRequest(uri);

            client.BeginGetResponse(r2 =>
            {
                try
                {
                    var resp = client.EndGetResponse(r2);

                    XDocument XmlResult = XDocument.Load(resp.GetResponseStream());

                    var feed = XmlResult.Element(XName.Get("feed", "http://www.w3.org/2005/Atom"));
                    var total = feed.Element(XName.Get("totalResults", "http://a9.com/-/spec/opensearch/1.1/"));
                    var start = feed.Element(XName.Get("startIndex", "http://a9.com/-/spec/opensearch/1.1/"));
                    var count = feed.Element(XName.Get("itemsPerPage", "http://a9.com/-/spec/opensearch/1.1/"));

                    var totalC = total != null ? int.Parse(total.Value) : -1;
                    var startC = start != null ? int.Parse(start.Value) : -1;
                    var countC = count != null ? int.Parse(count.Value) : -1;

                    var list = feed.Elements(XName.Get("entry", "http://www.w3.org/2005/Atom")).Select(e => Subscription.Parse(e)).ToList();
                    completed?.Invoke(new GoogleFeedResponse<Subscription>(totalC, startC, countC, list));
                }
                catch (Exception exc)
                {
                    completed?.Invoke(new GoogleFeedResponse<Subscription>(exc));
                }
            }, null);
        }

        /// <summary>
        /// Replaces a video's metadata with a PUT of the entry from GetVideoXml to that video's
        /// address in the user's uploads, then parses the returned entry into a Video.
        /// </summary>
        public void UpdateVideoAsync(string videoId, string title, string description, Category category, string keywords, string location, bool isPrivate, bool noEmbed, GeoPoint where, Action<AsyncResult<Video>> completed)
        {
            var builder = new UriBuilder(GetVideoUri(videoId));

            var client = CreateRequest(builder.Uri);

            client.ContentType = "application/atom+xml";
            client.Method = "PUT";

            client.BeginGetRequestStream(r =>
            {
                try
                {
                    var requestStream = client.EndGetRequestStream(r);

                    string post = GetVideoXml(title, description, category, keywords, location, isPrivate, noEmbed, where);
                    byte[] byteArray = Encoding.UTF8.GetBytes(post);

                    requestStream.Write(byteArray, 0, byteArray.Length);
                    requestStream.Close();

                    client.BeginGetResponse(r2 =>
                    {
                        try
                        {
                            var resp = client.EndGetResponse(r2);

                            XDocument XmlResult = XDocument.Load(resp.GetResponseStream());
                            var video = Video.Parse(XmlResult.Root);

                            completed(new AsyncResult<Video>(video));
                        }
                        catch (Exception exc)
                        {
                            completed(new AsyncResult<Video>(exc));
                        }
                    }, null);
                }
                catch (Exception exc)
                {
                    completed(new AsyncResult<Video>(exc));
                }

            }, null);
        }

        /// <summary>
        /// Sends the video metadata to the GetUploadToken action and parses the reply into an
        /// UploadToken. Unlike the other write methods, the write step has its own try and returns
        /// on failure, so the response is requested only after the body is fully written.
        /// </summary>
        public void CreateFormUploadTokenAsync(string title, string description, Category category, string keywords, string location, bool isPrivate, bool noEmbed, GeoPoint where, Action<AsyncResult<UploadToken>> completed)
        {
            var uri = new Uri("https://gdata.youtube.com/action/GetUploadToken");

            var request = CreateRequest(uri);
            request.Method = "POST";
            request.ContentType = @"application/atom+xml; charset=UTF-8";

            request.BeginGetRequestStream(delegate(IAsyncResult asyncResult)
            {
                try
                {
                    // The using block disposes the stream even when Write throws.
                    using (Stream requestStream = request.EndGetRequestStream(asyncResult))
                    {
                        string post = GetVideoXml(title, description, category, keywords, location, isPrivate, noEmbed, where);
                        byte[] byteArray = Encoding.UTF8.GetBytes(post);
                        requestStream.Write(byteArray, 0, byteArray.Length);
                        requestStream.Close();
                    }
                }
                catch (Exception exc)
                {
                    // A failure opening or writing the request is a failed result too.
                    completed(new AsyncResult<UploadToken>(exc));
                    return;
                }

                // Reached only when the whole body was written and the stream closed.
                request.BeginGetResponse(asyncResponse =>
                {
                    try
                    {
                        var resp = request.EndGetResponse(asyncResponse);

                        XDocument XmlResult = XDocument.Load(resp.GetResponseStream());
                        var token = UploadToken.Parse(XmlResult.Root);

                        completed(new AsyncResult<UploadToken>(token));
                    }
                    catch (Exception exc)
                    {
                        completed(new AsyncResult<UploadToken>(exc));
                    }
                }, null);
            }, null);
        }

        /// <summary>
        /// Deletes one of the user's uploaded videos with a DELETE and no body, reporting success
        /// when EndGetResponse doesn't throw.
        /// </summary>
        public void DeleteVideoAsync(string videoId, Action<AsyncResult> completed)
        {
            var builder = new UriBuilder(GetVideoUri(videoId));

            var client = CreateRequest(builder.Uri);

            client.ContentType = "application/atom+xml";
            client.Method = "DELETE";
            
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

        /// <summary>
        /// Builds the video entry in a fixed order: title, description and keywords, then the
        /// category, optional location, private and no-embed flags, and after the media group an
        /// optional geographic point. Each element is appended as a string, and the result is
        /// re-parsed so malformed output throws XmlException in the caller's try.
        /// </summary>
        private static string GetVideoXml(string title, string description, Category category, string keywords, string location, bool isPrivate, bool noEmbed, GeoPoint where)
        {
            var post = string.Format(@"<?xml version='1.0'?>
                                                <entry xmlns='http://www.w3.org/2005/Atom'
                                                  xmlns:media='http://search.yahoo.com/mrss/'
                                                  xmlns:yt='http://gdata.youtube.com/schemas/2007'
                                                  xmlns:georss='http://www.georss.org/georss'
                                                  xmlns:gml='http://www.opengis.net/gml'>
                                                  <media:group>
                                                    <media:title type='plain'>{0}</media:title>
                                                    <media:description type='plain'>{1}</media:description>
                                                    <media:keywords>{3}</media:keywords>", EscapeXml(title), EscapeXml(description), category, EscapeXml(keywords));

            // A null category falls back to People in YouTube's category scheme, so the entry
            // always carries a category element.
            if (category != null)
            {
                post += string.Format(@"<media:category scheme='{0}'>{1}</media:category>", category.Scheme, category.Value);
            }
            else
            {
                post += "<media:category scheme='http://gdata.youtube.com/schemas/2007/categories.cat'>People</media:category>";
            }

            // Both null and empty locations leave out the location element.
            if (!string.IsNullOrEmpty(location))
            {
                post += "<yt:location>" + EscapeXml(location) + "</yt:location>";
            }

            // Whether the video is private
            if (isPrivate)
            {
                post += @"<yt:private/>";
            }

            // Whether embedding the video is disabled
            if (noEmbed)
            {
                post += @"<yt:noembed/>";
            }

            post += "</media:group>";

            // Without a point, the entry has no georss element.
            if (where != null)
            {
                // InvariantCulture keeps the decimal point fixed: latitude 51.5 and longitude
                // -0.12 give "51.5 -0.12", where a culture using decimal commas would write "51,5
                // -0,12".
                post += string.Format(CultureInfo.InvariantCulture, @"<georss:where><gml:Point><gml:pos>{0} {1}</gml:pos></gml:Point></georss:where>", where.Latitude, where.Longitude);
            }

            post += @"</entry>";

            // Parsing validates the assembled text, and ToString returns it without the XML
            // declaration.
            return XDocument.Parse(post).ToString();
        }

        #endregion

        /// <summary>
        /// Applied to caller-supplied free text before it is placed into the Atom templates.
        /// </summary>
        private static string EscapeXml(string value)
        {
            // Serialising an XText escapes '&', '<' and '>' for use as element text. For example,
            // "Tom & Jerry" becomes "Tom &amp; Jerry". Null stays null, which string.Format writes
            // as an empty string.
            return value == null ? null : new XText(value).ToString();
        }

        /// <summary>
        /// Address of a video inside the signed-in user's uploads feed, used by the update and
        /// delete calls.
        /// </summary>
        private Uri GetVideoUri(string videoId)
        {
            return new Uri(string.Format("https://gdata.youtube.com/feeds/api/users/default/uploads/{0}", videoId), UriKind.Absolute);
        }

        /// <summary>
        /// Address of one playlist inside the signed-in user's playlists feed, used by the update
        /// and delete calls.
        /// </summary>
        private Uri GetPlaylistUri(string playlistId)
        {
            return new Uri(string.Format("https://gdata.youtube.com/feeds/api/users/default/playlists/{0}", playlistId), UriKind.Absolute);
        }

        /// <summary>
        /// Creates each request on the client HTTP stack and sets the headers every call needs. The
        /// request is returned unsent; callers set the method and content type and start the Begin
        /// calls themselves.
        /// </summary>
        private HttpWebRequest CreateRequest(Uri uri)
        {
            var request = WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
            // Requests version 2 of the GData protocol for every call.
            request.Headers["GData-Version"] = "2";
            // The token is added as given after "Bearer ", with no check for empty or expired
            // tokens.
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _oauth2Token;
            request.Headers["X-GData-Client"] = "Obvovia";

            // The key header is added only when the developer key holds non-blank text.
            if (!string.IsNullOrWhiteSpace(_developerKey))
            {
                request.Headers["X-GData-Key"] = "key=" + _developerKey;
            }

            return request;
        }
    }
}
