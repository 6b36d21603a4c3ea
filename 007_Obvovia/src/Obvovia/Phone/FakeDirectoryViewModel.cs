/*
 * An empty subclass of FileSystemItemViewModel that FakeFormViewModel fills through its Data
 * property.
 */
using System.Windows;

using Obvovia.Phone.Common;
using Obvovia.Phone.UI.Resources;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone
{
    public class FakeDirectoryViewModel : Obvovia.Phone.FileExplorer.FileSystemItemViewModel
    {
        public FakeDirectoryViewModel()
        {
        }
    }
}
