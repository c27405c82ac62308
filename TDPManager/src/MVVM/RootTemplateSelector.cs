/*
 * Picks a data template for items: every item gets MultipleTemplate, and this selector never
 * returns SingleTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace TDPManager.MVVM
{
    public class RootTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MultipleTemplate { get; set; }
        public DataTemplate SingleTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return MultipleTemplate;
        }
    }
}
