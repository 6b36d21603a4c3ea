/*
 * Turns elements of Atom-style XML feeds into plain model objects, each type building itself
 * through a static Parse factory. Video.Parse and Subscription.Parse read an entry's namespaced
 * children and pass nested elements on to Category.Parse, GeoPoint.Parse, UserName.Parse,
 * Thumbnail.Parse and AccessControl.Parse. Many absent children become null, zero,
 * DateTime.MinValue or an empty array. Some attributes are dereferenced unchecked, so their
 * absence throws NullReferenceException. No state is shared: each call returns a new object built
 * only from the element passed in.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

namespace Obvovia.Phone.Google.YouTube
{
    /// <summary>
    /// Holds a coordinate pair read from a single element's text; it keeps no unit or range check,
    /// so any two parseable doubles are accepted.
    /// </summary>
    public class GeoPoint
    {
        #region Properties

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Expects text of at least two space-separated numbers, latitude first: "45.5 -122.6"
        /// gives Latitude 45.5 and Longitude -122.6. RemoveEmptyEntries keeps repeated spaces from
        /// producing empty tokens, and tokens after the second are ignored. Fewer than two tokens
        /// throws IndexOutOfRangeException. Only the space character splits, so tabs or newlines
        /// stay inside a token and make double.Parse throw FormatException. InvariantCulture means
        /// '.' is the decimal separator whatever the device culture.
        /// </summary>
        public static GeoPoint Parse(XElement entry)
        {
            var content = entry.Value.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            var lat = double.Parse(content[0], CultureInfo.InvariantCulture.NumberFormat);
            var lon = double.Parse(content[1], CultureInfo.InvariantCulture.NumberFormat);

            return new GeoPoint { Latitude = lat, Longitude = lon };
        }

        /// <summary>
        /// Formats with the current culture, so under a culture using ',' for decimals the result
        /// reads like "45,5, -122,6"; the text is meant for display and is not in the form Parse
        /// reads.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}", Latitude, Longitude);
        }
        #endregion
    }

    public class UploadToken
    {
        #region Properties

        public string Url { get; set; }
        public string Token { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads child elements named "url" and "token" in no namespace, so children carrying a
        /// namespace do not match. Both are required: if either is missing, reading .Value throws
        /// NullReferenceException.
        /// </summary>
        public static UploadToken Parse(XElement entry)
        {
            var url = entry.Element("url");
            var token = entry.Element("token");

            return new UploadToken
            {
                Url = url.Value,
                Token = token.Value
            };
        }
        #endregion
    }

    public class AccessControl
    {
        #region Properties

        public string Action { get; set; }
        public string Permission { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the "action" and "permission" attributes verbatim. Both must be present, since a
        /// missing one throws NullReferenceException on .Value.
        /// </summary>
        public static AccessControl Parse(XElement entry)
        {
            var attrAction = entry.Attribute("action");
            var attrPermission = entry.Attribute("permission");

            return new AccessControl
            {
                Action = attrAction.Value,
                Permission = attrPermission.Value
            };
        }
        #endregion
    }

    public class Playlist
    {
        #region Properties

        public string Id { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public int NumVideos { get; set; }
        public string Uri { get; set; }
        public string Link { get; set; }
        public string ETag { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Every child here is optional: a missing element or attribute leaves its property null,
        /// and a missing countHint leaves NumVideos at 0. countHint is read with int.Parse under
        /// the current culture, so non-numeric text throws FormatException.
        /// </summary>
        public static Playlist Parse(XElement entry)
        {
            var id = entry.Element(XName.Get("playlistId", "http://gdata.youtube.com/schemas/2007"));
            var title = entry.Element(XName.Get("title", "http://www.w3.org/2005/Atom"));
            var summary = entry.Element(XName.Get("summary", "http://www.w3.org/2005/Atom"));
            var attrEtag = entry.Attribute(XName.Get("etag", "http://schemas.google.com/g/2005"));
            var countHint = entry.Element(XName.Get("countHint", "http://gdata.youtube.com/schemas/2007"));
            // The "alternate" link becomes Link and the "self" link becomes Uri, taking the first
            // match of each. The predicate reads rel on every link it scans, so a link without rel
            // throws before a match is found. A matching link must also carry href.
            var link = entry.Elements(XName.Get("link", "http://www.w3.org/2005/Atom")).FirstOrDefault(e => e.Attribute("rel").Value == "alternate");
            var uri = entry.Elements(XName.Get("link", "http://www.w3.org/2005/Atom")).FirstOrDefault(e => e.Attribute("rel").Value == "self");

            return new Playlist
            {
                Id = id != null ? id.Value : null,
                Title = title != null ? title.Value : null,
                Summary = summary != null ? summary.Value : null,
                ETag = attrEtag != null ? attrEtag.Value : null,
                NumVideos = countHint != null ? int.Parse(countHint.Value) : 0,
                Uri = uri != null ? uri.Attribute("href").Value : null,
                Link = link != null ? link.Attribute("href").Value : null
            };
        }
        #endregion
    }

    public class Category
    {
        #region Properties

        public string Label { get; set; }
        public string Scheme { get; set; }
        public string Term { get; set; }
        public string Value { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Missing label or term becomes an empty string, not null, but scheme is required and
        /// throws NullReferenceException when absent. Value is the element's full text content,
        /// including any descendant text.
        /// </summary>
        public static Category Parse(XElement entry)
        {
            var attrlabel = entry.Attribute("label");
            var attrScheme = entry.Attribute("scheme");
            var attrTerm = entry.Attribute("term");

            return new Category
            {
                Label = attrlabel != null ? attrlabel.Value : "",
                Scheme = attrScheme.Value,
                Term = attrTerm != null ? attrTerm.Value : "",
                Value = entry.Value
            };
        }
        #endregion
    }

    public class Subscription
    {
        #region Properties

        public string Id { get; set; }
        public string ETag { get; set; }
        public string Title { get; set; }
        public UserName UserName { get; set; }
        public DateTime Updated { get; set; }
        public DateTime Published { get; set; }
        public DateTime Edited { get; set; }
        public string Content { get; set; }
        public Category Category { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Only a category whose scheme equals the subscription-types scheme is kept, and the first
        /// such one wins; other categories are ignored. The three dates go through DateTime.Parse
        /// under the current culture and fall back to DateTime.MinValue when their element is
        /// missing. A content element, if present, must have a src attribute, which becomes
        /// Content.
        /// </summary>
        public static Subscription Parse(XElement entry)
        {
            var id = entry.Element(XName.Get("id", "http://www.w3.org/2005/Atom"));
            var etag = entry.Attribute(XName.Get("etag", "http://schemas.google.com/g/2005"));
            var updated = entry.Element(XName.Get("updated", "http://www.w3.org/2005/Atom"));
            var published = entry.Element(XName.Get("published", "http://www.w3.org/2005/Atom"));
            var edited = entry.Element(XName.Get("edited", "http://www.w3.org/2007/app"));
            var title = entry.Element(XName.Get("title", "http://www.w3.org/2005/Atom"));
            var name = entry.Element(XName.Get("username", "http://gdata.youtube.com/schemas/2007"));
            // The predicate reads scheme on every category it scans, so one category lacking
            // scheme throws NullReferenceException even if a later one would match.
            var category = entry.Elements(XName.Get("category", "http://www.w3.org/2005/Atom")).FirstOrDefault(c => c.Attribute("scheme").Value == "http://gdata.youtube.com/schemas/2007/subscriptiontypes.cat");
            var content = entry.Element(XName.Get("content", "http://www.w3.org/2005/Atom"));

            return new Subscription
            {
                Id = id != null ? id.Value : null,
                ETag = etag != null ? etag.Value : null,
                UserName = name != null ? UserName.Parse(name) : null,
                Title = title != null ? title.Value : null,
                Updated = updated != null ? DateTime.Parse(updated.Value) : DateTime.MinValue,
                Published = published != null ? DateTime.Parse(published.Value) : DateTime.MinValue,
                Edited = edited != null ? DateTime.Parse(edited.Value) : DateTime.MinValue,
                Category = category != null ? Category.Parse(category) : null,
                Content = content != null ? content.Attribute("src").Value : null
            };
        }
        #endregion
    }

    /// <summary>
    /// Built only by Video.Parse from one feed entry. Duration is in whole seconds. IsPrivate and
    /// NoEmbeded record only whether their marker elements exist.
    /// </summary>
    public class Video
    {
        #region Properties

        public string Id { get; set; }
        public string VideoId { get; set; }
        public string ETag { get; set; }
        public string Uri { get; set; }
        public string Link { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Duration { get; set; }
        public Category Category { get; set; }
        public string Keywords { get; set; }
        public string Location { get; set; }
        public bool IsPrivate { get; set; }
        public bool NoEmbeded { get; set; }
        public GeoPoint Where { get; set; }
        public DateTime Uploaded { get; set; }
        public string Player { get; set; }
        public Thumbnail[] Thumbnails { get; set; }
        public AccessControl[] AccessControls { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Most fields come from the media group child. When that group is absent, VideoId,
        /// Uploaded, Duration, Description, Keywords, Category, Location and Player keep their
        /// defaults, and both flags are false. Id, Title, ETag, the links, Where and the access
        /// controls are read from the entry itself, so they are filled either way.
        /// </summary>
        internal static Video Parse(XElement entry)
        {
            var id = entry.Element(XName.Get("id", "http://www.w3.org/2005/Atom"));
            var title = entry.Element(XName.Get("title", "http://www.w3.org/2005/Atom"));
            var attrEtag = entry.Attribute(XName.Get("etag", "http://schemas.google.com/g/2005"));
            // The same link rules as Playlist apply: the first "alternate" href is Link, the first
            // "self" href is Uri, and any link lacking rel throws during the scan.
            var link = entry.Elements(XName.Get("link", "http://www.w3.org/2005/Atom")).FirstOrDefault(e => e.Attribute("rel").Value == "alternate");
            var uri = entry.Elements(XName.Get("link", "http://www.w3.org/2005/Atom")).FirstOrDefault(e => e.Attribute("rel").Value == "self");
            var group = entry.Element(XName.Get("group", "http://search.yahoo.com/mrss/"));
            var videoId = group != null ? group.Element(XName.Get("videoid", "http://gdata.youtube.com/schemas/2007")) : null;
            var uploaded = group != null ? group.Element(XName.Get("uploaded", "http://gdata.youtube.com/schemas/2007")) : null;
            var duration = group != null ? group.Element(XName.Get("duration", "http://gdata.youtube.com/schemas/2007")) : null;
            var description = group != null ? group.Element(XName.Get("description", "http://search.yahoo.com/mrss/")) : null;
            var keywords = group != null ? group.Element(XName.Get("keywords", "http://search.yahoo.com/mrss/")) : null;
            var category = group != null ? group.Element(XName.Get("category", "http://search.yahoo.com/mrss/")) : null;
            var location = group != null ? group.Element(XName.Get("location", "http://gdata.youtube.com/schemas/2007")) : null;
            var isPrivate = group != null ? group.Element(XName.Get("private", "http://gdata.youtube.com/schemas/2007")) : null;
            var noEmbeded = group != null ? group.Element(XName.Get("noembed", "http://gdata.youtube.com/schemas/2007")) : null;
            var where = entry.Element(XName.Get("where", "http://www.georss.org/georss"));
            var player = group != null ? group.Element(XName.Get("player", "http://gdata.youtube.com/schemas/2007")) : null;
            // Select is deferred, so Thumbnail.Parse runs only when ToArray is called in the
            // initializer below; a thumbnail missing a required attribute throws there. Without a
            // group this stays null and Thumbnails becomes an empty array, so callers never
            // receive null.
            var thumbnails = group != null ? group.Elements(XName.Get("thumbnail", "http://search.yahoo.com/mrss/")).Select(e => Thumbnail.Parse(e)) : null;
            // Read from the entry rather than the group. The sequence is never null, so
            // AccessControls is an empty array when there are none.
            var accessControls = entry.Elements(XName.Get("accessControl", "http://gdata.youtube.com/schemas/2007")).Select(e => AccessControl.Parse(e));

            // Duration comes from the duration element's "seconds" attribute through int.Parse;
            // seconds="215" gives 215, and a missing attribute throws. IsPrivate and NoEmbeded are
            // true whenever the element exists, whatever its content. Uploaded uses DateTime.Parse
            // with DateTime.MinValue as the fallback.
            return new Video
            {
                Id = id != null ? id.Value : null,
                VideoId = videoId != null ? videoId.Value : null,
                ETag = attrEtag != null ? attrEtag.Value : null,
                Uri = uri != null ? uri.Attribute("href").Value : null,
                Link = link != null ? link.Attribute("href").Value : null,
                Title = title != null ? title.Value : null,
                Description = description != null ? description.Value : null,
                Duration = duration != null ? int.Parse(duration.Attribute("seconds").Value) : 0,
                Category = category != null ? Category.Parse(category) : null,
                Keywords = keywords != null ? keywords.Value : null,
                Location = location != null ? location.Value : null,
                IsPrivate = isPrivate != null,
                NoEmbeded = noEmbeded != null,
                Where = where != null ? GeoPoint.Parse(where) : null,
                Uploaded = uploaded != null ? DateTime.Parse(uploaded.Value) : DateTime.MinValue,
                Player = player != null ? player.Value : null,
                Thumbnails = thumbnails != null ? thumbnails.ToArray() : new Thumbnail[0],
                AccessControls = accessControls.ToArray()
            };

        }
        #endregion
    }

    public class UserName
    {
        #region Properties

        public string Display { get; set; }
        public string Value { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The "display" attribute is required and throws NullReferenceException when absent; Value
        /// takes the element's text.
        /// </summary>
        public static UserName Parse(XElement entry)
        {
            var attrDisplay = entry.Attribute("display");

            return new UserName
            {
                Display = attrDisplay.Value,
                Value = entry.Value
            };
        }
        #endregion
    }

    public class Thumbnail
    {
        #region Properties

        public string Url { get; set; }
        public long Width { get; set; }
        public long Height { get; set; }
        public string Time { get; set; }
        public string Name { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// url, width, height and the namespaced name attribute are required. A missing one throws
        /// NullReferenceException, and non-numeric width or height makes long.Parse throw
        /// FormatException. Only time is optional and stays null when absent; it is kept as raw
        /// text.
        /// </summary>
        internal static Thumbnail Parse(XElement entry)
        {
            var attrUrl = entry.Attribute("url");
            var attrWidth = entry.Attribute("width");
            var attrHeight = entry.Attribute("height");
            var attrTime = entry.Attribute("time");
            var attrName = entry.Attribute(XName.Get("name", "http://gdata.youtube.com/schemas/2007"));

            return new Thumbnail
            {
                Url = attrUrl.Value,
                Width = long.Parse(attrWidth.Value),
                Height = long.Parse(attrHeight.Value),
                Time = attrTime != null ? attrTime.Value : null,
                Name = attrName.Value
            };
        }
        #endregion
    }
}
