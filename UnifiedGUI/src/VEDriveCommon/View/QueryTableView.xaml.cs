/*
 * Code-behind for the query results window; the constructor only loads the layout declared in the
 * matching XAML.
 */
using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.VEDriveCommon.Model;
using UnifiedGUI.VEDriveCommon.ViewModel;

namespace UnifiedGUI.VEDriveCommon.View
{
    public partial class QueryTableView: Window
    {
        public QueryTableView()
        {
            InitializeComponent();
        }
    }
}
