/*
 * Converts between bool and WPF Visibility for bindings: true gives Visible, while false or any
 * non-bool value, null included, gives Collapsed. The reverse maps Visible to true and Hidden,
 * Collapsed or any other value to false; parameter and culture are ignored.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace _VelbeVia.CustomContols
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility visibility)
            {
                return visibility == Visibility.Visible;
            }
            return false;
        }
    }
}
