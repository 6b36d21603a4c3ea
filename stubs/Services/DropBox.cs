// Stand-in for DropBox (API v1 with OAuth 1.0) and its sign-in page: the calls the app's DropBox
// client makes, answered from the real files under DIR/dropbox/ (folders are folders).
// Not done as the real service does: requests are not checked against the app's consumer secret
// (the stand-in has no app registry), only for a complete, HMAC-SHA1 signed set of oauth
// parameters and a token it issued; thumbnails are the image files themselves, not scaled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Obvovia.Services
{
    /// <summary>
    /// Routes each request by host and its first three path segments: the authorize page and
    /// share-link pages need no signature, every other call must first pass OAuth1.CheckSignature,
    /// the two token calls run the three-legged sign-in, and file calls need an access token issued
    /// to the same consumer key. Sign-in state lives in the TokenStore, with request tokens under
    /// dropbox.request as "secret key no|yes" and access tokens under dropbox.access as "secret
    /// key", so request_token, authorize and access_token only succeed in that order. File calls
    /// map the remaining segments onto paths under the root and answer with entries built by Item.
    /// </summary>
    public sealed class DropBox : IService
    {
        /// <summary>
        /// The one account's id and allowance (2 GB).
        /// </summary>
        private const long Uid = 1;
        private const long Quota = 2L * 1024 * 1024 * 1024;

        private readonly string _root;
        private readonly TokenStore _tokens;

        public DropBox(string root, TokenStore tokens)
        {
            _root = root;
            _tokens = tokens;
        }

        public Task HandleAsync(HttpContext context, Uri url)
        {
            string[] segments = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string call = url.Host + "/" + string.Join("/", segments.Take(3));
            string[] path = segments.Skip(3).ToArray();
            IQueryCollection query = context.Request.Query;

            if (call == "www.dropbox.com/1/oauth/authorize")
            {
                return Authorize(context, query);
            }
            if (segments.Length == 3 && segments[0] == "s" && url.Host == "www.dropbox.com")
            {
                return SharedFile(context, segments[1]);
            }
            string error = OAuth1.CheckSignature(query);
            if (error != null)
            {
                return Error(context, 401, error);
            }
            if (call == "api.dropbox.com/1/oauth/request_token")
            {
                return RequestToken(context, query);
            }
            if (call == "api.dropbox.com/1/oauth/access_token")
            {
                return AccessToken(context, query);
            }
            string access = _tokens.Get("dropbox.access", query["oauth_token"]);
            if (access == null || access.Split(' ')[1] != query["oauth_consumer_key"])
            {
                return Error(context, 401, "Invalid or expired token.");
            }

            switch (call)
            {
                case "api.dropbox.com/1/account/info":
                    // This stub's account/info gives only uid and quota_info; the real call also
                    // describes the account, with fields such as display_name, email and country.
                    return Json(context, new Dictionary<string, object>
                    {
                        ["uid"] = Uid,
                        ["quota_info"] = new Dictionary<string, object> { ["quota"] = Quota, ["normal"] = Used(_root), ["shared"] = 0 }
                    });
                case "api.dropbox.com/1/metadata/dropbox":
                    return Metadata(context, path);
                case "api.dropbox.com/1/search/dropbox":
                    return Search(context, path, query);
                case "api-content.dropbox.com/1/thumbnails/dropbox":
                    return Thumbnail(context, path);
                case "api.dropbox.com/1/shares/dropbox":
                    return Share(context, path);
                case "api.dropbox.com/1/fileops/move":
                case "api.dropbox.com/1/fileops/copy":
                    return MoveOrCopy(context, query, segments[2] == "move");
                case "api.dropbox.com/1/fileops/delete":
                    return Delete(context, query);
                case "api.dropbox.com/1/fileops/create_folder":
                    return CreateFolder(context, query);
                case "api-content.dropbox.com/1/files/dropbox":
                    return context.Request.Method == "POST" ? Upload(context, path, query) : Download(context, path);
            }
            return Error(context, 404, "Unknown call " + url.AbsolutePath);
        }

        #region Sign-in
        private Task RequestToken(HttpContext context, IQueryCollection query)
        {
            string token = TokenStore.NewToken();
            string secret = TokenStore.NewToken();
            _tokens.Set("dropbox.request", token, secret + " " + query["oauth_consumer_key"] + " no");
            return context.Response.WriteAsync("oauth_token_secret=" + secret + "&oauth_token=" + token);
        }

        /// <summary>
        /// The user's approval, given at once: back to oauth_callback with uid and oauth_token.
        /// </summary>
        private Task Authorize(HttpContext context, IQueryCollection query)
        {
            string token = query["oauth_token"];
            string request = _tokens.Get("dropbox.request", token);
            if (request == null)
            {
                return Error(context, 401, "The request token is invalid or has expired.");
            }
            string[] fields = request.Split(' ');
            _tokens.Set("dropbox.request", token, fields[0] + " " + fields[1] + " yes");
            string callback = query["oauth_callback"];
            if (string.IsNullOrEmpty(callback))
            {
                context.Response.ContentType = "text/html";
                return context.Response.WriteAsync("<html><body>The app is now linked to your account.</body></html>");
            }
            context.Response.Redirect(callback + (callback.Contains('?') ? "&" : "?") + "uid=" + Uid + "&oauth_token=" + Uri.EscapeDataString(token));
            return Task.CompletedTask;
        }

        private Task AccessToken(HttpContext context, IQueryCollection query)
        {
            string request = _tokens.Get("dropbox.request", query["oauth_token"]);
            string[] fields = request == null ? null : request.Split(' ');
            if (fields == null || fields[1] != query["oauth_consumer_key"] || fields[2] != "yes")
            {
                return Error(context, 401, "The request token is invalid or has not been authorized.");
            }
            _tokens.Set("dropbox.request", query["oauth_token"], null);
            string token = TokenStore.NewToken();
            string secret = TokenStore.NewToken();
            _tokens.Set("dropbox.access", token, secret + " " + fields[1]);
            return context.Response.WriteAsync("oauth_token_secret=" + secret + "&oauth_token=" + token + "&uid=" + Uid);
        }
        #endregion

        #region Files
        private Task Metadata(HttpContext context, string[] path)
        {
            string full = FullPath(path);
            if (!Exists(full))
            {
                return NotFound(context, full);
            }
            var item = Item(full);
            if (Directory.Exists(full))
            {
                // The folder's whole listing is always returned, because this stub reads none of
                // the real call's file_limit, hash or list parameters; the real service answers
                // 304 for an unchanged hash and 406 past file_limit.
                item["contents"] = new DirectoryInfo(full).EnumerateFileSystemInfos()
                    .OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase).Select(i => Item(i.FullName)).ToArray();
            }
            return Json(context, item);
        }

        /// <summary>
        /// Files and folders under path whose names hold every word of the query, any case.
        /// </summary>
        private Task Search(HttpContext context, string[] path, IQueryCollection query)
        {
            string full = FullPath(path);
            if (!Directory.Exists(full))
            {
                return NotFound(context, full);
            }
            string[] words = ((string)query["query"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return Error(context, 400, "Missing parameter 'query'");
            }
            int limit;
            if (!int.TryParse(query["file_limit"], out limit) || limit <= 0 || limit > 1000)
            {
                limit = 1000;
            }
            var found = new DirectoryInfo(full).EnumerateFileSystemInfos("*", SearchOption.AllDirectories)
                .Where(i => words.All(w => i.Name.Contains(w, StringComparison.OrdinalIgnoreCase)))
                .Take(limit).Select(i => Item(i.FullName)).ToArray();
            return Json(context, found);
        }

        private Task Thumbnail(HttpContext context, string[] path)
        {
            string full = FullPath(path);
            if (!File.Exists(full))
            {
                return NotFound(context, full);
            }
            if (!IsImage(full))
            {
                return Error(context, 415, "Image is invalid and cannot be thumbnailed");
            }
            context.Response.ContentType = DataFiles.TypeOf(full);
            return context.Response.SendFileAsync(full);
        }

        private Task Share(HttpContext context, string[] path)
        {
            string full = FullPath(path);
            if (!Exists(full))
            {
                return NotFound(context, full);
            }
            // This stub ignores short_url and always gives the long link with a fixed expiry
            // string, where the real call gives a shortened link unless short_url=false and sets
            // its own expiry.
            return Json(context, new Dictionary<string, object>
            {
                ["url"] = "https://www.dropbox.com/s/" + ShareKey(full) + "/" + Uri.EscapeDataString(Path.GetFileName(full)),
                ["expires"] = "Tue, 01 Jan 2030 00:00:00 +0000"
            });
        }

        /// <summary>
        /// A share link's page: the file whose key the link carries.
        /// </summary>
        private Task SharedFile(HttpContext context, string key)
        {
            // The link's raw bytes are sent here, while the real share page shows a preview page
            // unless a download is asked for.
            string full = Directory.EnumerateFiles(_root, "*", SearchOption.AllDirectories).FirstOrDefault(f => ShareKey(f) == key);
            if (full == null)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            context.Response.ContentType = DataFiles.TypeOf(full);
            return context.Response.SendFileAsync(full);
        }

        private Task MoveOrCopy(HttpContext context, IQueryCollection query, bool move)
        {
            string from = QueryPath(query["from_path"]);
            string to = QueryPath(query["to_path"]);
            if (!Exists(from))
            {
                return NotFound(context, from);
            }
            if (Exists(to))
            {
                return Error(context, 403, "A file with that name already exists at path '" + DropBoxPath(to) + "'.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            if (move)
            {
                Directory.Move(from, to);
            }
            else if (Directory.Exists(from))
            {
                CopyFolder(from, to);
            }
            else
            {
                File.Copy(from, to);
            }
            return Json(context, Item(to));
        }

        private Task Delete(HttpContext context, IQueryCollection query)
        {
            string full = QueryPath(query["path"]);
            if (!Exists(full) || full == _root)
            {
                return NotFound(context, full);
            }
            var item = Item(full);
            if (Directory.Exists(full))
            {
                Directory.Delete(full, true);
            }
            else
            {
                File.Delete(full);
            }
            item["is_deleted"] = true;
            return Json(context, item);
        }

        private Task CreateFolder(HttpContext context, IQueryCollection query)
        {
            string full = QueryPath(query["path"]);
            if (Exists(full))
            {
                return Error(context, 403, "A file with that name already exists at path '" + DropBoxPath(full) + "'.");
            }
            Directory.CreateDirectory(full);
            return Json(context, Item(full));
        }

        /// <summary>
        /// The multipart field "file" into the folder, named by the query's file parameter; with
        /// overwrite=false a taken name becomes "name (1).ext", "name (2).ext", ...
        /// </summary>
        private async Task Upload(HttpContext context, string[] path, IQueryCollection query)
        {
            if (!context.Request.HasFormContentType)
            {
                await Error(context, 400, "Expected a multipart/form-data upload");
                return;
            }
            IFormCollection form = await context.Request.ReadFormAsync();
            IFormFile file = form.Files["file"];
            if (file == null)
            {
                await Error(context, 400, "Missing the field 'file'");
                return;
            }
            string folder = FullPath(path);
            string name = Path.GetFileName((string)query["file"] ?? file.FileName);
            string full = Path.Combine(folder, name);
            for (int i = 1; query["overwrite"] == "false" && Exists(full); i++)
            {
                full = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            }
            Directory.CreateDirectory(folder);
            using (Stream target = File.Create(full))
            {
                await file.CopyToAsync(target);
            }
            await Json(context, Item(full));
        }

        private Task Download(HttpContext context, string[] path)
        {
            string full = FullPath(path);
            if (!File.Exists(full))
            {
                return NotFound(context, full);
            }
            context.Response.ContentType = DataFiles.TypeOf(full);
            // This stub sends only the bytes, without the x-dropbox-metadata header or the rev
            // parameter that the real call supports.
            return context.Response.SendFileAsync(full);
        }
        #endregion

        #region Helpers
        private string QueryPath(string dropBoxPath)
        {
            return FullPath((dropBoxPath ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries));
        }

        private string FullPath(string[] segments)
        {
            return Path.Combine(new[] { _root }.Concat(segments).ToArray());
        }

        private string DropBoxPath(string full)
        {
            string relative = Path.GetRelativePath(_root, full);
            return relative == "." ? "/" : "/" + relative.Replace('\\', '/');
        }

        private static bool Exists(string full)
        {
            return File.Exists(full) || Directory.Exists(full);
        }

        /// <summary>
        /// An entry as the metadata calls give it, computed from the file or folder.
        /// </summary>
        private Dictionary<string, object> Item(string full)
        {
            bool dir = Directory.Exists(full);
            FileSystemInfo info = dir ? new DirectoryInfo(full) : new FileInfo(full);
            long bytes = dir ? 0 : ((FileInfo)info).Length;
            // Here rev comes from the last write time in whole seconds, so two writes within one
            // second share a rev, unlike the real service's per-edit revision.
            long revision = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeSeconds();
            string modified = info.LastWriteTimeUtc.ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " +0000";
            var item = new Dictionary<string, object>
            {
                ["size"] = Size(bytes),
                ["rev"] = revision.ToString("x"),
                ["revision"] = revision,
                ["thumb_exists"] = !dir && IsImage(full),
                ["bytes"] = bytes,
                ["modified"] = modified,
                ["path"] = DropBoxPath(full),
                ["is_dir"] = dir,
                ["icon"] = dir ? "folder" : IsImage(full) ? "page_white_picture" : "page_white",
                ["root"] = "dropbox"
            };
            if (!dir)
            {
                item["mime_type"] = DataFiles.TypeOf(full);
                item["client_mtime"] = modified;
            }
            return item;
        }

        private static string Size(long bytes)
        {
            string[] units = { "KB", "MB", "GB", "TB" };
            if (bytes < 1024)
            {
                return bytes + " bytes";
            }
            double value = bytes;
            int unit = -1;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.#", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        private static bool IsImage(string full)
        {
            return DataFiles.TypeOf(full).StartsWith("image/");
        }

        private static long Used(string folder)
        {
            return new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        private string ShareKey(string full)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(DropBoxPath(full)));
            return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
        }

        private Task NotFound(HttpContext context, string full)
        {
            return Error(context, 404, "Path '" + DropBoxPath(full) + "' not found");
        }

        private static Task Error(HttpContext context, int status, string message)
        {
            context.Response.StatusCode = status;
            return Json(context, new Dictionary<string, object> { ["error"] = message });
        }

        private static Task Json(HttpContext context, object value)
        {
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonSerializer.Serialize(value));
        }
        #endregion
    }
}
