using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace UnifiedGUI.CustomControl
{
    public class CustomDataGridRow : DataGridRow
    {
        private bool _isClickDeferred = false;

        /// <summary>
        /// Without this, pressing on one row of a multi-selection would reduce the selection to
        /// that row before a drag could start.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Defer the click to the mouse up-event, if the item is already selected and Ctrl or shift is not pressed.
            if (this.IsSelected && Keyboard.Modifiers == ModifierKeys.None)
            {
                Console.WriteLine("DataGridRow: Defer Click...");
                _isClickDeferred = true;
                return;
            }
            else
            {
                _isClickDeferred = false;
                base.OnMouseLeftButtonDown(e);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Play the deferred click.
            if (_isClickDeferred && this.IsSelected && Keyboard.Modifiers == ModifierKeys.None)
            {
                Console.WriteLine("DataGridRow: Do Click.");
                _isClickDeferred = false;
                base.OnMouseLeftButtonDown(e);
            }
            base.OnMouseLeftButtonUp(e);
        }
    }
}
