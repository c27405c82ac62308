/*
 * Code-behind for the attribute array list; it keeps the newly selected entry scrolled into view.
 */
using System.Windows.Controls;

namespace UnifiedGUI.TALLANEX.View
{
    /// <summary>
    /// Interaction logic for AttributeArrayView.xaml
    /// </summary>
    public partial class AttributeArrayView
    {
        public AttributeArrayView()
        {
            InitializeComponent();
        }

        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scrolls only to the first added item, and only when the selection gained one.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
                (sender as ListBox).ScrollIntoView(e.AddedItems[0]);
        }
    }
}
