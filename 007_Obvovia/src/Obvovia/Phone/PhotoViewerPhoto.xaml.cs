/*
 * Code-behind for a user control whose layout lives entirely in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Obvovia.Phone
{
    public partial class PhotoViewerPhoto : UserControl
    {
        public PhotoViewerPhoto()
        {
            InitializeComponent();
        }
    }
}
