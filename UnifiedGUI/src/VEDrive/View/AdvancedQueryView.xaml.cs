/*
 * Code-behind for the advanced query window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.VEDrive.View
{
    public partial class AdvancedQueryView : Window
    {
        public AdvancedQueryView()
        {
            InitializeComponent();
        }
    }
}
