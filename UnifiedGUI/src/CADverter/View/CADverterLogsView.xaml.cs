using System.Windows.Controls;


namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for CADverterLogsView.xaml
    /// </summary>
    public partial class CADverterLogsView : UserControl
    {
        /// <summary>
        /// Code-behind only; the log panel has no logic of its own here.
        /// </summary>
        public CADverterLogsView()
        {
            InitializeComponent();
        }
    }
}
