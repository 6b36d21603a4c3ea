using System;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.DropBox;

namespace Obvovia.Phone.FileSystem
{
    public class DropBoxDirectory : FileSystemDirectory
    {
        public DropBoxDirectory()
        {
        }

        internal DropBoxDirectory(DropBoxItem folder)
        {
            // As for files, Id and Name are the last path segment and the full path stays in
            // RelativePath; the link is the folder's page on the service's site.
            this.Id = System.IO.Path.GetFileName(folder.Path);
            this.Name = this.Id;
            this.RelativePath = folder.Path;
            this.Link = new Uri("https://www.dropbox.com/home/" + string.Join("/", folder.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString)));
        }

        public string RelativePath { get; private set; }
    }
}
