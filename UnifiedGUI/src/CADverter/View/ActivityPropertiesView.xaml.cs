using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for ActivityPropertiesView.xaml
    /// </summary>
    public partial class ActivityPropertiesView : Window
    {
        public ActivityPropertiesView()
        {
            InitializeComponent();
        }
    }
}
