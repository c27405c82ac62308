/*
 * Code-behind for a ribbon tab that only loads its XAML content.
 */
using System.Windows.Controls.Ribbon;

namespace UnifiedGUI.CADviewer.View
{
    public partial class CADviewerRibbonTabView : RibbonTab
    {
        public CADviewerRibbonTabView()
        {
            InitializeComponent();
        }
    }
}
