/*
 * Code-behind for the layout options window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.View
{
    public partial class LayoutOptionsView : Window
    {
        public LayoutOptionsView()
        {
            InitializeComponent();
        }
    }
}
