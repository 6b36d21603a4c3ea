/*
 * Search results page bound to the shared SearchViewModel. Tapping a directory result navigates to
 * the main view at that directory. Tapping a file asks the action manager for the actions
 * available on that single file and runs the default one, if any.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using C1.Phone;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.UI.Views
{
    public partial class SearchPage
    {
        public SearchPage()
        {
            this.InitializeComponent();
            // The view model gets a dispatcher for this page before the page binds to it.
            SearchViewModel.Instance.Context = new UIDispatcher(this);
            this.DataContext = SearchViewModel.Instance;
        }

        private void OnItemTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            C1ListBoxItem listBoxItem = sender as C1ListBoxItem;
            SearchItemViewModel item = listBoxItem.Content as SearchItemViewModel;
            FileSystemItem fileSystemItem = item.Data.Item;
            if (fileSystemItem.IsDirectory) (Application.Current as IAppService).GoToMain(new UIDispatcher(this), item.Data.DirectoryId);
            else
            {
                var actionManager = MainViewModel.Instance.GlobalManager.ActionManager;
                // The action context has one group, holding only the tapped file under its
                // directory id.
                var actions = actionManager.GetActions(new FileSystemActionContext()
                {
                    Groups = new List<FileSystemActionContextGroup>(){new FileSystemActionContextGroup(){
                        BaseDirectory = item.Data.DirectoryId,
                        Files = new FileSystemItem[]{fileSystemItem}
                    }}
                }, item.Data.DirectoryId);
                var defaultAction = actions.FirstOrDefault(a => a.IsDefault);
                // When no action is marked default the tap does nothing, and the completion
                // callback ignores its result.
                if (defaultAction != null) defaultAction.ExecuteAction(new UIDispatcher(this), MainViewModel.Instance.GlobalManager.AppService, r => { });
            }
        }
    }
}
