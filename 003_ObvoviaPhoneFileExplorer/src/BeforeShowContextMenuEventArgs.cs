using System;
using System.Collections.Generic;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Raised before the actions for a context are shown or run; handlers may change the list.
    /// </summary>
    public class BeforeShowContextMenuEventArgs : EventArgs
    {
        public BeforeShowContextMenuEventArgs(FileSystemActionContext context, List<FileSystemAction> actions)
        {
            Context = context;
            Actions = actions;
        }

        public FileSystemActionContext Context { get; private set; }

        public List<FileSystemAction> Actions { get; set; }
    }
}
