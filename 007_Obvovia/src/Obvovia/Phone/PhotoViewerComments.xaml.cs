/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Obvovia.Phone
{
    public partial class PhotoViewerComments : UserControl
    {
        public PhotoViewerComments()
        {
            InitializeComponent();
        }
    }
}
