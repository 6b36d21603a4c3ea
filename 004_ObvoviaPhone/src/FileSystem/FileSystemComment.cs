/*
 * Holds one comment: its id, text, author as a FileSystemPerson, and creation time.
 */
using System;


namespace Obvovia.Phone.FileSystem
{
    public class FileSystemComment
    {
        public string Id { get; set; }

        public string Message { get; set; }

        public FileSystemPerson From { get; set; }

        public DateTime CreatedTime { get; set; }
    }
}
