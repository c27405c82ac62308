using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.FileBrowser.ViewModel;
using UnifiedGUI.ViewExtensions;

namespace UnifiedGUI.FileBrowser.View
{
    public partial class FileBrowserView : UserControl
    {
        private string _sortName;
        private ListSortDirection _sortDirection;

        public FileBrowserView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enter takes the typed path, as leaving the box does.
        /// </summary>
        private void PathKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                (sender as TextBox).GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// Folders open in the browser; files open with the shell.
        /// </summary>
        private void ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as FileBrowserViewModel;
            object item = (sender as ListViewItem).DataContext;
            if (item is FileModel)
            {
                if (viewModel.OpenCommand.CanExecute(item))
                    viewModel.OpenCommand.Execute(item);
            }
            else
                viewModel.DoubleClick(item);
        }

        /// <summary>
        /// Sorts by the clicked column; a second click on the same column reverses the order.
        /// </summary>
        private void HeaderClick(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            if (header == null || !(header.Tag is string))
                return;

            string name = (string)header.Tag;
            _sortDirection = (name == _sortName && _sortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            _sortName = name;
            ApplySort();
        }

        /// <summary>
        /// A new file list (another folder, filter or grouping) keeps the chosen sort.
        /// </summary>
        private void FilesUpdated(object sender, DataTransferEventArgs e)
        {
            if (_sortName != null)
                ApplySort();
        }

        private void ApplySort()
        {
            var viewModel = DataContext as FileBrowserViewModel;
            var view = CollectionViewSource.GetDefaultView(FileList.ItemsSource) as ListCollectionView;
            if (viewModel != null && view != null)
            {
                (viewModel.ListSorter as ListViewComparer).SetSort(_sortName, _sortDirection);
                view.CustomSort = viewModel.ListSorter;
            }
        }
    }
}
