// Stand-in for the Picasa Web Albums GData v2 API (picasaweb.google.com/data/feed|entry/api and
// the photos' media URLs under /data/media/api), on real files under DIR/picasa/. Each folder
// there is an album of the signed-in account ("default"), its image files are the album's
// photos. An item's id, title, summary, keywords and the like are kept beside it in
// ".<name>.xml" (the entry the client last sent, with the id added), a photo's comments in
// ".<name>.comments.xml". An item found without them gets a new id at once. Updates and deletes
// need If-Match with the item's current etag (or *). Answers are GData v2 Atom feeds and entries;
// API calls without a bearer token of the Google sign-in get 401 (the media URLs need none).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

using static Obvovia.Services.AtomFeeds;
using static Obvovia.Services.DataFiles;

namespace Obvovia.Services
{
    public sealed class Picasa : IService
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace OpenSearch = "http://a9.com/-/spec/opensearch/1.1/";
        private static readonly XNamespace Gd = "http://schemas.google.com/g/2005";
        private static readonly XNamespace GPhoto = "http://schemas.google.com/photos/2007";
        private static readonly XNamespace Media = "http://search.yahoo.com/mrss/";
        private static readonly XNamespace GeoRss = "http://www.georss.org/georss";

        private const string Site = "https://picasaweb.google.com/";
        private const string Feed = Site + "data/feed/api/user/default";
        private const string Entry = Site + "data/entry/api/user/default";
        private const string MediaUrl = Site + "data/media/api/user/default/photoid/";

        /// <summary>
        /// The storage of a free account: 1 GiB.
        /// </summary>
        private const long QuotaLimit = 1L << 30;

        private readonly string _folder;
        private readonly GoogleTokens _tokens;
        private readonly object _lock = new object();

        public Picasa(string folder, TokenStore tokens)
        {
            _folder = folder;
            _tokens = new GoogleTokens(tokens);
        }

        /// <summary>
        /// A request's answer: a status with an Atom root, bytes of a content type, or text.
        /// </summary>
        private sealed class Answer
        {
            public int Status = StatusCodes.Status200OK;
            public XElement Xml;
            public byte[] Bytes;
            public string ContentType;
            public string Text;
        }

        public async Task HandleAsync(HttpContext context, Uri url)
        {
            string[] path = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string method = context.Request.Method;
            Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(url.Query);
            Answer answer;
            // data/{feed|entry|media}/api/user/default[/albumid/A][/photoid/P]
            string kind = path.Length >= 5 && path[0] == "data" && path[2] == "api" && path[3] == "user" && path[4] == "default" ? path[1] : null;
            string albumId = path.Length >= 7 && path[5] == "albumid" ? path[6] : null;
            string photoId = path.Length >= 7 && path[path.Length - 2] == "photoid" ? path[path.Length - 1] : null;
            int expected = 5 + (albumId != null ? 2 : 0) + (photoId != null ? 2 : 0);
            if (kind == null || path.Length != expected)
            {
                answer = Text(StatusCodes.Status404NotFound, "Invalid request URI");
            }
            else if (kind == "media" && method == "GET" && photoId != null && albumId == null)
            {
                lock (_lock)
                {
                    // The media handler ignores the query, so every imgmax thumbnail URL gets the
                    // full file's bytes here. Picasa Web Albums served a scaled copy of the image
                    // for imgmax.
                    string photo = FindPhoto(photoId);
                    answer = photo == null ? Text(StatusCodes.Status404NotFound, "Photo not found")
                        : new Answer { Bytes = File.ReadAllBytes(photo), ContentType = TypeOf(photo) };
                }
            }
            else if (!IsSignedIn(context))
            {
                answer = Text(StatusCodes.Status401Unauthorized, "Token invalid");
            }
            else if (kind == "feed" && method == "POST" && photoId == null)
            {
                answer = albumId == null ? CreateAlbum(await ReadEntry(context.Request.Body)) : await Upload(context, albumId);
            }
            else if (kind == "feed" && method == "POST")
            {
                answer = AddComment(albumId, photoId, await ReadEntry(context.Request.Body));
            }
            else if (kind == "feed" && method == "GET")
            {
                answer = GetFeed(url, query, albumId, photoId);
            }
            else if (kind == "entry" && (method == "PUT" || method == "DELETE") && (albumId != null || photoId != null))
            {
                XElement entry = method == "PUT" ? await ReadEntry(context.Request.Body) : null;
                answer = Change(method, albumId, photoId, context.Request.Headers["If-Match"], entry);
            }
            else
            {
                answer = Text(StatusCodes.Status405MethodNotAllowed, "Method not allowed");
            }

            context.Response.StatusCode = answer.Status;
            if (answer.Xml != null)
            {
                context.Response.ContentType = "application/atom+xml; charset=UTF-8";
                await context.Response.WriteAsync(Declare(answer.Xml).ToString());
            }
            else if (answer.Bytes != null)
            {
                context.Response.ContentType = answer.ContentType;
                await context.Response.Body.WriteAsync(answer.Bytes);
            }
            else if (answer.Text != null)
            {
                context.Response.ContentType = "text/plain; charset=UTF-8";
                await context.Response.WriteAsync(answer.Text);
            }
        }

        private bool IsSignedIn(HttpContext context)
        {
            string header = context.Request.Headers["Authorization"];
            // Only an OAuth "Bearer" header signs in here. The GData API also took other Google
            // sign-ins in the Authorization header, such as ClientLogin's "GoogleLogin auth="
            // tokens.
            return header != null && header.StartsWith("Bearer ", StringComparison.Ordinal) && _tokens.IsAccessToken(header.Substring(7).Trim());
        }

        #region Requests

        /// <summary>
        /// The user feed (albums with the quota; with kind=photo the photos of every album whose
        /// title, summary or keywords hold every word of q), an album's photos, or a photo's
        /// comments (kind=comment).
        /// </summary>
        private Answer GetFeed(Uri url, Dictionary<string, StringValues> query, string albumId, string photoId)
        {
            string kind = query.GetValueOrDefault("kind");
            lock (_lock)
            {
                if (photoId != null)
                {
                    string photo = FindPhoto(photoId);
                    if (photo == null || (albumId != null && Id(Path.GetDirectoryName(photo)) != albumId))
                    {
                        return Text(StatusCodes.Status404NotFound, "Photo not found");
                    }
                    return Page(url, query, Title(photo), Comments(photo).Elements(), c => CommentEntry(photo, c));
                }
                if (albumId != null)
                {
                    string album = FindAlbum(albumId);
                    return album == null ? Text(StatusCodes.Status404NotFound, "Album not found")
                        : Page(url, query, Title(album), Photos(album), PhotoEntry);
                }
                if (kind == "photo")
                {
                    string[] terms = ((string)query.GetValueOrDefault("q") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var found = Albums().SelectMany(Photos).Where(p => terms.All(t => SearchText(p).Contains(t, StringComparison.OrdinalIgnoreCase)));
                    return Page(url, query, "default", found, PhotoEntry);
                }
                Answer answer = Page(url, query, "default", Albums(), AlbumEntry);
                if (answer.Xml != null)
                {
                    answer.Xml.Add(new XElement(GPhoto + "user", "default"), new XElement(GPhoto + "nickname", "default"),
                        new XElement(GPhoto + "quotalimit", QuotaLimit),
                        new XElement(GPhoto + "quotacurrent", Albums().SelectMany(Photos).Sum(p => new FileInfo(p).Length)));
                }
                return answer;
            }
        }

        private Answer CreateAlbum(XElement entry)
        {
            string title = entry == null ? null : (string)entry.Element(Atom + "title");
            if (string.IsNullOrWhiteSpace(title))
            {
                return Text(StatusCodes.Status400BadRequest, "Album title is required");
            }
            lock (_lock)
            {
                string album = Unique(_folder, title);
                Directory.CreateDirectory(album);
                SaveMeta(album, entry, NewId());
                return new Answer { Status = StatusCodes.Status201Created, Xml = AlbumEntry(album) };
            }
        }

        /// <summary>
        /// A multipart/related upload: the photo's Atom entry, then its bytes. The file is named
        /// after the entry's title (an image extension of the part's type added when it has none).
        /// The album "default" is the Drop Box album, made when needed.
        /// </summary>
        private async Task<Answer> Upload(HttpContext context, string albumId)
        {
            MediaTypeHeaderValue type;
            // Only a multipart/related body (an entry followed by the media) is accepted; anything
            // else gets 400. Picasa Web Albums also took a photo posted alone as its image bytes,
            // with no metadata part.
            if (!MediaTypeHeaderValue.TryParse(context.Request.ContentType, out type) || type.MediaType != "multipart/related")
            {
                return Text(StatusCodes.Status400BadRequest, "Content-Type must be multipart/related");
            }
            var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value, context.Request.Body);
            MultipartSection atom = await reader.ReadNextSectionAsync();
            XElement entry = atom == null ? null : await ReadEntry(atom.Body);
            MultipartSection media = entry == null ? null : await reader.ReadNextSectionAsync();
            if (media == null)
            {
                return Text(StatusCodes.Status400BadRequest, "An Atom entry and the media are required");
            }
            var bytes = new MemoryStream();
            await media.Body.CopyToAsync(bytes);
            string name = (string)entry.Element(Atom + "title") ?? "";
            if (!IsImage(name))
            {
                string extension = ImageExtensions.FirstOrDefault(e => TypeOf(e) == media.ContentType);
                if (extension == null)
                {
                    return Text(StatusCodes.Status400BadRequest, "Not an image: " + media.ContentType);
                }
                name += extension;
            }
            lock (_lock)
            {
                string album = albumId == "default" ? Path.Combine(_folder, "Drop Box") : FindAlbum(albumId);
                if (album == null)
                {
                    return Text(StatusCodes.Status404NotFound, "Album not found");
                }
                Directory.CreateDirectory(album);
                string photo = Unique(album, name);
                File.WriteAllBytes(photo, bytes.ToArray());
                entry.SetElementValue(Atom + "title", Path.GetFileName(photo));
                SaveMeta(photo, entry, NewId());
                return new Answer { Status = StatusCodes.Status201Created, Xml = PhotoEntry(photo) };
            }
        }

        private Answer AddComment(string albumId, string photoId, XElement entry)
        {
            string text = entry == null ? null : (string)entry.Element(Atom + "content");
            if (string.IsNullOrWhiteSpace(text))
            {
                return Text(StatusCodes.Status400BadRequest, "Comment content is required");
            }
            lock (_lock)
            {
                string photo = FindPhoto(photoId);
                if (photo == null || Id(Path.GetDirectoryName(photo)) != albumId)
                {
                    return Text(StatusCodes.Status404NotFound, "Photo not found");
                }
                XElement comments = Comments(photo);
                var comment = new XElement("comment", new XAttribute("id", NewId()), new XAttribute("user", "default"),
                    new XAttribute("published", Time(DateTime.UtcNow)), text);
                comments.Add(comment);
                comments.Save(CommentsPath(photo));
                return new Answer { Status = StatusCodes.Status201Created, Xml = CommentEntry(photo, comment) };
            }
        }

        /// <summary>
        /// PUT or DELETE of an album or a photo (by its id alone or in its album). A PUT keeps the
        /// sent entry as the item's values. If-Match must be the item's etag or *.
        /// </summary>
        private Answer Change(string method, string albumId, string photoId, string ifMatch, XElement entry)
        {
            if (method == "PUT" && entry == null)
            {
                return Text(StatusCodes.Status400BadRequest, "Invalid Atom entry");
            }
            lock (_lock)
            {
                string item = photoId != null ? FindPhoto(photoId) : FindAlbum(albumId);
                if (item == null || (photoId != null && albumId != null && Id(Path.GetDirectoryName(item)) != albumId))
                {
                    return Text(StatusCodes.Status404NotFound, photoId != null ? "Photo not found" : "Album not found");
                }
                // Only the If-Match header is read. The gd:etag attribute of a sent entry is
                // ignored here, although the GData API (as the error text says) also accepted the
                // etag given that way.
                if (string.IsNullOrEmpty(ifMatch))
                {
                    return Text(StatusCodes.Status403Forbidden, "If-Match or If-None-Match header or entry etag attribute required");
                }
                if (ifMatch != "*" && ifMatch != ETag(item))
                {
                    return Text(StatusCodes.Status412PreconditionFailed, "Mismatch: etags = [" + ifMatch + "], version = [" + ETag(item) + "]");
                }
                if (method == "PUT")
                {
                    SaveMeta(item, entry, Id(item));
                    return new Answer { Xml = photoId != null ? PhotoEntry(item) : AlbumEntry(item) };
                }
                if (photoId != null)
                {
                    File.Delete(item);
                    File.Delete(CommentsPath(item));
                }
                else
                {
                    Directory.Delete(item, true);
                }
                File.Delete(MetaPath(item));
                return new Answer();
            }
        }

        #endregion

        #region Entries

        /// <summary>
        /// One page of the items (start-index from 1, below 1 read as 1; max-results 1000 unless
        /// given) as an Atom feed.
        /// </summary>
        private static Answer Page<T>(Uri url, Dictionary<string, StringValues> query, string title, IEnumerable<T> items, Func<T, XElement> entry)
        {
            int start = 1, max = 1000;
            if ((query.ContainsKey("start-index") && !int.TryParse(query["start-index"], out start))
                || (query.ContainsKey("max-results") && (!int.TryParse(query["max-results"], out max) || max < 0)))
            {
                return Text(StatusCodes.Status400BadRequest, "Invalid request URI");
            }
            start = Math.Max(start, 1);
            List<T> all = items.ToList();
            return new Answer
            {
                Xml = new XElement(Atom + "feed",
                    new XElement(Atom + "id", url.GetLeftPart(UriPartial.Path)),
                    new XElement(Atom + "updated", Time(DateTime.UtcNow)),
                    new XElement(Atom + "title", title),
                    Link("self", "application/atom+xml", url.AbsoluteUri),
                    new XElement(OpenSearch + "totalResults", all.Count),
                    new XElement(OpenSearch + "startIndex", start),
                    new XElement(OpenSearch + "itemsPerPage", max),
                    all.Skip(start - 1).Take(max).Select(entry))
            };
        }

        private XElement AlbumEntry(string album)
        {
            string id = Id(album);
            XElement meta = Meta(album);
            string first = Photos(album).FirstOrDefault();
            string timestamp = (string)meta.Element(GPhoto + "timestamp")
                ?? ((long)(Directory.GetCreationTimeUtc(album) - DateTime.UnixEpoch).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
            string summary = (string)meta.Element(Atom + "summary") ?? "";
            return new XElement(Atom + "entry",
                new XAttribute(Gd + "etag", ETag(album)),
                new XElement(Atom + "id", Entry + "/albumid/" + id),
                new XElement(Atom + "updated", Time(Directory.GetLastWriteTimeUtc(album))),
                Kind("album"),
                new XElement(Atom + "title", Title(album)),
                new XElement(Atom + "summary", summary),
                Link("http://schemas.google.com/g/2005#feed", "application/atom+xml", Feed + "/albumid/" + id),
                Link("alternate", "text/html", Site + "default/" + Uri.EscapeDataString(Path.GetFileName(album))),
                Link("self", "application/atom+xml", Entry + "/albumid/" + id),
                Link("edit", "application/atom+xml", Entry + "/albumid/" + id),
                new XElement(GPhoto + "id", id),
                new XElement(GPhoto + "name", Path.GetFileName(album)),
                new XElement(GPhoto + "location", (string)meta.Element(GPhoto + "location") ?? ""),
                new XElement(GPhoto + "access", (string)meta.Element(GPhoto + "access") ?? "public"),
                new XElement(GPhoto + "timestamp", timestamp),
                new XElement(GPhoto + "numphotos", Photos(album).Count()),
                new XElement(GPhoto + "user", "default"),
                new XElement(Media + "group",
                    new XElement(Media + "title", new XAttribute("type", "plain"), Title(album)),
                    new XElement(Media + "description", new XAttribute("type", "plain"), summary),
                    new XElement(Media + "keywords", Keywords(meta)),
                    first == null ? null : new XElement(Media + "thumbnail", new XAttribute("url", MediaUrl + Id(first) + "?imgmax=160"))));
        }

        /// <summary>
        /// A photo entry: its media group has the image (media:content) and three thumbnails, all
        /// served from the photo's media URL.
        /// </summary>
        private XElement PhotoEntry(string photo)
        {
            string id = Id(photo);
            string albumId = Id(Path.GetDirectoryName(photo));
            XElement meta = Meta(photo);
            string summary = (string)meta.Element(Atom + "summary") ?? "";
            string type = TypeOf(photo);
            (int width, int height) = ImageSize(photo);
            string time = Time(File.GetLastWriteTimeUtc(photo));
            string self = Entry + "/albumid/" + albumId + "/photoid/" + id;
            return new XElement(Atom + "entry",
                new XAttribute(Gd + "etag", ETag(photo)),
                new XElement(Atom + "id", self),
                new XElement(Atom + "published", time),
                new XElement(Atom + "updated", time),
                Kind("photo"),
                new XElement(Atom + "title", Title(photo)),
                new XElement(Atom + "summary", summary),
                new XElement(Atom + "content", new XAttribute("type", type), new XAttribute("src", MediaUrl + id)),
                Link("http://schemas.google.com/g/2005#feed", "application/atom+xml", Feed + "/albumid/" + albumId + "/photoid/" + id),
                Link("alternate", "text/html", Site + "default/" + Uri.EscapeDataString(Path.GetFileName(Path.GetDirectoryName(photo))) + "#" + id),
                Link("self", "application/atom+xml", self),
                Link("edit", "application/atom+xml", self),
                new XElement(GPhoto + "id", id),
                new XElement(GPhoto + "albumid", albumId),
                new XElement(GPhoto + "width", width),
                new XElement(GPhoto + "height", height),
                new XElement(GPhoto + "size", new FileInfo(photo).Length),
                new XElement(GPhoto + "timestamp", ((long)(File.GetLastWriteTimeUtc(photo) - DateTime.UnixEpoch).TotalMilliseconds).ToString(CultureInfo.InvariantCulture)),
                new XElement(GPhoto + "commentCount", Comments(photo).Elements().Count()),
                new XElement(Media + "group",
                    new XElement(Media + "content", new XAttribute("url", MediaUrl + id), new XAttribute("type", type), new XAttribute("medium", "image"),
                        new XAttribute("width", width), new XAttribute("height", height)),
                    new XElement(Media + "title", new XAttribute("type", "plain"), Title(photo)),
                    new XElement(Media + "description", new XAttribute("type", "plain"), summary),
                    new XElement(Media + "keywords", Keywords(meta)),
                    new[] { 72, 144, 288 }.Select(size => new XElement(Media + "thumbnail", new XAttribute("url", MediaUrl + id + "?imgmax=" + size)))),
                meta.Element(GeoRss + "where"));
        }

        private XElement CommentEntry(string photo, XElement comment)
        {
            string id = (string)comment.Attribute("id");
            string user = (string)comment.Attribute("user");
            string albumId = Id(Path.GetDirectoryName(photo));
            return new XElement(Atom + "entry",
                new XElement(Atom + "id", Entry + "/albumid/" + albumId + "/photoid/" + Id(photo) + "/commentid/" + id),
                new XElement(Atom + "published", (string)comment.Attribute("published")),
                new XElement(Atom + "updated", (string)comment.Attribute("published")),
                Kind("comment"),
                new XElement(Atom + "title", user),
                new XElement(Atom + "content", comment.Value),
                new XElement(Atom + "author", new XElement(Atom + "name", user), new XElement(GPhoto + "user", user), new XElement(GPhoto + "nickname", user)),
                new XElement(GPhoto + "id", id),
                new XElement(GPhoto + "albumid", albumId),
                new XElement(GPhoto + "photoid", Id(photo)));
        }

        private static XElement Kind(string kind)
        {
            return new XElement(Atom + "category", new XAttribute("scheme", "http://schemas.google.com/g/2005#kind"),
                new XAttribute("term", "http://schemas.google.com/photos/2007#" + kind));
        }

        private static XElement Declare(XElement root)
        {
            root.Add(new XAttribute(XNamespace.Xmlns + "openSearch", OpenSearch), new XAttribute(XNamespace.Xmlns + "gd", Gd),
                new XAttribute(XNamespace.Xmlns + "gphoto", GPhoto), new XAttribute(XNamespace.Xmlns + "media", Media),
                new XAttribute(XNamespace.Xmlns + "georss", GeoRss), new XAttribute(XNamespace.Xmlns + "gml", "http://www.opengis.net/gml"));
            return root;
        }

        #endregion

        #region Files

        private IEnumerable<string> Albums()
        {
            return Directory.GetDirectories(_folder).Where(d => Visible(d)).OrderBy(d => d, StringComparer.Ordinal);
        }

        private static IEnumerable<string> Photos(string album)
        {
            return Directory.GetFiles(album).Where(f => Visible(f) && IsImage(f)).OrderBy(f => f, StringComparer.Ordinal);
        }

        private string FindAlbum(string id)
        {
            return Albums().FirstOrDefault(a => Id(a) == id);
        }

        private string FindPhoto(string id)
        {
            return Albums().SelectMany(Photos).FirstOrDefault(p => Id(p) == id);
        }


        private static string CommentsPath(string photo)
        {
            return Path.Combine(Path.GetDirectoryName(photo), "." + Path.GetFileName(photo) + ".comments.xml");
        }

        /// <summary>
        /// The values kept for an item; an item without them gets a new id, kept from now on.
        /// </summary>
        private static XElement Meta(string item)
        {
            string path = MetaPath(item);
            XElement meta = File.Exists(path) ? XElement.Load(path) : null;
            if (meta == null || meta.Element(GPhoto + "id") == null)
            {
                meta = SaveMeta(item, meta ?? new XElement(Atom + "entry"), NewId());
            }
            return meta;
        }

        private static XElement SaveMeta(string item, XElement entry, string id)
        {
            entry.SetElementValue(GPhoto + "id", id);
            entry.Save(MetaPath(item));
            return entry;
        }

        private static XElement Comments(string photo)
        {
            string path = CommentsPath(photo);
            return File.Exists(path) ? XElement.Load(path) : new XElement("comments");
        }

        private static string Id(string item)
        {
            return (string)Meta(item).Element(GPhoto + "id");
        }

        private static string NewId()
        {
            return Random.Shared.NextInt64(1000000000000000000L, long.MaxValue).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The title kept for an item, else its name.
        /// </summary>
        private static string Title(string item)
        {
            string title = (string)Meta(item).Element(Atom + "title");
            return string.IsNullOrEmpty(title) ? Path.GetFileName(item) : title;
        }

        private static string Keywords(XElement meta)
        {
            return (string)meta.Elements(Media + "group").Elements(Media + "keywords").FirstOrDefault() ?? "";
        }

        private static string SearchText(string photo)
        {
            XElement meta = Meta(photo);
            return Title(photo) + " " + (string)meta.Element(Atom + "summary") + " " + Keywords(meta);
        }

        /// <summary>
        /// The etag follows the kept values and, for a photo, its bytes' size and time.
        /// </summary>
        private static string ETag(string item)
        {
            string state = Meta(item).ToString(SaveOptions.DisableFormatting)
                + (File.Exists(item) ? "|" + new FileInfo(item).Length + "|" + File.GetLastWriteTimeUtc(item).Ticks : "");
            return "W/\"" + Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(state)), 0, 8).ToLowerInvariant() + "\"";
        }

        #endregion

        private static Answer Text(int status, string text)
        {
            return new Answer { Status = status, Text = text };
        }
    }
}
