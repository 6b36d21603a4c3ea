/*
 * Turns Picasa Web Albums Atom feeds and entries into plain model objects. The Ns helpers look up
 * one child element, link or attribute and return null when it is absent. The Parse methods test
 * for that null and fall back to a default (0, null, DateTime.MinValue or an empty array), so an
 * optional element does not make them fail. Album.Parse and Photo.Parse each read the media:group
 * once and take description, keywords, thumbnails and content from it, while ids, access and sizes
 * come from gphoto elements on the entry itself. The parsers only read the XML and keep no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Obvovia.Phone.Google.Picasa
{
    /// <summary>
    /// Who may see an album or photo (gphoto:access, lower-cased on the wire).
    /// </summary>
    public enum Access
    {
        /// <summary>
        /// Public comes first and so is the value 0, which is default(Access) and therefore what
        /// ParseAccess yields for text it cannot match.
        /// </summary>
        Public,
        Private,
        Protected,
        Shared
    }

    /// <summary>
    /// The XML namespaces of the Picasa Web Albums feeds.
    /// </summary>
    internal static class Ns
    {
        /// <summary>
        /// Elements are matched by namespace URI plus local name, so these strings must equal the
        /// feeds' xmlns values exactly; the prefix a document uses does not matter.
        /// </summary>
        internal const string Atom = "http://www.w3.org/2005/Atom";
        internal const string GPhoto = "http://schemas.google.com/photos/2007";
        internal const string Media = "http://search.yahoo.com/mrss/";
        internal const string Gd = "http://schemas.google.com/g/2005";
        internal const string GeoRss = "http://www.georss.org/georss";
        internal const string Gml = "http://www.opengis.net/gml";

        /// <summary>
        /// Returns the text of the first child with that name, or null when there is no such child.
        /// A null parent also gives null, so callers can pass an optional media:group without
        /// checking it first.
        /// </summary>
        internal static string Value(XElement parent, string ns, string name)
        {
            var element = parent != null ? parent.Element(XName.Get(name, ns)) : null;
            return element != null ? element.Value : null;
        }

        /// <summary>
        /// Returns the href of the first Atom link whose rel equals the given value exactly, such
        /// as "self" or "alternate", or null when no link matches.
        /// </summary>
        internal static string Link(XElement entry, string rel)
        {
            var link = entry.Elements(XName.Get("link", Atom)).FirstOrDefault(e => e.Attribute("rel").Value == rel);
            return link != null ? link.Attribute("href").Value : null;
        }

        /// <summary>
        /// gd:etag is an attribute of the entry element, not a child. Its value is what callers can
        /// pass as etag to the update and delete methods of the client.
        /// </summary>
        internal static string ETag(XElement entry)
        {
            var attrEtag = entry.Attribute(XName.Get("etag", Gd));
            return attrEtag != null ? attrEtag.Value : null;
        }

        /// <summary>
        /// An unknown or missing access value reads as the enum's default (Public).
        /// </summary>
        internal static Access ParseAccess(string value)
        {
            Access access;
            // The returned bool is ignored, because a failed parse already leaves access at its
            // default. With ignoreCase true, "private" and "PRIVATE" both give Private.
            Enum.TryParse(value, true, out access);
            return access;
        }
    }

    /// <summary>
    /// The account's storage use, read from the user feed.
    /// </summary>
    public class Metadata
    {
        #region Properties

        /// <summary>
        /// Both are 0 when the feed lacks gphoto:quotacurrent or gphoto:quotalimit, so a 0 here can
        /// mean a missing value as well as a real zero.
        /// </summary>
        public long QuotaCurrent { get; set; }
        public long QuotaLimit { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the feed root rather than an entry, because the quota elements are direct children
        /// of the user feed. Text that is present but not a whole number makes long.Parse throw,
        /// and the caller's catch turns that into an error result.
        /// </summary>
        public static Metadata Parse(XElement feed)
        {
            var current = Ns.Value(feed, Ns.GPhoto, "quotacurrent");
            var limit = Ns.Value(feed, Ns.GPhoto, "quotalimit");

            return new Metadata
            {
                QuotaCurrent = current != null ? long.Parse(current) : 0,
                QuotaLimit = limit != null ? long.Parse(limit) : 0
            };
        }
        #endregion
    }

    /// <summary>
    /// A georss:where point, "lat lon" in gml:pos.
    /// </summary>
    public class GeoRss
    {
        #region Properties

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the first gml:pos at any depth under georss:where and splits it on spaces,
        /// dropping empty pieces so that doubled spaces do not shift the indices. For example,
        /// "47.6 -122.3" gives Latitude 47.6 and Longitude -122.3. The invariant culture keeps the
        /// dot as the decimal separator whatever the phone's locale.
        /// </summary>
        public static GeoRss Parse(XElement where)
        {
            var pos = where.Descendants(XName.Get("pos", Ns.Gml)).First().Value.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            return new GeoRss
            {
                Latitude = double.Parse(pos[0], CultureInfo.InvariantCulture.NumberFormat),
                Longitude = double.Parse(pos[1], CultureInfo.InvariantCulture.NumberFormat)
            };
        }
        #endregion
    }

    /// <summary>
    /// A media:thumbnail of an album or photo.
    /// </summary>
    public class Thumbnail
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// The media:content of a photo: the URL of the image itself.
    /// </summary>
    public class Content
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// An album as read from a feed or returned after a create or update. Uri holds the entry's
    /// self link and Link holds its alternate link.
    /// </summary>
    public class Album
    {
        #region Properties

        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public Access Access { get; set; }
        public string Uri { get; set; }
        public Thumbnail Thumbnail { get; set; }
        public string ETag { get; set; }
        public string Link { get; set; }
        /// <summary>
        /// DateTime.MinValue when the entry has no gphoto:timestamp.
        /// </summary>
        public DateTime Date { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The description is the media group's, which is what the album fields ask for. The
        /// date is gphoto:timestamp, in milliseconds since 1970 (UTC).
        /// </summary>
        internal static Album Parse(XElement entry)
        {
            // group is null when the entry has no media:group. Ns.Value accepts a null parent, and
            // thumbnail is then null as well.
            var group = entry.Element(XName.Get("group", Ns.Media));
            // Only the first media:thumbnail is kept for an album, whereas Photo keeps all of
            // them.
            var thumbnail = group != null ? group.Element(XName.Get("thumbnail", Ns.Media)) : null;
            // For example, "86400000" gives one day past the epoch, with Kind still Utc.
            // long.Parse throws on text that is not a number.
            var timestamp = Ns.Value(entry, Ns.GPhoto, "timestamp");

            // Id comes from gphoto:id rather than atom:id, so it is the bare id that the client
            // puts after albumid/ in its URLs.
            return new Album
            {
                Id = Ns.Value(entry, Ns.GPhoto, "id"),
                Title = Ns.Value(entry, Ns.Atom, "title"),
                Description = Ns.Value(group, Ns.Media, "description"),
                Location = Ns.Value(entry, Ns.GPhoto, "location"),
                Access = Ns.ParseAccess(Ns.Value(entry, Ns.GPhoto, "access")),
                Uri = Ns.Link(entry, "self"),
                Thumbnail = thumbnail != null ? new Thumbnail { Url = thumbnail.Attribute("url").Value } : null,
                ETag = Ns.ETag(entry),
                Link = Ns.Link(entry, "alternate"),
                Date = timestamp != null ? new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(long.Parse(timestamp)) : DateTime.MinValue
            };
        }
        #endregion
    }

    /// <summary>
    /// Width and Height are 0 when the entry omits gphoto:width or gphoto:height, and Where is null
    /// when there is no georss:where.
    /// </summary>
    public class Photo
    {
        #region Properties

        public string Id { get; set; }
        public string AlbumId { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public GeoRss Where { get; set; }
        public string Keywords { get; set; }
        public Access Access { get; set; }
        public string Uri { get; set; }
        public string ETag { get; set; }
        public IEnumerable<Thumbnail> Thumbnails { get; set; }
        public string Link { get; set; }
        public Content Content { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The summary is the media group's description, which is what the photo fields ask for.
        /// An entry without a media group has no thumbnails and no content.
        /// </summary>
        internal static Photo Parse(XElement entry)
        {
            var group = entry.Element(XName.Get("group", Ns.Media));
            // Only the first media:content of the group is kept.
            var content = group != null ? group.Element(XName.Get("content", Ns.Media)) : null;
            // georss:where is looked for directly under the entry, and GeoRss.Parse is called only
            // when it is found.
            var where = entry.Element(XName.Get("where", Ns.GeoRss));
            var width = Ns.Value(entry, Ns.GPhoto, "width");
            var height = Ns.Value(entry, Ns.GPhoto, "height");

            // ToArray builds the thumbnails once, at parse time; without it, each enumeration
            // would rebuild them from the XML. Thumbnails is an empty array rather than null when
            // there is no group.
            return new Photo
            {
                Id = Ns.Value(entry, Ns.GPhoto, "id"),
                AlbumId = Ns.Value(entry, Ns.GPhoto, "albumid"),
                Title = Ns.Value(entry, Ns.Atom, "title"),
                Summary = Ns.Value(group, Ns.Media, "description"),
                Where = where != null ? GeoRss.Parse(where) : null,
                Keywords = Ns.Value(group, Ns.Media, "keywords"),
                Access = Ns.ParseAccess(Ns.Value(entry, Ns.GPhoto, "access")),
                Uri = Ns.Link(entry, "self"),
                ETag = Ns.ETag(entry),
                Thumbnails = group != null ? group.Elements(XName.Get("thumbnail", Ns.Media)).Select(e => new Thumbnail { Url = e.Attribute("url").Value }).ToArray() : new Thumbnail[0],
                Link = Ns.Link(entry, "alternate"),
                Content = content != null ? new Content { Url = content.Attribute("url").Value } : null,
                Width = width != null ? int.Parse(width) : 0,
                Height = height != null ? int.Parse(height) : 0
            };
        }
        #endregion
    }
}
