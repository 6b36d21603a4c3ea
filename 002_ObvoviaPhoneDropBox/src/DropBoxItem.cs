using System;
using System.Runtime.Serialization;

namespace Obvovia.Phone.DropBox
{
    /// <summary>
    /// Maps one entry of the metadata, search and file-operation responses. Every member is
    /// optional, so a field the server leaves out keeps its default: null for strings, 0 for
    /// numbers, false for flags.
    /// </summary>
    [DataContract]
    public class DropBoxItem
    {
        /*
 * 
 * {"size": "0 bytes", 
 *  "rev": "39a8430", 
 *  "thumb_exists": false, 
 *  "bytes": 0, 
 *  "modified": "Wed, 21 Jul 2010 20:53:44 +0000", 
 *  "path": "/Public", 
 *  "is_dir": true, 
 *  "icon": "folder_public", 
 *  "root": "dropbox", 
 *  "contents": [{
 *      "revision": 509, 
 *      "rev": "1f3ed3f2", 
 *      "thumb_exists": false, 
 *      "bytes": 122104, 
 *      "modified": "Wed, 21 Jul 2010 23:17:30 +0000", 
 *      "client_mtime": "Tue, 18 May 2010 02:02:25 +000
0", "path": "/Public/latest.dmg", "is_dir": false, "icon": "page_white_cd", "root": "dropbox", "mime_type": "application/octet-stream", "size": "119.2 KB"}, {"revision": 14, "rev": "e05dcc", "thumb_exists": false, "bytes": 0, "modified": "Mon, 24 Nov 2008 01:34:49 +0000", "path": "/Public/Old Projects", "is_dir": true, "icon": "folder_public", "root": "dropbox", "size": "0 bytes"}, {"revision": 11261, "rev": "1016b6e47", "thumb_exists": false, "bytes": 40919, "modified": "Tue, 30 Mar 2010 06:47:20 +0000", "path": "/Public/config.py", "is_dir": false, "icon": "page_white", "root": "dropbox", "mime_type": "text/x-python", "size": "40.0 KB"}]}
 * */
        [DataMember(Name = "revision", IsRequired = false)]
        public Int64 Revision { get; set; }

        /// <summary>
        /// The revision kept as a string. The integer Revision is read separately and is 0 whenever
        /// the response does not carry it.
        /// </summary>
        [DataMember(Name = "rev", IsRequired = false)]
        public string Rev { get; set; }

        [DataMember(Name = "id", IsRequired = false)]
        public string Id { get; set; }

        /// <summary>
        /// True for folders. Only a folder listing fills Contents; for files and for search results
        /// it stays null.
        /// </summary>
        [DataMember(Name = "is_dir", IsRequired = false)]
        public bool IsDir { get; set; }

        [DataMember(Name = "thumb_exists", IsRequired = false)]
        public bool ThumbExists { get; set; }

        [DataMember(Name = "mime_type", IsRequired = false)]
        public string MimeType { get; set; }

        [DataMember(Name = "path", IsRequired = false)]
        public string Path { get; set; }

        /// <summary>
        /// A readable size string such as "119.2 KB", for display only. Use Bytes for any
        /// arithmetic.
        /// </summary>
        [DataMember(Name = "size", IsRequired = false)]
        public string Size { get; set; }

        [DataMember(Name = "root", IsRequired = false)]
        public string Root { get; set; }

        [DataMember(Name = "icon", IsRequired = false)]
        public string Icon { get; set; }

        /// <summary>
        /// Kept as the raw server date string, for example "Wed, 21 Jul 2010 20:53:44 +0000".
        /// Nothing parses it here, so callers must parse it themselves.
        /// </summary>
        [DataMember(Name = "modified", IsRequired = false)]
        public string Modified { get; set; }

        [DataMember(Name = "client_mtime", IsRequired = false)]
        public string ClientMTime { get; set; }

        /// <summary>
        /// The exact size in bytes, as a 64-bit value so that files over 2 GB do not overflow.
        /// </summary>
        [DataMember(Name = "bytes", IsRequired = false)]
        public Int64 Bytes { get; set; }

        /// <summary>
        /// Child entries of a folder listing. GetFolderContentAsync returns this array as its
        /// result.
        /// </summary>
        [DataMember(Name = "contents", IsRequired = false)]
        public DropBoxItem[] Contents { get; set; }
    }
}
