/*
 * Defines a storage provider that reports property changes, loads and connects through completion
 * callbacks, and creates a file system and the managers that work on it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone.FileSystem
{
    public interface IProvider : INotifyPropertyChanged
    {
        string Name { get; }
        DataTemplate Icon { get; }

        bool? IsLoaded { get; }

        void Load(Action<AsyncResult> completed);

        IFileSystemAsync CreateFileSystem(GlobalDirectory directory);
        /// <summary>
        /// Builds actions for a given file system, such as one returned by CreateFileSystem, using
        /// the supplied services.
        /// </summary>
        IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager);

        void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> connectCompleted);

        IVisualsManager GetVisualsManager();
    }
}
