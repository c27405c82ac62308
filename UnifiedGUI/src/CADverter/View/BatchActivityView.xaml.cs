/*
 * When the view has loaded, passes the CollectionViewSource declared as the "grouped_activities"
 * resource to the BatchActivityViewModel held in its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using UnifiedGUI.CADverter.ViewModel;

namespace UnifiedGUI.CADverter.View
{
    /// <summary>
    /// Interaction logic for BatchActivityView.xaml
    /// </summary>
    public partial class BatchActivityView : UserControl
    {
        public BatchActivityView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must already be a BatchActivityViewModel, or the null cast makes this call
        /// throw.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as BatchActivityViewModel).SetViewSource(this.FindResource("grouped_activities") as CollectionViewSource);
        }
    }
}
