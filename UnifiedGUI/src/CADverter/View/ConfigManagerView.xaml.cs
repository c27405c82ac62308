using System.Windows.Controls;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for ConfigManagerView.xaml
    /// </summary>
    public partial class ConfigManagerView : UserControl
    {
        /// <summary>
        /// Hosts no code-behind logic, so any behaviour for this view comes from its data context
        /// and bindings.
        /// </summary>
        public ConfigManagerView()
        {
            InitializeComponent();
        }
    }
}
