using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.CADverter.ViewModel;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for CADverterTileView.xaml: the drag and drop on a translator group goes
    /// to the view model with the group it was dropped on.
    /// </summary>
    public partial class CADverterTileView : UserControl
    {
        public CADverterTileView()
        {
            InitializeComponent();
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            (DataContext as CADverterTileViewModel).FileDragEvent((sender as FrameworkElement).DataContext, e);
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            (DataContext as CADverterTileViewModel).DragLeave((sender as FrameworkElement).DataContext);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            (DataContext as CADverterTileViewModel).FileDropEvent((sender as FrameworkElement).DataContext, e);
        }
    }
}
