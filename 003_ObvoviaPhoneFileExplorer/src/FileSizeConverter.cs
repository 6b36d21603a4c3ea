/*
 * Formats a byte count for display in bindings, scaling by powers of 1024. When the target is not
 * a string, the value is passed through untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Globalization;

namespace Obvovia.Phone.FileExplorer
{
	public class FileSizeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            if (targetType == typeof(string))
            {
                // A null value counts as zero bytes; any other value must be a boxed long or the
                // cast throws.
                long size = value == null ? 0 : (long)value;
                if (size < 1024)
                {
                    return String.Format("{0} bytes", size);
                }
                if (size < Math.Pow(1024, 2))
                {
                    // For example, 1536 becomes 1536 / 1024.0 = 1.50 KB, while 5,000,000 falls to
                    // the next branch and shows as 4.77 MB.
                    return String.Format("{0:N2} KB", size / 1024.0);
                }
                if (size < Math.Pow(1024, 3))
                {
                    return String.Format("{0:N2} MB", size / Math.Pow(1024, 2));
                }
                return String.Format("{0:N2} GB", size / Math.Pow(1024, 3));
            }
            else if (value != null)
            {
                return value;
            }
            else
            {
                return 0;
            }
        }

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}
