using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.FileBrowser.Model
{
	/// <summary>
	/// Provide file information
	/// </summary>
	internal class FilePropertiesModel : PropertyNotifyBase
	{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="item">The file or directory owner</param>
		public FilePropertiesModel(BrowserItemBase item)
    {
      _item = item;
      // Any item that is not a FileModel is treated as a DirectoryModel, so only those two item
      // kinds can be passed.
      _info = (item is FileModel) ? (item as FileModel).Info : (FileSystemInfo)(item as DirectoryModel).Info;
			// The item's change events are forwarded so an open properties dialog follows renames
			// and attribute changes.
			_item.PropertyChanged += DataPropertyChanged;

      // CADver type lasts the longest thanks to services, let's do this once only
      if (_info is FileInfo)
      {
        // The translator name is preferred; the general file type name is used only when no read
        // translator matches.
        string format = CADverterService.GetReadTranslatorForFile(_info.FullName);
        if (string.IsNullOrEmpty(format))
          format = CADverterService.GetFileTypeName(_info.FullName);
        _CADType = format;
      }
      else
        _CADType = string.Empty;
    }

		#region Public Properties
		/// <summary>
		/// A large detailed graphic for the file/folder
		/// </summary>
		public ImageSource LargeImage
		{
			get { return _item.LargeImage; }
		}

		/// <summary>
		/// The title property
		/// </summary>
		public string Title
		{
			get { return _item.DisplayName + " Properties"; }
		}

		/// <summary>
		/// The file/folder name
		/// </summary>
		public string Name
		{
			get { return _item.Name; }
		}

    /// <summary>
    /// Type, which is folder for Directories, Name + "file" for Files.  Also display extension
    /// </summary>
		public string Type
		{
			// For example a type of "Text Document" with extension ".txt" shows as "Text Document
			// (.txt)"; files without an extension show the type alone.
			get { return _item.Type + ((!string.IsNullOrEmpty(_info.Extension)) ? " (" + _info.Extension + ")" : ""); }
    }

		/// <summary>
		/// The detected CAD file format
		/// </summary>
		public string Format
		{
			get { return _CADType; }
		}

		/// <summary>
		/// Location of file/folder
		/// </summary>
		public string Location
		{
			// A folder's location is its parent folder's full path.
			get { return (!(_info is DirectoryInfo)) ? (_info as FileInfo).DirectoryName : (_info as DirectoryInfo).Parent.FullName; }
		}

    /// <summary>
		/// Size of the file
		/// </summary>
		public string Size
    {
        // Folders show an empty size rather than a total of their contents.
        get { return (_info is DirectoryInfo) ? "" : FileIconService.GetSizeText((_info as FileInfo).Length); }
    }

		/// <summary>
		/// Created date
		/// </summary>
		public string Created
		{
			get { return _info.CreationTime.ToString("dd MMM yyyy, HH:mm:ss"); }
		}

		/// <summary>
		/// Last modified
		/// </summary>
		public string Modified
		{
			get { return _info.LastWriteTime.ToString("dd MMM yyyy, HH:mm:ss"); }
		}

		/// <summary>
		/// Last accessed
		/// </summary>
		public string Accessed
		{
			get { return _info.LastAccessTime.ToString("dd MMM yyyy, HH:mm:ss"); }
		}

		/// <summary>
		/// Read only flag
		/// </summary>
		public bool IsReadOnly
		{
			get { return _item.IsReadOnly; }
		}

		/// <summary>
		/// Hidden flag
		/// </summary>
		public bool IsHidden
    {
			get { return _item.IsHidden; ; }
    }
		#endregion

		#region Private Methods

		/// <summary>
		/// Catch changes to propagate the relevant notifications
		/// </summary>
		private void DataPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A display name change alters the title, so Title is raised in its place; other names
			// pass through unchanged.
			if (e.PropertyName == "DisplayName")
				OnPropertyChanged("Title");
			else
				OnPropertyChanged(e);
		}
		#endregion

		#region Private Data
		private readonly BrowserItemBase _item;
		private readonly FileSystemInfo _info;
		private readonly string _CADType;
		#endregion
	}
}
