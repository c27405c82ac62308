/*
 * Code-behind for the progress window, which only loads its XAML layout.
 */
using System.Windows;

namespace UnifiedGUI.View
{
    public partial class ProgressDialogView : Window
    {
        public ProgressDialogView()
        {
            InitializeComponent();
        }
    }
}
