/*
 * Builds a directory entry for a Flickr photo set from the set's id, its title and the owner's
 * user id.
 */
using System;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Resources = Obvovia.Phone.FileExplorer.Resources;

namespace Obvovia.Phone.FileSystem
{
    public class FlickrAlbum : FileSystemDirectory
    {
        /// <summary>
        /// Placeholder {0} takes the user id and {1} takes the set id.
        /// </summary>
        private String _albumUri = "http://www.flickr.com/photos/{0}/sets/{1}";

        public FlickrAlbum()
            : base()
        {
        }

        public FlickrAlbum(String userId, Flickr.Photoset album)
            : base()
        {
            Id = album.Id;
            Name = album.Title.Content;
            // With userId "u1" and album.Id "72", the two placeholders become "u1" and "72". new
            // Uri throws if the formatted string is not a valid absolute URI.
            Link = new Uri(String.Format(_albumUri, userId, album.Id));
        }
    }
}
