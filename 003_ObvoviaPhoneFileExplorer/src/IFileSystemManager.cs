/*
 * Declares the services a file explorer view works with. IFileSystemManager gathers the file
 * system, the currency manager, actions, selection, visuals and the app service. IActionManager
 * returns the actions that apply to a context and target directory. IFileSystemSelectionManager
 * holds the selection as a FileSystemActionContext, adds and removes items under a directory id,
 * and raises SelectionChanged.
 */
using Microsoft.Phone.Controls;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Common;
using System.Collections.Generic;

namespace Obvovia.Phone.FileExplorer
{
    public enum DragMode
    {
        MoveTopOfEachOther,
        Reorder
    }

    public interface IFileSystemManager
    {
        IAppService AppService { get; }
        IFileSystemAsync FileSystem { get; }
        IFileSystemCurrency CurrencyManager { get; }
        IActionManager ActionManager { get; }
        IFileSystemSelectionManager SelectionManager { get; }
        IVisualsManager VisualsManager { get; }
    }
    
    public interface IActionManager
    {
        IFileSystemAsync FileSystem { get; }
        IFileSystemCurrency Currency { get; }
        IAppService AppService { get; }
        IVisualsManager VisualsManager { get; }
        IFileSystemSelectionManager SelectionManager { get; }
        IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId);
    }

    public interface IFileSystemSelectionManager
    {
        FileSystemActionContext Selection { get; }
        event System.EventHandler SelectionChanged;
        void RemoveItem(string dirId, FileSystemItem basketItem);
        void AddItem(string currentDirectoryId, FileSystemItem fileSystemItem);
        void Clear();
    }    
}
