/*
 * Tests the global file system, which joins linked accounts under one root, and its action
 * manager, with accounts saved to connections.xml in isolated storage. Start builds a new file
 * system and loads the saved accounts, so calling it again shows what a later app start would see.
 * StartWithAccount adds one Memory account, and its connection string decides whether that account
 * signs in. Actions are found by display name and run on an inline dispatcher, while the app
 * service double records questions, errors and buy calls.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Obvovia.Phone;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI.Resources;
using Obvovia.Tests.FileExplorer;
using Obvovia.Tests.Providers;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Global
{
    /// <summary>
    /// The linked accounts, kept in the test host's isolated storage (the file is removed before
    /// and after each test), through the global file system and its action manager.
    /// </summary>
    [Collection("Connections")]
    public class GlobalFileSystemTests : IDisposable
    {
        /// <summary>
        /// Records the questions, errors and buy calls that the actions make.
        /// </summary>
        private readonly AppServiceDouble _app = new AppServiceDouble();
        private readonly FileSystemSelectionManager _selection = new FileSystemSelectionManager();

        static GlobalFileSystemTests()
        {
            // A saved provider is found again by its type name in the app's assembly, where the
            // real providers are; the test's provider is in this assembly.
            AppDomain.CurrentDomain.TypeResolve += (s, e) => e.Name == typeof(MemoryProvider).FullName ? typeof(MemoryProvider).Assembly : null;
        }

        public GlobalFileSystemTests()
        {
            // Calls Dispose first, so a connections.xml left by an earlier run is removed before
            // the test starts.
            Dispose();
            // Resets the shared static, since one test changes it to token2.
            MemoryProvider.NextConnection = "token";
        }

        public void Dispose()
        {
            // Removes the saved accounts so that no test sees another test's accounts.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                if (store.FileExists("connections.xml"))
                    store.DeleteFile("connections.xml");
        }

        /// <summary>
        /// A file system as the app starts it: its saved accounts loaded.
        /// </summary>
        private static GlobalFileSystem Start()
        {
            var fileSystem = new GlobalFileSystem(null);
            // A load that reports an error fails the test.
            fileSystem.Load(r => Assert.Null(r.Error));
            return fileSystem;
        }

        private static GlobalFileSystem StartWithAccount(string connection)
        {
            var fileSystem = Start();
            // The result is ignored, so an account loaded with "denied" is still added, in a
            // failed state.
            fileSystem.AddConnection("Memory", new MemoryProvider(), connection, r => { });
            return fileSystem;
        }

        private static string Names(IFileSystemAsync fileSystem, string path, bool directories)
        {
            IList<FileSystemItem> items = null;
            // The items are read from the callback, so this relies on the listing completing
            // before the call returns.
            if (directories) fileSystem.GetDirectories(path, r => items = r.Result);
            else fileSystem.GetFiles(path, r => items = r.Result);
            return string.Join(",", items.Select(i => i.Name));
        }

        private GlobalActionManager Actions(GlobalFileSystem fileSystem)
        {
            return new GlobalActionManager(_app, new FileSystemCurrency(fileSystem), fileSystem, null, _selection);
        }

        private static FileSystemActionContext Context(string baseDirectory, params FileSystemItem[] directories)
        {
            // A context with one group whose items are the given directories; with none it stands
            // for the folder itself.
            return new FileSystemActionContext { Groups = { new FileSystemActionContextGroup { BaseDirectory = baseDirectory, Directories = directories.ToList() } } };
        }

        private AsyncResponse Run(GlobalFileSystem fileSystem, string actionName, FileSystemActionContext context)
        {
            AsyncResponse response = null;
            // Actions are asked for with the root as the current directory.
            Actions(fileSystem).GetActions(context, "").Single(a => a.DisplayName == actionName)
                .ExecuteAction(new InlineDispatcher(), _app, r => response = r);
            return response;
        }

        [Fact]
        public void AnAddedAccountIsSavedAndListedAtTheNextStart()
        {
            StartWithAccount("token");

            // A second start reads back what the first one saved.
            var fileSystem = Start();

            var account = fileSystem.Connections.Single();
            // The first account gets Id 1, keeps the given name and connection string, and is
            // Authenticated.
            Assert.Equal(new object[] { "1", "Memory", "token", GlobalDirectoryState.Authenticated },
                new object[] { account.Id, account.Name, account.ConnectionString, account.State });
            // At the root each account appears as a folder with the account's name.
            Assert.Equal("Memory", Names(fileSystem, "", true));
            Assert.Equal("token", ((AccountFileSystem)account.FileSystem).Connection);
        }

        [Fact]
        public void AnAccountsFoldersAreReachedUnderItsId()
        {
            var fileSystem = StartWithAccount("token");
            var account = (AccountFileSystem)fileSystem.GetConnection("1").FileSystem;
            var changes = new List<string>();
            fileSystem.DirectoryChanged += (s, e) => changes.Add(e.FullPath);
            bool exists = false;
            IList<FileSystemSearchItem> found = null;

            // Paths under an account begin with its Id, as in 1\docs, and the account receives
            // them without that Id.
            fileSystem.ExistsDirectory(@"1\docs", r => exists = r.Result);
            fileSystem.Refresh(@"1\docs", true, true);
            // A refresh made on the account itself is raised again by the global file system with
            // the Id in front, so both refreshes give 1\docs.
            account.Refresh("docs", true, true);
            // A search from the root reaches the account's search, and the results come back with
            // directory ids that begin with the account Id.
            fileSystem.SearchAsync("", "a.txt", r => found = r.Result);

            Assert.True(exists);
            Assert.Equal("docs", Names(fileSystem, "1", true));
            Assert.Equal("a.txt", Names(fileSystem, @"1\docs", false));
            Assert.Equal(@"1\docs", fileSystem.GetDirectoryId(@"1\docs"));
            Assert.Equal(new[] { @"1\docs", @"1\docs" }, changes);
            Assert.Equal(@"1\docs", found.Single().DirectoryId);
            // The account shares the global transaction manager.
            Assert.Same(fileSystem.TransactionManager, account.TransactionManager);
        }

        [Fact]
        public void ARenamedAccountKeepsItsNameAndARemovedOneIsGoneAtTheNextStart()
        {
            var fileSystem = StartWithAccount("token");
            var account = (AccountFileSystem)fileSystem.GetConnection("1").FileSystem;

            // Renaming the account's folder changes its name and saves the new name, as a fresh
            // start shows.
            fileSystem.UpdateDirectory("1", new FileSystemDirectory { Id = "1", Name = "Work" }, r => Assert.Null(r.Error));
            Assert.Equal("Work", Names(Start(), "", true));

            // Removing the account asks one question, clears the account's connection and drops
            // the account both from memory and from the saved file.
            Assert.True(Run(fileSystem, ApplicationResources.RemoveAccountLabel, Context("", fileSystem.GetConnection("1"))).Success);

            Assert.Equal(new[] { string.Format(ApplicationResources.RemoveAccountQuestion, "Memory") }, _app.Questions);
            Assert.Null(account.Connection);
            Assert.Empty(fileSystem.Connections);
            Assert.Empty(Start().Connections);
        }

        [Fact]
        public void TheRootOffersTheAccountActionsAndAnAccountItsProviders()
        {
            var fileSystem = StartWithAccount("token");
            // A second account loaded with "denied" gets Id 2 and fails to sign in.
            fileSystem.AddConnection("Memory", new MemoryProvider(), "denied", r => { });
            Func<FileSystemActionContext, string> names = context => string.Join(",", Actions(fileSystem).GetActions(context, "").Select(a => a.DisplayName));

            // The root with nothing selected offers Add account and Refresh.
            Assert.Equal(string.Join(",", ApplicationResources.AddAccountLabel, GlobalResources.RefreshLabel), names(Context("")));
            // A signed-in account offers Open, Remove and Rename.
            Assert.Equal(string.Join(",", GlobalResources.OpenLabel, ApplicationResources.RemoveAccountLabel, GlobalResources.RenameLabel),
                names(Context("", fileSystem.GetConnection("1"))));
            // A refused account offers Authenticate where a signed-in one offers Open.
            Assert.Equal(string.Join(",", GlobalResources.AuthenticateLabel, ApplicationResources.RemoveAccountLabel, GlobalResources.RenameLabel),
                names(Context("", fileSystem.GetConnection("2"))));
            // With several accounts selected, only Remove accounts is offered.
            Assert.Equal(ApplicationResources.RemoveAccountsLabel, names(Context("", fileSystem.Connections.ToArray())));
            // Inside an account, with nothing selected, only Refresh is offered.
            Assert.Equal(GlobalResources.RefreshLabel, names(Context("1")));
        }

        [Fact]
        public void ARefusedAccountSignsInAgainAndKeepsTheNewConnection()
        {
            var fileSystem = StartWithAccount("denied");
            var account = fileSystem.GetConnection("1");
            Assert.Equal(GlobalDirectoryState.AuthenticationFailed, account.State);
            // The next sign-in hands back token2.
            MemoryProvider.NextConnection = "token2";

            // Authenticate signs in again, makes the account Authenticated and saves the new
            // connection string.
            Assert.True(Run(fileSystem, GlobalResources.AuthenticateLabel, Context("", account)).Success);

            Assert.Equal(GlobalDirectoryState.Authenticated, account.State);
            Assert.Equal("token2", Start().Connections.Single().ConnectionString);
        }

        [Fact]
        public void ATrialUserIsAskedToBuyAndTheAccountStays()
        {
            var fileSystem = StartWithAccount("token");
            _app.IsTrial = true;

            // The buy question comes instead of the remove question, and the saved account stays.
            Run(fileSystem, ApplicationResources.RemoveAccountLabel, Context("", fileSystem.GetConnection("1")));

            Assert.Equal(new[] { GlobalResources.BuyApplicationQuestion }, _app.Questions);
            Assert.Equal(1, _app.BuyAppCalls);
            Assert.Single(Start().Connections);
        }

        /// <summary>
        /// The photo viewer reads a photo's comments through the app's global file system; the
        /// list is bound, so its change comes on the view's thread.
        /// </summary>
        [Fact]
        public void APhotosCommentsAreAnnouncedOnTheViewsThread()
        {
            // A random suffix gives the album a name that no other run has used.
            string name = "Global " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The album is a folder of the local Picasa service and holds one PNG.
            string folder = System.IO.Path.Combine(LocalServices.Folder("picasa"), name);
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "beach.png"), Accounts.Png(4, 3));
            var provider = new PicasaProvider();
            string connection = Accounts.Connect(provider);
            // The shared main view model uses this app double, and its global file system is the
            // one the photo viewer reads.
            MainViewModel.Instance.App = _app;
            var fileSystem = (GlobalFileSystem)MainViewModel.Instance.GlobalManager.FileSystem;
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => fileSystem.AddConnection("Picasa", provider, connection, cb)).Error);
            // Albums are listed under the account Id 1, and the album path joins that Id and the
            // album Id with a backslash.
            string album = "1\\" + Accounts.List(fileSystem.GetDirectories, "1").Single(a => a.Name == name).Id;
            var beach = Accounts.List(fileSystem.GetFiles, album).Single();
            // One comment, "Nice", is added before the view reads the comments.
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => fileSystem.AddCommentAsync(album + "\\" + beach.Id, "Nice", cb)).Error);
            // The view's context is a UI dispatcher built on a Border that this thread creates.
            var view = new PhotoViewModel(album, beach) { Context = new UIDispatcher(new Border()) };

            Thread announcedOn = LocalServices.Wait<Thread>(cb =>
            {
                // The handler is attached before the first read of Comments. That read returns
                // null, and the comments arrive later with a Comments change.
                view.PropertyChanged += (s, e) => { if (e.PropertyName == "Comments") cb(Thread.CurrentThread); };
                Assert.Null(view.Comments);
            });

            // The change must arrive on the test's own thread, the one the Border was made on.
            Assert.Same(Thread.CurrentThread, announcedOn);
            Assert.Equal("Nice", view.Comments.Single().Message);
        }
    }
}
