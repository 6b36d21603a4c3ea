// Stand-in for the phone's theme resources (the Phone* keys that every page can name with
// {StaticResource}): the dark theme's colours and brushes, font families and sizes, margins and
// the text styles for TextBlock, as plain values. Each lookup makes fresh objects, so no element
// shares a brush or style with another thread's.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>
    /// Supplies the phone theme's resources by key for {StaticResource}, fixed to the dark theme
    /// and one accent colour, whereas on the phone they follow the user's theme and accent
    /// settings. A key missing from this table is not found. Each lookup runs the key's factory, so
    /// every {StaticResource} gets a new brush, style or font family rather than one shared
    /// instance.
    /// </summary>
    internal static class PhoneTheme
    {
        #region Values
        private static readonly Dictionary<string, Func<object>> _values = new Dictionary<string, Func<object>>
        {
            { "PhoneForegroundColor", () => Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF) },
            { "PhoneBackgroundColor", () => Color.FromArgb(0xFF, 0x00, 0x00, 0x00) },
            { "PhoneAccentColor", () => Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2) },
            { "PhoneSubtleColor", () => Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF) },
            { "PhoneChromeColor", () => Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F) },
            { "PhoneForegroundBrush", () => Brush("PhoneForegroundColor") },
            { "PhoneBackgroundBrush", () => Brush("PhoneBackgroundColor") },
            { "PhoneAccentBrush", () => Brush("PhoneAccentColor") },
            { "PhoneSubtleBrush", () => Brush("PhoneSubtleColor") },
            { "PhoneChromeBrush", () => Brush("PhoneChromeColor") },
            { "PhoneFontFamilyNormal", () => new FontFamily("Segoe WP") },
            { "PhoneFontFamilyLight", () => new FontFamily("Segoe WP Light") },
            { "PhoneFontFamilySemiLight", () => new FontFamily("Segoe WP SemiLight") },
            { "PhoneFontFamilySemiBold", () => new FontFamily("Segoe WP Semibold") },
            { "PhoneFontSizeSmall", () => 18.667 },
            { "PhoneFontSizeNormal", () => 20.0 },
            { "PhoneFontSizeMedium", () => 22.667 },
            { "PhoneFontSizeMediumLarge", () => 25.333 },
            { "PhoneFontSizeLarge", () => 32.0 },
            { "PhoneFontSizeExtraLarge", () => 42.667 },
            { "PhoneFontSizeExtraExtraLarge", () => 72.0 },
            { "PhoneHorizontalMargin", () => new Thickness(12, 0, 12, 0) },
            { "PhoneMargin", () => new Thickness(12) },
            { "PhoneTextNormalStyle", () => TextStyle("PhoneFontFamilyNormal", "PhoneFontSizeNormal", "PhoneForegroundBrush") },
            { "PhoneTextSmallStyle", () => TextStyle("PhoneFontFamilyNormal", "PhoneFontSizeSmall", "PhoneSubtleBrush") },
            { "PhoneTextSubtleStyle", () => TextStyle("PhoneFontFamilyNormal", "PhoneFontSizeNormal", "PhoneSubtleBrush") },
            { "PhoneTextAccentStyle", () => TextStyle("PhoneFontFamilySemiBold", "PhoneFontSizeNormal", "PhoneAccentBrush") },
            { "PhoneTextLargeStyle", () => TextStyle("PhoneFontFamilySemiLight", "PhoneFontSizeLarge", "PhoneForegroundBrush") },
            { "PhoneTextExtraLargeStyle", () => TextStyle("PhoneFontFamilySemiLight", "PhoneFontSizeExtraLarge", "PhoneForegroundBrush") },
            { "PhoneTextTitle1Style", () => TextStyle("PhoneFontFamilySemiLight", "PhoneFontSizeExtraExtraLarge", "PhoneForegroundBrush") },
            { "PhoneTextTitle2Style", () => TextStyle("PhoneFontFamilySemiLight", "PhoneFontSizeLarge", "PhoneForegroundBrush") },
            { "PhoneTextTitle3Style", () => TextStyle("PhoneFontFamilySemiLight", "PhoneFontSizeMedium", "PhoneForegroundBrush") },
        };
        #endregion

        /// <summary>
        /// A new copy of the theme's value of that key; false when the theme has none.
        /// </summary>
        internal static bool TryGetValue(object key, out object value)
        {
            Func<object> make;
            var name = key as string;
            value = name != null && _values.TryGetValue(name, out make) ? make() : null;
            return value != null;
        }

        private static object Get(string key)
        {
            object value;
            TryGetValue(key, out value);
            return value;
        }

        private static Brush Brush(string colorKey)
        {
            return new SolidColorBrush((Color)Get(colorKey));
        }

        /// <summary>
        /// A TextBlock style with the theme's font, size and brush and the horizontal margin.
        /// </summary>
        private static Style TextStyle(string fontFamilyKey, string fontSizeKey, string brushKey)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, Get(fontFamilyKey)));
            style.Setters.Add(new Setter(TextBlock.FontSizeProperty, Get(fontSizeKey)));
            style.Setters.Add(new Setter(TextBlock.ForegroundProperty, Get(brushKey)));
            style.Setters.Add(new Setter(FrameworkElement.MarginProperty, Get("PhoneHorizontalMargin")));
            return style;
        }
    }
}
