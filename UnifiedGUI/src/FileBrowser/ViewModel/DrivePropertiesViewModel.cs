using System;
using System.ComponentModel;
using System.Windows.Media;
using UnifiedGUI.FileBrowser.Model;

namespace UnifiedGUI.FileBrowser.ViewModel
{
	/// <summary>
	/// Properties dialog of a drive. It listens to the drive node from the constructor on, so
	/// Dispose must be called when the dialog closes.
	/// </summary>
	internal class DrivePropertiesViewModel : PropertyNotifyBase, IDisposable
	{
		#region Initialisation
		/// <summary>
		/// Custom constructor
		/// </summary>
		/// <param name="drive">The drive</param>
		public DrivePropertiesViewModel(DriveModel drive)
		{
			_drive = drive;
			// The icon and the display name arrive later from the shell.
			_drive.PropertyChanged += DrivePropertyChanged;
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			_drive.PropertyChanged -= DrivePropertyChanged;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// A large detailed graphic for the drive
		/// </summary>
		public ImageSource LargeImage
		{
			get { return _drive.LargeImage; }
		}

		/// <summary>
		/// The dialog title
		/// </summary>
		public string Title
		{
			get { return _drive.DisplayName + " Properties"; }
		}

		/// <summary>
		/// The drive name (root path)
		/// </summary>
		public string Name
		{
			get { return _drive.Name; }
		}

		/// <summary>
		/// The drive type text
		/// </summary>
		public string Type
		{
			get { return _drive.Type; }
		}

		/// <summary>
		/// The file system format
		/// </summary>
		public string Format
		{
			get { return _drive.Format; }
		}

		/// <summary>
		/// Whether the drive is ready (a removable drive may hold no medium)
		/// </summary>
		public bool IsReady
		{
			get { return _drive.IsReady; }
		}

		/// <summary>
		/// Used space
		/// </summary>
		public string UsedSpace
		{
			get { return _drive.UsedSpace; }
		}

		/// <summary>
		/// Free space
		/// </summary>
		public string FreeSpace
		{
			get { return _drive.FreeSpace; }
		}

		/// <summary>
		/// Total size
		/// </summary>
		public string Capacity
		{
			get { return _drive.Capacity; }
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// A display name change alters the title; other names pass through unchanged.
		/// </summary>
		private void DrivePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DisplayName")
				OnPropertyChanged("Title");
			else
				OnPropertyChanged(e);
		}
		#endregion

		#region Private Data
		private readonly DriveModel _drive;
		#endregion
	}
}
