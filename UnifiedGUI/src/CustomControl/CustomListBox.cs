/*
 * Makes a ListBox wrap each item in a CustomListBoxItem, except items that already are one, which
 * serve as their own container.
 */
using System.Windows;
using System.Windows.Controls;

namespace UnifiedGUI.CustomControl
{
    public class CustomListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CustomListBoxItem;
        }
    }
}
