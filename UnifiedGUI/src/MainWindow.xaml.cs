using System.Windows;

namespace UnifiedGUI
{
    /// <summary>
    /// The main window: the ribbon, the side panel, the split-tab workspace and the status bar,
    /// each given its view model by the App.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
