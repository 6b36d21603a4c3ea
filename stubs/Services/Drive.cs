// Stand-in for Google Drive's v2 files API (www.googleapis.com/drive/v2/files and
// /upload/drive/v2/files) and its content links (docs.google.com/uc). The drive is the folder
// DIR/drive: folders are folders, files are files. Ids are kept in DIR/drive.ids (id, path below
// the drive, the mime type given at upload) so that they stay the same across calls, renames and
// moves; "root" is the top folder. API calls need a bearer token that the Google sign-in issued.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Obvovia.Services
{
    /// <summary>
    /// Answers Drive requests from a local folder. HandleAsync checks the bearer token, except on
    /// content links. It then matches the path to list, create, upload, copy, get, update or
    /// delete, and turns ids into paths through the id table, which is loaded at start and
    /// rewritten whenever it changes. Creates, copies, moves and deletes run under one lock. Items
    /// are described with only a few of Drive's file resource fields: there are no dates, checksums
    /// or labels, and shared is always false.
    /// </summary>
    public sealed class Drive : IService
    {
        private const string FolderMimeType = "application/vnd.google-apps.folder";

        /// <summary>
        /// One condition of a files query: mimeType = / != '...', '...' in parents,
        /// fullText contains '...', trashed = false (there is no trash here).
        /// </summary>
        private static readonly Regex QueryClause = new Regex(
            @"\G\s*(?:mimeType\s*(?<op>!?=)\s*'(?<mime>(?:[^'\\]|\\.)*)'|'(?<parent>(?:[^'\\]|\\.)*)'\s+in\s+parents" +
            @"|fullText\s+contains\s+'(?<text>(?:[^'\\]|\\.)*)'|trashed\s*=\s*false)\s*(?:and\b|$)");


        private readonly string _root;
        private readonly string _idsFile;
        private readonly GoogleTokens _tokens;
        private readonly object _lock = new object();

        /// <summary>
        /// Path below the drive ('/'-separated) by id, and the mime type given at upload by id.
        /// </summary>
        private readonly Dictionary<string, string> _paths = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _mimeTypes = new Dictionary<string, string>();

        public Drive(string folder, TokenStore tokens)
        {
            _root = folder;
            _idsFile = folder.TrimEnd(Path.DirectorySeparatorChar) + ".ids";
            _tokens = new GoogleTokens(tokens);
            if (System.IO.File.Exists(_idsFile))
            {
                foreach (string line in System.IO.File.ReadAllLines(_idsFile))
                {
                    string[] fields = line.Split('\t');
                    _paths[fields[0]] = fields[1];
                    if (fields[2].Length > 0)
                    {
                        _mimeTypes[fields[0]] = fields[2];
                    }
                }
            }
        }

        public async Task HandleAsync(HttpContext context, Uri url)
        {
            HttpRequest request = context.Request;
            if (url.Host == "docs.google.com")
            {
                // A content link, as the image controls load it: no token.
                string path = url.AbsolutePath == "/uc" ? PathOf(QueryHelpers.ParseQuery(url.Query).GetValueOrDefault("id")) : null;
                // Any id that names an item is served here without sign-in or sharing checks,
                // while Drive gives such a link only to callers allowed to see the file.
                await (path == null ? Error(context, 404, "notFound", "File not found") : Content(context, path));
                return;
            }
            if (!_tokens.IsAccessToken(GetBearer(request)))
            {
                await Error(context, 401, "authError", "Invalid Credentials");
                return;
            }

            var query = QueryHelpers.ParseQuery(url.Query);
            Match m = Regex.Match(url.AbsolutePath, @"^(?<upload>/upload)?/drive/v2/files(?:/(?<id>[^/]+)(?<copy>/copy)?)?/?$");
            if (!m.Success)
            {
                await Error(context, 404, "notFound", "Not Found");
                return;
            }
            string fileId = m.Groups["id"].Success ? Uri.UnescapeDataString(m.Groups["id"].Value) : null;

            if (m.Groups["upload"].Success)
            {
                // The uploadType parameter is not read, so every POST upload is parsed as
                // multipart/related. Drive's PUT to an existing file id, which replaces its
                // content, gets 404 here.
                if (request.Method == "POST" && fileId == null)
                {
                    await Upload(context);
                }
                else
                {
                    await Error(context, 404, "notFound", "Not Found");
                }
                return;
            }
            if (fileId == null)
            {
                if (request.Method == "GET")
                {
                    await List(context, query.GetValueOrDefault("q"));
                }
                else if (request.Method == "POST")
                {
                    JsonNode body = await ReadJson(request.Body);
                    await Create(context, body, null);
                }
                else
                {
                    await Error(context, 405, "methodNotAllowed", "Method Not Allowed");
                }
                return;
            }

            string itemPath = PathOf(fileId);
            if (itemPath == null)
            {
                await Error(context, 404, "notFound", "File not found: " + fileId);
                return;
            }
            if (m.Groups["copy"].Success && request.Method == "POST")
            {
                await Copy(context, itemPath, await ReadJson(request.Body));
            }
            else if (m.Groups["copy"].Success)
            {
                await Error(context, 405, "methodNotAllowed", "Method Not Allowed");
            }
            else if (request.Method == "GET" && query.GetValueOrDefault("alt") == "media")
            {
                await Content(context, itemPath);
            }
            else if (request.Method == "GET")
            {
                await Answer(context, Describe(itemPath));
            }
            else if (request.Method == "PUT" || request.Method == "PATCH")
            {
                await Update(context, itemPath, await ReadJson(request.Body));
            }
            else if (request.Method == "DELETE")
            {
                Delete(itemPath);
                context.Response.StatusCode = 204;
            }
            else
            {
                await Error(context, 405, "methodNotAllowed", "Method Not Allowed");
            }
        }

        #region Operations

        /// <summary>
        /// The items (below the whole drive) that meet every condition of the query.
        /// </summary>
        private Task List(HttpContext context, string q)
        {
            // Only the four clause forms joined by "and" are understood; or, not, title contains
            // and other terms that Drive accepts give 400 here. maxResults and pageToken are not
            // read, and every match comes back in one answer with no nextPageToken.
            var conditions = new List<Func<string, bool>>();
            int at = 0;
            q = q ?? "";
            while (at < q.Length)
            {
                Match m = QueryClause.Match(q, at);
                if (!m.Success || m.Length == 0)
                {
                    return Error(context, 400, "invalid", "Invalid query");
                }
                at += m.Length;
                if (m.Groups["mime"].Success)
                {
                    string mime = Unquote(m.Groups["mime"].Value);
                    bool equal = m.Groups["op"].Value == "=";
                    conditions.Add(p => (MimeTypeOf(p) == mime) == equal);
                }
                else if (m.Groups["parent"].Success)
                {
                    string parent = PathOf(Unquote(m.Groups["parent"].Value));
                    conditions.Add(p => parent != null && ParentOf(p) == parent);
                }
                else if (m.Groups["text"].Success)
                {
                    // fullText contains is a case-ignoring substring test on the title and on the
                    // text of text/ files only, not Drive's indexed search.
                    string text = Unquote(m.Groups["text"].Value);
                    conditions.Add(p => ContainsText(p, text));
                }
            }

            var items = new JsonArray();
            lock (_lock)
            {
                foreach (string entry in Directory.EnumerateFileSystemEntries(_root, "*", SearchOption.AllDirectories).OrderBy(e => e, StringComparer.Ordinal))
                {
                    string path = Path.GetRelativePath(_root, entry).Replace(Path.DirectorySeparatorChar, '/');
                    if (conditions.All(c => c(path)))
                    {
                        items.Add(Describe(path));
                    }
                }
            }
            return Answer(context, new JsonObject { ["items"] = items });
        }

        /// <summary>
        /// Creates a folder (folder mime type) or an empty file from metadata, or a file with the
        /// given content. Drive allows two items of one title in a folder, a disk does not: the new
        /// item then gets " (2)", " (3)", ... before its extension.
        /// </summary>
        private Task Create(HttpContext context, JsonNode meta, Stream content)
        {
            string parent = PathOf(FirstParentId(meta) ?? "root");
            if (parent == null || !Directory.Exists(FullPath(parent)))
            {
                return Error(context, 404, "notFound", "File not found: " + FirstParentId(meta));
            }
            string mimeType = (string)meta?["mimeType"];
            string path;
            lock (_lock)
            {
                path = FreePath(parent, (string)meta?["title"] ?? "Untitled");
                if (mimeType == FolderMimeType)
                {
                    Directory.CreateDirectory(FullPath(path));
                }
                else
                {
                    using (FileStream file = System.IO.File.Create(FullPath(path)))
                    {
                        content?.CopyTo(file);
                    }
                }
                string id = IdOf(path);
                if (mimeType != null && mimeType != FolderMimeType)
                {
                    _mimeTypes[id] = mimeType;
                    SaveIds();
                }
            }
            return Answer(context, Describe(path));
        }

        /// <summary>
        /// multipart/related: the metadata as JSON, then the content.
        /// </summary>
        private async Task Upload(HttpContext context)
        {
            string boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(context.Request.ContentType).Boundary).Value;
            var reader = new MultipartReader(boundary, context.Request.Body);
            MultipartSection metaSection = await reader.ReadNextSectionAsync();
            JsonNode meta = await ReadJson(metaSection.Body);
            MultipartSection contentSection = await reader.ReadNextSectionAsync();
            var content = new MemoryStream();
            await contentSection.Body.CopyToAsync(content);
            content.Position = 0;
            await Create(context, meta, content);
        }

        /// <summary>
        /// Copies a file into the folder that the body's parents name (or its own), under the
        /// body's title (or its own).
        /// </summary>
        private Task Copy(HttpContext context, string path, JsonNode body)
        {
            if (Directory.Exists(FullPath(path)))
            {
                return Error(context, 403, "cannotCopyFile", "This file cannot be copied by the user.");
            }
            string parent = FirstParentId(body) != null ? PathOf(FirstParentId(body)) : ParentOf(path);
            if (parent == null || !Directory.Exists(FullPath(parent)))
            {
                return Error(context, 404, "notFound", "File not found: " + FirstParentId(body));
            }
            string copy;
            lock (_lock)
            {
                copy = FreePath(parent, (string)body?["title"] ?? Path.GetFileName(path));
                System.IO.File.Copy(FullPath(path), FullPath(copy));
                string mimeType;
                string id = IdOf(copy);
                if (_mimeTypes.TryGetValue(IdOf(path), out mimeType))
                {
                    _mimeTypes[id] = mimeType;
                    SaveIds();
                }
            }
            return Answer(context, Describe(copy));
        }

        /// <summary>
        /// A new title renames the item, new parents move it; the id stays. A folder can't hold
        /// two items of one name here, so a clash is refused.
        /// </summary>
        private Task Update(HttpContext context, string path, JsonNode body)
        {
            if (path == "")
            {
                return Error(context, 403, "insufficientPermissions", "The root folder cannot be changed.");
            }
            string title = (string)body?["title"] ?? Path.GetFileName(path);
            // Only the first parent is used, and an item has a single parent here. Drive v2 lets
            // an item have several parents and also takes addParents and removeParents query
            // parameters, which are not read.
            string parent = FirstParentId(body) != null ? PathOf(FirstParentId(body)) : ParentOf(path);
            if (parent == null || !Directory.Exists(FullPath(parent)))
            {
                return Error(context, 404, "notFound", "File not found: " + FirstParentId(body));
            }
            string target = parent.Length == 0 ? title : parent + "/" + title;
            if (target == path)
            {
                return Answer(context, Describe(path));
            }
            if (target.StartsWith(path + "/", StringComparison.Ordinal))
            {
                return Error(context, 400, "invalidParent", "A folder cannot be moved into itself.");
            }
            lock (_lock)
            {
                if (Exists(target))
                {
                    return Error(context, 409, "conflict", "A file named '" + title + "' already exists in this folder.");
                }
                if (Directory.Exists(FullPath(path)))
                {
                    Directory.Move(FullPath(path), FullPath(target));
                }
                else
                {
                    System.IO.File.Move(FullPath(path), FullPath(target));
                }
                foreach (string id in _paths.Keys.ToList())
                {
                    string p = _paths[id];
                    if (p == path || p.StartsWith(path + "/", StringComparison.Ordinal))
                    {
                        _paths[id] = target + p.Substring(path.Length);
                    }
                }
                SaveIds();
            }
            return Answer(context, Describe(target));
        }

        /// <summary>
        /// Deletes for good, a folder with all it holds.
        /// </summary>
        private void Delete(string path)
        {
            lock (_lock)
            {
                if (Directory.Exists(FullPath(path)))
                {
                    Directory.Delete(FullPath(path), true);
                }
                else
                {
                    System.IO.File.Delete(FullPath(path));
                }
                foreach (string id in _paths.Keys.ToList())
                {
                    string p = _paths[id];
                    if (p == path || p.StartsWith(path + "/", StringComparison.Ordinal))
                    {
                        _paths.Remove(id);
                        _mimeTypes.Remove(id);
                    }
                }
                SaveIds();
            }
        }

        private Task Content(HttpContext context, string path)
        {
            if (!System.IO.File.Exists(FullPath(path)))
            {
                return Error(context, 404, "notFound", "File not found");
            }
            context.Response.ContentType = MimeTypeOf(path);
            return context.Response.SendFileAsync(FullPath(path));
        }

        #endregion

        #region Items

        /// <summary>
        /// The file resource of the item.
        /// </summary>
        private JsonObject Describe(string path)
        {
            string id;
            lock (_lock)
            {
                id = IdOf(path);
            }
            string mimeType = MimeTypeOf(path);
            string title = path.Length == 0 ? "My Drive" : Path.GetFileName(path);
            var item = new JsonObject
            {
                ["id"] = id,
                ["title"] = title,
                ["mimeType"] = mimeType,
                ["parents"] = new JsonArray(),
                ["shared"] = false
            };
            if (path.Length > 0)
            {
                string parent = ParentOf(path);
                item["parents"].AsArray().Add(new JsonObject { ["id"] = IdOf(parent), ["isRoot"] = parent.Length == 0 });
            }
            if (mimeType == FolderMimeType)
            {
                item["alternateLink"] = "https://drive.google.com/#folders/" + id;
                return item;
            }
            string content = "https://docs.google.com/uc?id=" + id + "&export=download";
            item["alternateLink"] = "https://docs.google.com/file/d/" + id + "/edit";
            item["downloadUrl"] = "https://www.googleapis.com/drive/v2/files/" + id + "?alt=media";
            item["webContentLink"] = content;
            item["fileExtension"] = Path.GetExtension(title).TrimStart('.');
            item["fileSize"] = new FileInfo(FullPath(path)).Length.ToString();
            if (mimeType.StartsWith("image/", StringComparison.Ordinal))
            {
                item["thumbnailLink"] = content;
                (int width, int height) = DataFiles.ImageSize(FullPath(path));
                if (width > 0)
                {
                    item["imageMediaMetadata"] = new JsonObject { ["width"] = width, ["height"] = height };
                }
            }
            return item;
        }

        private string MimeTypeOf(string path)
        {
            if (Directory.Exists(FullPath(path)))
            {
                return FolderMimeType;
            }
            string id, mimeType;
            lock (_lock)
            {
                id = _paths.FirstOrDefault(p => p.Value == path).Key;
                if (id != null && _mimeTypes.TryGetValue(id, out mimeType))
                {
                    return mimeType;
                }
            }
            return DataFiles.TypeOf(path);
        }

        /// <summary>
        /// The title, and the text of a text file, hold the words (any case).
        /// </summary>
        private bool ContainsText(string path, string text)
        {
            if (Path.GetFileName(path).Contains(text, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return MimeTypeOf(path).StartsWith("text/", StringComparison.Ordinal)
                && System.IO.File.ReadAllText(FullPath(path)).Contains(text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The item's id, given a new one (and saved) if it has none yet ("root" for the top
        /// folder). Call under the lock.
        /// </summary>
        private string IdOf(string path)
        {
            if (path.Length == 0)
            {
                return "root";
            }
            string id = _paths.FirstOrDefault(p => p.Value == path).Key;
            if (id == null)
            {
                id = TokenStore.NewToken().Substring(0, 20);
                _paths[id] = path;
                SaveIds();
            }
            return id;
        }

        /// <summary>
        /// The path of the item with the id, or null when there is none.
        /// </summary>
        private string PathOf(string id)
        {
            if (id == "root")
            {
                return "";
            }
            string path;
            lock (_lock)
            {
                return id != null && _paths.TryGetValue(id, out path) && Exists(path) ? path : null;
            }
        }

        /// <summary>
        /// The path for a new item of the title in the folder, made free of clashes.
        /// </summary>
        private string FreePath(string parent, string title)
        {
            string prefix = parent.Length == 0 ? "" : parent + "/";
            string path = prefix + title;
            for (int n = 2; Exists(path); n++)
            {
                path = prefix + Path.GetFileNameWithoutExtension(title) + " (" + n + ")" + Path.GetExtension(title);
            }
            return path;
        }

        private bool Exists(string path)
        {
            return System.IO.File.Exists(FullPath(path)) || Directory.Exists(FullPath(path));
        }

        private static string ParentOf(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? "" : path.Substring(0, slash);
        }

        private string FullPath(string path)
        {
            return Path.Combine(_root, path.Replace('/', Path.DirectorySeparatorChar));
        }

        private void SaveIds()
        {
            System.IO.File.WriteAllLines(_idsFile, _paths.Select(p =>
            {
                string mimeType;
                return p.Key + "\t" + p.Value + "\t" + (_mimeTypes.TryGetValue(p.Key, out mimeType) ? mimeType : "");
            }));
        }

        #endregion

        #region Requests and answers

        private static string GetBearer(HttpRequest request)
        {
            string header = request.Headers["Authorization"];
            return header != null && header.StartsWith("Bearer ", StringComparison.Ordinal) ? header.Substring(7) : null;
        }

        private static string FirstParentId(JsonNode meta)
        {
            return (string)meta?["parents"]?.AsArray().FirstOrDefault()?["id"];
        }

        private static string Unquote(string value)
        {
            return Regex.Replace(value, @"\\(.)", "$1");
        }

        private static async Task<JsonNode> ReadJson(Stream body)
        {
            string text = await new StreamReader(body).ReadToEndAsync();
            return text.Trim().Length == 0 ? null : JsonNode.Parse(text);
        }

        private static Task Answer(HttpContext context, JsonNode json)
        {
            context.Response.ContentType = "application/json; charset=UTF-8";
            return context.Response.WriteAsync(json.ToJsonString());
        }

        /// <summary>
        /// Drive's error answer: {"error":{"errors":[{"domain","reason","message"}],"code","message"}}.
        /// </summary>
        private static Task Error(HttpContext context, int code, string reason, string message)
        {
            context.Response.StatusCode = code;
            var error = new JsonObject
            {
                ["errors"] = new JsonArray(new JsonObject { ["domain"] = "global", ["reason"] = reason, ["message"] = message }),
                ["code"] = code,
                ["message"] = message
            };
            return Answer(context, new JsonObject { ["error"] = error });
        }

        #endregion
    }
}
