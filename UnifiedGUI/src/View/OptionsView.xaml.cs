/*
 * Code-behind for the options window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.View
{
    public partial class OptionsView : Window
    {
        public OptionsView()
        {
            InitializeComponent();
        }
    }
}
