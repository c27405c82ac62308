/*
 * Base for sort comparers: SetSort stores the column and direction that subclasses read in
 * Compare; ClearSort empties only the column name and keeps the direction.
 */
using System.Collections;
using System.ComponentModel;

namespace UnifiedGUI.ViewExtensions
{
	public abstract class ListViewComparer : IComparer
	{
		protected string _name;
		protected ListSortDirection _direction;

		public abstract int Compare(object x, object y);

		public void SetSort(string sortColumn, ListSortDirection dir)
		{
			this._name = sortColumn;
			this._direction = dir;
		}

		public void ClearSort()
		{
			this._name = "";
		}
	}
}
