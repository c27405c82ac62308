using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UnifiedGUI.CADverter.ViewModel;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for MaskLayersView.xaml
    /// </summary>
    public partial class MaskLayersView : Window
    {
        /// <summary>
        /// Cleared only while the mouse-up handler wipes the selection, so the view model is not
        /// told about cells removed by that wipe.
        /// </summary>
        private bool _allowChanges = true;

        public MaskLayersView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whenever the selected cell changes, call the model view notice 
        /// based off the cell index.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Removed cells are reported before added ones, and each cell is passed as its row
            // item and column display index.
            if (_allowChanges && this.DataContext is MaskLayersViewModel)
            {
                // clears all selected cells that are removed (not multi-cell selected)
                foreach (DataGridCellInfo cell in e.RemovedCells)
                {
                    ((MaskLayersViewModel)this.DataContext).SelectedCellChanged(cell.Item, cell.Column.DisplayIndex);
                }

                foreach (DataGridCellInfo cell in e.AddedCells)
                {
                    ((MaskLayersViewModel)this.DataContext).SelectedCellChanged(cell.Item, cell.Column.DisplayIndex);
                }
            }
        }

        /// <summary>
        /// When the mouse goes up, hard clear all of the selected cells 
        /// without notifying the view model.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each mouse-up ends the grid selection, so a drag over cells reaches the view model
            // once and the cells can be selected again.
            _allowChanges = false;
            LayerGrid.SelectedCells.Clear();
            _allowChanges = true;
        }
    }
}
