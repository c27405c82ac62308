/*
 * Collects table rows from key/value pairs. The first row added fixes the column names in its
 * order, and each later row must repeat those names in the same positions, or an exception is
 * thrown.
 */
using System;
using System.Collections.Generic;

namespace UnifiedGUI.VEDriveCommon.Model
{
  internal class QueryTableModel
  {
    public QueryTableModel()
    {
      this.Rows = new List<string[]>();
    }

    public int ID { get; set; }
    public string Container { get; set; }

    public List<string> Columns { get; private set; }
    public List<string[]> Rows { get; private set; }

    public void AddRow(ICollection<KeyValuePair<string, string>> row)
    {
      var temp = new List<string>();
      if (this.Columns == null)
      {
        this.Columns = new List<string>();
        foreach (var pair in row)
        {
          this.Columns.Add(pair.Key);
          temp.Add(pair.Value);
        }
      }
      else
      {
        int index = 0;
        foreach (var pair in row)
        {
          // For example, after a first row Name, Size, a row Size, Name fails at index 0.
          if (this.Columns[index] != pair.Key)
          {
            throw new Exception(String.Format("Invalid column name: <{0}> (expected <{1}>", pair.Key, this.Columns[index]));
          }
          temp.Add(pair.Value);
          index++;
        }
      }
      this.Rows.Add(temp.ToArray());
    }
  }
}
