// Stand-in for Facebook: the Graph API (graph.facebook.com) and the sign-in dialog
// (www.facebook.com/dialog/oauth) of the one local account, on real files under DIR/facebook/.
// Each folder there is one of the account's albums, its image files the album's photos. An
// item's id, its name (an album's title, a photo's caption), an album's description and privacy,
// and the comments and likes are kept beside it in ".<name>.xml"; an item found without one gets
// a new id at once. The dialog signs in at once and redirects to redirect_uri with
// #access_token=... (the implicit flow). API calls need a token it issued (token store kind
// facebook.access), else 401 with Graph's OAuthException. A photo's bytes are its /{id}/picture,
// which needs no token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

using static Obvovia.Services.DataFiles;

namespace Obvovia.Services
{
    public sealed class Facebook : IService
    {
        private const string Graph = "https://graph.facebook.com/";
        private const string Site = "https://www.facebook.com/";

        /// <summary>
        /// The one local account.
        /// </summary>
        private const string UserId = "100000000000001";
        private const string UserName = "Me";

        /// <summary>
        /// The page size when a listing gives no limit.
        /// </summary>
        private const int DefaultLimit = 25;

        private static readonly string[] Privacies = { "EVERYONE", "ALL_FRIENDS", "SELF" };

        private readonly string _root;
        private readonly TokenStore _tokens;
        private readonly object _lock = new object();

        public Facebook(string folder, TokenStore tokens)
        {
            _root = Path.GetFullPath(folder);
            _tokens = tokens;
        }

        /// <summary>
        /// A request's answer: a status with JSON, or a photo's file.
        /// </summary>
        private sealed class Answer
        {
            public int Status = StatusCodes.Status200OK;
            public JsonNode Json;
            public string File;
        }

        public async Task HandleAsync(HttpContext context, Uri url)
        {
            Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(url.Query);
            if (url.Host == "www.facebook.com")
            {
                Dialog(context, url.AbsolutePath, query);
                return;
            }
            string method = context.Request.Method;
            string[] segments = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            Answer answer;
            lock (_lock)
            {
                if (method == "GET" && segments.Length == 2 && segments[1] == "picture")
                {
                    string photo = Find(segments[0]);
                    // This stub sends the original file and ignores the type parameter, where the
                    // real picture edge redirects to an image sized by type. An unknown id gives
                    // the 400 GraphMethodException here.
                    answer = photo != null && File.Exists(photo) ? new Answer { File = photo } : Unsupported(method);
                }
                else if (_tokens.Get("facebook.access", query.GetValueOrDefault("access_token")) == null)
                {
                    answer = Error(StatusCodes.Status401Unauthorized, "OAuthException", 190, "Invalid OAuth access token.");
                }
                else
                {
                    answer = Api(method, segments, query, form);
                }
            }

            context.Response.StatusCode = answer.Status;
            if (answer.File != null)
            {
                context.Response.ContentType = TypeOf(answer.File);
                await context.Response.SendFileAsync(answer.File);
            }
            else
            {
                context.Response.ContentType = "application/json; charset=UTF-8";
                await context.Response.WriteAsync(answer.Json.ToJsonString());
            }
        }

        /// <summary>
        /// The sign-in dialog: signs the local account in at once and redirects to redirect_uri
        /// with a new access token in the fragment (response_type=token only).
        /// </summary>
        private void Dialog(HttpContext context, string path, Dictionary<string, StringValues> query)
        {
            string redirect = query.GetValueOrDefault("redirect_uri");
            string clientId = query.GetValueOrDefault("client_id");
            if (path != "/dialog/oauth" || string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(clientId))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            // Only the implicit flow is served here, while the real dialog defaults to
            // response_type=code and serves that flow too.
            if (query.GetValueOrDefault("response_type") != "token")
            {
                context.Response.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "error=unsupported_response_type");
                return;
            }
            string token = TokenStore.NewToken();
            _tokens.Set("facebook.access", token, clientId);
            // The real dialog's fragment also carries expires_in; this one gives only
            // access_token.
            context.Response.Redirect(redirect + "#access_token=" + token);
        }

        #region Graph

        /// <summary>
        /// Routes me, me/albums and {id}[/photos|/comments|/likes] by method.
        /// </summary>
        private Answer Api(string method, string[] segments, Dictionary<string, StringValues> query, IFormCollection form)
        {
            if (segments.Length == 0 || segments.Length > 2)
            {
                return Unsupported(method);
            }
            string action = method + " " + (segments.Length == 2 ? segments[1] : "");
            if (segments[0] == "me")
            {
                switch (action)
                {
                    case "GET ":
                        return Ok(User());
                    case "GET albums":
                        return Ok(Page(Albums().Select(AlbumJson), query));
                    case "POST albums":
                        return CreateAlbum(form);
                }
                return Unsupported(method);
            }

            string item = Find(segments[0]);
            if (item == null)
            {
                return Unsupported(method);
            }
            bool isAlbum = Directory.Exists(item);
            XElement meta = Meta(item);
            switch (action)
            {
                case "GET ":
                    return Ok(isAlbum ? AlbumJson(item) : PhotoJson(item));
                case "GET photos" when isAlbum:
                    return Ok(Page(Photos(item).Select(PhotoJson), query));
                case "POST photos" when isAlbum:
                    return Upload(item, form);
                case "GET comments":
                    return Ok(Page(meta.Elements("comment").Select(CommentJson), query));
                case "POST comments":
                    string message = form?["message"];
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        return Error(StatusCodes.Status400BadRequest, "OAuthException", 100, "(#100) A comment needs a message.");
                    }
                    string id = segments[0] + "_" + NewId();
                    meta.Add(new XElement("comment", new XAttribute("id", id), new XAttribute("from", UserId),
                        new XAttribute("name", UserName), new XAttribute("created", Time(DateTime.UtcNow)), message));
                    meta.Save(MetaPath(item));
                    return Ok(new JsonObject { ["id"] = id });
                case "GET likes":
                    return Ok(Page(meta.Elements("like").Select(l => Person((string)l.Attribute("id"), (string)l.Attribute("name"))), query));
                case "POST likes":
                case "DELETE likes":
                    meta.Elements("like").Where(l => (string)l.Attribute("id") == UserId).Remove();
                    if (method == "POST")
                    {
                        meta.Add(new XElement("like", new XAttribute("id", UserId), new XAttribute("name", UserName)));
                    }
                    meta.Save(MetaPath(item));
                    return Ok(JsonValue.Create(true));
            }
            return Unsupported(method);
        }

        /// <summary>
        /// A new album from the form's name, message (its description) and privacy, a JSON
        /// object whose value is EVERYONE, ALL_FRIENDS or SELF (EVERYONE when not given).
        /// </summary>
        private Answer CreateAlbum(IFormCollection form)
        {
            string name = form?["name"];
            string privacy = "EVERYONE";
            try
            {
                string given = form?["privacy"];
                privacy = given == null ? privacy : (string)JsonNode.Parse(given)["value"];
            }
            catch (JsonException)
            {
                privacy = null;
            }
            if (string.IsNullOrWhiteSpace(name) || !Privacies.Contains(privacy))
            {
                return Error(StatusCodes.Status400BadRequest, "OAuthException", 100, "(#100) Invalid parameter");
            }
            string album = Unique(_root, name);
            Directory.CreateDirectory(album);
            XElement meta = Meta(album);
            meta.SetAttributeValue("name", name);
            meta.SetAttributeValue("description", (string)form["message"]);
            meta.SetAttributeValue("privacy", privacy);
            meta.Save(MetaPath(album));
            return Ok(new JsonObject { ["id"] = Id(album) });
        }

        /// <summary>
        /// A photo from the form's file (named after it, or "photo" with the extension of its
        /// content type) with the form's message as its caption.
        /// </summary>
        private Answer Upload(string album, IFormCollection form)
        {
            IFormFile file = form?.Files.FirstOrDefault();
            string name = file == null ? "" : Path.GetFileName(file.FileName ?? "");
            if (file != null && !IsImage(name))
            {
                string extension = ImageExtensions.FirstOrDefault(e => TypeOf(e) == file.ContentType);
                name = extension == null ? null : "photo" + extension;
            }
            if (file == null || name == null)
            {
                return Error(StatusCodes.Status400BadRequest, "OAuthException", 324, "(#324) Requires upload file");
            }
            string photo = Unique(album, name);
            using (var stream = File.Create(photo))
            {
                file.CopyTo(stream);
            }
            XElement meta = Meta(photo);
            meta.SetAttributeValue("name", string.IsNullOrEmpty(form["message"]) ? null : (string)form["message"]);
            meta.Save(MetaPath(photo));
            return Ok(new JsonObject { ["id"] = Id(photo) });
        }

        /// <summary>
        /// One page of the items: offset (from 0) and limit (DefaultLimit when not given).
        /// </summary>
        private static JsonObject Page(IEnumerable<JsonNode> items, Dictionary<string, StringValues> query)
        {
            int offset, limit;
            if (!int.TryParse(query.GetValueOrDefault("offset"), out offset) || offset < 0)
            {
                offset = 0;
            }
            if (!int.TryParse(query.GetValueOrDefault("limit"), out limit) || limit <= 0)
            {
                limit = DefaultLimit;
            }
            // Only data is returned, with no paging object of next and previous links as real
            // Graph listings give, so clients page only through offset and limit.
            return new JsonObject { ["data"] = new JsonArray(items.Skip(offset).Take(limit).ToArray()) };
        }

        private static JsonObject User()
        {
            return Person(UserId, UserName);
        }

        private static JsonObject Person(string id, string name)
        {
            return new JsonObject { ["id"] = id, ["name"] = name };
        }

        private JsonNode AlbumJson(string album)
        {
            XElement meta = Meta(album);
            string id = Id(album);
            var info = new DirectoryInfo(album);
            return new JsonObject
            {
                ["id"] = id,
                ["from"] = User(),
                ["name"] = (string)meta.Attribute("name") ?? info.Name,
                ["description"] = (string)meta.Attribute("description"),
                ["link"] = Site + "album.php?fbid=" + id,
                ["privacy"] = ((string)meta.Attribute("privacy") ?? "EVERYONE").ToLowerInvariant(),
                ["count"] = Photos(album).Count(),
                ["type"] = "normal",
                ["created_time"] = Time(info.CreationTimeUtc),
                ["updated_time"] = Time(info.LastWriteTimeUtc)
            };
        }

        private JsonNode PhotoJson(string photo)
        {
            string id = Id(photo);
            (int width, int height) = ImageSize(photo);
            var info = new FileInfo(photo);
            return new JsonObject
            {
                ["id"] = id,
                ["from"] = User(),
                ["name"] = (string)Meta(photo).Attribute("name"),
                ["picture"] = Graph + id + "/picture?type=thumbnail",
                ["source"] = Graph + id + "/picture",
                ["width"] = width,
                ["height"] = height,
                ["link"] = Site + "photo.php?fbid=" + id,
                ["created_time"] = Time(info.CreationTimeUtc),
                ["updated_time"] = Time(info.LastWriteTimeUtc)
            };
        }

        private static JsonNode CommentJson(XElement comment)
        {
            return new JsonObject
            {
                ["id"] = (string)comment.Attribute("id"),
                ["from"] = Person((string)comment.Attribute("from"), (string)comment.Attribute("name")),
                ["message"] = comment.Value,
                ["created_time"] = (string)comment.Attribute("created")
            };
        }

        #endregion

        #region Files

        private IEnumerable<string> Albums()
        {
            return Directory.GetDirectories(_root).Where(Visible).OrderBy(d => d, StringComparer.Ordinal);
        }

        private static IEnumerable<string> Photos(string album)
        {
            return Directory.GetFiles(album).Where(f => Visible(f) && IsImage(f)).OrderBy(f => f, StringComparer.Ordinal);
        }

        /// <summary>
        /// The album or photo of the id, or null.
        /// </summary>
        private string Find(string id)
        {
            return Albums().Concat(Albums().SelectMany(Photos)).FirstOrDefault(i => Id(i) == id);
        }


        /// <summary>
        /// The values kept for an item; an item without them gets a new id, kept from now on.
        /// </summary>
        private static XElement Meta(string item)
        {
            string path = MetaPath(item);
            XElement meta = File.Exists(path) ? XElement.Load(path) : new XElement("item");
            if (meta.Attribute("id") == null)
            {
                meta.SetAttributeValue("id", NewId());
                meta.Save(path);
            }
            return meta;
        }

        private static string Id(string item)
        {
            return (string)Meta(item).Attribute("id");
        }

        private static string NewId()
        {
            return Random.Shared.NextInt64(100000000000000L, 999999999999999L).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        #region Answers

        /// <summary>
        /// The time as Graph writes it, e.g. 2012-04-22T00:36:30+0000.
        /// </summary>
        private static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static Answer Ok(JsonNode json)
        {
            return new Answer { Json = json };
        }

        private static Answer Unsupported(string method)
        {
            return Error(StatusCodes.Status400BadRequest, "GraphMethodException", 100, "Unsupported " + method.ToLowerInvariant() + " request.");
        }

        private static Answer Error(int status, string type, int code, string message)
        {
            return new Answer
            {
                Status = status,
                Json = new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["type"] = type, ["code"] = code } }
            };
        }

        #endregion
    }
}
