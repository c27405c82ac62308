using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for ConfigFileListView.xaml
    /// </summary>
    public partial class ConfigFileListView : Window
    {
        public ConfigFileListView()
        {
            InitializeComponent();
        }
    }
}
