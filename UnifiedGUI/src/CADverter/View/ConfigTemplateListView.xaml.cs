using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for ConfigTemplateListView.xaml
    /// </summary>
    public partial class ConfigTemplateListView : Window
    {
        public ConfigTemplateListView()
        {
            InitializeComponent();
        }
    }
}
