/*
 * WPF binding converter from a Color to a new SolidColorBrush and back; ConvertBack returns the
 * brush's colour, or the default Color with all channels zero for anything that is not a
 * SolidColorBrush.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Ixroro.WPF
{
    public class ColorToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Color result = new Color();
            if (value is SolidColorBrush)
            {
                result = ((SolidColorBrush)value).Color;
            }
            return result;
        }
    }
}
