/*
 * Describes one selected item for the selection basket: the directory it came from, its view model
 * and the small template that renders it.
 */
using System.Windows;
using System.Windows.Controls;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone
{
    public class BasketItem
    {
        public string DirectoryId { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public FileSystemItemViewModel ItemViewModel { get; set; }
    }
}
