using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for CatiaFileView.xaml
    /// </summary>
    public partial class CatiaFileView : Window
    {
        public CatiaFileView()
        {
            InitializeComponent();
        }
    }
}
