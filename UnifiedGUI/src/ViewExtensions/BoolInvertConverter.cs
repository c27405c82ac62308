/*
 * Turns a bound bool into its negation for one-way bindings, such as enabling a control while a
 * flag is false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace UnifiedGUI.ViewExtensions
{
    public class BoolInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;
            // Any non-bool input, including null, yields null, and converting back is not
            // supported.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
