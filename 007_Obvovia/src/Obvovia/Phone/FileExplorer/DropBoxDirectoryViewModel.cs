/*
 * Adds no members and behaves exactly like FileSystemItemViewModel under its own type name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Obvovia.Phone.FileExplorer
{
    public class DropBoxDirectoryViewModel : FileSystemItemViewModel
    {
    }
}
