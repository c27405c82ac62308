/*
 * Wraps an export model for an export dialog and forwards every model property change to the
 * bindings. It exposes the model's choices of source, scope, content and coordinate space. The
 * constructor selects the first converter, which also sets the export configuration, and records
 * the licence state once. Browse fills FileName from a save dialog using the converter's write
 * filter. Export only closes the dialog with a true result, leaving the actual export to the
 * caller. File-name validation comes from the model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.Framework;
using System.Windows.Input;
using UnifiedGUI.Services;
using UnifiedGUI.Security;

namespace UnifiedGUI.TALLANEX.ViewModel
{
	internal class ExportViewModel : PropertyNotifyBase, IDataErrorInfo
	{
		const string FILE_NAME = "FileName";

		public ExportViewModel(IExportModel model)
		{
			_model = model;
			// The change is re-raised under the model's own property name, so only view-model
			// properties whose names match a model property are refreshed this way.
			_model.PropertyChanged += new PropertyChangedEventHandler((s, a) =>
				{
					OnPropertyChanged(a.PropertyName);
				});
			// The model's converter list must have at least one entry, or index 0 throws. Going
			// through the setter also loads that converter's active configuration.
			this.SelectedCADverter = _model.CADverters[0];

			// Read once here, so IsTALLANEXExport does not follow a licence change while the dialog is
			// open.
			_isTALLANEXLicensed = Security.LicenseManager.HasTALLANEXLicense;
		}

		#region IDataErrorInfo implementation
		/// <summary>
		/// The file name is the only field this view model validates, so its error is the whole
		/// form's error.
		/// </summary>
		public string Error { get { return this[FILE_NAME]; } }

		public string this[string propertyName]
		{
			get
			{
				string result = "";

				if (propertyName == FILE_NAME)
				{
					result = _model.GetFileNameError();
				}

				return result;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// A full assembly export means the source is neither a single node nor the viewer.
		/// </summary>
		public bool IsFullAssembly { get { return (!this.IsFromNode && !this.IsFromViewer); } }
		/// <summary>
		/// TALLANEX export needs both the licence and a source other than the viewer.
		/// </summary>
		public bool IsTALLANEXExport { get { return (!this.IsFromViewer && _isTALLANEXLicensed); } }
		public bool IsFromNode { get { return _model.IsFromNode; } }
		public bool IsFromViewer { get { return _model.IsFromViewer; } }

		public string NodeName
		{
			get
			{
				if (!this.IsFromNode)
				{
					return string.Empty;
				}

				return _model.NodeName;
			}
		}

		public bool IsComplete
		{
			get { return _model.IsAllNodes; }
			set { _model.IsAllNodes = value; }
		}

		public bool IsHighlighted
		{
			get { return _model.IsHighlightedNodes; }
			set { _model.IsHighlightedNodes = value; }
		}

		public bool IsViewed
		{
			get { return _model.IsViewedNodes; }
			set { _model.IsViewedNodes = value; }
		}

		public bool HasHighlightedNodes { get { return _model.HasHighlightedNodes; } }
		public bool HasViewedNodes { get { return _model.HasViewedNodes; } }

		public bool HasGeometry { get { return _model.HasGeometry; } }
		public bool HasStructure { get { return _model.HasStructure; } }

		public bool HasGeometryAndStructure { get { return (_model.HasGeometry && _model.HasStructure); } }

		/// <summary>
		/// All three content setters raise IsExportingStructure, because any of them may change the
		/// model state that it reads.
		/// </summary>
		public bool IsGeometryOnly
		{
			get
			{
				return _model.IsGeometryOnly;
			}
			set
			{
				_model.IsGeometryOnly = value;
				OnPropertyChanged("IsExportingStructure");
			}
		}

		public bool IsStructureOnly
		{
			get
			{
				return _model.IsStructureOnly;
			}
			set
			{
				_model.IsStructureOnly = value;
				OnPropertyChanged("IsExportingStructure");
			}
		}

		public bool IsGeometryAndStructure
		{
			get
			{
				return _model.IsGeometryAndStructure;
			}
			set
			{
				_model.IsGeometryAndStructure = value;
				OnPropertyChanged("IsExportingStructure");
			}
		}

		/// <summary>
		/// Structure is exported for both "structure only" and "geometry and structure", that is,
		/// whenever geometry-only is off.
		/// </summary>
		public bool IsExportingStructure { get { return (!_model.IsGeometryOnly); } }

		public bool IsGlobalSpace
		{
			get
			{
				return _model.IsGlobalSpace;
			}
			set
			{
				_model.IsGlobalSpace = value;
			}
		}

		/// <summary>
		/// Local and global space share one model flag, so setting IsLocalSpace to true stores
		/// false in IsGlobalSpace, and the reverse.
		/// </summary>
		public bool IsLocalSpace
		{
			get
			{
				return !(_model.IsGlobalSpace);
			}
			set
			{
				_model.IsGlobalSpace = !(value);
			}
		}

		public IList<ICADverter> CADverters { get { return _model.CADverters; } }

		public ICADverter SelectedCADverter
		{
			get
			{
				return _model.SelectedCADverter;
			}
			// The order matters. The model is updated first so that ExportConfigurations, which
			// reads the model's selected converter, returns the new list. Then the converter's
			// active configuration is pushed into ExportConfig, which raises its own notification.
			set
			{
				_model.SelectedCADverter = value;
				OnPropertyChanged("ExportConfigurations");
				this.ExportConfig = value.ActiveConfig;
			}
		}

		/// <summary>
		/// The configuration list always comes from whichever converter the model currently holds.
		/// </summary>
		public ObservableCollection<IUserOptions> ExportConfigurations { get { return _model.SelectedCADverter.ConfigOptions; } }

		public IUserOptions ExportConfig
		{
			get
			{
				return _model.ExportConfig;
			}
			set
			{
				_model.ExportConfig = value;
				OnPropertyChanged("ExportConfig");
			}
		}

		public string FileName
		{
			get
			{
				return _model.FileName;
			}
			set
			{
				_model.FileName = value;
			}
		}

		public bool IsBatchMode
		{
			get
			{
				return _model.IsBatchMode;
			}
			set
			{
				_model.IsBatchMode = value;
			}
		}
		#endregion

		#region Commands
		/// <summary>
		/// Commands are created lazily on first access and then reused.
		/// </summary>
		public ICommand BrowseCommand
		{
			get
			{
				if (_browseCommand == null)
				{
					_browseCommand = new RelayCommand((param) => this.OnBrowse());
				}
				return _browseCommand;
			}
		}

		public ICommand ExportCommand
		{
			get
			{
				if(_exportCommand == null)
				{
					// The Export button is enabled only while the model's CanExport returns true.
					_exportCommand = new RelayCommand((param) => this.OnExport(), (param) => _model.CanExport());
				}
				return _exportCommand;
			}
		}
		#endregion

		//////////////////////	Private Properties	//////////////////////////////////////////////

		#region Private Properties
		private readonly IExportModel _model;
		private readonly bool _isTALLANEXLicensed;
		private RelayCommand _browseCommand;
		private RelayCommand _exportCommand;
		#endregion

		//////////////////////	Private Methods		//////////////////////////////////////////////

		#region Private Methods
		private void OnBrowse()
		{
			string fileName = _model.FileName;
			// The current name is passed in as the dialog's starting value. It is written back and
			// announced only when the dialog returns true, which also re-runs the FileName
			// validation.
			if(ServiceLocator.Dialog.ShowSaveFileDialog(this, "Save Export File", ref fileName, this.SelectedCADverter.ConfigDefinition.FileFilterWrite()) == true)
			{
				_model.FileName = fileName;
				OnPropertyChanged(FILE_NAME);
			}
		}
		
		private void OnExport()
		{
			// Export itself happens after the dialog closes with a true result.
			ServiceLocator.Dialog.SetDialogResult(this, true);
		}
		#endregion
	}
}
