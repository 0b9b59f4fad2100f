/*
 * A WPF multi-binding converter that yields true only when every bound value is a boolean true;
 * conversion back throws.
 */
using System;
using System.Linq;

using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Scorpion.Lib.UI
{
    public class BooleanAndMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            // A null array gives false, but an empty array gives true, the Aggregate seed.
            if (values != null)
                result = values.Aggregate(true, delegate(bool r, object v){ return r && (v is bool && (bool)v); });
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
