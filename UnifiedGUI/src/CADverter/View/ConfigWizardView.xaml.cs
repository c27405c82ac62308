/*
 * Shows the configuration wizard window and, once it closes, disposes its data context if that
 * context is disposable.
 */
using System;
using System.Windows;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for ConfigWizardView.xaml
    /// </summary>
    public partial class ConfigWizardView : Window
    {
        public ConfigWizardView()
        {
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Data contexts that are not disposable are left untouched.
            if (this.DataContext is IDisposable) ((IDisposable)this.DataContext).Dispose();
        }
    }
}
