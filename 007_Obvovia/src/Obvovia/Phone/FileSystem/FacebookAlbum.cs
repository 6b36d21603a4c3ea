using System;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    public class FacebookAlbum : FileSystemDirectory
    {
        /// <summary>
        /// The service's privacy values, in the order of FacebookPermission (Public, Friends,
        /// OnlyMe).
        /// </summary>
        private static readonly string[] _privacies = { "EVERYONE", "ALL_FRIENDS", "SELF" };

        /// <summary>
        /// A new album: public, with no name.
        /// </summary>
        public FacebookAlbum()
        {
        }

        internal FacebookAlbum(Facebook.Album album)
        {
            Id = album.Id;
            Name = album.Name;
            Description = album.Description;
            if (album.Link != null) Link = new Uri(album.Link);
            Count = album.Count;

            // An unknown privacy (a custom one) leaves the album Public.
            int index = Array.IndexOf(_privacies, (album.Privacy ?? "").ToUpperInvariant());
            if (index >= 0) Permission = (FacebookPermission)index;
        }

        public string Description { get; set; }

        /// <summary>
        /// Who sees the album; the album form edits it.
        /// </summary>
        public FacebookPermission Permission { get; set; }

        /// <summary>
        /// Permission as the service's privacy value.
        /// </summary>
        internal string Privacy
        {
            get { return _privacies[(int)Permission]; }
        }
    }
}
