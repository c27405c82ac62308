/*
 * Code-behind for the layout name window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.View
{
    public partial class LayoutNameView : Window
    {
        public LayoutNameView()
        {
            InitializeComponent();
        }
    }
}
