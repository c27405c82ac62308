/*
 * Code-behind for the export window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.TALLANEX.View
{
    public partial class ExportView : Window
    {
        public ExportView()
        {
            InitializeComponent();
        }
    }
}
