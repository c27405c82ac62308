/*
 * Makes a DataGrid build CustomDataGridRow containers and splits a left click at grid level: a
 * press only sets _isClickDeferred and logs, skipping the base press handling, and a release with
 * the flag set clears it and goes on to the base release handling.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace UnifiedGUI.CustomControl
{
    public class CustomDataGrid : DataGrid
    {
        private bool _isClickDeferred = false;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomDataGridRow();
        }

        /// <summary>
        /// An item that already is a CustomDataGridRow serves as its own row.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CustomDataGridRow;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _isClickDeferred = true;
            Console.WriteLine("DataGrid: Defer Click...");
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_isClickDeferred)
            {
                Console.WriteLine("DataGrid: Play Click.");
                _isClickDeferred = false;
                base.OnMouseLeftButtonUp(e);
            }
            base.OnMouseLeftButtonUp(e);
        }
    }
}
