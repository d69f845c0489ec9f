/*
 * Shows an element only when the bound value's runtime type name, without its namespace, equals
 * the converter parameter. A null value throws, and a parameter that is not a string never
 * matches.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ZalroRel.ValueConverters
{
    public class TypeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool visible = false;
            if (value.GetType().Name.Equals(parameter))
            {
                visible = true;
            }
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
