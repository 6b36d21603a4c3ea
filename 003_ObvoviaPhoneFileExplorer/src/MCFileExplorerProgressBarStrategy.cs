/*
 * Defines the two progress-bar modes a file explorer can select, as a plain enum with no behavior.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using C1.Phone;
using C1.Phone.SpecialLists;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileExplorer
{
    public enum MCFileExplorerProgressBarStrategy
    {
        Indeterminate,
        Network
    }
}
