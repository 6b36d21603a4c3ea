/*
 * Keeps the user's linked accounts and presents them as one file system. GlobalDirectory is one
 * account: it is rebuilt from an attribute-only XML element, creates its provider by reflection
 * from the saved type name, and holds the provider's file system and sign-in State.
 * GlobalFileSystem loads and saves the list, gives each account its file system and starts its
 * load. It then routes every request through GetConnection: the first path segment picks the
 * account, and the rest goes to that account's file system if it is Authenticated. Ids, paths and
 * events coming back get the account's id put in front again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// One linked account, which is also the directory that stands for it at the root. Its Id is
    /// the connection id as text, and that is what the first path segment is matched against.
    /// </summary>
    public class GlobalDirectory : FileSystemDirectory, IXmlSerializable
    {
        /// <summary>
        /// Needed by XmlSerializer, which then fills the object through ReadXml.
        /// </summary>
        public GlobalDirectory() { }

        internal GlobalDirectory(int connectionId, string name, IProvider provider, string connectionString)
        {
            ConnectionId = connectionId;
            // For example, connection id 4 gives Id "4", so every path in this account begins with
            // "4".
            Id = ConnectionId.ToString();
            Name = name;
            Provider = provider;
            ConnectionString = connectionString;
        }

        public int ConnectionId
        {
            get;
            private set;
        }

        /// <summary>
        /// Passed to the file system's Load on every load; the internal setter lets Reconnect
        /// replace it before reloading.
        /// </summary>
        public string ConnectionString
        {
            get;
            internal set;
        }

        /// <summary>
        /// Null until CreateFileSystem runs, and it stays null when there is no Provider.
        /// </summary>
        public IFileSystemAsync FileSystem
        {
            get;
            private set;
        }

        public IProvider Provider
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by GlobalFileSystem.LoadFileSystem; only Authenticated lets requests reach
        /// FileSystem.
        /// </summary>
        public GlobalDirectoryState State { get; internal set; }

        public long? AvailableSize { get; internal set; }

        /// <summary>
        /// Used by ReadXml. The provider is created here because only its type name is saved.
        /// </summary>
        internal void Initialize(int connectionId, string name, string connectionProvider, string connectionString)
        {
            ConnectionId = connectionId;
            Id = ConnectionId.ToString();
            Name = name;
            ConnectionString = connectionString;
            IProvider provider = null;
            if (!string.IsNullOrWhiteSpace(connectionProvider))
            {
                // Type.GetType with a name that is not assembly-qualified, as WriteXml saves it,
                // finds only types in the calling assembly or mscorlib. A name it cannot resolve
                // leaves Provider null, and Load then leaves the account out.
                var providerType = System.Type.GetType(connectionProvider);
                if (providerType != null)
                {
                    // The type needs a public parameterless constructor. An instance that is not
                    // an IProvider becomes null through as.
                    provider = providerType.GetConstructor(new System.Type[] { })
                        .Invoke(new object[] { }) as IProvider;
                }
            }
            Provider = provider;
        }

        /// <summary>
        /// Must run before the account is loaded, because GlobalFileSystem.LoadFileSystem reads
        /// FileSystem and turns a null one into AuthenticationFailed.
        /// </summary>
        public void CreateFileSystem()
        {
            if (Provider != null)
            {
                FileSystem = Provider.CreateFileSystem(this);
            }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // A missing or non-numeric id makes int.Parse throw; GlobalFileSystem.Load catches
            // that and reports it through completed. Missing name, provider or connection string
            // attributes come back null.
            Initialize(
                int.Parse(reader.GetAttribute("id")),
                reader.GetAttribute("name"),
                reader.GetAttribute("provider"),
                reader.GetAttribute("connectionString")
                );
            // The element holds only attributes and so is empty. ReadXml has to consume it, and
            // this single Read moves the reader on to the next account.
            reader.Read();
        }

        /// <summary>
        /// Writes attributes only; the serializer writes the enclosing element. Provider must be
        /// set, since its type's FullName is saved for Initialize to load again.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("id", ConnectionId.ToString());
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("connectionString", ConnectionString);
            writer.WriteAttributeString("provider", Provider.GetType().FullName);
        }
    }

    internal class GlobalDirTemplateSelector : C1.Phone.C1DataTemplateSelector
    {
        /// <summary>
        /// Picks the large template for the account's provider through
        /// GlobalVisualsManager.GetTemplate; any other item, or one with no Data, gets no template.
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var model = item as GlobalDirectoryViewModel;
            if (model != null && model.Data != null)
            {
                var dir = model.Data as GlobalDirectory;
                return GlobalVisualsManager.GetTemplate(dir);
            }
            return null;
        }
    }

    /// <summary>
    /// Joins the user's linked accounts into one tree. The root lists the accounts; everything
    /// below an account is the account's own file system, reached as "connectionId\path" and handed
    /// to it as "path". Ids and paths that come back are given their connection id again. The
    /// account list is kept in the application's isolated storage.
    /// </summary>
    public class GlobalFileSystem : FileSystemAsync, ISocialExtension, ISearchExtension
    {
        #region Members

        /// <summary>
        /// The file that keeps the account list, one attribute-only element per account.
        /// </summary>
        private const string ConnectionsFileName = "connections.xml";
        /// <summary>
        /// Built once and shared by Load and SaveConnections. It handles the list as a whole and
        /// each entry through GlobalDirectory's IXmlSerializable members.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(List<GlobalDirectory>));

        /// <summary>
        /// The account file system being refreshed by RefreshOverride; its own change event is not
        /// passed on, because the base class raises one for the global path afterwards.
        /// </summary>
        private IFileSystemAsync _refreshingFileSystem;

        #endregion

        /// <summary>
        /// The app service is not needed here: the actions that talk to the user are the action
        /// manager's.
        /// </summary>
        public GlobalFileSystem(IAppService appService)
        {
            // Starts empty, and Load fills it from storage, so any listing before Load shows no
            // accounts.
            Connections = new List<GlobalDirectory>();
        }

        /// <summary>
        /// The linked accounts, in the order they were added.
        /// </summary>
        public IList<GlobalDirectory> Connections { get; private set; }

        /// <summary>
        /// Raised with this object as sender whenever any account's social file system reports a
        /// change.
        /// </summary>
        public event EventHandler CommentsChanged;

        #region Connections

        /// <summary>
        /// Reads the saved account list and starts loading each account's file system. Completes
        /// once the list is read, without waiting for the accounts: each one is Authenticating
        /// until its own load reports back. Accounts whose provider type is unknown are left out.
        /// </summary>
        public void Load(Action<AsyncResult> completed)
        {
            List<GlobalDirectory> connections;
            // Any failure to open or parse the file ends here, for example a bad id attribute.
            // completed gets the error and Connections keeps what it had, since Clear is never
            // reached.
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A first run has no file and starts with no accounts.
                    if (!store.FileExists(ConnectionsFileName))
                        connections = new List<GlobalDirectory>();
                    else
                        using (var stream = store.OpenFile(ConnectionsFileName, FileMode.Open, FileAccess.Read))
                            connections = (List<GlobalDirectory>)_serializer.Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                completed(new AsyncResult(e));
                return;
            }

            Connections.Clear();
            // CreateFileSystem must come before LoadFileSystem, which reads connection.FileSystem.
            // Entries dropped by this filter stay in the file only until the next SaveConnections
            // rewrites it from Connections.
            foreach (var connection in connections.Where(c => c.Provider != null))
            {
                CreateFileSystem(connection);
                Connections.Add(connection);
                // The outcome is not awaited here; each account's result shows only in its State
                // and in the root change event.
                LoadFileSystem(connection, r => { });
            }
            completed(new AsyncResult());
        }

        /// <summary>
        /// Links a new account: it gets the next connection id, is saved at once and shown at the
        /// root, then its file system is loaded; completed gets the result of that load.
        /// </summary>
        public void AddConnection(string name, IProvider provider, string connectionString, Action<AsyncResult> completed)
        {
            // New ids come from the largest id in use. For example, ids 1 and 3 give 4, and an
            // empty list gives 0 through DefaultIfEmpty and so 1. Removing the highest id frees
            // it: with only 1 left, the next id is 2.
            var connectionId = Connections.Select(c => c.ConnectionId).DefaultIfEmpty(0).Max() + 1;
            var connection = new GlobalDirectory(connectionId, name, provider, connectionString);
            CreateFileSystem(connection);
            Connections.Add(connection);
            // Saved before loading, so the account stays in the list even if its sign-in fails and
            // it ends AuthenticationFailed.
            SaveConnections();
            // Announces the root straight away so the new account shows while it loads;
            // LoadFileSystem announces it again once the load reports back.
            RaiseDirectoryChanged(new DirectoryChangedEventArgs("", DirectoryChangedAction.ContentChanged));
            LoadFileSystem(connection, completed);
        }

        /// <summary>
        /// Gives an account a new connection string, as a new sign-in returns it, saves it and
        /// loads the account's file system again.
        /// </summary>
        public void Reconnect(GlobalDirectory connection, string connectionString, Action<AsyncResult> completed)
        {
            // The GlobalDirectory keeps its file system and event handlers; only the string and
            // the load are new.
            connection.ConnectionString = connectionString;
            SaveConnections();
            LoadFileSystem(connection, completed);
        }

        /// <summary>
        /// The account a path lies in, or null for the root and for an unknown id. connectionId is
        /// the first segment of the path and providerDir the rest, the path within the account.
        /// </summary>
        public GlobalDirectory GetConnection(string path, out string connectionId, out string providerDir)
        {
            // For example, "3\Photos\Trip" gives connectionId "3" and providerDir "Photos\Trip",
            // and the account whose Id is "3" is returned.
            path = Path.NormalizePath(path);
            connectionId = Path.SplitPath(path).First();
            providerDir = Path.RemoveBaseDirectory(path);
            return GetConnection(connectionId);
        }

        public GlobalDirectory GetConnection(string connectionId)
        {
            // Matched against Id, the connection id as text. If ids repeat, as a hand-edited file
            // could make them, the first in list order wins.
            return Connections.FirstOrDefault(c => c.Id == connectionId);
        }

        /// <summary>
        /// The account's file system shares this one's transactions, and its downloads are cached
        /// once, here, under the global path.
        /// </summary>
        private void CreateFileSystem(GlobalDirectory connection)
        {
            connection.CreateFileSystem();
            // Only a FileSystemAsync exposes these two settings; other IFileSystemAsync
            // implementations are used as they are.
            var fileSystem = connection.FileSystem as FileSystemAsync;
            if (fileSystem != null)
            {
                fileSystem.TransactionManager = TransactionManager;
                fileSystem.Cache.SaveFiles = false;
            }
            // Subscribed once per account. DeleteDirectoryOverride removes these same handlers, so
            // any subscription added here needs a matching removal there.
            if (connection.FileSystem != null)
                connection.FileSystem.DirectoryChanged += OnConnectionDirectoryChanged;
            var social = connection.FileSystem as ISocialExtension;
            if (social != null)
                social.CommentsChanged += OnConnectionCommentsChanged;
        }

        /// <summary>
        /// A load that fails, a refused sign-in included, leaves the account AuthenticationFailed
        /// so that the user can sign in again. The root is announced as changed either way.
        /// </summary>
        private void LoadFileSystem(GlobalDirectory connection, Action<AsyncResult> completed)
        {
            // Loading needs IFileSystemExtension. A file system without it, or no file system at
            // all, fails at once with NotSupportedException and raises no root change event.
            var extension = connection.FileSystem as IFileSystemExtension;
            if (extension == null)
            {
                connection.State = GlobalDirectoryState.AuthenticationFailed;
                completed(new AsyncResult(new NotSupportedException()));
                return;
            }

            // While Authenticating, requests take the fallback path, because GetFileSystem accepts
            // only Authenticated accounts.
            connection.State = GlobalDirectoryState.Authenticating;
            extension.Load(connection.ConnectionString, r =>
            {
                // Reconnect also comes through here, so a new connection string can turn a failed
                // account into an Authenticated one.
                connection.State = r.Error == null ? GlobalDirectoryState.Authenticated : GlobalDirectoryState.AuthenticationFailed;
                RaiseDirectoryChanged(new DirectoryChangedEventArgs("", DirectoryChangedAction.ContentChanged));
                completed(r);
            });
        }

        /// <summary>
        /// CreateFile replaces the whole file with the current list. Unlike Load, this does not
        /// catch errors, so they reach the caller.
        /// </summary>
        private void SaveConnections()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(ConnectionsFileName))
                _serializer.Serialize(stream, Connections.ToList());
        }

        private void OnConnectionDirectoryChanged(object sender, DirectoryChangedEventArgs e)
        {
            // The sender is matched by reference to find its account; events from a file system
            // that is no longer listed are ignored.
            var connection = Connections.FirstOrDefault(c => c.FileSystem == sender);
            if (connection == null || sender == _refreshingFileSystem)
                return;
            // Makes account paths global again. For example, account 3 reporting "Photos" becomes
            // the combination of "3" and "Photos". For a change that carries an original path,
            // both the old and the new path get the prefix.
            var fullPath = Path.Combine(connection.Id, e.FullPath);
            RaiseDirectoryChanged(e.OriginalFullPath == null
                ? new DirectoryChangedEventArgs(fullPath, e.Action)
                : new DirectoryChangedEventArgs(Path.Combine(connection.Id, e.OriginalFullPath), fullPath, e.Action));
        }

        private void OnConnectionCommentsChanged(object sender, EventArgs e)
        {
            // Passes on the original arguments with this object as sender, so subscribers cannot
            // tell which account changed.
            if (CommentsChanged != null)
                CommentsChanged(this, e);
        }

        /// <summary>
        /// The file system of the signed-in account that path lies in, or null. providerPath is
        /// the path within the account.
        /// </summary>
        private IFileSystemAsync GetFileSystem(string path, out string providerPath)
        {
            string connectionId;
            var connection = GetConnection(path, out connectionId, out providerPath);
            // An account that is Authenticating or AuthenticationFailed counts as outside any
            // account, so its requests take the fallback path.
            if (connection == null || connection.State != GlobalDirectoryState.Authenticated)
                return null;
            return connection.FileSystem;
        }

        /// <summary>
        /// The file system of two paths in the same signed-in account, or null.
        /// </summary>
        private IFileSystemAsync GetFileSystem(string sourcePath, string targetPath, out string providerSourcePath, out string providerTargetPath)
        {
            var fileSystem = GetFileSystem(sourcePath, out providerSourcePath);
            // Both paths must lie in the same signed-in account. Two different accounts give
            // different file systems, so the result is null and the fallback runs.
            if (GetFileSystem(targetPath, out providerTargetPath) != fileSystem)
                return null;
            return fileSystem;
        }

        /// <summary>
        /// Whether the signed-in account that path lies in allows it, asked with the path within
        /// the account; false outside an account.
        /// </summary>
        private bool CanInAccount(string path, Func<IFileSystemAsync, string, bool> can)
        {
            string providerPath;
            var fileSystem = GetFileSystem(path, out providerPath);
            return fileSystem != null && can(fileSystem, providerPath);
        }

        /// <summary>
        /// Hands the work to the signed-in account that path lies in, with the path within the
        /// account; outside an account, otherwise runs.
        /// </summary>
        private void InAccount(string path, Action<IFileSystemAsync, string> run, Action otherwise)
        {
            string providerPath;
            var fileSystem = GetFileSystem(path, out providerPath);
            if (fileSystem != null)
                run(fileSystem, providerPath);
            else
                otherwise();
        }

        /// <summary>
        /// CanInAccount for two paths in the same signed-in account.
        /// </summary>
        private bool CanInAccount(string sourcePath, string targetPath, Func<IFileSystemAsync, string, string, bool> can)
        {
            string source, target;
            var fileSystem = GetFileSystem(sourcePath, targetPath, out source, out target);
            return fileSystem != null && can(fileSystem, source, target);
        }

        /// <summary>
        /// InAccount for two paths in the same signed-in account.
        /// </summary>
        private void InAccount(string sourcePath, string targetPath, Action<IFileSystemAsync, string, string> run, Action otherwise)
        {
            string source, target;
            var fileSystem = GetFileSystem(sourcePath, targetPath, out source, out target);
            if (fileSystem != null)
                run(fileSystem, source, target);
            else
                otherwise();
        }

        /// <summary>
        /// True for a path that names an account itself.
        /// </summary>
        private bool IsConnection(string path)
        {
            string connectionId, providerDir;
            // For example, "3" with account 3 present gives providerDir "" and true. "3\Photos"
            // gives false, and so does "9" when there is no account 9.
            return GetConnection(path, out connectionId, out providerDir) != null && providerDir == "";
        }

        #endregion

        #region Paths and listings

        public override string GetDirectoryId(string fullPath)
        {
            // Unlike GetFileSystem, this does not check State, so an account that is still loading
            // or has failed already translates ids through its file system.
            fullPath = Path.NormalizePath(fullPath);
            string connectionId, providerDir;
            var connection = GetConnection(fullPath, out connectionId, out providerDir);
            // The root and unknown ids come back normalized but otherwise unchanged.
            if (connection == null || connection.FileSystem == null)
                return fullPath;
            // For example, account 3 whose file system maps a path to id "abc" gives the
            // combination of "3" and "abc"; GetFullPathAsync undoes this.
            return Path.Combine(connectionId, connection.FileSystem.GetDirectoryId(providerDir));
        }

        public override void GetFullPathAsync(string directoryId, Action<AsyncResult<string>> completed)
        {
            directoryId = Path.NormalizePath(directoryId);
            string providerId;
            var fileSystem = GetFileSystem(directoryId, out providerId);
            // Outside a signed-in account, the id is already the path.
            if (fileSystem == null)
            {
                completed(new AsyncResult<string>(directoryId));
                return;
            }
            // Errors pass through unchanged. A result gets the first segment of directoryId, the
            // account id, put back in front.
            fileSystem.GetFullPathAsync(providerId, r => completed(r.Error != null ? r : new AsyncResult<string>(Path.Combine(Path.SplitPath(directoryId).First(), r.Result))));
        }

        protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> completed)
        {
            // Outside a signed-in account only the root exists, so the answer is true just for the
            // empty path.
            InAccount(path, (fileSystem, providerPath) => fileSystem.ExistsDirectory(providerPath, completed),
                () => completed(new AsyncResult<bool>(path == "")));
        }

        protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            // At the root, the accounts themselves are the folders, in list order and whatever
            // their state. Any path in an account that is not signed in lists nothing.
            InAccount(path, (fileSystem, providerPath) => fileSystem.GetDirectories(providerPath, completed),
                () => completed(new AsyncResult<IList<FileSystemItem>>(path == "" ? Connections.Cast<FileSystemItem>().ToList() : new List<FileSystemItem>())));
        }

        protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
        {
            // No files exist outside an account, the root included.
            InAccount(path, (fileSystem, providerPath) => fileSystem.GetFiles(providerPath, completed),
                () => completed(new AsyncResult<IList<FileSystemItem>>(new List<FileSystemItem>())));
        }

        /// <summary>
        /// An account itself is its GlobalDirectory, whatever its state.
        /// </summary>
        protected override void GetDirectoryOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            // Checked before InAccount so that an account that is not signed in still resolves to
            // its GlobalDirectory.
            if (IsConnection(path))
                completed(new AsyncResult<FileSystemItem>(GetConnection(path)));
            else
                InAccount(path, (fileSystem, providerPath) => fileSystem.GetDirectory(providerPath, completed),
                    () => base.GetDirectoryOverride(path, completed));
        }

        /// <summary>
        /// Outside a signed-in account, the base implementation gets the full path.
        /// </summary>
        protected override void GetFileOverride(string path, Action<AsyncResult<FileSystemItem>> completed)
        {
            InAccount(path, (fileSystem, providerPath) => fileSystem.GetFile(providerPath, completed),
                () => base.GetFileOverride(path, completed));
        }

        protected override void GetFileLinkOverride(string path, Action<AsyncResult<Uri>> completed)
        {
            InAccount(path, (fileSystem, providerPath) => fileSystem.GetFileLink(providerPath, completed),
                () => base.GetFileLinkOverride(path, completed));
        }

        /// <summary>
        /// Refreshing the root only announces it; below it, the account drops what it keeps.
        /// </summary>
        protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
        {
            InAccount(path, (fileSystem, providerPath) =>
            {
                // Any event the account raises synchronously during Refresh is dropped by
                // OnConnectionDirectoryChanged. Events raised after Refresh returns are passed on
                // as usual.
                _refreshingFileSystem = fileSystem;
                try
                {
                    fileSystem.Refresh(providerPath, invalidateSubdirectories, invalidateFiles);
                }
                finally
                {
                    // Cleared in finally so that a Refresh that throws does not keep silencing
                    // this account.
                    _refreshingFileSystem = null;
                }
            }, () => { });
        }

        #endregion

        #region Operations

        /// <summary>
        /// Each Can check is false outside a signed-in account; inside one, the account decides
        /// using the path within it.
        /// </summary>
        protected override bool CanDownloadFileOverride(string path)
        {
            return CanInAccount(path, (fileSystem, providerPath) => fileSystem.CanDownloadFile(providerPath));
        }

        protected override void DownloadFileOverride(string path, Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            // Outside a signed-in account, the base implementation gets the full global path.
            InAccount(path, (fileSystem, providerPath) => fileSystem.DownloadFile(providerPath, progressChanged, completed),
                () => base.DownloadFileOverride(path, progressChanged, completed));
        }

        protected override bool CanUploadFileOverride(string path)
        {
            return CanInAccount(path, (fileSystem, providerPath) => fileSystem.CanUploadFile(providerPath));
        }

        protected override void UploadFileOverride(string path, FileSystemItem item, Stream fileStream, Action<double> progressChanged, Action<AsyncResult<FileSystemItem>> completed)
        {
            InAccount(path, (fileSystem, providerPath) => fileSystem.UploadFile(providerPath, item, fileStream, progressChanged, completed),
                () => base.UploadFileOverride(path, item, fileStream, progressChanged, completed));
        }

        /// <summary>
        /// No folder is made at the root: accounts are added through AddConnection.
        /// </summary>
        protected override bool CanCreateDirectoryOverride(string path)
        {
            return CanInAccount(path, (fileSystem, providerPath) => fileSystem.CanCreateDirectory(providerPath));
        }

        protected override void CreateDirectoryOverride(string path, FileSystemItem item, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            // Outside a signed-in account, the root included, the request goes to the base
            // implementation.
            InAccount(path, (fileSystem, providerPath) => fileSystem.CreateDirectory(providerPath, item, renameIfAlreadyExist, completed),
                () => base.CreateDirectoryOverride(path, item, renameIfAlreadyExist, completed));
        }

        /// <summary>
        /// An account itself can be renamed, whatever its state.
        /// </summary>
        protected override bool CanUpdateDirectoryOverride(string path)
        {
            return IsConnection(path) || CanInAccount(path, (fileSystem, providerPath) => fileSystem.CanUpdateDirectory(providerPath));
        }

        /// <summary>
        /// For an account, the item's name becomes the account's name and is saved.
        /// </summary>
        protected override void UpdateDirectoryOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            if (IsConnection(path))
            {
                var connection = GetConnection(path);
                // Only Name is taken from item; the account's provider, id and connection string
                // stay the same.
                connection.Name = item.Name;
                SaveConnections();
                // The root is announced because the renamed account is one of its entries.
                RaiseDirectoryChanged(new DirectoryChangedEventArgs("", DirectoryChangedAction.ContentChanged));
                completed(new AsyncResult<FileSystemItem>(connection));
            }
            else
                InAccount(path, (fileSystem, providerPath) => fileSystem.UpdateDirectory(providerPath, item, completed),
                    () => base.UpdateDirectoryOverride(path, item, completed));
        }

        protected override bool CanUpdateFileOverride(string path)
        {
            return CanInAccount(path, (fileSystem, providerPath) => fileSystem.CanUpdateFile(providerPath));
        }

        protected override void UpdateFileOverride(string path, FileSystemItem item, Action<AsyncResult<FileSystemItem>> completed)
        {
            InAccount(path, (fileSystem, providerPath) => fileSystem.UpdateFile(providerPath, item, completed),
                () => base.UpdateFileOverride(path, item, completed));
        }

        /// <summary>
        /// An account itself can be removed, whatever its state.
        /// </summary>
        protected override bool CanDeleteDirectoryOverride(string path)
        {
            return IsConnection(path) || CanInAccount(path, (fileSystem, providerPath) => fileSystem.CanDeleteDirectory(providerPath));
        }

        /// <summary>
        /// For an account: its file system is unloaded and the account leaves the saved list.
        /// </summary>
        protected override void DeleteDirectoryOverride(string path, Action<AsyncResult> completed)
        {
            if (IsConnection(path))
            {
                var connection = GetConnection(path);
                // The handlers added in CreateFileSystem are removed before Unload, so nothing the
                // account raises while unloading reaches this file system's events.
                if (connection.FileSystem != null)
                    connection.FileSystem.DirectoryChanged -= OnConnectionDirectoryChanged;
                var social = connection.FileSystem as ISocialExtension;
                if (social != null)
                    social.CommentsChanged -= OnConnectionCommentsChanged;
                var extension = connection.FileSystem as IFileSystemExtension;
                if (extension != null)
                    extension.Unload();
                // Removing the entry makes its id available again only if it was the highest, as
                // AddConnection shows.
                Connections.Remove(connection);
                SaveConnections();
                RaiseDirectoryChanged(new DirectoryChangedEventArgs("", DirectoryChangedAction.ContentChanged));
                completed(new AsyncResult());
            }
            else
                InAccount(path, (fileSystem, providerPath) => fileSystem.DeleteDirectory(providerPath, completed),
                    () => base.DeleteDirectoryOverride(path, completed));
        }

        protected override bool CanDeleteFileOverride(string path)
        {
            return CanInAccount(path, (fileSystem, providerPath) => fileSystem.CanDeleteFile(providerPath));
        }

        protected override void DeleteFileOverride(string path, Action<AsyncResult> completed)
        {
            InAccount(path, (fileSystem, providerPath) => fileSystem.DeleteFile(providerPath, completed),
                () => base.DeleteFileOverride(path, completed));
        }

        #endregion

        #region Copy and move within an account

        /// <summary>
        /// Copies and moves are offered only when source and target lie in one signed-in account;
        /// across accounts the check is false.
        /// </summary>
        protected override bool CanCopyDirectoryOverride(string sourceDirPath, string targetDirPath)
        {
            return CanInAccount(sourceDirPath, targetDirPath, (fileSystem, source, target) => fileSystem.CanCopyDirectory(source, target));
        }

        protected override void CopyDirectoryOverride(string sourceDirPath, string targetDirPath, bool renameIfAlreadyExist, Action<AsyncResult<FileSystemItem>> completed)
        {
            // When the paths lie in different accounts or outside any, the base implementation
            // gets the full global paths.
            InAccount(sourceDirPath, targetDirPath, (fileSystem, source, target) => fileSystem.CopyDirectory(source, target, renameIfAlreadyExist, completed),
                () => base.CopyDirectoryOverride(sourceDirPath, targetDirPath, renameIfAlreadyExist, completed));
        }

        protected override bool CanCopyFileOverride(string sourceFilePath, string targetFilePath)
        {
            return CanInAccount(sourceFilePath, targetFilePath, (fileSystem, source, target) => fileSystem.CanCopyFile(source, target));
        }

        protected override void CopyFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            InAccount(sourceFilePath, targetFilePath, (fileSystem, source, target) => fileSystem.CopyFile(source, target, completed),
                () => base.CopyFileOverride(sourceFilePath, targetFilePath, completed));
        }

        protected override bool CanMoveDirectoryOverride(string sourceDirPath, string destDirPath)
        {
            return CanInAccount(sourceDirPath, destDirPath, (fileSystem, source, target) => fileSystem.CanMoveDirectory(source, target));
        }

        protected override void MoveDirectoryOverride(string sourceDirPath, string targetDirPath, Action<AsyncResult<FileSystemItem>> completed)
        {
            InAccount(sourceDirPath, targetDirPath, (fileSystem, source, target) => fileSystem.MoveDirectory(source, target, completed),
                () => base.MoveDirectoryOverride(sourceDirPath, targetDirPath, completed));
        }

        protected override bool CanMoveFileOverride(string sourceFilePath, string destDirPath)
        {
            return CanInAccount(sourceFilePath, destDirPath, (fileSystem, source, target) => fileSystem.CanMoveFile(source, target));
        }

        protected override void MoveFileOverride(string sourceFilePath, string targetFilePath, Action<AsyncResult<FileSystemItem>> completed)
        {
            InAccount(sourceFilePath, targetFilePath, (fileSystem, source, target) => fileSystem.MoveFile(source, target, completed),
                () => base.MoveFileOverride(sourceFilePath, targetFilePath, completed));
        }

        #endregion

        #region ISocialExtension Members

        /// <summary>
        /// The social extension of the signed-in account that path lies in, or null.
        /// </summary>
        private ISocialExtension GetSocialExtension(string path, out string providerPath)
        {
            return GetFileSystem(Path.NormalizePath(path), out providerPath) as ISocialExtension;
        }

        /// <summary>
        /// When no signed-in social account is behind the path, the Can checks answer false and the
        /// actions complete with NotSupportedException.
        /// </summary>
        public bool CanAddComment(string path)
        {
            string providerPath;
            var social = GetSocialExtension(path, out providerPath);
            return social != null && social.CanAddComment(providerPath);
        }

        public void GetCommentsAsync(string path, Action<AsyncResult<IList<FileSystemComment>>> completed)
        {
            string providerPath;
            var social = GetSocialExtension(path, out providerPath);
            if (social != null)
                social.GetCommentsAsync(providerPath, completed);
            else
                completed(new AsyncResult<IList<FileSystemComment>>(new NotSupportedException()));
        }

        public void AddCommentAsync(string path, string message, Action<AsyncResult> completed)
        {
            string providerPath;
            var social = GetSocialExtension(path, out providerPath);
            if (social != null)
                social.AddCommentAsync(providerPath, message, completed);
            else
                completed(new AsyncResult(new NotSupportedException()));
        }

        public bool CanThumbUp(string path)
        {
            string providerPath;
            var social = GetSocialExtension(path, out providerPath);
            return social != null && social.CanThumbUp(providerPath);
        }

        public void AddThumbUp(string path, Action<AsyncResult> completed)
        {
            string providerPath;
            var social = GetSocialExtension(path, out providerPath);
            if (social != null)
                social.AddThumbUp(providerPath, completed);
            else
                completed(new AsyncResult(new NotSupportedException()));
        }

        public void RemoveThumbUp(string path, Action<AsyncResult> completed)
        {
            string providerPath;
            var social = GetSocialExtension(path, out providerPath);
            if (social != null)
                social.RemoveThumbUp(providerPath, completed);
            else
                completed(new AsyncResult(new NotSupportedException()));
        }

        public void GetThumbsUpAsync(string path, Action<AsyncResult<IList<FileSystemPerson>>> completed)
        {
            string providerPath;
            var social = GetSocialExtension(path, out providerPath);
            if (social != null)
                social.GetThumbsUpAsync(providerPath, completed);
            else
                completed(new AsyncResult<IList<FileSystemPerson>>(new NotSupportedException()));
        }

        #endregion

        #region ISearchExtension Members

        /// <summary>
        /// At the root, every signed-in account that can search is asked and the answers are
        /// joined; an account that fails is left out, unless all fail. Below the root, only that
        /// account is asked. Each hit's DirectoryId is given its connection id.
        /// </summary>
        public void SearchAsync(string path, string query, Action<AsyncResult<IList<FileSystemSearchItem>>> completed)
        {
            // For example, with accounts 1 and 3 signed in and searchable and account 2 failed,
            // path "" asks 1 and 3. Path "3\Photos" asks only 3, with the path within it.
            path = Path.NormalizePath(path);
            var searched = Connections
                .Where(c => c.State == GlobalDirectoryState.Authenticated && c.FileSystem is ISearchExtension)
                .Where(c => path == "" || c == GetConnection(Path.SplitPath(path).First()))
                .ToList();
            // When nothing is searchable, such as no signed-in searchable account or a path in an
            // account that is not signed in, the result is an empty list rather than an error.
            if (searched.Count == 0)
            {
                completed(new AsyncResult<IList<FileSystemSearchItem>>(new List<FileSystemSearchItem>()));
                return;
            }

            // Each callback decrements pending once, and the one that reaches zero reports. So,
            // provided each account calls back once, completed runs once however the answers
            // interleave.
            var pending = searched.Count;
            var items = new List<FileSystemSearchItem>();
            var errors = new List<Exception>();
            foreach (var connection in searched)
            {
                // Held per account so that each callback prefixes its own hits with the right id.
                var connectionId = connection.Id;
                ((ISearchExtension)connection.FileSystem).SearchAsync(Path.RemoveBaseDirectory(path), query, r =>
                {
                    bool all;
                    // The lock guards items, errors and pending against callbacks arriving on
                    // different threads; completed is called outside it.
                    lock (items)
                    {
                        if (r.Error != null)
                            errors.Add(r.Error);
                        else
                            items.AddRange(r.Result.Select(i => new FileSystemSearchItem { DirectoryId = Path.Combine(connectionId, i.DirectoryId), Item = i.Item }));
                        all = --pending == 0;
                    }
                    // For example, with three accounts asked and two failing, the remaining
                    // account's hits are returned. With all three failing, the first error
                    // recorded is reported.
                    if (all)
                        completed(errors.Count == searched.Count ? new AsyncResult<IList<FileSystemSearchItem>>(errors[0]) : new AsyncResult<IList<FileSystemSearchItem>>(items));
                });
            }
        }

        #endregion
    }
}
