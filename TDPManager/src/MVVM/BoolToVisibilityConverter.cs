/*
 * Turns a bool or nullable bool binding value into Visible or Hidden; any other value, including
 * null, becomes Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TDPManager.MVVM
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = false;
            if (value is bool)
            {
                visible = (bool)value;
            }
            else if (value is bool?)
            {
                bool? nullable = (bool?)value;
                // A nullable with no value counts as false.
                visible = nullable.HasValue ? nullable.Value : false;
            }
            // Hidden rather than Collapsed, so a false value keeps the element's layout space.
            return visible ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting back always yields null.
            return null;
        }
    }
}
