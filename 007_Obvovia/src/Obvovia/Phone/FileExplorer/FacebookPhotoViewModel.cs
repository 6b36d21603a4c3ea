/*
 * Extends the generic photo view model with one addition, a description label read from
 * GlobalResources.
 */
using System.Windows;

using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class FacebookPhotoViewModel : FileSystemPhotoViewModel
    {
        public string DescriptionLabel
        {
            get { return GlobalResources.DescriptionLabel; }
        }
    }
}
