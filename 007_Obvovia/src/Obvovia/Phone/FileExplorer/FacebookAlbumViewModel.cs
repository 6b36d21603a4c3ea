using System.Collections.Generic;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Represents the ViewModel for a Facebook album file exporer Item.
    /// </summary>
    public class FacebookAlbumViewModel : FileSystemItemViewModel
    {

        /// <summary>
        /// Gets the permissions list.
        /// </summary>
        /// <value>The permissions list.</value>
        public IEnumerable<FacebookPermission> PermissionsList
        {
            get
            {
                // A new list is built on each get. Its order is the order in which the choices are
                // enumerated.
                return new List<FacebookPermission>() {
                    FacebookPermission.Public,
                    FacebookPermission.Friends,
                    FacebookPermission.OnlyMe
                };
            }
        }

        /// <summary>
        /// Gets the label title.
        /// </summary>
        /// <value>The label title.</value>
        public string LabelTitle
        {
            get
            {
                return Obvovia.Phone.FileExplorer.Resources.GlobalResources.TitleLabel;
            }
        }

        /// <summary>
        /// Gets the label security.
        /// </summary>
        /// <value>The label security.</value>
        public string LabelSecurity
        {
            get
            {
                return Obvovia.Phone.FileExplorer.Resources.GlobalResources.SecurityLabel;
            }
        }
    }
}
