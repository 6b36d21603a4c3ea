/*
 * List box item subclass that adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace Obvovia.Phone.FileExplorer
{
	public class ListViewItem : C1.Phone.C1ListBoxItem
	{
		public ListViewItem()
		{
		}
	}
}
