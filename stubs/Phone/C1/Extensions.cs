// Stand-in for C1's helpers (C1.Phone.CustomConverter, the C1TransformToVisual extension) and
// the platform's GeneralTransform that the latter returns. No layout: every element sits at its
// parent's origin, so the transform between two elements moves no point.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace System.Windows.Media
{
    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
    }

    internal sealed class IdentityTransform : GeneralTransform
    {
        public override Point Transform(Point point)
        {
            return point;
        }
    }
}

namespace C1.Phone
{
    /// <summary>
    /// A value converter made from a function.
    /// </summary>
    public class CustomConverter : IValueConverter
    {
        private readonly Func<object, Type, object, CultureInfo, object> _convert;

        private CustomConverter(Func<object, Type, object, CultureInfo, object> convert)
        {
            _convert = convert;
        }

        public static CustomConverter Create(Func<object, Type, object, CultureInfo, object> convert)
        {
            return new CustomConverter(convert);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public static class C1Extensions
    {
        public static GeneralTransform C1TransformToVisual(this UIElement element, UIElement visual)
        {
            return new IdentityTransform();
        }
    }
}
