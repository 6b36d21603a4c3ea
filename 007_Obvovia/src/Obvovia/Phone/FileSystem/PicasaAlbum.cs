/*
 * Turns a Picasa album record into a file-system directory entry by copying its fields. The public
 * parameterless constructor leaves every field at its default, while the internal constructor
 * fills them from an album.
 */
using System;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Resources = Obvovia.Phone.FileExplorer.Resources;

namespace Obvovia.Phone.FileSystem
{
    public class PicasaAlbum : FileSystemDirectory
    {
        public PicasaAlbum()
        {
        }

        internal PicasaAlbum(Google.Picasa.Album album)
        {
            Id = album.Id;
            Name = album.Title;
            Description = album.Description;
            Location = album.Location;
            Access = album.Access;
            Uri = album.Uri;
            // A missing thumbnail gives a null Thumbnail instead of an exception.
            Thumbnail = album.Thumbnail != null ? album.Thumbnail.Url : null;
            ETag = album.ETag;
            // new Uri needs album.Link to be a valid absolute URI string, or it throws.
            Link = new Uri(album.Link);
            Date = album.Date;

            // Maps the access level to a display label. An Access value outside these three cases
            // leaves Permissions unassigned here.
            switch (album.Access)
            {
                case Google.Picasa.Access.Public:
                    {
                        Permissions = "Public";
                        break;
                    }
                case Google.Picasa.Access.Shared:
                    {
                        Permissions = "Shared";
                        break;
                    }
                case Google.Picasa.Access.Private:
                    {
                        Permissions = "Private";
                        break;
                    }
            }
        }

        public String Uri { get; private set; }

        public String ETag { get; private set; }

        public String Keywords { get; private set; }

        public DateTime Date { get; private set; }

        public String Description { get; set; }

        public String Location { get; set; }

        public Google.Picasa.Access Access { get; set; }
    }
}
