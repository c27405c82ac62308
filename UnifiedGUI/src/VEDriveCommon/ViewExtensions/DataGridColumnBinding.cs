/*
 * Adds an attached BindableColumns property so a DataGrid's columns can be supplied from an
 * ObservableCollection, for instance through a binding. Whenever the property gets a new value,
 * the grid's columns are cleared and refilled from that collection. A null value leaves the grid
 * with no columns, and on any element other than a DataGrid the change is ignored. The handler
 * does not subscribe to the collection, so only assigning a new collection refreshes the columns.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace UnifiedGUI.VEDriveCommon.ViewExtensions
{
  public static class DataGridColumnBinding
  {

    public static readonly DependencyProperty BindableColumnsProperty =
      DependencyProperty.RegisterAttached("BindableColumns",
        typeof(ObservableCollection<DataGridColumn>), typeof(DataGridColumnBinding),
        new UIPropertyMetadata(null, BindableColumnsPropertyChanged));

    public static void SetBindableColumns(DependencyObject obj,
      ObservableCollection<DataGridColumn> value)
    {
      obj.SetValue(BindableColumnsProperty, value);
    }

    public static ObservableCollection<DataGridColumn> GetBindableColumns(
      DependencyObject obj)
    {
      return (ObservableCollection<DataGridColumn>)obj.GetValue(
        BindableColumnsProperty);
    }

    private static void BindableColumnsPropertyChanged(
      DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
      var oControl = source as DataGrid;
      var oNewColumns = e.NewValue as ObservableCollection<DataGridColumn>;

      if (oControl != null)
      {
        oControl.Columns.Clear();

        if (oNewColumns != null)
        {
          
            foreach (var oElement in oNewColumns) oControl.Columns.Add(oElement);
        }
      }
    }
  }
}
