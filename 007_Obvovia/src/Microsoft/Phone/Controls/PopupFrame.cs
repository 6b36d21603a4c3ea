/*
 * A content control that takes its default template from the style keyed by its own type.
 */
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class PopupFrame : ContentControl
    {
        public PopupFrame()
        {
            this.DefaultStyleKey = typeof(PopupFrame);
        }
    }
}
