using System;
using System.ComponentModel;
using System.Windows.Media;
using UnifiedGUI.FileBrowser.Model;

namespace UnifiedGUI.FileBrowser.ViewModel
{
	/// <summary>
	/// Properties dialog of a file or folder. It listens to the properties model from the
	/// constructor on, so Dispose must be called when the dialog closes.
	/// </summary>
	internal class FilePropertiesViewModel : PropertyNotifyBase, IDisposable
	{
		#region Initialisation
		/// <summary>
		/// Custom constructor
		/// </summary>
		/// <param name="item">The file or folder (a FileModel or a DirectoryModel)</param>
		public FilePropertiesViewModel(BrowserItemBase item)
		{
			_model = new FilePropertiesModel(item);
			// The model relays the item's changes, so a new icon or name reaches the dialog.
			_model.PropertyChanged += ModelPropertyChanged;
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			_model.PropertyChanged -= ModelPropertyChanged;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// A large detailed graphic for the file/folder
		/// </summary>
		public ImageSource LargeImage
		{
			get { return _model.LargeImage; }
		}

		/// <summary>
		/// The dialog title
		/// </summary>
		public string Title
		{
			get { return _model.Title; }
		}

		/// <summary>
		/// The file/folder name
		/// </summary>
		public string Name
		{
			get { return _model.Name; }
		}

		/// <summary>
		/// The type text with the extension
		/// </summary>
		public string Type
		{
			get { return _model.Type; }
		}

		/// <summary>
		/// The detected CAD file format
		/// </summary>
		public string Format
		{
			get { return _model.Format; }
		}

		/// <summary>
		/// Location of file/folder
		/// </summary>
		public string Location
		{
			get { return _model.Location; }
		}

		/// <summary>
		/// Size of the file
		/// </summary>
		public string Size
		{
			get { return _model.Size; }
		}

		/// <summary>
		/// Created date
		/// </summary>
		public string Created
		{
			get { return _model.Created; }
		}

		/// <summary>
		/// Last modified
		/// </summary>
		public string Modified
		{
			get { return _model.Modified; }
		}

		/// <summary>
		/// Last accessed
		/// </summary>
		public string Accessed
		{
			get { return _model.Accessed; }
		}

		/// <summary>
		/// Read only flag
		/// </summary>
		public bool IsReadOnly
		{
			get { return _model.IsReadOnly; }
		}

		/// <summary>
		/// Hidden flag
		/// </summary>
		public bool IsHidden
		{
			get { return _model.IsHidden; }
		}
		#endregion

		#region Private Methods
		private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e);
		}
		#endregion

		#region Private Data
		private readonly FilePropertiesModel _model;
		#endregion
	}
}
