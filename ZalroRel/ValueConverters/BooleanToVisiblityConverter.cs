/*
 * Maps true to Visible and false to Collapsed, and back again. Both Hidden and Collapsed convert
 * back to false, and a null or non-boolean value makes the cast throw.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ZalroRel.ValueConverters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Visibility)value == Visibility.Visible;
        }
    }
}
