using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for AuditTrailView.xaml
    /// </summary>
    public partial class AuditTrailView : Window
    {
        public AuditTrailView()
        {
            InitializeComponent();
        }
    }
}
