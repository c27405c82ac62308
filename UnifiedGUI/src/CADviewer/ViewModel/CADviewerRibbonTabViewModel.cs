using System;
using System.Windows.Input;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADviewer.ViewModel
{
	/// <summary>
	/// Represent the CADviewer ribbon tab for the UnifiedGUI
	/// </summary>
	internal class CADviewerRibbonTabViewModel : PropertyNotifyBase
	{
		/// <summary>
		/// These keys are where the settings are saved. Renaming a key or this prefix makes the
		/// code read its default instead of the value saved earlier.
		/// </summary>
		private const string PROPERTY_ROOT = "CADviewer.";
		private const string SHOW_AXIS = PROPERTY_ROOT + "ShowAxis";
		private const string VIEW_MODE = PROPERTY_ROOT + "ViewMode";
		private const string SHOW_PMI = PROPERTY_ROOT + "ShowPmi";
		private const string CAMERA_TYPE = PROPERTY_ROOT + "CameraType";

		private readonly ICADviewerController _cadViewer;
		private readonly bool _useTransparency;

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the CADviewerRibbonTabViewModel class.
		/// </summary>
		/// <param name="cadViewer">The CADviewer interface to use. To get the CADviewer the service locator 
		/// and <see cref="IDataViewer.Type"/> CADviewer can be used :
		/// <example>ServiceLocator.ViewPanel.DataViewerInterface<ICADviewerController>(IDataViewer.Type.CADviewer);</example>
		/// </param>
		public CADviewerRibbonTabViewModel(ICADviewerController cadViewer)
		{
			_cadViewer = cadViewer;

			// Without a viewer, no saved setting is pushed and no viewer event is forwarded. The
			// getters still read the saved store, and every command stays unavailable because its
			// CanExecute checks for a viewer.
			if (_cadViewer != null)
			{
				// Restore the saved visualisation option
				ShowAxis = ServiceLocator.Property.Get(SHOW_AXIS, true);
				ShowPmi = ServiceLocator.Property.Get(SHOW_PMI, true);

				// Only the case matching the stored mode is set, and its setter stores and pushes
				// that mode. A stored value that matches no case sends no mode to the viewer. With
				// nothing saved, the mode is Rotate.
				switch (ServiceLocator.Property.Get(VIEW_MODE, CADviewer.ViewMode.Rotate))
				{
					case CADviewer.ViewMode.Pan:
						IsPanView = true;
						break;
					case CADviewer.ViewMode.Zoom:
						IsZoomView = true;
						break;
					case CADviewer.ViewMode.Rotate:
						IsRotateView = true;
						break;
				}

				switch (ServiceLocator.Property.Get(CAMERA_TYPE, CADviewer.CameraType.Perspective))
				{
					case CADviewer.CameraType.Orthographic:
						IsOrthographicCamera = true;
						break;
					case CADviewer.CameraType.Perspective:
						IsPerspectiveCamera = true;
						break;
				}

				// Text that does not parse as a boolean, including null, leaves transparency off.
				// The parse ignores letter case, so both "True" and "true" turn it on.
				if (!bool.TryParse(ServiceLocator.SolreliaProps.GetProperty("Solrelia.ViewerTransparency"), out _useTransparency))
				{
					_useTransparency = false;
				}

				// The viewer's notifications are raised again under this class's property names,
				// so bindings on IsViewerShowing and IsBoxZoomActive refresh when the viewer
				// changes. Other viewer properties are not forwarded.
				_cadViewer.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == "IsShowing") OnPropertyChanged("IsViewerShowing");
					else if (a.PropertyName == "IsBoxZoom") OnPropertyChanged("IsBoxZoomActive");
				}
				;
			}
		}
		#endregion


		#region Properties

		/// <summary>
		/// Returns true if the effective viewer is showing.
		/// </summary>
		public bool IsViewerShowing { get { return _cadViewer != null && _cadViewer.IsShowing; } }

		/// <summary>
		/// Gets/Sets the state of the box zoom function.
		/// Use the set ONLY to reset the box zoom mode when the box zoom function is being canceled programmically.
		/// </summary>
		public bool IsBoxZoomActive
		{
			// Reads false when there is no viewer.
			get { return _cadViewer != null && _cadViewer.IsBoxZoom; }
			set
			{
				// A false write always reaches the viewer. A true write reaches it only while box
				// zoom is off, and a true write made while box zoom is on changes nothing. Writing
				// true also starts box zoom mode on the viewer.
				if (!_cadViewer.IsBoxZoom || !value)
				{
					_cadViewer.IsBoxZoom = value;
					if (value) _cadViewer.BoxZoomMode();
				}
			}
		}

		/// <summary>
		/// Get a value indicating if transparency option should be available.
		/// </summary>
		public bool UseTransparency { get { return _useTransparency; } }
		
		/// <summary>
		/// Gets/Sets the visibility of the axis widget in the viewer
		/// </summary>
		/// <value><b>true</b> to show the widget, <b>false</b> to hider it.</value>
		public bool ShowAxis
		{
			// The value is read from the saved store, not from the viewer, so it reports the last
			// saved choice.
			get
			{
				return ServiceLocator.Property.Get(SHOW_AXIS, true);
			}
			set
			{
				// The value is saved before it is pushed to the viewer. No change notification is
				// raised here.
				ServiceLocator.Property.Set(SHOW_AXIS, value);
				_cadViewer.SetAxis(value);
			}
		}

		/// <summary>
		/// Gets/Sets the visibility of PMI available in the model
		/// </summary>
		/// <value><b>true</b> to show available PMIs, <b>false</b> to hider them.</value>
		public bool ShowPmi
		{
			get
			{
				return ServiceLocator.Property.Get(SHOW_PMI, true);
			}
			set
			{
				ServiceLocator.Property.Set(SHOW_PMI, value);
				_cadViewer.SetPmi(value);
			}
		}

		/// <summary>
		/// Gets/Sets if the viewer is in a rotate mode
		/// </summary>
		public bool IsRotateView
		{
			get
			{
				// The three mode flags are all derived from the single stored VIEW_MODE value, so
				// at most one of them reads true. With nothing saved, Rotate reads true.
				return ServiceLocator.Property.Get(VIEW_MODE, CADviewer.ViewMode.Rotate) == CADviewer.ViewMode.Rotate; 
			}
			set
			{
				// A false write is ignored, so unchecking a mode can never leave the viewer with
				// no mode; only switching another mode on clears this one. The other two flags are
				// notified because their getters read the same stored key.
				if (value)
				{
					ServiceLocator.Property.Set(VIEW_MODE, CADviewer.ViewMode.Rotate);
					_cadViewer.SetViewingMode(CADviewer.ViewMode.Rotate);
					OnPropertyChanged("IsPanView");
					OnPropertyChanged("IsZoomView");
				}
			}
		}

		/// <summary>
		/// Gets/Sets if the viewer is in a pan mode
		/// </summary>
		public bool IsPanView
		{
			get
			{
				return ServiceLocator.Property.Get(VIEW_MODE, CADviewer.ViewMode.Rotate) == CADviewer.ViewMode.Pan; 
			}
			set
			{
				if (value)
				{
					ServiceLocator.Property.Set(VIEW_MODE, CADviewer.ViewMode.Pan);
					_cadViewer.SetViewingMode(CADviewer.ViewMode.Pan);
					OnPropertyChanged("IsRotateView");
					OnPropertyChanged("IsZoomView");
				}
			}
		}

		/// <summary>
		/// Gets/Sets if the viewer is in a zoom mode
		/// </summary>
		public bool IsZoomView
		{
			get
			{
				return ServiceLocator.Property.Get(VIEW_MODE, CADviewer.ViewMode.Rotate) == CADviewer.ViewMode.Zoom; 
			}
			set
			{
				if (value)
				{
					ServiceLocator.Property.Set(VIEW_MODE, CADviewer.ViewMode.Zoom);
					_cadViewer.SetViewingMode(CADviewer.ViewMode.Zoom);
					OnPropertyChanged("IsPanView");
					OnPropertyChanged("IsRotateView");
				}
			}
		}

		/// <summary>
		/// Gets/Sets if the viewer camera has a perspective view
		/// </summary>
		public bool IsPerspectiveCamera
		{
			get
			{
				return ServiceLocator.Property.Get(CAMERA_TYPE, CADviewer.CameraType.Perspective) == CADviewer.CameraType.Perspective; 
			}
			set
			{
				// Camera flags follow the same rule as the view modes: one stored CAMERA_TYPE
				// value, and false writes ignored. With nothing saved, Perspective reads true.
				if (value)
				{
					ServiceLocator.Property.Set(CAMERA_TYPE, CADviewer.CameraType.Perspective);
					_cadViewer.SetCameraType(CADviewer.CameraType.Perspective);
					OnPropertyChanged("IsOrthographicCamera");
				}
			}
		}

		/// <summary>
		/// Gets/Sets if the viewer camera has an orthographic view
		/// </summary>
		public bool IsOrthographicCamera
		{
			get
			{
				return ServiceLocator.Property.Get(CAMERA_TYPE, CADviewer.CameraType.Perspective) == CADviewer.CameraType.Orthographic; 
			}
			set
			{
				if (value)
				{
					ServiceLocator.Property.Set(CAMERA_TYPE, CADviewer.CameraType.Orthographic);
					_cadViewer.SetCameraType(CADviewer.CameraType.Orthographic);
					OnPropertyChanged("IsPerspectiveCamera");
				}
			}
		}
		#endregion


		#region Commands

		/// <summary>
		/// Each command is created on first access and then cached, so every binding shares the
		/// same instance.
		/// </summary>
		private RelayCommand _fitAllCommand;
		/// <summary>
		/// Gets a command to fit the model to the viewer.
		/// </summary>
		public ICommand FitAllCommand
		{
			get
			{
				if (_fitAllCommand == null)
				{
					// Execute dereferences the viewer without a check, so it depends on CanExecute
					// having returned false when there is no viewer or the viewer is hidden.
					_fitAllCommand = new RelayCommand(
						p => _cadViewer.FitAll(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _fitAllCommand;
			}
		}

		private RelayCommand _setCentreOfRotationCommand;
		/// <summary>
		/// Gets a command to set the centre of rotation.
		/// </summary>
		public ICommand SetCentreOfRotationCommand
		{
			get
			{
				if (_setCentreOfRotationCommand == null)
				{
					_setCentreOfRotationCommand = new RelayCommand(
						p => _cadViewer.SetCentreOfRotation(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _setCentreOfRotationCommand;
			}
		}

		private RelayCommand _boxZoomCommand;
		/// <summary>
		/// Gets a command to activate the box zoom mode.
		/// </summary>
		public ICommand BoxZoomCommand
		{
			get
			{
				if (_boxZoomCommand == null)
				{
					_boxZoomCommand = new RelayCommand(
						p => _cadViewer.BoxZoomMode(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _boxZoomCommand;
			}
		}

		private RelayCommand _saveHomeCommand;
		/// <summary>
		/// Gets a command to save the current view as home view.
		/// </summary>
		public ICommand SaveHomeCommand
		{
			get
			{
				if (_saveHomeCommand == null)
				{
					_saveHomeCommand = new RelayCommand(
						p => _cadViewer.SaveHome(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _saveHomeCommand;
			}
		}

		private RelayCommand _homeCommand;
		/// <summary>
		/// Gets a command to reset viewer to the home view.
		/// </summary>
		public ICommand HomeCommand
		{
			get
			{
				if (_homeCommand == null)
				{
					_homeCommand = new RelayCommand(
						p => _cadViewer.ReturnHome(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _homeCommand;
			}
		}

		private RelayCommand _frontCommand;
		/// <summary>
		/// Gets a command to reset viewer to the front view.
		/// </summary>
		public ICommand FrontCommand
		{
			get
			{
				if (_frontCommand == null)
				{
					// The eView member is passed to SetView as its int value.
					_frontCommand = new RelayCommand(
						p => _cadViewer.SetView((int)eView.FRONT),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _frontCommand;
			}
		}

		private RelayCommand _backCommand;
		/// <summary>
		/// Gets a command to reset viewer to the back view.
		/// </summary>
		public ICommand BackCommand
		{
			get
			{
				if (_backCommand == null)
				{
					_backCommand = new RelayCommand(
						p => _cadViewer.SetView((int)eView.BACK),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _backCommand;
			}
		}

		private RelayCommand _leftCommand;
		/// <summary>
		/// Gets a command to reset viewer to the left view.
		/// </summary>
		public ICommand LeftCommand
		{
			get
			{
				if (_leftCommand == null)
				{
					_leftCommand = new RelayCommand(
						p => _cadViewer.SetView((int)eView.LEFT),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _leftCommand;
			}
		}

		private RelayCommand _rightCommand;
		/// <summary>
		/// Gets a command to reset viewer to the right view.
		/// </summary>
		public ICommand RightCommand
		{
			get
			{
				if (_rightCommand == null)
				{
					_rightCommand = new RelayCommand(
						p => _cadViewer.SetView((int)eView.RIGHT),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _rightCommand;
			}
		}

		private RelayCommand _topCommand;
		/// <summary>
		/// Gets a command to reset viewer to the top view.
		/// </summary>
		public ICommand TopCommand
		{
			get
			{
				if (_topCommand == null)
				{
					_topCommand = new RelayCommand(
						p => _cadViewer.SetView((int)eView.TOP),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _topCommand;
			}
		}

		private RelayCommand _bottomCommand;
		/// <summary>
		/// Gets a command to reset viewer to the bottom view.
		/// </summary>
		public ICommand BottomCommand
		{
			get
			{
				if (_bottomCommand == null)
				{
					_bottomCommand = new RelayCommand(
						p => _cadViewer.SetView((int)eView.BOTTOM),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _bottomCommand;
			}
		}

		private RelayCommand _isometricCommand;
		/// <summary>
		/// Gets a command to reset viewer to the isometric view.
		/// </summary>
		public ICommand IsometricCommand
		{
			get
			{
				if (_isometricCommand == null)
				{
					_isometricCommand = new RelayCommand(
						p => _cadViewer.SetView((int)eView.ISOMETRIC),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _isometricCommand;
			}
		}

		private RelayCommand _showAllCommand;
		/// <summary>
		/// Gets a command to show all the bodies in a model
		/// </summary>
		public ICommand ShowAllCommand
		{
			get
			{
				if (_showAllCommand == null)
				{
					_showAllCommand = new RelayCommand(
						p => _cadViewer.ShowAll(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _showAllCommand;
			}
		}

		private RelayCommand _hideHighlightedCommand;
		/// <summary>
		/// Gets a command to hide all highlighted body in a model
		/// </summary>
		public ICommand HideHighlightedCommand
		{
			get
			{
				if (_hideHighlightedCommand == null)
				{
					_hideHighlightedCommand = new RelayCommand(
						p => _cadViewer.HideHighlighted(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _hideHighlightedCommand;
			}
		}

		private RelayCommand _showHighlightedCommand;
		/// <summary>
		/// Gets a command to show all highlighted body in a model
		/// </summary>
		public ICommand ShowHighlightedCommand
		{
			get
			{
				if (_showHighlightedCommand == null)
				{
					_showHighlightedCommand = new RelayCommand(
						p => _cadViewer.ShowHighlighted(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _showHighlightedCommand;
			}
		}

		private RelayCommand _hideUnhighlightedCommand;
		/// <summary>
		/// Gets a command to hide all unhighlighted body in a model
		/// </summary>
		public ICommand HideUnhighlightedCommand
		{
			get
			{
				if (_hideUnhighlightedCommand == null)
				{
					_hideUnhighlightedCommand = new RelayCommand(
						p => _cadViewer.HideUnhighlighted(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _hideUnhighlightedCommand;
			}
		}

		private RelayCommand _transparentHighlightedCommand;
		/// <summary>
		/// Gets a command to make all highlighted body in a model transparent
		/// </summary>
		public ICommand TransparentHighlightedCommand
		{
			get
			{
				if (_transparentHighlightedCommand == null)
				{
					_transparentHighlightedCommand = new RelayCommand(
						p => _cadViewer.TransparentHighlighted(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _transparentHighlightedCommand;
			}
		}

		private RelayCommand _transparentUnhighlightedCommand;
		/// <summary>
		/// Gets a command to make all unhighlighted body in a model transparent
		/// </summary>
		public ICommand TransparentUnhighlightedCommand
		{
			get
			{
				if (_transparentUnhighlightedCommand == null)
				{
					_transparentUnhighlightedCommand = new RelayCommand(
						p => _cadViewer.TransparentUnhighlighted(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _transparentUnhighlightedCommand;
			}
		}

		private RelayCommand _hideTransparentCommand;
		/// <summary>
		/// Gets a command to hide all transparent body in a model
		/// </summary>
		public ICommand HideTransparentCommand
		{
			get
			{
				if (_hideTransparentCommand == null)
				{
					_hideTransparentCommand = new RelayCommand(
						p => _cadViewer.HideTransparent(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _hideTransparentCommand;
			}
		}

		private RelayCommand _removeTransparencyCommand;
		/// <summary>
		/// Gets a command to remove transparency in a model to make it opaqiue
		/// </summary>
		public ICommand RemoveTransparencyCommand
		{
			get
			{
				if (_removeTransparencyCommand == null)
				{
					_removeTransparencyCommand = new RelayCommand(
						p => _cadViewer.RemoveTransparency(),
						p => _cadViewer != null && _cadViewer.IsShowing
						);
				}
				return _removeTransparencyCommand;
			}
		}

		#endregion
	}
}
