/*
 * Code-behind for a user control that passes drag-over and drop events to the CADviewerViewModel
 * in its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.CADviewer.ViewModel;

namespace UnifiedGUI.CADviewer.View
{
    public partial class CADviewerView : UserControl
    {
        public CADviewerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a CADviewerViewModel, since the as-cast otherwise gives null and
        /// the call throws.
        /// </summary>
        private void DragOverHandler(object sender, DragEventArgs e)
        {
            (DataContext as CADviewerViewModel).DragOverEvent(e);
        }

        private void DropHandler(object sender, DragEventArgs e)
        {
            (DataContext as CADviewerViewModel).FileDropEvent(e);
        }
    }
}
