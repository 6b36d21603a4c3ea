// Stand-in for the YouTube GData v2 API (gdata.youtube.com) and its browser upload
// (uploads.gdata.youtube.com), on real files under DIR/youtube/. Each folder there is a channel;
// the signed-in account's is DIR/youtube/default/ and it is subscribed to every other channel. A
// channel's files are its uploaded videos and its sub-folders are its playlists, holding their
// videos as files. An item's title, description and the like are kept beside it in ".<name>.xml"
// (the entry the client last sent for it). Answers are GData v2 Atom feeds and entries; a request
// without a bearer token of the Google sign-in gets 401.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

using static Obvovia.Services.AtomFeeds;
using static Obvovia.Services.DataFiles;

namespace Obvovia.Services
{
    public sealed class YouTube : IService
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace OpenSearch = "http://a9.com/-/spec/opensearch/1.1/";
        private static readonly XNamespace Gd = "http://schemas.google.com/g/2005";
        private static readonly XNamespace Yt = "http://gdata.youtube.com/schemas/2007";
        private static readonly XNamespace Media = "http://search.yahoo.com/mrss/";
        private static readonly XNamespace App = "http://www.w3.org/2007/app";
        private static readonly XNamespace GeoRss = "http://www.georss.org/georss";

        private const string Api = "https://gdata.youtube.com/feeds/api/";

        private readonly string _folder;
        private readonly string _account;
        private readonly GoogleTokens _tokens;
        /// <summary>
        /// The metadata of each browser upload not yet made, by its upload token.
        /// </summary>
        private readonly Dictionary<string, XElement> _pending = new Dictionary<string, XElement>();

        public YouTube(string folder, TokenStore tokens)
        {
            _folder = folder;
            _account = Path.Combine(folder, "default");
            Directory.CreateDirectory(_account);
            _tokens = new GoogleTokens(tokens);
        }

        public async Task HandleAsync(HttpContext context, Uri url)
        {
            string[] path = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string method = context.Request.Method;
            if (url.Host == "uploads.gdata.youtube.com")
            {
                if (method == "POST" && path.Length == 3 && path[0] == "action" && path[1] == "FormDataUpload")
                {
                    await Upload(context, path[2]);
                }
                else
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                }
                return;
            }

            string header = context.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.Ordinal) || !_tokens.IsAccessToken(header.Substring(7).Trim()))
            {
                await Error(context, StatusCodes.Status401Unauthorized, "yt:authentication", "InvalidToken");
                return;
            }

            Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(url.Query);
            bool users = path.Length >= 5 && path[0] == "feeds" && path[1] == "api" && path[2] == "users";
            string channel = users ? Channel(path[3]) : null;
            if (users && channel == null)
            {
                await Error(context, StatusCodes.Status404NotFound, "GData", "ResourceNotFoundException");
            }
            else if (users && path[3] != "default" && method != "GET")
            {
                await Error(context, StatusCodes.Status403Forbidden, "GData", "ServiceForbiddenException");
            }
            else if (users && path.Length == 5 && path[4] == "playlists" && method == "GET")
            {
                await Feed(context, url, query, "Playlists of " + path[3], Folders(channel).OrderBy(d => d, StringComparer.Ordinal),
                    d => PlaylistEntry(path[3], d));
            }
            else if (users && path.Length == 5 && path[4] == "playlists" && method == "POST")
            {
                XElement entry = await ReadEntry(context.Request.Body);
                string title = entry == null ? null : (string)entry.Element(Atom + "title");
                if (string.IsNullOrWhiteSpace(title))
                {
                    await Error(context, StatusCodes.Status400BadRequest, "yt:validation", "required");
                    return;
                }
                string folder = Unique(_account, title, '|', '?', '#', '%');
                Directory.CreateDirectory(folder);
                SaveMeta(folder, entry);
                await Xml(context, StatusCodes.Status201Created, Declare(PlaylistEntry("default", folder)));
            }
            else if (users && path.Length == 6 && path[4] == "playlists" && (method == "PUT" || method == "DELETE"))
            {
                string folder = Path.Combine(_account, path[5]);
                if (!Visible(path[5]) || !Directory.Exists(folder))
                {
                    await Error(context, StatusCodes.Status404NotFound, "GData", "ResourceNotFoundException");
                }
                else if (method == "PUT")
                {
                    XElement entry = await ReadEntry(context.Request.Body);
                    if (entry == null)
                    {
                        await Error(context, StatusCodes.Status400BadRequest, "GData", "ParseException");
                        return;
                    }
                    SaveMeta(folder, entry);
                    await Xml(context, StatusCodes.Status200OK, Declare(PlaylistEntry("default", folder)));
                }
                else
                {
                    // In this stub a playlist's videos are files inside its folder, so deleting
                    // the playlist deletes those copies; on the service, deleting a playlist
                    // leaves its videos in place.
                    Directory.Delete(folder, true);
                    File.Delete(MetaPath(folder));
                }
            }
            else if (path.Length == 4 && path[0] == "feeds" && path[1] == "api" && path[2] == "playlists" && method == "GET")
            {
                string folder = Path.Combine(_account, path[3]);
                if (!Visible(path[3]) || !Directory.Exists(folder))
                {
                    await Error(context, StatusCodes.Status404NotFound, "GData", "ResourceNotFoundException");
                    return;
                }
                await Feed(context, url, query, Title(folder), Files(folder).OrderBy(f => f, StringComparer.Ordinal),
                    f => VideoEntry(Api + "playlists/" + Uri.EscapeDataString(path[3]) + "/", f));
            }
            else if (users && path.Length == 5 && path[4] == "uploads" && method == "GET")
            {
                string[] terms = ((string)query.GetValueOrDefault("q") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var videos = Files(channel)
                    .Where(f => terms.All(t => Text(f).Contains(t, StringComparison.OrdinalIgnoreCase)))
                    .OrderByDescending(f => File.GetLastWriteTimeUtc(f)).ThenBy(f => f, StringComparer.Ordinal);
                await Feed(context, url, query, "Uploads by " + path[3], videos,
                    f => VideoEntry(Api + "users/" + path[3] + "/uploads/", f));
            }
            else if (users && path.Length == 6 && path[4] == "uploads" && (method == "PUT" || method == "DELETE"))
            {
                string file = Path.Combine(_account, path[5]);
                if (!Visible(path[5]) || !File.Exists(file))
                {
                    await Error(context, StatusCodes.Status404NotFound, "GData", "ResourceNotFoundException");
                }
                else if (method == "PUT")
                {
                    XElement entry = await ReadEntry(context.Request.Body);
                    if (entry == null)
                    {
                        await Error(context, StatusCodes.Status400BadRequest, "GData", "ParseException");
                        return;
                    }
                    SaveMeta(file, entry);
                    await Xml(context, StatusCodes.Status200OK, Declare(VideoEntry(Api + "users/default/uploads/", file)));
                }
                else
                {
                    File.Delete(file);
                    File.Delete(MetaPath(file));
                }
            }
            else if (users && path.Length == 5 && path[4] == "subscriptions" && method == "GET")
            {
                var others = path[3] == "default"
                    ? Folders(_folder).Where(d => d != _account).OrderBy(d => d, StringComparer.Ordinal)
                    : Enumerable.Empty<string>();
                await Feed(context, url, query, "Subscriptions of " + path[3], others, SubscriptionEntry);
            }
            else if (path.Length == 2 && path[0] == "action" && path[1] == "GetUploadToken" && method == "POST")
            {
                XElement entry = await ReadEntry(context.Request.Body);
                if (entry == null)
                {
                    await Error(context, StatusCodes.Status400BadRequest, "GData", "ParseException");
                    return;
                }
                string token = TokenStore.NewToken();
                lock (_pending)
                {
                    _pending[token] = entry;
                }
                await Xml(context, StatusCodes.Status200OK, new XElement("response",
                    new XElement("url", "https://uploads.gdata.youtube.com/action/FormDataUpload/" + token),
                    new XElement("token", token)));
            }
            else
            {
                await Error(context, StatusCodes.Status404NotFound, "GData", "ResourceNotFoundException");
            }
        }

        /// <summary>
        /// The browser upload: the form's token field names the metadata sent for the upload token;
        /// the file part becomes a video of the account. The service answered with a redirect to
        /// nexturl?status=200&amp;id=ID; here that query is the body, as nexturl is not served.
        /// </summary>
        private async Task Upload(HttpContext context, string pathToken)
        {
            IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            string token = form == null ? null : (string)form["token"];
            IFormFile file = form == null ? null : form.Files.FirstOrDefault();
            XElement entry = null;
            lock (_pending)
            {
                if (token == pathToken && token != null && _pending.TryGetValue(token, out entry))
                {
                    _pending.Remove(token);
                }
            }
            if (entry == null || file == null)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            string target = Unique(_account, Path.GetFileName(file.FileName), '|', '?', '#', '%');
            using (FileStream stream = File.Create(target))
            {
                await file.CopyToAsync(stream);
            }
            SaveMeta(target, entry);
            await context.Response.WriteAsync("status=200&id=" + Uri.EscapeDataString(Path.GetFileName(target)));
        }

        #region Entries

        /// <summary>
        /// One page of the items (start-index from 1, max-results 25 unless given) as an Atom feed.
        /// </summary>
        private static Task Feed(HttpContext context, Uri url, Dictionary<string, StringValues> query, string title, IEnumerable<string> items, Func<string, XElement> entry)
        {
            int start = 1, max = 25;
            if ((query.ContainsKey("start-index") && (!int.TryParse(query["start-index"], out start) || start < 1))
                || (query.ContainsKey("max-results") && (!int.TryParse(query["max-results"], out max) || max < 0)))
            {
                return Error(context, StatusCodes.Status400BadRequest, "GData", "InvalidRequestUriException");
            }
            List<string> all = items.ToList();
            var feed = Declare(new XElement(Atom + "feed",
                new XElement(Atom + "id", url.GetLeftPart(UriPartial.Path)),
                new XElement(Atom + "updated", Time(DateTime.UtcNow)),
                new XElement(Atom + "title", title),
                Link("self", "application/atom+xml", url.AbsoluteUri),
                new XElement(OpenSearch + "totalResults", all.Count),
                new XElement(OpenSearch + "startIndex", start),
                new XElement(OpenSearch + "itemsPerPage", max),
                all.Skip(start - 1).Take(max).Select(entry)));
            return Xml(context, StatusCodes.Status200OK, feed);
        }

        private XElement PlaylistEntry(string user, string folder)
        {
            // A playlist's id is its folder name, unlike the ids the service generates.
            string id = Path.GetFileName(folder);
            XElement meta = Meta(folder);
            return new XElement(Atom + "entry",
                new XAttribute(Gd + "etag", ETag(folder)),
                new XElement(Atom + "id", "tag:youtube.com,2008:user:" + user + ":playlist:" + id),
                new XElement(Atom + "updated", Time(Directory.GetLastWriteTimeUtc(folder))),
                new XElement(Atom + "title", Title(folder)),
                new XElement(Atom + "summary", meta == null ? "" : (string)meta.Element(Atom + "summary") ?? ""),
                new XElement(Atom + "content", new XAttribute("type", "application/atom+xml;type=feed"), new XAttribute("src", Api + "playlists/" + Uri.EscapeDataString(id))),
                Link("alternate", "text/html", "https://www.youtube.com/playlist?list=" + Uri.EscapeDataString(id)),
                Link("self", "application/atom+xml", Api + "users/" + user + "/playlists/" + Uri.EscapeDataString(id)),
                new XElement(Yt + "countHint", Files(folder).Count()),
                new XElement(Yt + "playlistId", id));
        }

        /// <summary>
        /// A video entry: its media group is the one kept beside it (title, description, keywords,
        /// category, location, private, noembed) with the id, upload time and thumbnails added.
        /// </summary>
        private XElement VideoEntry(string self, string file)
        {
            // A video's id is its file name, extension included, unlike the service's generated
            // eleven-character ids.
            string id = Path.GetFileName(file);
            XElement meta = Meta(file);
            XElement kept = meta == null ? null : meta.Element(Media + "group");
            string watch = "https://www.youtube.com/watch?v=" + Uri.EscapeDataString(id);
            string uploaded = Time(File.GetLastWriteTimeUtc(file));
            // The duration is always 0 seconds here, where the service reports the video's length,
            // and the thumbnail URLs come only from the file name, with no images behind them.
            var group = new XElement(Media + "group",
                new XElement(Media + "title", new XAttribute("type", "plain"), Title(file)),
                kept == null ? null : kept.Elements().Where(e => e.Name != Media + "title"),
                kept == null ? new XElement(Media + "category", new XAttribute("scheme", "http://gdata.youtube.com/schemas/2007/categories.cat"), "People") : null,
                new XElement(Media + "player", new XAttribute("url", watch)),
                new[] { ("default", 120, 90), ("mqdefault", 320, 180), ("hqdefault", 480, 360) }.Select(t =>
                    new XElement(Media + "thumbnail",
                        new XAttribute("url", "https://i.ytimg.com/vi/" + Uri.EscapeDataString(id) + "/" + t.Item1 + ".jpg"),
                        new XAttribute("width", t.Item2), new XAttribute("height", t.Item3), new XAttribute(Yt + "name", t.Item1))),
                new XElement(Yt + "duration", new XAttribute("seconds", 0)),
                new XElement(Yt + "uploaded", uploaded),
                new XElement(Yt + "videoid", id));
            return new XElement(Atom + "entry",
                new XAttribute(Gd + "etag", ETag(file)),
                new XElement(Atom + "id", "tag:youtube.com,2008:video:" + id),
                new XElement(Atom + "published", uploaded),
                new XElement(Atom + "updated", uploaded),
                new XElement(Atom + "title", Title(file)),
                Link("alternate", "text/html", watch),
                Link("self", "application/atom+xml", self + Uri.EscapeDataString(id)),
                group,
                meta == null ? null : meta.Element(GeoRss + "where"));
        }

        private XElement SubscriptionEntry(string channel)
        {
            string name = Path.GetFileName(channel);
            string time = Time(Directory.GetLastWriteTimeUtc(channel));
            return new XElement(Atom + "entry",
                new XAttribute(Gd + "etag", ETag(channel)),
                new XElement(Atom + "id", "tag:youtube.com,2008:user:default:subscription:" + name),
                new XElement(Atom + "published", time),
                new XElement(Atom + "updated", time),
                new XElement(App + "edited", time),
                new XElement(Atom + "category", new XAttribute("scheme", "http://gdata.youtube.com/schemas/2007/subscriptiontypes.cat"), new XAttribute("term", "channel")),
                new XElement(Atom + "title", "Activity of: " + name),
                new XElement(Atom + "content", new XAttribute("type", "application/atom+xml;type=feed"), new XAttribute("src", Api + "users/" + Uri.EscapeDataString(name) + "/uploads")),
                Link("alternate", "text/html", "https://www.youtube.com/user/" + Uri.EscapeDataString(name)),
                Link("self", "application/atom+xml", Api + "users/default/subscriptions/" + Uri.EscapeDataString(name)),
                new XElement(Yt + "username", new XAttribute("display", name), name));
        }

        /// <summary>
        /// Declares the GData prefixes on a document's root.
        /// </summary>
        private static XElement Declare(XElement root)
        {
            root.Add(new XAttribute(XNamespace.Xmlns + "openSearch", OpenSearch), new XAttribute(XNamespace.Xmlns + "gd", Gd),
                new XAttribute(XNamespace.Xmlns + "yt", Yt), new XAttribute(XNamespace.Xmlns + "media", Media),
                new XAttribute(XNamespace.Xmlns + "app", App), new XAttribute(XNamespace.Xmlns + "georss", GeoRss),
                new XAttribute(XNamespace.Xmlns + "gml", "http://www.opengis.net/gml"));
            return root;
        }

        #endregion

        #region Files

        /// <summary>
        /// The channel folder of a user name ("default" is the account), or null.
        /// </summary>
        private string Channel(string user)
        {
            string folder = Path.Combine(_folder, user);
            return Visible(user) && user.IndexOfAny(new[] { '/', '\\' }) < 0 && Directory.Exists(folder) ? folder : null;
        }

        private static bool Visible(string name)
        {
            return !name.StartsWith(".") && name != "..";
        }

        private static IEnumerable<string> Files(string folder)
        {
            return Directory.GetFiles(folder).Where(f => Visible(Path.GetFileName(f)));
        }

        private static IEnumerable<string> Folders(string folder)
        {
            return Directory.GetDirectories(folder).Where(d => Visible(Path.GetFileName(d)));
        }

        private static XElement Meta(string item)
        {
            string meta = MetaPath(item);
            return File.Exists(meta) ? XElement.Load(meta) : null;
        }

        private static void SaveMeta(string item, XElement entry)
        {
            entry.Save(MetaPath(item));
        }

        /// <summary>
        /// The title kept for a playlist or video, else its name (a video's without extension).
        /// </summary>
        private static string Title(string item)
        {
            XElement meta = Meta(item);
            string title = meta == null ? null
                : (string)meta.Element(Atom + "title") ?? (string)meta.Elements(Media + "group").Elements(Media + "title").FirstOrDefault();
            return title ?? (Directory.Exists(item) ? Path.GetFileName(item) : Path.GetFileNameWithoutExtension(item));
        }

        /// <summary>
        /// What a search looks in: a video's title, description and keywords.
        /// </summary>
        private static string Text(string file)
        {
            XElement meta = Meta(file);
            return Title(file) + " " + (meta == null ? "" : string.Join(" ", meta.Elements(Media + "group").Elements()
                .Where(e => e.Name == Media + "description" || e.Name == Media + "keywords").Select(e => e.Value)));
        }

        private static string ETag(string item)
        {
            long stamp = Math.Max(File.GetLastWriteTimeUtc(item).Ticks, File.Exists(MetaPath(item)) ? File.GetLastWriteTimeUtc(MetaPath(item)).Ticks : 0);
            return "W/\"" + stamp.ToString("x") + "\"";
        }

        #endregion

        private static Task Xml(HttpContext context, int status, XElement root)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/atom+xml; charset=UTF-8";
            return context.Response.WriteAsync(root.ToString());
        }

        private static Task Error(HttpContext context, int status, string domain, string code)
        {
            return Xml(context, status, new XElement(Gd + "errors", new XElement(Gd + "error", new XElement(Gd + "domain", domain), new XElement(Gd + "code", code))));
        }
    }
}
