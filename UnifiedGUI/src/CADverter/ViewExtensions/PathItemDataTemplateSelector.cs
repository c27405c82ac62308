/*
 * Chooses how a path string is shown: StandardTemplate when it names an existing directory,
 * InvalidTemplate otherwise, and null for non-string items or containers that are not
 * FrameworkElements.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace UnifiedGUI.CADverter.ViewExtensions
{
    public class PathItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StandardTemplate { get; set; }
        public DataTemplate InvalidTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container as FrameworkElement != null &&
                item != null && item is string)
            {
                // Only directories pass, so a path to an existing file still gets the invalid
                // template.
                if (Directory.Exists(item as string))
                    return StandardTemplate;
                else
                    return InvalidTemplate;
            }
            return null;
        }
    }
}
