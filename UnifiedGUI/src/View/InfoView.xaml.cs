/*
 * Code-behind for the Info window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.View
{
    public partial class InfoView : Window
    {
        public InfoView()
        {
            InitializeComponent();
        }
    }
}
