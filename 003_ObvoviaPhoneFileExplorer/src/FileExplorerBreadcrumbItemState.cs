/*
 * Names the three load states of a breadcrumb item: unloaded, loading and loaded.
 */
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Common;
using System.Windows.Controls;
using System.Windows;
using C1.Phone.Lists;

namespace Obvovia.Phone.FileExplorer
{
    public enum FileExplorerBreadcrumbItemState
    {
        Unloaded,
        Loading,
        Loaded,
    }    
}
