using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.Services;
using UnifiedGUI.ViewModel;
using UnifiedGUI.ViewExtensions;
using UnifiedGUI.ViewModel.Shared;
using UnifiedGUI.Model;

namespace UnifiedGUI.FileBrowser.ViewModel
{
	/// <summary>
	/// File Browser Control
	/// </summary>
	internal class FileBrowserViewModel : PropertyNotifyBase, ISplitPanel, IDragSource, IDataErrorInfo, IMenuItemContainer
	{
		#region Initialisation
		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="filters">The file filter list</param>
		public FileBrowserViewModel(string[] filters)
		{
			_model = new FileBrowserModel(filters);
			// Every model property change is re-raised from this view model, so bindings to
			// same-named properties here update without per-property wiring.
			_model.PropertyChanged += ModelPropertyChanged;

			//Register shared commands
			SharedCommands.OpenCommand.RegisterCommand(OpenCommand);
			// Registering with the shared composite commands lets open, drop and run requests
			// raised elsewhere in the application reach this panel.
			SharedCommands.DropCommand.RegisterCommand(DropCommand);
			SharedCommands.RunCommand.RegisterCommand(RunCommand);
			SharedCommands.LaunchXR.RegisterCommand(XRCommand);

			// Desktop nodes start expanded so the folder tree shows its first level on load.
			foreach (SpecialFolderModel item in _model.Desktop)
				item.IsExpanded = true;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Process double click event
		/// </summary>
		/// <param name="item">The selected item</param>
		public void DoubleClick(object item)
		{
			// Only navigable containers change the selected path; a double-click on a plain file
			// does nothing here.
			if (item is DirectoryModel)
				SelectedPath = item as DirectoryModel;
			else if (item is SpecialFolderModel)
				SelectedPath = item as SpecialFolderModel;
			else if (item is DriveModel)
				SelectedPath = item as DriveModel;
		}

		/// <summary>
		/// Refresh the file list against the folder contents
		/// </summary>
		public void AutoRefresh(object item)
		{
			// Refreshes the current selection whatever item is passed; SelectedPath must be set
			// before this is called.
			SelectedPath.Refresh();
		}

		/// <summary>
		/// Gets the data for drag and drop operation
		/// </summary>
		public object GetDragData(string format = null)
		{
			// File names are returned only for the default (null) format; any named format request
			// gets null.
			return (format == null) ? _model.GetSelectedFileNames() : null;
		}
		#endregion

		#region Public Properties

		/// Name of the control
		public string Name
		{
			get { return "File Browser"; }
		}

		/// <summary>
		/// Image to use on tab item
		/// </summary>
		public string Image
		{
			get { return "pack://Application:,,,/UnifiedGUI;component/Images/server_3_2_16.png"; }
		}

		/// <summary>
		/// The fully qualified path name
		/// </summary>
		public string PathName
		{
			get { return _model.PathName; }
			set { _model.PathName = value; }
		}

		/// <summary>
		/// The file list sorter
		/// </summary>
		public IComparer ListSorter
		{
			get
			{
				// The sorter is created once and kept, so its sort column and direction persist
				// between sorts.
				if (_listSorter == null)
					_listSorter = new ListViewSorter(_model);

				return _listSorter;
			}
		}

		/// <summary>
		/// The filter list index
		/// </summary>
		public int FilterIndex
		{
			get { return _model.FilterIndex; }
			set { _model.FilterIndex = value; }
		}

		/// <summary>
		/// The view in icon mode
		/// </summary>
		public bool IsIconView
		{
			get { return (_model.ViewType == FileViewEnum.Icon); }
			// The assigned value is ignored: setting any of these flags selects that view, and
			// clearing one is never done through this setter.
			set { UpdateViews(FileViewEnum.Icon); }
		}

		/// <summary>
		/// The view in list mode
		/// </summary>
		public bool IsListView
		{
			get { return (_model.ViewType == FileViewEnum.List); }
			set { UpdateViews(FileViewEnum.List); }
		}

		/// <summary>
		/// The view in details mode
		/// </summary>
		public bool IsDetailsView
		{
			get { return (_model.ViewType == FileViewEnum.Details); }
			set { UpdateViews(FileViewEnum.Details); }
		}

		/// <summary>
		/// Group folders before files
		/// </summary>
		public bool GroupFolders
		{
			get { return _model.GroupFolders; }
			set
			{
				_model.GroupFolders = value;
				// Revalidates the current file list so the new grouping takes effect at once.
				SelectedPath.ValidateFiles();
			}
		}

		/// <summary>
		/// Friendly compare name for sorting headers
		/// </summary>
		public string NameHeader
		{
			get { return (!UseCADDSNames) ? "Name" : "CADDS Name"; }
		}

		/// <summary>
		/// Show hidden files and folders
		/// </summary>
		public bool ShowHidden
		{
			get { return _model.ShowHidden; }
			set { _model.ShowHidden = value; }
		}

		/// <summary>
		/// Use CADDS names for CADDS CAD file formats
		/// </summary>
		public bool UseCADDSNames
		{
			get { return _model.UseCADDSNames; }
			set
			{
				_model.UseCADDSNames = value;
				// The name column header follows this setting.
				OnPropertyChanged("NameHeader");
			}
		}

		/// <summary>
		/// Add menu item
		/// </summary>
		/// <param name="menuItem">The item</param>
		public void AddMenu(IExternalMenu menuItem)
		{
			_externalMenus.Add(menuItem);
		}

		/// <summary>
		/// External menu list
		/// </summary>
		public List<IExternalMenu> ExternalMenus
		{
			get	{ return _externalMenus; }
		}

		/// <summary>
		/// External menus available (add any additional shared commands)
		/// </summary>
		public bool HasExternalMenus
		{
			get { return (_externalMenus != null && _externalMenus.Count > 0); }
		}
		#endregion

		#region Commmands

		/// <summary>
		/// Drop command
		/// </summary>
		public ICommand DropCommand
		{
			get
			{
				if (_dropCommand == null)
					_dropCommand = new RelayCommand(param => this.Drop(param));

				return _dropCommand;
			}
		}

		/// <summary>
		/// Run external menu defined action
		/// </summary>
		public ICommand ExternalMenuCommand
		{
			get
			{
				if (_extMenuCommand == null)
					_extMenuCommand = new RelayCommand(param => (param as IExternalMenu).Execute(_model.GetSelectedFileNames()),
																  param => (param as IExternalMenu).CanExecute(_model.GetSelectedFileNames()));
				return _extMenuCommand;
			}
		}
		public ICommand RunCommand
		{
			get
			{
				if(_extAppRunCommand == null)
					_extAppRunCommand = new RelayCommand(param => this.RunExternalApp(param),
																  param => param != null);

				return _extAppRunCommand;
			}
		}

		/// <summary>
		/// Move up command
		/// </summary>
		public ICommand UpCommand
		{
			get
			{
				if (_upCommand == null)
					_upCommand = new RelayCommand(param => _model.MoveUp(), param => _model.CanMoveUp());
				
				return _upCommand;
			}
		}

		/// <summary>
		/// Show item properties command
		/// </summary>
		public ICommand PropertiesCommand
		{
			get
			{
				if (_propertiesCommand == null)
					_propertiesCommand = new RelayCommand(param => this.ViewFileProprties(param), param => HasProperties(param));

				return _propertiesCommand;
			}
		}

		/// <summary>
		/// Refresh directory command
		/// </summary>
		public ICommand RefreshCommand
		{
			get
			{
				if (_refreshCommand == null)
					_refreshCommand = new RelayCommand(param => this.Refresh(param));
				
				return _refreshCommand;
			}
		}

		/// <summary>
		/// Open selection command
		/// </summary>
		public ICommand OpenCommand
		{
			get
			{
				if (_openCommand == null)
					_openCommand = new RelayCommand(param => this.ProcessAction(param, "open"), delegate (object param) { return _model.CanOpen; });

				return _openCommand;
			}
		}

		/// <summary>
		/// XR selection command
		/// </summary>
		public ICommand XRCommand
		{
			get
			{
				if (_xrCommand == null)
					_xrCommand = new RelayCommand(param => this.ProcessAction(param, "xr"), delegate (object param) { return _model.CanOpen; });

				return _xrCommand;
			}
		}

		/// <summary>
		/// View visualisation command
		/// </summary>
		public ICommand ViewCommand
		{
			get
			{
				if (_viewCommand == null)
					_viewCommand = new RelayCommand(param => this.VisualiseFile(param as FileModel),
                            delegate(object param) { return (_model.SelectedFiles.Count == 1 && CanRead(param as FileModel)); });
				return _viewCommand;
			}
		}
		#endregion

		#region ISplitPanel
		/// <summary>
		/// The file path splitter width
		/// </summary>
		public GridLength PathSplitLength
		{
			get { return _model.PathSplitLength; }
			set { _model.PathSplitLength = value; }
		}

		/// <summary>
		/// The file splitter width
		/// </summary>
		public GridLength FileSplitLength
		{
			get { return _model.FileSplitLength; }
			set { _model.FileSplitLength = value; }
		}

		/// <summary>
		/// No other panel sends requests to the file browser, so the args are not used.
		/// </summary>
		/// <param name="args">The args to be processed.</param>
		/// <returns>Always null.</returns>
		public object ProcessArgs(params object[] args)
		{
			return null;
		}
		#endregion

		#region Notification Properties

		/// <summary>
		/// The desktop folder node
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<SpecialFolderModel> Desktop
		{
			get { return _model.Desktop; }
		}

		/// <summary>
		/// The file filter list, semi colon separated list of names and filters (C# and Ada|*.cs*;*.ads|All|*)
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<FileFilterModel> Filters
		{
      get { return _model.Filters; }		
    }

    /// <summary>
		/// The current path selection
		/// </summary>
		public BrowserItemBase SelectedPath
		{
			get { return _model.SelectedPath; }
			set
			{
				// Raised here as well as through the model, so the change is announced even if the
				// model does not raise it.
				_model.SelectedPath = value;
				OnPropertyChanged("SelectedPath");
			}
		}

    /// <summary>
		/// The file list for the current selection
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<BrowserItemBase> SelectedFiles
    {
      get { return _model.SelectedFiles; }
    }

		/// <summary>
		/// The selected item
		/// </summary>
		public object SelectedItem
		{
			get { return _model.SelectedItem; }
		}
		#endregion

		#region IDataErrorInfo

		/// <summary>
		/// User validation summary error
		/// </summary>
		public string Error
		{
			// The summary error reflects only PathName, the only property validated.
			get { return this["PathName"]; }
		}

		/// <summary>
		/// User validation for specified property
		/// </summary>
		/// <param name="propertyName">The name of the property to validate</param>
		public string this[string propertyName]
		{
			get
			{
				string error = string.Empty;

				if (propertyName == "PathName")
					if (string.IsNullOrWhiteSpace(PathName))
						error = "Please specify an existing path name";
					else if (!System.IO.Directory.Exists(PathName) && SelectedPath.ToString() != PathName)
						error = "The specified path cannot be found";

				return error;
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Drop files or folders onto control or onto an external application driver
		/// </summary>
		/// <param name="param">The drop data</param>
		private void Drop(object param)
		{
			// Two drop shapes arrive: an action name with file names, or an external application
			// with the dropped files.
			if (param is Tuple<string, string[]>)
			{
				var data = param as Tuple<string, string[]>;
				if (data != null)
					this.ProcessAction(data.Item2, data.Item1.ToLower());
			}
			else if (param is Tuple<ExtAppItem, string[]>)
			{
				var data = param as Tuple<ExtAppItem, string[]>;
				if (data != null)
				{
					try
					{
						_model.ProcessExtApp(data.Item1, data.Item2);
					}
					catch (Exception excp)
					{
                        ServiceLocator.Dialog.ShowErrorMessage(this, "File operation failed", "A problem occurred running external process:\n " + data.Item1 + "\n\nError: " + excp.Message);
					}
				}
			}
		}

		/// <summary>
		/// Run external application
		/// </summary>
		/// <param name="param">The application</param>
		private void RunExternalApp(object param)
		{
			if (param is ExtAppItem)
			{
				try
				{
					// No file list is passed when the application is run from the command rather
					// than from a drop.
					_model.ProcessExtApp(param as ExtAppItem, null);
				}
				catch (Exception excp)
				{
                    ServiceLocator.Dialog.ShowErrorMessage(this, "File operation failed", "A problem occurred running external process:\n " + (param as ExtAppItem).Name + "\n\nError: " + excp.Message);
				}
			}
		}

		/// <summary>
		/// Perform action on drop or double click event
		/// </summary>
		/// <param name="param">The drop item(s)</param>
		/// <param name="action">The action to perform</param>
		private void ProcessAction(object param, string action)
		{
			try
			{
				_model.ProcessAction(param, action);
			}
			catch (Exception excp)
			{
				// Array parameters are joined with commas so every dropped file is listed in the
				// error text; a null parameter stands for the selected files.
				string message = (param is string[] || param == null) ? string.Join(",", (param as string[]) ?? _model.GetSelectedFileNames()) : param.ToString();
                ServiceLocator.Dialog.ShowErrorMessage(this, "File operation failed", "A problem occurred trying to " + action + " file:\n " + message + "\n\nError: " + excp.Message);
			}
		}

		/// <summary>
		/// Check for readable file
		/// </summary>
		/// <param name="item">The selected item</param>
		/// <returns>True if readable, false otherwise</returns>
		private bool CanRead(FileModel item)
		{
			return (item != null && !String.IsNullOrEmpty(CADverterService.GetReadTranslatorForFile(item.Info.FullName)));
		}

		/// <summary>
		/// Create a visualisation of this file
		/// </summary>
		/// <param name="file">The file to add</param>
		private void VisualiseFile(FileModel file)
		{
			ServiceLocator.ViewPanel.ShowView("Product Structure", true, new object[] { file.Info.FullName });
		}

		/// <summary>
		/// Refresh directory
		/// </summary>
		private void Refresh(object param)
		{
			if (param is DirectoryModel)
				(param as DirectoryModel).Refresh();
			else if (param is DriveModel)
				(param as DriveModel).Refresh();
			else if (param is SpecialFolderModel)
				(param as SpecialFolderModel).Refresh();
		}

		/// <summary>
		/// Flip the view depending on the selection
		/// </summary>
		/// <param name="view">The requested view mode</param>
		private void UpdateViews(FileViewEnum view)
		{
			if (view != _model.ViewType)
			{
				// The old view type is kept so that both the flag turned off and the flag turned
				// on send notifications.
				FileViewEnum viewType = _model.ViewType;
				_model.ViewType = view;

				// For example, switching from Icon to Details raises IsIconView and IsDetailsView;
				// IsListView stays silent.
				if (viewType == FileViewEnum.Icon || view == FileViewEnum.Icon)
					OnPropertyChanged("IsIconView");

				if (viewType == FileViewEnum.List || view == FileViewEnum.List)
					OnPropertyChanged("IsListView");

				if (viewType == FileViewEnum.Details || view == FileViewEnum.Details)
					OnPropertyChanged("IsDetailsView");
			}
		}

		/// <summary>
		/// Check whether an item has properties viewable (hide for desktop folders)
		/// </summary>
		/// <param name="param">Selected item</param>
		/// <returns>True if properties are available, false otherwise</returns>
		private bool HasProperties(object param)
		{
			return ((param is SpecialFolderModel) == false);
		}

		/// <summary>
		/// Show selected item properties
		/// </summary>
		/// <param name="param">Selected item</param>
		private void ViewFileProprties(object param)
		{
			// Drives get their own properties dialog; every other item uses the file dialog.
			var dialog = ((param is DriveModel) ? (IDisposable)new DrivePropertiesViewModel(param as DriveModel) :
																						 (IDisposable)new FilePropertiesViewModel(param as BrowserItemBase));

			ServiceLocator.Dialog.ShowDialog(this, dialog);
			// The dialog view model is disposed after the dialog returns, so it is not reused.
			dialog.Dispose();
		}

		private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e);
		}
		#endregion

		#region Nested Classes
		/// <summary>
		/// File list comparer
		/// </summary>
		private class ListViewSorter : ListViewComparer
		{
			private readonly FileBrowserModel _model;

			public ListViewSorter(FileBrowserModel model)
			{
				_model = model;
			}

			public override int Compare(object x, object y)
			{
				BrowserItemBase a, b;

				// Descending order swaps the operands rather than negating the result, so a single
				// model comparison serves both directions.
				if (_direction == System.ComponentModel.ListSortDirection.Ascending)
				{
					a = x as BrowserItemBase;
					b = y as BrowserItemBase;
				}
				else
				{
					a = y as BrowserItemBase;
					b = x as BrowserItemBase;
				}

				// Items that are not BrowserItemBase compare as equal and keep their relative
				// positions.
				return (a != null && b != null) ? _model.CompareProperty(_name, a, b) : 0;
			}
		}
		#endregion

		#region Private Data
		private readonly FileBrowserModel _model;
		private IComparer _listSorter;
		private RelayCommand _upCommand;
		private RelayCommand _propertiesCommand;
		private RelayCommand _refreshCommand;
		private RelayCommand _openCommand;
		private RelayCommand _viewCommand;
		private RelayCommand _extMenuCommand;
		private RelayCommand _extAppRunCommand;
		private RelayCommand _dropCommand;
	  private RelayCommand _xrCommand;
		private readonly List<IExternalMenu> _externalMenus = new List<IExternalMenu>();
		#endregion
	}
}
