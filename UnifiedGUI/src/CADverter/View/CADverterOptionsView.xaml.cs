using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for CADverterOptionsView.xaml
    /// </summary>
    public partial class CADverterOptionsView : Window
    {
        public CADverterOptionsView()
        {
            InitializeComponent();
        }
    }
}
