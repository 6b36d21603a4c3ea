// Stand-in for Flickr (the REST API in JSON with OAuth 1.0a, the upload API and the photos' static
// URLs) and its sign-in page, on real files under DIR/flickr/: each folder there is a photoset of
// the one account, its image files are the set's photos; photos in no set (uploaded and not yet
// added to one, or left by a deleted set) are in the hidden folder ".stream". An item's id, title,
// description, visibility and safety level are kept beside it in ".<name>.xml"; an item found
// without them gets a new id at once. The answers are Flickr's: {"stat":"ok",...} or
// {"stat":"fail","code":..,"message":..}, the upload's <rsp>.
// Not done as the real service does: requests are checked for a complete, HMAC-SHA1 signed set of
// oauth parameters and a token it issued, not against the app's secret; the token's permission is
// not checked; a photo is in at most one set; the upload takes the first file of the form, under
// any field name, and names it by its title and its image type; every size of a photo (url_t,
// url_o, ...) is the image file itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

using static Obvovia.Services.DataFiles;

namespace Obvovia.Services
{
    public sealed class Flickr : IService
    {
        /// <summary>
        /// The one account.
        /// </summary>
        private const string UserId = "10000001@N00";
        private const string UserName = "user";

        private const string StaticUrl = "http://farm1.staticflickr.com/1/";
        private const string StreamFolderName = ".stream";

        private readonly string _folder;
        private readonly TokenStore _tokens;
        private readonly object _lock = new object();

        public Flickr(string folder, TokenStore tokens)
        {
            _folder = folder;
            _tokens = tokens;
        }

        public Task HandleAsync(HttpContext context, Uri url)
        {
            IQueryCollection query = context.Request.Query;
            string path = url.AbsolutePath.TrimEnd('/');
            if (url.Host == "farm1.staticflickr.com")
            {
                return Image(context, Path.GetFileName(path));
            }
            if (path == "/services/oauth/authorize")
            {
                return Authorize(context, query);
            }
            string error = OAuth1.CheckSignature(query);
            if (path == "/services/oauth/request_token" || path == "/services/oauth/access_token")
            {
                if (error != null)
                {
                    return OAuthProblem(context, "parameter_absent");
                }
                return path == "/services/oauth/request_token" ? RequestToken(context, query) : AccessToken(context, query);
            }
            bool signedIn = error == null && _tokens.Get("flickr.access", query["oauth_token"]) != null;
            if (url.Host == "up.flickr.com" && path == "/services/upload")
            {
                return Upload(context, signedIn);
            }
            // Only the URL's query is read, for the method, its arguments and the oauth parameters
            // alike, whatever the HTTP method. Flickr also takes them from a POSTed form body.
            if (url.Host == "api.flickr.com" && path == "/services/rest")
            {
                JsonObject answer;
                if (error != null)
                {
                    answer = Fail(96, "Invalid signature");
                }
                else if (!signedIn)
                {
                    answer = Fail(98, "Invalid auth token");
                }
                else
                {
                    lock (_lock)
                    {
                        answer = Call(query);
                    }
                }
                // Every answer here is plain JSON, whatever the format and nojsoncallback
                // parameters say. Flickr answers in XML unless format=json is given, and with
                // format=json it wraps the object in jsonFlickrApi(...) unless nojsoncallback=1.
                context.Response.ContentType = "application/json";
                return context.Response.WriteAsync(answer.ToJsonString());
            }
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return Task.CompletedTask;
        }

        #region Sign-in

        private Task RequestToken(HttpContext context, IQueryCollection query)
        {
            if (string.IsNullOrEmpty(query["oauth_callback"]))
            {
                return OAuthProblem(context, "parameter_absent");
            }
            string token = TokenStore.NewToken();
            string secret = TokenStore.NewToken();
            _tokens.Set("flickr.request", token, secret + " " + query["oauth_consumer_key"] + " - " + query["oauth_callback"]);
            return context.Response.WriteAsync("oauth_callback_confirmed=true&oauth_token=" + token + "&oauth_token_secret=" + secret);
        }

        /// <summary>
        /// The user's approval, given at once: back to the request's callback with oauth_token and
        /// oauth_verifier.
        /// </summary>
        private Task Authorize(HttpContext context, IQueryCollection query)
        {
            string token = query["oauth_token"];
            string request = _tokens.Get("flickr.request", token);
            if (request == null)
            {
                return OAuthProblem(context, "token_rejected");
            }
            string[] fields = request.Split(' ', 4);
            string verifier = TokenStore.NewToken().Substring(0, 16);
            _tokens.Set("flickr.request", token, fields[0] + " " + fields[1] + " " + verifier + " " + fields[3]);
            string callback = fields[3];
            context.Response.Redirect(callback + (callback.Contains('?') ? "&" : "?") + "oauth_token=" + token + "&oauth_verifier=" + verifier);
            return Task.CompletedTask;
        }

        private Task AccessToken(HttpContext context, IQueryCollection query)
        {
            string request = _tokens.Get("flickr.request", query["oauth_token"]);
            string[] fields = request == null ? null : request.Split(' ', 4);
            if (fields == null || fields[1] != query["oauth_consumer_key"] || fields[2] == "-" || fields[2] != query["oauth_verifier"])
            {
                return OAuthProblem(context, "token_rejected");
            }
            _tokens.Set("flickr.request", query["oauth_token"], null);
            string token = TokenStore.NewToken();
            string secret = TokenStore.NewToken();
            _tokens.Set("flickr.access", token, secret + " " + fields[1]);
            return context.Response.WriteAsync("fullname=" + UserName + "&oauth_token=" + token + "&oauth_token_secret=" + secret
                + "&user_nsid=" + Uri.EscapeDataString(UserId) + "&username=" + UserName);
        }

        private static Task OAuthProblem(HttpContext context, string problem)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return context.Response.WriteAsync("oauth_problem=" + problem);
        }

        #endregion

        #region REST

        /// <summary>
        /// The REST methods the app calls, by the query's method.
        /// </summary>
        private JsonObject Call(IQueryCollection query)
        {
            string method = query["method"];
            string set = query["photoset_id"].Count > 0 ? FindSet(query["photoset_id"]) : null;
            string photo = query["photo_id"].Count > 0 ? FindPhoto(query["photo_id"]) : null;
            switch (method)
            {
                case "flickr.test.login":
                    return Ok("user", new JsonObject { ["id"] = UserId, ["username"] = Content(UserName) });
                case "flickr.photosets.getList":
                    return Page(query, "photosets", "photoset", Sets().ToList(), SetEntry, new JsonObject());
                case "flickr.photosets.getPhotos":
                    if (set == null)
                    {
                        return Fail(1, "Photoset not found");
                    }
                    string[] extras = ((string)query["extras"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    return Page(query, "photoset", "photo", Photos(set).ToList(), p => PhotoEntry(p, set, extras),
                        new JsonObject { ["id"] = Id(set), ["primary"] = Primary(set), ["owner"] = UserId, ["ownername"] = UserName, ["title"] = Title(set) });
                case "flickr.photosets.create":
                    if (string.IsNullOrWhiteSpace(query["title"]))
                    {
                        return Fail(1, "No title specified");
                    }
                    photo = FindPhoto(query["primary_photo_id"]);
                    if (photo == null)
                    {
                        return Fail(2, "Photo not found");
                    }
                    set = Unique(_folder, query["title"]);
                    Directory.CreateDirectory(set);
                    XElement meta = Meta(set);
                    meta.SetAttributeValue("title", (string)query["title"]);
                    meta.SetAttributeValue("description", (string)query["description"] ?? "");
                    meta.SetAttributeValue("primary", Id(photo));
                    meta.Save(MetaPath(set));
                    MovePhoto(photo, set);
                    return Ok("photoset", new JsonObject { ["id"] = Id(set), ["url"] = "http://www.flickr.com/photos/" + UserId + "/sets/" + Id(set) + "/" });
                case "flickr.photosets.addPhoto":
                    if (set == null || photo == null)
                    {
                        return set == null ? Fail(1, "Photoset not found") : Fail(2, "Photo not found");
                    }
                    if (Path.GetDirectoryName(photo) == set)
                    {
                        return Fail(3, "Photo already in set");
                    }
                    MovePhoto(photo, set);
                    return Ok();
                case "flickr.photosets.delete":
                    if (set == null)
                    {
                        return Fail(1, "Photoset not found");
                    }
                    foreach (string left in Photos(set).ToList())
                    {
                        MovePhoto(left, StreamFolder());
                    }
                    Directory.Delete(set, true);
                    File.Delete(MetaPath(set));
                    return Ok();
            }
            if (method != null && method.StartsWith("flickr.photos.") && photo == null)
            {
                return Fail(1, "Photo \"" + query["photo_id"] + "\" not found");
            }
            switch (method)
            {
                case "flickr.photos.delete":
                    File.Delete(photo);
                    File.Delete(MetaPath(photo));
                    return Ok();
                case "flickr.photos.setMeta":
                    return SetMeta(photo, ("title", query["title"]), ("description", query["description"]));
                case "flickr.photos.setPerms":
                    // Only is_public is read and kept. Flickr's setPerms also takes is_friend and
                    // is_family, which this stub ignores, so a photo's entry here always reports
                    // them as 0.
                    return query["is_public"] != "0" && query["is_public"] != "1" ? Fail(2, "Invalid value for is_public")
                        : SetMeta(photo, ("ispublic", query["is_public"]));
                case "flickr.photos.setSafetyLevel":
                    // Flickr's setSafetyLevel also takes a hidden flag, which this stub ignores.
                    // Only safety_level is checked and kept.
                    return query["safety_level"] != "1" && query["safety_level"] != "2" && query["safety_level"] != "3"
                        ? Fail(2, "Invalid safety level") : SetMeta(photo, ("safety_level", query["safety_level"]));
            }
            return Fail(112, "Method \"" + method + "\" not found");
        }

        /// <summary>
        /// One page (page, per_page; 100 by default, 500 at most) of a list, as Flickr pages it.
        /// </summary>
        private static JsonObject Page(IQueryCollection query, string name, string itemName, IList<string> items, Func<string, JsonObject> entry, JsonObject page)
        {
            int perPage, number;
            if (!int.TryParse(query["per_page"], out perPage) || perPage <= 0)
            {
                perPage = 100;
            }
            perPage = Math.Min(perPage, 500);
            if (!int.TryParse(query["page"], out number) || number <= 0)
            {
                number = 1;
            }
            page["page"] = number;
            page["pages"] = Math.Max(1, (items.Count + perPage - 1) / perPage);
            page["perpage"] = perPage;
            page["total"] = items.Count;
            page[itemName] = new JsonArray(items.Skip((number - 1) * perPage).Take(perPage).Select(i => (JsonNode)entry(i)).ToArray());
            return Ok(name, page);
        }

        private JsonObject SetEntry(string set)
        {
            return new JsonObject
            {
                ["id"] = Id(set),
                ["primary"] = Primary(set),
                ["photos"] = Photos(set).Count(),
                ["videos"] = 0,
                ["title"] = Content(Title(set)),
                ["description"] = Content((string)Meta(set).Attribute("description") ?? "")
            };
        }

        /// <summary>
        /// A photo of a set, with the extras asked for: description and the sizes' urls
        /// (url_t, url_o, ...) with their width and height.
        /// </summary>
        private JsonObject PhotoEntry(string photo, string set, string[] extras)
        {
            XElement meta = Meta(photo);
            string id = Id(photo);
            // The server and farm are fixed values here, so every photo claims server 1 on farm 1.
            // Flickr gives each photo the server and farm it is stored on.
            var entry = new JsonObject
            {
                ["id"] = id,
                ["secret"] = Secret(id),
                ["server"] = "1",
                ["farm"] = 1,
                ["title"] = Title(photo),
                ["isprimary"] = Primary(set) == id ? "1" : "0",
                ["ispublic"] = (string)meta.Attribute("ispublic") == "0" ? 0 : 1,
                ["isfriend"] = 0,
                ["isfamily"] = 0
            };
            foreach (string extra in extras)
            {
                if (extra == "description")
                {
                    entry["description"] = Content((string)meta.Attribute("description") ?? "");
                }
                else if (extra.StartsWith("url_") && extra.Length > 4)
                {
                    string size = extra.Substring(4);
                    (int width, int height) = ImageSize(photo);
                    entry[extra] = StaticUrl + id + "_" + Secret(id) + "_" + size + Path.GetExtension(photo).ToLowerInvariant();
                    entry["width_" + size] = width;
                    entry["height_" + size] = height;
                }
            }
            return entry;
        }

        private static JsonObject SetMeta(string photo, params (string Name, string Value)[] values)
        {
            XElement meta = Meta(photo);
            foreach (var value in values.Where(v => v.Value != null))
            {
                meta.SetAttributeValue(value.Name, value.Value);
            }
            meta.Save(MetaPath(photo));
            return Ok();
        }

        private static JsonObject Ok(string name = null, JsonNode value = null)
        {
            var answer = new JsonObject();
            if (name != null)
            {
                answer[name] = value;
            }
            answer["stat"] = "ok";
            return answer;
        }

        private static JsonObject Fail(int code, string message)
        {
            return new JsonObject { ["stat"] = "fail", ["code"] = code, ["message"] = message };
        }

        private static JsonObject Content(string text)
        {
            return new JsonObject { ["_content"] = text };
        }

        #endregion

        #region Upload and images

        /// <summary>
        /// The form's first file into the photo stream, with the title, description, is_public and
        /// safety_level of the query or the form: &lt;rsp stat="ok"&gt;&lt;photoid&gt;.
        /// </summary>
        private async Task Upload(HttpContext context, bool signedIn)
        {
            XElement answer;
            IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            IFormFile file = form?.Files.FirstOrDefault();
            if (!signedIn)
            {
                answer = new XElement("rsp", new XAttribute("stat", "fail"), new XElement("err", new XAttribute("code", 98), new XAttribute("msg", "Invalid auth token")));
            }
            else if (file == null || file.Length == 0)
            {
                answer = new XElement("rsp", new XAttribute("stat", "fail"), new XElement("err", new XAttribute("code", 2), new XAttribute("msg", "No photo specified")));
            }
            else
            {
                Func<string, string> value = name => context.Request.Query[name].Count > 0 ? context.Request.Query[name] : form[name];
                string title = value("title");
                var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                string name = Path.GetFileNameWithoutExtension(string.IsNullOrWhiteSpace(title) ? file.FileName : title) + ImageExtension(bytes.GetBuffer());
                lock (_lock)
                {
                    string photo = Unique(StreamFolder(), name);
                    File.WriteAllBytes(photo, bytes.ToArray());
                    XElement meta = Meta(photo);
                    meta.SetAttributeValue("title", title ?? Path.GetFileNameWithoutExtension(file.FileName));
                    meta.SetAttributeValue("description", value("description") ?? "");
                    // Among the upload's optional parameters, tags, is_friend, is_family,
                    // content_type and hidden are ignored. A missing is_public makes the photo
                    // public, and a missing safety_level makes it safe (1). Flickr instead falls
                    // back to the account's default privacy and safety settings.
                    meta.SetAttributeValue("ispublic", value("is_public") == "0" ? "0" : "1");
                    meta.SetAttributeValue("safety_level", value("safety_level") ?? "1");
                    meta.Save(MetaPath(photo));
                    answer = new XElement("rsp", new XAttribute("stat", "ok"), new XElement("photoid", Id(photo)));
                }
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(new XDocument(new XDeclaration("1.0", "utf-8", null), answer).Declaration + "\n" + answer);
        }

        /// <summary>
        /// The file extension of an image by its first bytes: PNG, GIF, BMP, else JPEG.
        /// </summary>
        private static string ImageExtension(byte[] head)
        {
            if (head.Length >= 2 && head[0] == 0x89 && head[1] == 'P')
            {
                return ".png";
            }
            if (head.Length >= 2 && head[0] == 'G' && head[1] == 'I')
            {
                return ".gif";
            }
            return head.Length >= 2 && head[0] == 'B' && head[1] == 'M' ? ".bmp" : ".jpg";
        }

        /// <summary>
        /// A photo's static URL ("{id}_{secret}_{size}.{ext}"): the image file.
        /// </summary>
        private Task Image(HttpContext context, string name)
        {
            string[] parts = name.Split('_');
            string photo;
            lock (_lock)
            {
                photo = parts.Length == 3 && parts[1] == Secret(parts[0]) ? FindPhoto(parts[0]) : null;
            }
            if (photo == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return Task.CompletedTask;
            }
            context.Response.ContentType = TypeOf(photo);
            return context.Response.SendFileAsync(photo);
        }

        #endregion

        #region Files

        private IEnumerable<string> Sets()
        {
            return Directory.GetDirectories(_folder).Where(Visible).OrderBy(d => d, StringComparer.Ordinal);
        }

        private static IEnumerable<string> Photos(string folder)
        {
            return Directory.GetFiles(folder).Where(f => Visible(f) && IsImage(f))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        private string StreamFolder()
        {
            return Directory.CreateDirectory(Path.Combine(_folder, StreamFolderName)).FullName;
        }

        private string FindSet(string id)
        {
            return Sets().FirstOrDefault(s => Id(s) == id);
        }

        private string FindPhoto(string id)
        {
            return Sets().Append(StreamFolder()).SelectMany(Photos).FirstOrDefault(p => Id(p) == id);
        }

        /// <summary>
        /// Moves a photo and its kept values into another folder (a set, or the stream).
        /// </summary>
        private static void MovePhoto(string photo, string folder)
        {
            string target = Unique(folder, Path.GetFileName(photo));
            Meta(photo);
            File.Move(photo, target);
            File.Move(MetaPath(photo), MetaPath(target));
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
                meta.SetAttributeValue("id", (Directory.Exists(item) ? "72157" : "") + Random.Shared.NextInt64(1000000000L, 9999999999L).ToString(CultureInfo.InvariantCulture));
                meta.Save(path);
            }
            return meta;
        }

        private static string Id(string item)
        {
            return (string)Meta(item).Attribute("id");
        }

        /// <summary>
        /// The title kept for an item, else its name (a photo's without the extension).
        /// </summary>
        private static string Title(string item)
        {
            string title = (string)Meta(item).Attribute("title");
            return title ?? (Directory.Exists(item) ? Path.GetFileName(item) : Path.GetFileNameWithoutExtension(item));
        }

        /// <summary>
        /// A set's primary photo: the one it was made with while it is in the set, else its first.
        /// </summary>
        private static string Primary(string set)
        {
            string primary = (string)Meta(set).Attribute("primary");
            var ids = Photos(set).Select(Id).ToList();
            return ids.Contains(primary) ? primary : ids.FirstOrDefault() ?? "0";
        }

        private static string Secret(string id)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("flickr " + id)), 0, 5).ToLowerInvariant();
        }

        #endregion
    }
}
