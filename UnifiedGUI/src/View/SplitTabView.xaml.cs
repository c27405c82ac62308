/*
 * Code-behind for the split tab control, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace UnifiedGUI.View
{
    public partial class SplitTabView : UserControl
    {
        public SplitTabView()
        {
            InitializeComponent();
        }
    }
}
