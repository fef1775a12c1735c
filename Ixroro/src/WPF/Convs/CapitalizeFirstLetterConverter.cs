/*
 * Binding converter that passes values to the target unchanged and, on the way back, upper-cases
 * the first character of a non-empty string: "paris" becomes "Paris". Other values return as they
 * are.
 */
using System;
using System.Windows.Data;

namespace Ixroro.WPF.Convs
{
    public class CapitalizeFirstLetterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
    System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value,
    Type targetType, object parameter,
    System.Globalization.CultureInfo culture)
        {
            if (value is string && ((string)value).Length > 0)
            {
                string val = (string)value;
                return char.ToUpper(val[0]) + val.Substring(1);
            }
            return value;
        }
    }
}
