using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace C1.Phone.PdfViewer
{
    /// <summary>
    /// Specifies the way the viewer arranges pages.
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// Displays pages using the default behaviour of the viewer.
        /// </summary>
        Normal,
        /// <summary>
        /// Displays a single page at a time.
        /// </summary>
        OnePage,
        /// <summary>
        /// Zooms so that the page width fits the viewport.
        /// </summary>
        FitWidth,
    }
}
