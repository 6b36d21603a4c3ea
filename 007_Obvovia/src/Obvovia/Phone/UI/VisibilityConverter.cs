using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obvovia.Phone.UI
{
    /// <summary>
    /// Shows an element while a flag is true (e.g. the ad while the app is a trial) and collapses
    /// it otherwise.
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
