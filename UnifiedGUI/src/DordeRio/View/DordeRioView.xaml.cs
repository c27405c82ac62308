using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.DordeRio.ViewModel;

namespace UnifiedGUI.DordeRio.View
{
    /// <summary>
    /// The Publish panel. Drag and drop on a process is handed to the view model with the
    /// process's data context.
    /// </summary>
    public partial class DordeRioView : UserControl
    {
        public DordeRioView()
        {
            InitializeComponent();
        }

        private void FileDragHandler(object sender, DragEventArgs e)
        {
            (DataContext as DordeRioViewModel).FileDragEvent((sender as FrameworkElement).DataContext, e);
        }

        private void DragLeaveHandler(object sender, DragEventArgs e)
        {
            (DataContext as DordeRioViewModel).DragLeave((sender as FrameworkElement).DataContext);
        }

        private void FileDropHandler(object sender, DragEventArgs e)
        {
            (DataContext as DordeRioViewModel).FileDropEvent((sender as FrameworkElement).DataContext, e);
        }
    }
}
