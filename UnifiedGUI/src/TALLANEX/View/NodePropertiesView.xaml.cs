/*
 * Code-behind for the node properties grid; it keeps the newly selected row scrolled into view.
 */
using System.Windows.Controls;

namespace UnifiedGUI.TALLANEX.View
{
    /// <summary>
    /// Interaction logic for NodePropertiesView.xaml
    /// </summary>
    public partial class NodePropertiesView
    {
        public NodePropertiesView()
        {
            InitializeComponent();
        }

        void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is scrolled to; a selection that only loses items does
            // nothing.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
                (sender as DataGrid).ScrollIntoView(e.AddedItems[0]);
        }
    }
}
