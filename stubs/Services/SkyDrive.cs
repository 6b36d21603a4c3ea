// Stand-in for SkyDrive: the Live Connect REST API v5.0 (apis.live.net) and the Live sign-in
// (login.live.com authorize page, oauth.live.com token endpoint). The drive is the folder
// DIR/skydrive: folders are folders, files are files. An item's id is its kind and its path below
// the drive ("folder.me" is the top folder). What the file system can't hold (a description,
// "album" for a folder made as one, the comments) is kept beside the item in the hidden file
// ".<name>.json", which moves and goes with it (a copy starts without one). Files are read through their "source"
// link, {id}/content on the API host. API calls need an access token that the sign-in issued
// (token store kinds skydrive.code, skydrive.refresh, skydrive.access).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Obvovia.Services
{
    public sealed class SkyDrive : IService
    {
        private const string ApiUrl = "https://apis.live.net/v5.0/";
        private const string RootId = "folder.me";
        private const int TokenLifetime = 3600;

        /// <summary>
        /// The storage of the account (7 GB, the free plan); what is free is computed from the files.
        /// </summary>
        private const long QuotaBytes = 7L * 1024 * 1024 * 1024;

        /// <summary>
        /// The MOVE and COPY body, {destination: "id"}, whose key is not quoted.
        /// </summary>
        private static readonly Regex Destination = new Regex("\"?destination\"?\\s*:\\s*\"([^\"]*)\"");


        private readonly string _root;
        private readonly TokenStore _tokens;
        private readonly object _lock = new object();

        public SkyDrive(string folder, TokenStore tokens)
        {
            _root = Path.GetFullPath(folder);
            _tokens = tokens;
        }

        public async Task HandleAsync(HttpContext context, Uri url)
        {
            HttpRequest request = context.Request;
            Dictionary<string, StringValues> query = QueryHelpers.ParseQuery(url.Query);
            // A form (the token request, an upload) is read as a form, any other body as text.
            IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            string body = form == null ? await new StreamReader(request.Body).ReadToEndAsync() : "";
            if (url.Host == "login.live.com" && url.AbsolutePath == "/oauth20_authorize.srf")
            {
                Authorize(context, query);
                return;
            }
            if (url.Host == "oauth.live.com" && url.AbsolutePath == "/token")
            {
                // The form in the body or, as Live also took it, the same fields in the query.
                var fields = new Dictionary<string, StringValues>(query);
                foreach (var pair in form ?? (IEnumerable<KeyValuePair<string, StringValues>>)new Dictionary<string, StringValues>())
                {
                    fields[pair.Key] = pair.Value;
                }
                await Token(context, fields);
                return;
            }
            if (url.Host != "apis.live.net" || !url.AbsolutePath.StartsWith("/v5.0/"))
            {
                await Error(context, 404, "request_url_invalid", "The URL is not valid.");
                return;
            }

            // The access token is read only from the access_token query parameter here; an
            // Authorization: Bearer header is ignored, although Live Connect also accepted the
            // token that way.
            string expiry = _tokens.Get("skydrive.access", query.GetValueOrDefault("access_token"));
            if (expiry == null)
            {
                await Error(context, 401, "request_token_invalid", "The access token isn't valid.");
                return;
            }
            if (DateTimeOffset.FromUnixTimeSeconds(long.Parse(expiry)) < DateTimeOffset.UtcNow)
            {
                await Error(context, 401, "request_token_expired", "The access token has expired.");
                return;
            }

            Answer answer;
            lock (_lock)
            {
                answer = Api(request, url.AbsolutePath.Substring("/v5.0/".Length).Split('/', StringSplitOptions.RemoveEmptyEntries),
                    query, body, form?.Files.FirstOrDefault());
            }
            context.Response.StatusCode = answer.Status;
            if (answer.Content != null)
            {
                context.Response.ContentType = answer.ContentType;
                await context.Response.SendFileAsync(answer.Content);
            }
            else if (answer.Json != null)
            {
                context.Response.ContentType = "application/json; charset=UTF-8";
                await context.Response.WriteAsync(answer.Json.ToJsonString());
            }
        }

        #region Sign-in

        /// <summary>
        /// The sign-in page: signs the one local account in at once and redirects to redirect_uri
        /// with a new code for the client.
        /// </summary>
        private void Authorize(HttpContext context, Dictionary<string, StringValues> query)
        {
            string redirect = query.GetValueOrDefault("redirect_uri");
            string clientId = query.GetValueOrDefault("client_id");
            if (string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(clientId))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            string answer;
            if (query.GetValueOrDefault("response_type") == "code")
            {
                string code = TokenStore.NewToken();
                _tokens.Set("skydrive.code", code, clientId);
                answer = "code=" + code;
            }
            else
            {
                answer = "error=unsupported_response_type";
            }
            // The redirect carries only the code or the error: a state parameter sent to the
            // authorize page is not passed back, unlike OAuth 2.0, which requires the server to
            // return state unchanged whenever the client sent it.
            context.Response.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + answer);
        }

        /// <summary>
        /// The token endpoint: a code is good once, for its client; a refresh token until the data
        /// folder forgets it (a refresh gives it back with the new access token). Anything else is
        /// 400 {"error":"invalid_grant"}.
        /// </summary>
        private Task Token(HttpContext context, Dictionary<string, StringValues> form)
        {
            // The code exchange compares only client_id with the one stored for the code. No
            // client_secret is read, and redirect_uri is not checked, whereas OAuth 2.0 requires
            // it to match the redirect_uri given to the authorize page.
            string clientId = form.GetValueOrDefault("client_id");
            string grant = form.GetValueOrDefault("grant_type");
            string refresh;
            if (grant == "authorization_code")
            {
                string code = form.GetValueOrDefault("code");
                string issued = _tokens.Get("skydrive.code", code);
                if (issued != null)
                {
                    _tokens.Set("skydrive.code", code, null);
                }
                if (issued == null || issued != clientId)
                {
                    return TokenError(context, "invalid_grant");
                }
                refresh = TokenStore.NewToken();
                _tokens.Set("skydrive.refresh", refresh, clientId);
            }
            else if (grant == "refresh_token")
            {
                refresh = form.GetValueOrDefault("refresh_token");
                string issued = _tokens.Get("skydrive.refresh", refresh);
                if (issued == null || issued != clientId)
                {
                    return TokenError(context, "invalid_grant");
                }
            }
            else
            {
                return TokenError(context, "unsupported_grant_type");
            }

            string access = TokenStore.NewToken();
            _tokens.Set("skydrive.access", access, DateTimeOffset.UtcNow.AddSeconds(TokenLifetime).ToUnixTimeSeconds().ToString());
            var answer = new JsonObject
            {
                ["token_type"] = "bearer",
                ["expires_in"] = TokenLifetime,
                ["access_token"] = access,
                ["refresh_token"] = refresh
            };
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(answer.ToJsonString());
        }

        private static Task TokenError(HttpContext context, string code)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(new JsonObject { ["error"] = code }.ToJsonString());
        }

        #endregion

        #region API

        private sealed class Answer
        {
            public int Status = 200;
            public JsonNode Json;
            public string Content;
            public string ContentType;
        }

        /// <summary>
        /// Routes me/skydrive[/files|/comments|/search|/quota], me/albums and {id}[/files|/comments|/content]
        /// by method.
        /// </summary>
        private Answer Api(HttpRequest request, string[] segments, Dictionary<string, StringValues> query, string body, IFormFile file)
        {
            string method = request.Method;
            string path;
            string[] rest;
            bool album = false;
            if (segments.Length >= 2 && segments[0] == "me" && (segments[1] == "skydrive" || segments[1] == "albums"))
            {
                path = _root;
                album = segments[1] == "albums";
                rest = segments.Skip(2).ToArray();
            }
            else if (segments.Length >= 1)
            {
                path = PathOf(segments[0]);
                rest = segments.Skip(1).ToArray();
            }
            else
            {
                return Error(400, "request_url_invalid", "The URL is not valid.");
            }
            if (path == null)
            {
                return Error(404, "resource_not_found", "The resource '" + segments[0] + "' doesn't exist.");
            }
            string token = query.GetValueOrDefault("access_token");
            string action = method + " " + string.Join("/", rest);
            bool isFolder = Directory.Exists(path);

            if (action == "GET ")
            {
                return Ok(ItemJson(path, token));
            }
            if (action == "GET files" && isFolder)
            {
                return Ok(List(Children(path), query, token));
            }
            if (action == "GET search" && path == _root)
            {
                string q = (string)query.GetValueOrDefault("q") ?? "";
                var found = Directory.EnumerateFileSystemEntries(_root, "*", SearchOption.AllDirectories)
                    .Where(p => !Hidden(p) && Path.GetFileName(p).Contains(q, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(p => p, StringComparer.OrdinalIgnoreCase);
                return Ok(List(found, query, token));
            }
            if (action == "GET quota" && path == _root)
            {
                long used = Directory.EnumerateFiles(_root, "*", SearchOption.AllDirectories).Where(p => !Hidden(p)).Sum(p => new FileInfo(p).Length);
                return Ok(new JsonObject { ["quota"] = QuotaBytes, ["available"] = Math.Max(0, QuotaBytes - used) });
            }
            if (action == "GET comments")
            {
                JsonArray comments = (JsonArray)(Meta(path)["comments"] ?? new JsonArray()).DeepClone();
                return Ok(new JsonObject { ["data"] = comments });
            }
            if (action == "POST comments")
            {
                string message = ReadJson(body)?["message"]?.GetValue<string>();
                if (string.IsNullOrEmpty(message))
                {
                    return Error(400, "request_body_invalid", "The comment has no message.");
                }
                JsonObject meta = Meta(path);
                if (meta["comments"] == null)
                {
                    meta["comments"] = new JsonArray();
                }
                var comment = new JsonObject
                {
                    ["id"] = "comment." + TokenStore.NewToken(),
                    ["from"] = new JsonObject { ["name"] = "Me", ["id"] = "me" },
                    ["message"] = message,
                    ["created_time"] = Time(DateTime.UtcNow)
                };
                ((JsonArray)meta["comments"]).Add(comment);
                SaveMeta(path, meta);
                return Ok(comment.DeepClone(), 201);
            }
            if (action == "GET content" && !isFolder)
            {
                return new Answer { Content = path, ContentType = DataFiles.TypeOf(path) };
            }
            // Uploads are taken only as a POST form with a file. A PUT to {folder}/files/{name},
            // which Live Connect also accepted for uploads, falls through to the 400
            // request_url_invalid at the end.
            if (action == "POST files" && isFolder && file != null)
            {
                string target;
                // Any overwrite value other than "false", including none and Live Connect's
                // "ChooseNewName", replaces an existing file of that name. "ChooseNewName" never
                // picks a new name here, unlike Live Connect, which keeps the old file and stores
                // the upload under another name.
                Answer clash = NewPath(path, file.FileName, query.GetValueOrDefault("overwrite") != "false", out target);
                if (clash != null)
                {
                    return clash;
                }
                using (var stream = File.Create(target))
                {
                    file.CopyTo(stream);
                }
                return Ok(ItemJson(target, token), 201);
            }
            if (action == "POST " && isFolder)
            {
                JsonObject fields = ReadJson(body);
                string target;
                Answer clash = NewPath(path, fields?["name"]?.GetValue<string>(), false, out target);
                if (clash != null)
                {
                    return clash;
                }
                Directory.CreateDirectory(target);
                var meta = new JsonObject { ["description"] = fields["description"]?.DeepClone() };
                if (album)
                {
                    meta["type"] = "album";
                }
                SaveMeta(target, meta);
                return Ok(ItemJson(target, token), 201);
            }
            if (action == "PUT " && path != _root)
            {
                // The update is read only as JSON that says so.
                if (request.ContentType == null || !request.ContentType.StartsWith("application/json"))
                {
                    return Error(415, "request_body_invalid_media_type", "The request body's Content-Type isn't supported.");
                }
                JsonObject fields = ReadJson(body);
                if (fields == null)
                {
                    return Error(400, "request_body_invalid", "The request body isn't valid JSON.");
                }
                string target = path;
                string name = fields["name"]?.GetValue<string>();
                if (name != null && name != Path.GetFileName(path))
                {
                    Answer clash = NewPath(Path.GetDirectoryName(path), name, false, out target, path);
                    if (clash != null)
                    {
                        return clash;
                    }
                    Move(path, target);
                }
                if (fields.ContainsKey("description"))
                {
                    JsonObject meta = Meta(target);
                    meta["description"] = fields["description"]?.DeepClone();
                    SaveMeta(target, meta);
                }
                return Ok(ItemJson(target, token));
            }
            if (action == "DELETE " && path != _root)
            {
                if (isFolder)
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
                File.Delete(MetaPath(path));
                return new Answer { Status = 204 };
            }
            if ((action == "MOVE " || action == "COPY ") && path != _root)
            {
                Match match = Destination.Match(body);
                string folder = match.Success ? PathOf(match.Groups[1].Value) : null;
                if (folder == null || !Directory.Exists(folder))
                {
                    return Error(400, "request_body_invalid", "The destination isn't a folder.");
                }
                if (isFolder && (folder + Path.DirectorySeparatorChar).StartsWith(path + Path.DirectorySeparatorChar))
                {
                    return Error(400, "request_parameter_invalid", "A folder can't go into itself.");
                }
                if (method == "COPY" && isFolder)
                {
                    return Error(400, "request_method_invalid", "Only files can be copied.");
                }
                string target;
                Answer clash = NewPath(folder, Path.GetFileName(path), false, out target, method == "MOVE" ? path : null);
                if (clash != null)
                {
                    return clash;
                }
                if (method == "MOVE")
                {
                    Move(path, target);
                }
                else
                {
                    File.Copy(path, target);
                }
                return Ok(ItemJson(target, token), 201);
            }
            return Error(400, "request_url_invalid", "The URL or method isn't valid for this resource.");
        }

        /// <summary>
        /// The {"data":[...]} list of the items, kept to the filter (folders, albums, photos,
        /// videos, audio; comma-separated) and to offset and limit.
        /// </summary>
        private JsonObject List(IEnumerable<string> paths, Dictionary<string, StringValues> query, string token)
        {
            IEnumerable<JsonObject> items = paths.Select(p => ItemJson(p, token));
            string filter = query.GetValueOrDefault("filter");
            if (!string.IsNullOrEmpty(filter))
            {
                var types = filter.Split(',').Select(f => f.Trim().TrimEnd('s')).ToList();
                items = items.Where(i => types.Contains(i["type"].GetValue<string>()));
            }
            int offset, limit;
            if (int.TryParse(query.GetValueOrDefault("offset"), out offset))
            {
                items = items.Skip(offset);
            }
            if (int.TryParse(query.GetValueOrDefault("limit"), out limit))
            {
                items = items.Take(limit);
            }
            return new JsonObject { ["data"] = new JsonArray(items.ToArray()) };
        }

        /// <summary>
        /// An item as Live Connect describes it. Folders carry their link, upload location, count
        /// and sharing; files their source link (with the caller's token) and, for photos, picture.
        /// The top folder has no parent_id.
        /// </summary>
        private JsonObject ItemJson(string path, string token)
        {
            bool isFolder = Directory.Exists(path);
            string id = IdOf(path);
            JsonObject meta = Meta(path);
            FileSystemInfo info = isFolder ? new DirectoryInfo(path) : new FileInfo(path);
            string type = isFolder ? (string)meta["type"] ?? "folder" : FileType(path);
            var item = new JsonObject
            {
                ["id"] = id,
                ["name"] = path == _root ? "SkyDrive" : info.Name,
                ["description"] = meta["description"]?.DeepClone(),
                ["link"] = "https://skydrive.live.com/redir.aspx?resid=" + id,
                ["type"] = type,
                ["shared_with"] = new JsonObject { ["access"] = "Just me" },
                ["created_time"] = Time(info.CreationTimeUtc),
                ["updated_time"] = Time(info.LastWriteTimeUtc)
            };
            if (path != _root)
            {
                item["parent_id"] = IdOf(Path.GetDirectoryName(path));
            }
            if (isFolder)
            {
                item["upload_location"] = ApiUrl + id + "/files/";
                item["count"] = Children(path).Count();
            }
            else
            {
                item["size"] = ((FileInfo)info).Length;
                item["source"] = ApiUrl + id + "/content?access_token=" + token;
                if (type == "photo")
                {
                    // A photo's picture is its full source link, not a smaller image. Photos also
                    // get no images, width, height or when_taken fields, which Live Connect's
                    // photo objects carry.
                    item["picture"] = item["source"].GetValue<string>();
                }
            }
            return item;
        }

        private static string FileType(string path)
        {
            string contentType = DataFiles.TypeOf(path);
            return contentType.StartsWith("image/") ? "photo" : contentType.StartsWith("video/") ? "video"
                : contentType.StartsWith("audio/") ? "audio" : "file";
        }

        #endregion

        #region Ids, paths and the files beside the items

        /// <summary>
        /// "folder.me" for the top folder; "folder.me!X" or "file.me!X" below it, where X is the
        /// path below the drive in URL-safe base 64.
        /// </summary>
        private string IdOf(string path)
        {
            if (path == _root)
            {
                return RootId;
            }
            string relative = Path.GetRelativePath(_root, path).Replace(Path.DirectorySeparatorChar, '/');
            return (Directory.Exists(path) ? "folder" : "file") + ".me!" + Base64UrlTextEncoder.Encode(Encoding.UTF8.GetBytes(relative));
        }

        /// <summary>
        /// The path of an existing item of the id's kind, or null.
        /// </summary>
        private string PathOf(string id)
        {
            if (id == RootId)
            {
                return _root;
            }
            int mark = id.IndexOf(".me!");
            if (mark < 0)
            {
                return null;
            }
            string relative;
            try
            {
                relative = Encoding.UTF8.GetString(Base64UrlTextEncoder.Decode(id.Substring(mark + 4)));
            }
            catch (FormatException)
            {
                return null;
            }
            string[] parts = relative.Split('/');
            if (parts.Any(p => p.Length == 0 || p == ".." || p.StartsWith(".")))
            {
                return null;
            }
            string path = Path.Combine(_root, Path.Combine(parts));
            string kind = id.Substring(0, mark);
            return (kind == "folder" && Directory.Exists(path)) || (kind == "file" && File.Exists(path)) ? path : null;
        }

        private static bool Hidden(string path)
        {
            return Path.GetFileName(path).StartsWith(".");
        }

        private static IEnumerable<string> Children(string folder)
        {
            return Directory.EnumerateFileSystemEntries(folder).Where(p => !Hidden(p)).OrderBy(p => p, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The path for a new item named name in folder. A bad name is 400; an item of that name
        /// (any case; other than except) is 409 resource_already_exists, unless replace is set and
        /// it is a file.
        /// </summary>
        private Answer NewPath(string folder, string name, bool replace, out string target, string except = null)
        {
            target = null;
            if (string.IsNullOrWhiteSpace(name) || name.StartsWith(".") || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                return Error(400, "request_parameter_invalid", "The name '" + name + "' isn't valid.");
            }
            string existing = Directory.EnumerateFileSystemEntries(folder)
                .FirstOrDefault(p => p != except && string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase));
            if (existing != null && !(replace && File.Exists(existing)))
            {
                return Error(409, "resource_already_exists", "The resource '" + name + "' already exists.");
            }
            target = existing ?? Path.Combine(folder, name);
            return null;
        }

        private void Move(string path, string target)
        {
            if (Directory.Exists(path))
            {
                Directory.Move(path, target);
            }
            else
            {
                File.Move(path, target);
            }
            if (File.Exists(MetaPath(path)))
            {
                File.Move(MetaPath(path), MetaPath(target));
            }
        }

        private string MetaPath(string path)
        {
            return path == _root ? Path.Combine(_root, ".json") : Path.Combine(Path.GetDirectoryName(path), "." + Path.GetFileName(path) + ".json");
        }

        private JsonObject Meta(string path)
        {
            string file = MetaPath(path);
            return File.Exists(file) ? (JsonObject)JsonNode.Parse(File.ReadAllText(file)) : new JsonObject();
        }

        private void SaveMeta(string path, JsonObject meta)
        {
            File.WriteAllText(MetaPath(path), meta.ToJsonString());
        }

        #endregion

        #region Answers

        private static JsonObject ReadJson(string body)
        {
            try
            {
                return JsonNode.Parse(body) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The time as Live Connect writes it, e.g. 2011-04-22T00:36:30+0000.
        /// </summary>
        private static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static Answer Ok(JsonNode json, int status = 200)
        {
            return new Answer { Status = status, Json = json };
        }

        private static Answer Error(int status, string code, string message)
        {
            return new Answer { Status = status, Json = new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } } };
        }

        private static Task Error(HttpContext context, int status, string code, string message)
        {
            Answer answer = Error(status, code, message);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=UTF-8";
            return context.Response.WriteAsync(answer.Json.ToJsonString());
        }

        #endregion
    }
}
