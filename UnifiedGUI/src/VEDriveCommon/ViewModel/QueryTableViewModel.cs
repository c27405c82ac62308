/*
 * Turns a QueryTableModel into the columns and rows a data grid can display. The constructor
 * builds one text column per model column, each bound by index into a row's Values list, and wraps
 * each model row in a QueryRow. Title and Description format the model's ID and Container as
 * display text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnifiedGUI.VEDriveCommon.Model;
using UnifiedGUI.VEDriveCommon.View;

namespace UnifiedGUI.VEDriveCommon.ViewModel
{
    class QueryTableViewModel
    {
        private readonly QueryTableModel _model;

        public QueryTableViewModel(QueryTableModel model)
        {
            _model = model;
            QueryTableColumns = new ObservableCollection<DataGridColumn>();
            for (int i = 0; i < model.Columns.Count; ++i)
            {
                // Column i binds to the path Values[i], so the third header shows each row's
                // Values[2].
                QueryTableColumns.Add(new DataGridTextColumn() {
                    Header = model.Columns[i],
                    Binding= new System.Windows.Data.Binding(string.Format("Values[{0}]", i)),
                });
            }
            QueryTableRows = new List<QueryRow>();
            // Each row is wrapped because grid bindings resolve against an item's properties, and
            // QueryRow exposes the array as Values.
            foreach(String[] row in model.Rows)
            {
                QueryTableRows.Add(new QueryRow(row));
            }
        }

        public String Title
        {
            get
            {
                // For example, an ID of 7 gives "Results for Query 7".
                return "Results for Query " + _model.ID.ToString();
            }
        }
        public String Description
        {
            get
            {
                return String.Format("Data from {0} Data Silo", _model.Container);
            }
        }

        public ObservableCollection<DataGridColumn> QueryTableColumns
        {
            get;
            private set;
        }

        public List<QueryRow> QueryTableRows
        { 
            get; 
            private set; 
        }
        
        public class QueryRow
        {
            public QueryRow(IList<String> data)
            {
                Values = data;
            }

            public IList<String> Values
            {
                get;
                private set;
            }
        }
    }
}
