/*
 * Code-behind for a settings window that only loads its XAML.
 */
using System.Windows;

namespace UnifiedGUI.CADviewer.View
{
    public partial class ViewerSettingsView : Window
    {
        public ViewerSettingsView()
        {
            InitializeComponent();
        }
    }
}
