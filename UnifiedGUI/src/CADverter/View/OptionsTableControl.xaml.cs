using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for OptionsTableControl.xaml: a password option is edited in a
    /// PasswordBox, whose password cannot be bound.
    /// </summary>
    public partial class OptionsTableControl : UserControl
    {
        public OptionsTableControl()
        {
            InitializeComponent();
        }

        private void OnPasswordLoaded(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;
            box.Password = (box.DataContext as IConfigPageData).Value ?? "";
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;
            (box.DataContext as IConfigPageData).Value = box.Password;
        }
    }
}
