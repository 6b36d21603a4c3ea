/*
 * Reads one entry of a photo's comment feed into a Comment together with its Author. Id comes from
 * gphoto:id and the text from atom:content. A missing atom:author gives a null Author, and a
 * missing atom:published gives DateTime.MinValue.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Obvovia.Phone.Google.Picasa.Models
{
    /// <summary>
    /// The author of a comment: the account's user id, display name and picture.
    /// </summary>
    public class Author
    {
        public string User { get; set; }
        public string Name { get; set; }
        public string Thumbnail { get; set; }
    }

    public class Comment
    {
        #region Properties

        public string Id { get; set; }
        public string Value { get; set; }
        public Author Author { get; set; }
        public DateTime Published { get; set; }

        #endregion

        #region Methods

        internal static Comment Parse(XElement entry)
        {
            var author = entry.Element(XName.Get("author", Ns.Atom));
            // AdjustToUniversal applies any offset in the timestamp so that the result is UTC; for
            // example, 12:00+02:00 reads as 10:00.
            var published = Ns.Value(entry, Ns.Atom, "published");

            return new Comment
            {
                Id = Ns.Value(entry, Ns.GPhoto, "id"),
                Value = Ns.Value(entry, Ns.Atom, "content"),
                Author = author != null ? new Author
                {
                    User = Ns.Value(author, Ns.GPhoto, "user"),
                    Name = Ns.Value(author, Ns.Atom, "name"),
                    Thumbnail = Ns.Value(author, Ns.GPhoto, "thumbnail")
                } : null,
                Published = published != null ? DateTime.Parse(published, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) : DateTime.MinValue
            };
        }
        #endregion
    }
}
