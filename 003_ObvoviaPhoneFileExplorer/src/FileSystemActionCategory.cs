/*
 * Names a category for file system actions and ranks it by a numeric order, so the predefined
 * categories sort in a fixed sequence and custom ones fall in the middle.
 */
using System;

namespace Obvovia.Phone.FileExplorer
{
	/// <summary>
	/// Provides several predefined categories for use with file system actions.
	/// </summary>
	public class FileSystemActionCategory : IComparable
	{
		#region Constructor

		/// <summary>
		/// Custom categories get rank 3, which places them after Copy (2) and before Modify (4).
		/// </summary>
		public FileSystemActionCategory(string name)
			: this(name, 3)
		{
		}

		private FileSystemActionCategory(string name, int order)
		{
			Name = name;
			Order = order;
		}

		#endregion Constructor

		#region Static Data Members

		public static readonly FileSystemActionCategory Open = new FileSystemActionCategory("Open", 1);
		public static readonly FileSystemActionCategory Copy = new FileSystemActionCategory("Copy", 2);
		public static readonly FileSystemActionCategory Modify = new FileSystemActionCategory("Modify", 4);
		public static readonly FileSystemActionCategory Properties = new FileSystemActionCategory("Properties", 5);
		public static readonly FileSystemActionCategory Refresh = new FileSystemActionCategory("Refresh", 6);

		#endregion Static Data Members

		/// <summary>
		/// Gets the name of the category.
		/// </summary>
		public string Name { get; private set; }

		internal int Order { get; private set; }

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if (obj is FileSystemActionCategory)
			{
				// Open compared with a custom category compares 1 with 3 and gives a negative
				// result, so Open sorts first.
				return Order.CompareTo((obj as FileSystemActionCategory).Order);
			}
			// Any object that is not a category compares as smaller, so this category sorts after
			// it.
			return 1;
		}

		#endregion IComparable Members
	}
}
