using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for SearchPathsView.xaml
    /// </summary>
    public partial class SearchPathsView : Window
    {
        /// <summary>
        /// Hosts no code-behind logic; search path editing goes through the data context.
        /// </summary>
        public SearchPathsView()
        {
            InitializeComponent();
        }
    }
}
