using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for ConfirmTranslationView.xaml
    /// </summary>
    public partial class ConfirmTranslationView : Window
    {
        public ConfirmTranslationView()
        {
            InitializeComponent();
        }
    }
}
