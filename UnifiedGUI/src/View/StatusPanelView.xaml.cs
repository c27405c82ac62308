/*
 * Code-behind for the status panel whose only logic keeps mouse-down on the notification popup
 * from reaching the containing window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace UnifiedGUI.View
{
    public partial class StatusPanelView : UserControl
    {
        public StatusPanelView()
        {
            InitializeComponent();
        }
        
        private void NotifyPopup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // stop click event passthrough to containing window.
            e.Handled = true;
        }
    }
}
