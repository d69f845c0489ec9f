/*
 * Collapsed is used rather than Hidden, so an element bound to null gives up its layout space.
 * ConvertBack returns null, so the converter is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ZalroRel.ValueConverters
{
    /// <summary>
    /// Converts a null to Collapsed and a non-null object to Visible.
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
