/*
 * Forwards the project tree's drag-over and drop, and the file grid's row double-click, to the
 * view model held as DataContext. Both drag handlers find the project under the pointer the same
 * way, so the target checked on drag-over is the one handed over on drop.
 */
using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.PDMExchange.ViewModel;

namespace UnifiedGUI.PDMExchange.View
{
    public partial class PDMExchangeView : UserControl
    {
        public PDMExchangeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The project under the pointer, or null over the tree's empty space.
        /// </summary>
        private static ProjectNodeViewModel NodeAt(DragEventArgs e)
        {
            // The hit element inside a tree item carries the project's view model as DataContext;
            // any other DataContext gives null.
            var element = e.OriginalSource as FrameworkElement;
            return element == null ? null : element.DataContext as ProjectNodeViewModel;
        }

        private void ProjectDragOver(object sender, DragEventArgs e)
        {
            e.Effects = (DataContext as PDMExchangeViewModel).CanDropInNode(e, NodeAt(e)) ? DragDropEffects.Copy : DragDropEffects.None;
            // Marking the event handled keeps the effect chosen here.
            e.Handled = true;
        }

        private void ProjectDrop(object sender, DragEventArgs e)
        {
            (DataContext as PDMExchangeViewModel).TreeDropEvent(e, NodeAt(e));
        }

        private void FileDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (DataContext as PDMExchangeViewModel).OpenCommand.Execute((sender as DataGridRow).Item);
        }
    }
}
