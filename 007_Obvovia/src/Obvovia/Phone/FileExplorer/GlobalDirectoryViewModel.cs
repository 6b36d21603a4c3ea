using Obvovia.Phone.FileSystem;
using System.Windows.Controls;
using System.Windows;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Represents a ViewModel for the global directory.
    /// </summary>
    public class GlobalDirectoryViewModel : FileSystemItemViewModel
    {

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEnabled
        {
            get
            {
                // The "as" cast yields null when Data is not a GlobalDirectory, and the next line
                // would then throw, so this view model expects GlobalDirectory data only.
                var globalDir = this.Data as Obvovia.Phone.FileSystem.GlobalDirectory;

                // Disabled only while sign-in is in progress.
                return globalDir.State != GlobalDirectoryState.Authenticating;
            }
        }

        /// <summary>
        /// Gets the authenticated visibility.
        /// </summary>
        /// <value>The authenticated visibility.</value>
        public Visibility AuthenticatedVisibility
        {
            get
            {
                var globalDir = this.Data as Obvovia.Phone.FileSystem.GlobalDirectory;
                // Visible only in the Authenticated state; every other state, including
                // Authenticating, collapses it.
                return globalDir.State != GlobalDirectoryState.Authenticated ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the label name.
        /// </summary>
        /// <value>The label name.</value>
        public string LabelName
        {
            get
            {
                return Obvovia.Phone.FileExplorer.Resources.GlobalResources.NameLabel;
            }
        }

    }
}
