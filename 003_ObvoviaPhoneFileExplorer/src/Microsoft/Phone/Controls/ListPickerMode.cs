/*
 * Declares the three display modes of a list picker.
 */
namespace Microsoft.Phone.Controls
{
    public enum ListPickerMode
    {
        Normal,
        Expanded,
        Full
    }
}
