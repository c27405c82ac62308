using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UnifiedGUI.ViewExtensions
{
    /// <summary>
    /// Provides a conversion from a bool to a visibility.
    /// </summary>
    public class BoolVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Basic constructor - sets the visibility defaults.
        /// </summary>
        public BoolVisibilityConverter()
        {
            // These are the defaults. Collapsed takes no layout space, unlike Hidden, so a false
            // value removes the element from layout.
            True = Visibility.Visible;
            False = Visibility.Collapsed;
        }

        /// <summary>
        /// The visibility to use when the bool is True.
        /// </summary>
        public Visibility True { get; set; }
        /// <summary>
        /// The visibility to use when the bool is False.
        /// </summary>
        public Visibility False { get; set; }
        /// <summary>
        /// Should the return value be inverted?
        /// </summary>
        public bool Invert { get; set; }

        /// <summary>
        /// Converts the bool to a Visibility value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of binding target property.</param>
        /// <param name="parameter">The converter parameter to use. (Unused.)</param>
        /// <param name="culture">The culture to use in the converter. (Unused.)</param>
        /// <returns>Some Visibility.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true selects the True branch. Null, false and non-bool values such as
            // the string "True" all take the False branch. Invert swaps the branches, so with the
            // defaults and Invert set, true gives Collapsed.
            return (value is bool && (bool)value) ? (Invert ? False : True) : (Invert ? True : False);
        }

        /// <summary>
        /// Unsupported function.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Never returns.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, because writing back throws.
            throw new NotSupportedException();
        }
    }
}
