/*
 * Code-behind for the About window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.View
{
    public partial class AboutView : Window
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
