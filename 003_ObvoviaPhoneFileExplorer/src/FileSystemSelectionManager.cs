/*
 * Keeps the current selection as groups of items keyed by the directory id they were selected in,
 * and raises SelectionChanged after every add, remove or clear. A group is created on the first
 * item added for its directory and dropped once its last item is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class FileSystemSelectionManager : IFileSystemSelectionManager
    {
        public FileSystemSelectionManager()
        {
            Selection = new FileSystemActionContext();
        }

        public FileSystemActionContext Selection
        {
            get;
            set;
        }

        public event EventHandler SelectionChanged;

        public void AddItem(string dirId, FileSystemItem item)
        {
            // Groups are matched by exact string equality of BaseDirectory, and adding the same
            // item twice stores it twice.
            var group = Selection.Groups.FirstOrDefault(g => g.BaseDirectory == dirId);
            if (group == null)
            {
                group = new FileSystemActionContextGroup { BaseDirectory = dirId };
                Selection.Groups.Add(group);
            }

            if (item.IsDirectory)
            {
                group.Directories.Add(item);
            }
            else
            {
                group.Files.Add(item);
            }

            RaiseSelectionChanged();
        }

        public void RemoveItem(string dirId, FileSystemItem item)
        {
            var group = Selection.Groups.FirstOrDefault(g => g.BaseDirectory == dirId);
            if (group != null)
            {
                if (item.IsDirectory)
                {
                    group.Directories.Remove(item);
                }
                else
                {
                    group.Files.Remove(item);
                }

                // Items counts both lists, so the group is dropped only when it holds neither
                // directories nor files.
                if (group.Items.Count == 0)
                {
                    Selection.Groups.Remove(group);
                }
            }

            // Raised even when no group matched dirId and nothing was removed.
            RaiseSelectionChanged();
        }

        public void Clear()
        {
            // A new context replaces the old one rather than emptying it, so code holding the
            // previous Selection reference still sees the old items.
            Selection = new FileSystemActionContext();
            RaiseSelectionChanged();
        }

        private void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }
        }
    }
}
