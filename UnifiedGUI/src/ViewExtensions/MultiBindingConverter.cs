/*
 * Packs the values of a multi-binding into a new object array, so the target receives them all as
 * one value; converting back is not supported.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace UnifiedGUI.ViewExtensions
{
    class MultiBindingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return values.ToArray();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
