// Part of the service replacements: what several of them share. DataFiles: the data folder's
// hidden items and metadata files, safe new names, content types by extension and image sizes
// read from file headers. AtomFeeds: the
// Atom pieces of the GData replacements (YouTube, Picasa). OAuth1: the check of the signed
// oauth parameters (DropBox, Flickr).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace Obvovia.Services
{
    internal static class DataFiles
    {
        private static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        /// <summary>
        /// The files that are photos.
        /// </summary>
        internal static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        /// <summary>
        /// Items whose names start with '.' are the replacements' own (metadata, ids).
        /// </summary>
        internal static bool Visible(string item)
        {
            return !Path.GetFileName(item).StartsWith(".");
        }

        internal static bool IsImage(string name)
        {
            return ImageExtensions.Contains(Path.GetExtension(name).ToLowerInvariant());
        }

        /// <summary>
        /// The content type of a file by its extension; application/octet-stream when unknown.
        /// </summary>
        internal static string TypeOf(string name)
        {
            string type;
            return ContentTypes.TryGetContentType(name, out type) ? type : "application/octet-stream";
        }

        /// <summary>
        /// The hidden ".&lt;name&gt;.xml" kept beside an item.
        /// </summary>
        internal static string MetaPath(string item)
        {
            return Path.Combine(Path.GetDirectoryName(item), "." + Path.GetFileName(item) + ".xml");
        }

        /// <summary>
        /// A new path in the folder for the name, made safe for a file name (and for the
        /// characters given) ("name (2)" when taken).
        /// </summary>
        internal static string Unique(string folder, string name, params char[] alsoBad)
        {
            char[] bad = Path.GetInvalidFileNameChars().Concat(new[] { '\\' }).Concat(alsoBad).ToArray();
            name = new string(name.Select(c => bad.Contains(c) ? '_' : c).ToArray()).Trim();
            if (name.Length == 0 || name.StartsWith("."))
            {
                name = "_" + name;
            }
            string path = Path.Combine(folder, name);
            for (int i = 2; File.Exists(path) || Directory.Exists(path); i++)
            {
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            }
            return path;
        }

        /// <summary>
        /// The width and height from a JPEG, PNG, GIF or BMP header, or 0 x 0.
        /// </summary>
        internal static (int, int) ImageSize(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P')
            {
                return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
            }
            if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I')
            {
                return (b[6] | (b[7] << 8), b[8] | (b[9] << 8));
            }
            if (b.Length >= 26 && b[0] == 'B' && b[1] == 'M')
            {
                return (BitConverter.ToInt32(b, 18), Math.Abs(BitConverter.ToInt32(b, 22)));
            }
            // JPEG: walk the segments to a start-of-frame marker (C0-CF but C4, C8, CC).
            for (int i = 2; b.Length > 1 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length && b[i] == 0xFF; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
            {
                byte marker = b[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                }
            }
            return (0, 0);
        }
    }

    internal static class AtomFeeds
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

        internal static XElement Link(string rel, string type, string href)
        {
            return new XElement(Atom + "link", new XAttribute("rel", rel), new XAttribute("type", type), new XAttribute("href", href));
        }

        internal static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The Atom entry of a request's body, or null when the body is not one.
        /// </summary>
        internal static async Task<XElement> ReadEntry(Stream body)
        {
            string text = await new StreamReader(body).ReadToEndAsync();
            try
            {
                XElement root = XElement.Parse(text);
                return root.Name == Atom + "entry" ? root : null;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }
    }

    internal static class OAuth1
    {
        /// <summary>
        /// Every OAuth 1.0 call but the authorize page carries the oauth parameters, signed with
        /// HMAC-SHA1: null when they are there, else what is wrong.
        /// </summary>
        internal static string CheckSignature(IQueryCollection query)
        {
            foreach (string name in new[] { "oauth_consumer_key", "oauth_signature", "oauth_timestamp", "oauth_nonce" })
            {
                if (string.IsNullOrEmpty(query[name]))
                {
                    return "Missing " + name;
                }
            }
            return query["oauth_signature_method"] == "HMAC-SHA1" ? null : "Unsupported oauth_signature_method";
        }
    }
}
