using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADviewer.ViewModel
{
	/// <summary>
	/// ViewModel for the CADviewer data viewer
	/// </summary>
	internal class CADviewerViewModel : PropertyNotifyBase, UnifiedGUI.Model.ISplitPanel
	{
		#region Member Variables
		// main model of the application
		private readonly CADviewerModel _model;
		#endregion


		#region Constructors

		/// <summary>
		/// Initialises a new instance of the CADviewerViewModel.
		/// </summary>
		/// <param name="model">The model that the CADViewer view on.</param>
		public CADviewerViewModel(CADviewerModel model)
		{
			_model = model;
			// Every model change is raised again under the same name. Properties derived from the
			// model must also be raised here, or their bindings go stale.
			_model.PropertyChanged += (s, a) =>
			{
				OnPropertyChanged(a.PropertyName);

				// Trigger update of the IsEmpty property based on IsViewing one
				// (since the search/selection panel take care of this one)
				if (a.PropertyName == "IsViewing") OnPropertyChanged("IsEmpty");
				// Trigger update of the HasImage property based on MainImage one
				// (used by search/selection as well)
				else if (a.PropertyName == "MainImage")
				{
					OnPropertyChanged("HasImage");
					OnPropertyChanged("UseDefaultImage");
				}
			}
			;
		}
		#endregion


		#region ISplitPanel Implementation
		/// <summary>
		/// Gets the default name of the view.
		/// </summary>
		public string Name { get { return "Viewer"; } }

		/// <summary>
		/// Gets the associated title bar image.
		/// </summary>
		public string Image { get { return "pack://Application:,,,/UnifiedGUI;component/Images/viewer_2_16.png"; } }

		/// <summary>
		/// Processes special args that should be sent to the view.  This is usually
		/// where show view with data is handled.
		/// </summary>
		/// <param name="args">The args to be processed.</param>
		/// <returns>Always null.</returns>
		public object ProcessArgs(params object[] args)
		{
			// No need to do anything special since the model take care of all
			// opening/closing behaviour
			return null;
		}
		#endregion


		#region Binding Properties

		/// <summary>
		/// Gets the IsEmpty property from the model.
		/// </summary>
		public bool IsEmpty { get { return !_model.IsViewing; } }

		/// <summary>
		/// Returns true if the viewer is showing the model
		/// </summary>
		public bool IsViewing { get { return _model.IsViewing; } }

		/// <summary>
		/// Gets the HasImage property from the model
		/// </summary>
		public bool HasImage { get { return !UseDefaultImage; } }

		/// <summary>
		/// Gets the UseDefaultImage property from the model
		/// </summary>
		public bool UseDefaultImage { get { return string.IsNullOrEmpty(_model.MainImage); } }

		/// <summary>
		/// Gets the MainImage proprety from the model, will be the default name if none found
		/// </summary>
		public string MainImage
		{
			get
			{
				// When the model image is null or empty, the title-bar icon is used instead.
				if (!HasImage) return Image;
				return _model.MainImage;
			}
		}

		/// <summary>
		/// Gets the model RendererView and ensure it doesn't have a parent anymore
		/// if reparented too often this is needed to avoid error
		/// </summary>
		public UIElement RendererView
		{
			get
			{
				// A UIElement can have only one logical parent. Clearing the previous
				// ContentControl's content lets the view be placed in a new host. A parent of any
				// other type is left attached.
				var view = _model.RendererView;
				var parent = LogicalTreeHelper.GetParent(view);
				if (parent is ContentControl) (parent as ContentControl).Content = null;
				return view;
			}
		}
		#endregion


		#region Drag'n Drop

		public void DragOverEvent(DragEventArgs e)
		{
			// When the product structure view reports that it can't take this drag, the drop is
			// refused here.
			if (!(bool)ServiceLocator.ViewPanel.ShowView("Product Structure", false, e))
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
			}
		}

		public void FileDropEvent(DragEventArgs e)
		{
			// Data formats are tried in this order: activity first, then external data, then a
			// file list. The first one present wins.
			var data = e.Data.GetDataPresent("ACTIVITY") ? e.Data.GetData("ACTIVITY")
					 : e.Data.GetDataPresent("EXTERNAL") ? e.Data.GetData("EXTERNAL")
					 : e.Data.GetData(DataFormats.FileDrop);
			// When no data is found, the drop is ignored and no message is shown.
			if (data != null)
			{
				if (data is UnifiedGUI.CADverter.Model.IActivityModel || data is UnifiedGUI.Model.IExternalViewData)
				{
					ServiceLocator.ViewPanel.ShowView("Product Structure", false, data, true);
				}
				else if (data is string[])
				{
					// Exactly one file is accepted. An empty list and a list of several files both
					// show the one-file message.
					if ((data as string[]).Length == 1)
						ServiceLocator.ViewPanel.ShowView("Product Structure", false, (data as string[])[0], true);
					else
						ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", "Only one file can be viewed at a time.");
				}
				else
				{
					ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", "The items dropped are of an invalid type.");
				}
			}
		}
		#endregion
	}
}
