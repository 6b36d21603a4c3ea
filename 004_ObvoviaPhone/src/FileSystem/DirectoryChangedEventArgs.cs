/*
 * Describes one change in a directory as an action and the affected path, keeping the previous
 * path for renames. The constructor must match the action: the two-path constructor takes only
 * rename actions.
 */
using System;

namespace Obvovia.Phone.FileSystem {
    public class DirectoryChangedEventArgs : EventArgs {

        public DirectoryChangedEventArgs(string path, DirectoryChangedAction action) {
            // Rejects DirectoryRenamed; for every action it accepts, OriginalFullPath stays null.
            if (action == DirectoryChangedAction.DirectoryRenamed)
                throw new ArgumentException("Rename actions should specify its original full path.");

            FullPath = path;
            Action = action;
            OriginalFullPath = null;
        }

        public DirectoryChangedEventArgs(string originalFullPath, string path, DirectoryChangedAction action) {
            // Accepts only DirectoryRenamed and FileRenamed, the two actions that carry an
            // original path.
            if (action != DirectoryChangedAction.DirectoryRenamed
                && action != DirectoryChangedAction.FileRenamed)
                throw new ArgumentException("Use this constructor only to rename actions.");

            FullPath = path;
            Action = action;
            OriginalFullPath = originalFullPath;
        }

        public string FullPath { get; private set; }
        public string OriginalFullPath { get; private set; }
        public DirectoryChangedAction Action { get; private set; }
    }

    public enum DirectoryChangedAction {
        ContentChanged,
        DirectoryDeleted,
        FileDeleted,
        DirectoryAdded,
        FileAdded,
        DirectoryRenamed,
        FileRenamed
    }
}
