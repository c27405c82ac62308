/*
 * Code-behind for the side panel control, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace UnifiedGUI.View
{
    public partial class SidePanelView : UserControl
    {
        public SidePanelView()
        {
            InitializeComponent();
        }
    }
}
