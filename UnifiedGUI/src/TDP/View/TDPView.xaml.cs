/*
 * Code-behind for a control that passes its drag-over and drop events unchanged to its
 * DataContext, so the view model decides what a drop does.
 */
using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.Framework;

namespace UnifiedGUI.TDP.View
{
    public partial class TDPView : UserControl
    {
        public TDPView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs a DataContext that implements IDropHandler.
        /// </summary>
        private void DragOverHandler(object sender, DragEventArgs e)
        {
            (DataContext as IDropHandler).DragOverEvent(sender, e);
        }

        private void DropHandler(object sender, DragEventArgs e)
        {
            (DataContext as IDropHandler).DropEvent(sender, e);
        }
    }
}
