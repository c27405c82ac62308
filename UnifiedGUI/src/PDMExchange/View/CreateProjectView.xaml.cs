/*
 * Window code-behind that only builds its XAML-defined content on construction.
 */
using System.Windows;

namespace UnifiedGUI.PDMExchange.View
{
    public partial class CreateProjectView : Window
    {
        public CreateProjectView()
        {
            InitializeComponent();
        }
    }
}
