/*
 * Holds the selected directories and files that share one base directory, kept in separate lists.
 */
using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Group of items in the same directory
    /// </summary>
    public class FileSystemActionContextGroup
    {
        public FileSystemActionContextGroup()
        {
            BaseDirectory = "";
            Directories = new List<FileSystemItem>();
            Files = new List<FileSystemItem>();
        }

        public string BaseDirectory
        {
            get;
            set;
        }

        public IList<FileSystemItem> Directories
        {
            get;
            set;
        }

        public IList<FileSystemItem> Files
        {
            get;
            set;
        }

        public IList<FileSystemItem> Items
        {
            get
            {
                // Builds a new list on each read, directories before files, so changing the result
                // does not change the group.
                return Directories.Concat(Files).ToList();
            }
        }
    }
}
