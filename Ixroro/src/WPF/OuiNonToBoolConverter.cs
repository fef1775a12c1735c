/*
 * Binding converter between "O"/"N" text and bool: only a value whose text is exactly "O" gives
 * true, so "o" and null give false. Going back, only a true bool gives "O" and anything else gives
 * "N".
 */
using System;
using System.Windows.Data;

namespace Ixroro.WPF
{
    public class OuiNonToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            if (value.ToString() == "O")
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "N";

            if (value is bool && (bool)value)
                return "O";

            return "N";
        }
    }
}
