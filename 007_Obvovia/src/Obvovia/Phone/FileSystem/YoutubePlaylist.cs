/*
 * Copies a YouTube Playlist's id, title, summary, video count, uri and ETag into a file system
 * directory.
 */
using System;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Google.YouTube;

namespace Obvovia.Phone.FileSystem
{
    public class YoutubePlaylist : FileSystemDirectory
    {
        public YoutubePlaylist()
        {
        }

        internal YoutubePlaylist(Playlist playlist)
        {
            this.Id = playlist.Id;
            this.Name = playlist.Title;
            this.Summary = playlist.Summary;
            // Count takes the playlist's video count. Of the added properties, only Summary can be
            // changed after construction.
            this.Count = playlist.NumVideos;
            this.Uri = playlist.Uri;
            this.ETag = playlist.ETag;
        }

        public string Summary { get; set; }

        public string Uri { get; private set; }

        public string ETag { get; private set; }
    }
}
