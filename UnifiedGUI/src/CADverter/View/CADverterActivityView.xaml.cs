using System.Windows.Controls;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for CADverterActivityView.xaml
    /// </summary>
    public partial class CADverterActivityView : UserControl
    {
        public CADverterActivityView()
        {
            InitializeComponent();
        }
    }
}
