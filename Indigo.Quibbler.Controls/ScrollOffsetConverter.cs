/*
 * Passes values through unchanged in both directions, so a binding that uses it behaves as if no
 * converter were set.
 */
using System;
using System.Windows.Data;

namespace Indigo.Quibbler.Controls
{
    public class ScrollOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
