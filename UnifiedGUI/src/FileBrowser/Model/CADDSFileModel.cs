using System;
using System.IO;

namespace UnifiedGUI.FileBrowser.Model
{
	/// <summary>
	/// File shown with its CADDS format name and type
	/// </summary>
	internal class CADDSFileModel : FileModel
	{
		#region Initialisation

		/// <summary>
		/// Custom constructor for cadds format names
		/// </summary>
		/// <param name="parent">The parent item</param>
		/// <param name="info">File Information</param>
		/// <param name="name">CADDS format name</param>
		/// <param name="type">CADDS format type</param>
		public CADDSFileModel(BrowserItemBase parent, FileInfo info, string name, string type)
			: base(parent, info)
		{
			// The CADDS name and type are supplied by the caller and replace the display name and
			// type that come from the file itself.
			_name = name;
			_type = type;
		}
		#endregion

		#region Public Properties

    /// <summary>
    /// The CADDS format name
    /// </summary>
		public override string DisplayName
		{
			// The CADDS name is shown in place of the file name.
			get { return _name; }
    }

    /// <summary>
    /// The CADDS format type
    /// </summary>
		public override string Type
		{
			get { return _type; ; }
    }
    #endregion

    #region Private Data
		private readonly string _name;
		private readonly string _type;
    #endregion
	}
}
