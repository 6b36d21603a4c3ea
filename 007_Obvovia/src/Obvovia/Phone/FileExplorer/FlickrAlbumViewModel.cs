using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Represents the ViewModel for a Flickr album (photoset) file explorer Item.
    /// </summary>
    public class FlickrAlbumViewModel : FileSystemItemViewModel
    {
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
    }
}
