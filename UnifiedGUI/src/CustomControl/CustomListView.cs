/*
 * Makes a ListView wrap each item in a CustomListViewItem, except items that already are one,
 * which serve as their own container.
 */
using System.Windows;
using System.Windows.Controls;

namespace UnifiedGUI.CustomControl
{
    public class CustomListView : ListView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CustomListViewItem;
        }
    }
}
