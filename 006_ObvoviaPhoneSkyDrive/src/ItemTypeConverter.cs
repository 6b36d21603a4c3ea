/*
 * A TypeConverter that reports string as an accepted source type and leaves every other decision
 * to the base class.
 */
namespace Obvovia.Phone.SkyDrive
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class ItemTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Every value, strings included, goes to the base implementation; no string parsing
            // happens here.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
