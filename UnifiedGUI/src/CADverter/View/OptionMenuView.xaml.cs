using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for OptionMenuView.xaml
    /// </summary>
    public partial class OptionMenuView : Window
    {
        public OptionMenuView()
        {
            InitializeComponent();
        }
    }
}
