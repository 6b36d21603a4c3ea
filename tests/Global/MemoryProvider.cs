using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;
using Path = Obvovia.Phone.FileSystem.Path;

namespace Obvovia.Tests.Global
{
    /// <summary>
    /// A service whose accounts are held in memory: each account has a folder "docs" with the file
    /// "a.txt". Signing in gives NextConnection; an account loaded with "denied" is refused, as a
    /// service refuses a revoked token.
    /// </summary>
    public class MemoryProvider : IProvider
    {
        public static string NextConnection = "token";

        public string Name { get { return "Memory"; } }
        public DataTemplate Icon { get { return null; } }
        public bool? IsLoaded { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public void Load(Action<AsyncResult> completed)
        {
            IsLoaded = true;
            completed(new AsyncResult());
        }

        public IFileSystemAsync CreateFileSystem(GlobalDirectory directory)
        {
            return new AccountFileSystem();
        }

        public IActionManager GetActionManager(IFileSystemAsync fileSystem, IAppService appService, IFileSystemCurrency currencyManager, IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
        {
            return new FileSystemActionManager(appService, currencyManager, fileSystem, visualsManager, selectionManager);
        }

        public void Connect(IDispatcher dispatcher, Action<AsyncResponse<string>> connectCompleted)
        {
            connectCompleted(new AsyncResponse<string>(NextConnection));
        }

        public IVisualsManager GetVisualsManager()
        {
            return null;
        }
    }

    /// <summary>
    /// One account's files: the in-memory back end of the core tests, loaded with a connection
    /// string and searched by name.
    /// </summary>
    public class AccountFileSystem : Obvovia.Tests.Core.MemoryFileSystem, IFileSystemExtension, ISearchExtension
    {
        public string Connection;

        public AccountFileSystem() : base("docs", "docs/a.txt")
        {
        }

        public void Load(string connection, Action<AsyncResult> completed)
        {
            Connection = connection;
            completed(connection == "denied" ? new AsyncResult(new AuthenticationDeniedException()) : new AsyncResult());
        }

        public void Unload()
        {
            Connection = null;
        }

        public void SearchAsync(string path, string query, Action<AsyncResult<IList<FileSystemSearchItem>>> completed)
        {
            completed(new AsyncResult<IList<FileSystemSearchItem>>(FileBodies.Keys.Where(k => k.Contains(query))
                .Select(k => new FileSystemSearchItem { DirectoryId = Path.GetParentPath(k), Item = new FileSystemFile { Id = Path.GetFileName(k), Name = Path.GetFileName(k) } })
                .ToList()));
        }
    }
}
