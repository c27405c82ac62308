using System;

namespace UnifiedGUI.FileBrowser.Model
{
	/// <summary>
	/// List of file filters specified in data manipulation controls
	/// </summary>
	internal class FileFilterModel
	{
		#region Initialisation

		/// <summary>
		/// Custom constructor
		/// </summary>
		/// <param name="name">The category name</param>
		/// <param name="filter">The list of semi colon separated file filters</param>
		public FileFilterModel(string name, string filter)
		{
			_name = name;
			_filter = filter;
		}
		#endregion

    #region Public Properties

    /// <summary>
    /// The individual file filters available
    /// </summary>
		public string[] FilterList
		{
			// Split on semicolons; for example "*.cs*;*.ads" gives two patterns, and an empty
			// filter gives one empty entry.
			get { return _filter.Split(new char[] { ';' }); }
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Format string representation for list (display name (filter))
		/// </summary>
		/// <returns>string representation</returns>
		public override string ToString()
		{
			// For example "C# and Ada (*.cs*;*.ads)".
			return _name + " (" + _filter + ")";
		}
		#endregion

		#region Private Data
		private readonly string _name;
		private readonly string _filter;
		#endregion
	}
}
