using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// The items an action works on, grouped by the directory they are in. One group without
    /// items stands for the directory itself.
    /// </summary>
    public class FileSystemActionContext
    {
        public FileSystemActionContext()
        {
            Groups = new List<FileSystemActionContextGroup>();
        }

        public IList<FileSystemActionContextGroup> Groups
        {
            get;
            set;
        }

        /// <summary>
        /// All the items of all the groups.
        /// </summary>
        public IEnumerable<FileSystemItem> Items
        {
            get { return Groups.SelectMany(g => g.Items); }
        }

        public IEnumerable<FileSystemItem> Directories
        {
            get { return Groups.SelectMany(g => g.Directories); }
        }

        public IEnumerable<FileSystemItem> Files
        {
            get { return Groups.SelectMany(g => g.Files); }
        }

        public bool IsSingleGroup
        {
            get { return Groups.Count == 1; }
        }

        /// <summary>
        /// The only group, or null when there are none or several.
        /// </summary>
        public FileSystemActionContextGroup SingleGroup
        {
            get { return IsSingleGroup ? Groups[0] : null; }
        }

        /// <summary>
        /// One group with no items: the directory itself.
        /// </summary>
        public bool IsEmptyGroup
        {
            get { return IsSingleGroup && SingleGroup.Items.Count == 0; }
        }

        /// <summary>
        /// One group holding exactly one directory and nothing else.
        /// </summary>
        public bool IsSingleDirectory
        {
            get { return IsSingleGroup && SingleGroup.Directories.Count == 1 && SingleGroup.Files.Count == 0; }
        }

        /// <summary>
        /// One group holding exactly one file and nothing else.
        /// </summary>
        public bool IsSingleFile
        {
            get { return IsSingleGroup && SingleGroup.Files.Count == 1 && SingleGroup.Directories.Count == 0; }
        }

        /// <summary>
        /// One or more directories, and no files.
        /// </summary>
        public bool IsMultiDirectory
        {
            get { return Directories.Any() && !Files.Any(); }
        }

        /// <summary>
        /// One or more files, and no directories.
        /// </summary>
        public bool IsMultiFile
        {
            get { return Files.Any() && !Directories.Any(); }
        }

        public FileSystemItem SingleDirectory
        {
            get { return IsSingleDirectory ? SingleGroup.Directories[0] : null; }
        }

        public FileSystemFile SingleFile
        {
            get { return IsSingleFile ? SingleGroup.Files[0] as FileSystemFile : null; }
        }
    }
}
