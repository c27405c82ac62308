/*
 * Code-behind for the events control, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace UnifiedGUI.View
{
    public partial class EventsView : UserControl
    {
        public EventsView()
        {
            InitializeComponent();
        }
    }
}
