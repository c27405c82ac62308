/*
 * Turns a bound value into a bool for the view: true only when the value is an IActivityModel
 * whose Status is ActivityStatus.Batched, and false otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using UnifiedGUI.CADverter.Model;

namespace UnifiedGUI.CADverter.ViewExtensions
{
    /// <summary>
    /// Value converter used to determine if a batch activity is managed or not
    /// </summary>
    internal class BatchGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean result;

            // Null or any object of another type takes the false branch rather than throwing.
            if (value is IActivityModel)
            {
                IActivityModel model = value as IActivityModel;
                result = (model.Status == ActivityStatus.Batched);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
