using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for ConfigXMLSelectionView.xaml
    /// </summary>
    public partial class ConfigXMLSelectionView : Window
    {
        public ConfigXMLSelectionView()
        {
            InitializeComponent();
        }
    }
}
