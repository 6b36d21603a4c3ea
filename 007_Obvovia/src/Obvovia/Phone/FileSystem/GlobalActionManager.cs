using System;
using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Supplies the actions of the global file system. At the root they manage the linked accounts;
    /// inside an account they are the actions of the account's provider, which work on global
    /// paths through the global file system and visuals manager.
    /// </summary>
    public class GlobalActionManager : FileSystemActionManager
    {
        public GlobalActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem,
            IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        {
        }

        private GlobalFileSystem GlobalFileSystem
        {
            get { return FileSystem as GlobalFileSystem; }
        }

        /// <summary>
        /// The account is taken from the selection's first directory, or from the target directory
        /// when nothing is selected.
        /// </summary>
        public override IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
        {
            var baseDirectory = context.Groups.Select(g => g.BaseDirectory).FirstOrDefault() ?? targetDirectoryId;
            string connectionId, providerDir;
            var connection = GlobalFileSystem.GetConnection(baseDirectory, out connectionId, out providerDir);
            if (connection != null)
            {
                return connection.Provider.GetActionManager(FileSystem, AppService, Currency, VisualsManager, SelectionManager)
                    .GetActions(context, targetDirectoryId);
            }

            var actions = new List<FileSystemAction>();

            AddAddAccountAction(context, actions);

            // A signed-in account opens; one whose sign-in failed signs in again instead.
            if (context.IsSingleDirectory && IsAuthenticationFailed(context.SingleDirectory))
                AddAuthenticateAction(context, actions);
            else
                AddOpenDirectoryAction(context, actions);

            AddDeleteDirectories(context, actions, ApplicationResources.RemoveAccountLabel, ApplicationResources.RemoveAccountsLabel,
                ApplicationResources.RemoveAccountQuestion, ApplicationResources.RemoveAccountsQuestion);

            AddDirectoryProperties<GlobalDirectoryViewModel>(context, actions, item => new GlobalDirectoryViewModel { Data = item }, GlobalResources.RenameLabel);

            AddRefreshAction(context, actions);

            return actions;
        }

        private static bool IsAuthenticationFailed(FileSystemItem item)
        {
            var connection = item as GlobalDirectory;
            return connection != null && connection.State == GlobalDirectoryState.AuthenticationFailed;
        }

        /// <summary>
        /// Adds the add account action, which opens the connections page.
        /// </summary>
        private void AddAddAccountAction(FileSystemActionContext context, List<FileSystemAction> actions)
        {
            if (context.IsEmptyGroup)
            {
                actions.Add(new FileSystemAction(ApplicationResources.AddAccountLabel, context,
                    (s, e, completed) =>
                    {
                        AppService.GoToConnections(e.Dispatcher);
                        completed(new AsyncResponse(true));
                    })
                {
                    Category = FileSystemActionCategory.Modify,
                    ApplicationBarIcon = new Uri("/icons/appbar.add.rest.png", UriKind.Relative)
                });
            }
        }

        /// <summary>
        /// Adds the authenticate action for an account whose sign-in failed: the provider is
        /// loaded, the user signs in again and the account is loaded with the new connection.
        /// </summary>
        private void AddAuthenticateAction(FileSystemActionContext context, List<FileSystemAction> actions)
        {
            var connection = (GlobalDirectory)context.SingleDirectory;
            actions.Add(new FileSystemAction(GlobalResources.AuthenticateLabel, context,
                (s, e, completed) =>
                {
                    var provider = connection.Provider;
                    provider.Load(r =>
                    {
                        if (r.Error != null)
                        {
                            AppService.ShowErrorAsync(e.Dispatcher, ApplicationResources.AddConnectionError, null, null);
                            completed(new AsyncResponse(r.Error));
                            return;
                        }
                        provider.Connect(e.Dispatcher, r2 =>
                        {
                            if (r2.Success && r2.Error == null)
                                GlobalFileSystem.Reconnect(connection, r2.Result, r3 => completed(r3.Error == null ? new AsyncResponse(true) : new AsyncResponse(r3.Error)));
                            else if (r2.Success)
                            {
                                AppService.ShowErrorAsync(e.Dispatcher, ApplicationResources.AddConnectionError, null, null);
                                completed(new AsyncResponse(r2.Error));
                            }
                            else
                                completed(new AsyncResponse(false));
                        });
                    });
                })
            {
                Category = FileSystemActionCategory.Open,
                IsDefault = true
            });
        }
    }
}
