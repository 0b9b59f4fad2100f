/*
 * Negates a boolean in both directions for bindings; any value that is not a true bool, including
 * null and non-booleans, becomes true.
 */
using System;

using System.Windows.Data;
using System.Globalization;

namespace Scorpion.Lib.UI
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
