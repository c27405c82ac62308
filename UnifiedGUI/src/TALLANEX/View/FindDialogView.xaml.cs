/*
 * Code-behind for the find dialog window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.TALLANEX.View
{
    public partial class FindDialogView : Window
    {
        public FindDialogView()
        {
            InitializeComponent();
        }
    }
}
