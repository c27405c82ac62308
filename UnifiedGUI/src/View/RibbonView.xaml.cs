/*
 * Code-behind for the ribbon that passes drag-enter and drop events from its buttons to the
 * RibbonViewModel in DataContext. A plain ribbon button sends its Label as the target name. The
 * split button always sends "ExtApp", and drops on it go to AppDropEvent rather than
 * VerbDropEvent.
 */
using UnifiedGUI.ViewModel;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows;

namespace UnifiedGUI.View
{
    public partial class RibbonView : UserControl
    {
        public RibbonView()
        {
            InitializeComponent();
        }


        private void DragEnterHandler(object sender, DragEventArgs e)
        {
            // Any other kind of sender is ignored.
            if (sender is RibbonButton button)
                (DataContext as RibbonViewModel).DragEnterEvent(button.Label, e);
            else if (sender is RibbonSplitButton)
                (DataContext as RibbonViewModel).DragEnterEvent("ExtApp", e);
        }


        private void DropHandler(object sender, DragEventArgs e)
        {
            if (sender is RibbonButton button)
                (DataContext as RibbonViewModel).VerbDropEvent(button.Label, e);
            else if (sender is RibbonSplitButton)
                (DataContext as RibbonViewModel).AppDropEvent("ExtApp", e);
        }
    }
}
