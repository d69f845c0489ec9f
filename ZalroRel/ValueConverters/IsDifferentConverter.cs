/*
 * Turns a boolean difference flag into a color name: Red when true and Black when false.
 * ConvertBack always returns null, so the converter only works one way.
 */
using System;
using System.Windows.Data;

namespace ZalroRel.ValueConverters
{
    public class IsDifferentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value is bool
            bool isDifferent = (bool)value;
            if (!isDifferent)
            {
                return "Black";
            }
            return "Red";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
