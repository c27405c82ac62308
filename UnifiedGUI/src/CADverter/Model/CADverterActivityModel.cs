/*
 * Backs the activity list view by holding the current selection in _selectedActivities, answering
 * which commands apply to it, and carrying those commands out. Many single-item members read
 * _selectedActivities[0] without checking the count, so callers must first confirm a selection
 * through HasSingleActivity or similar checks. Re-running hands each eligible activity to
 * CADverterTranslationModel.ReRunTranslation, which updates that same activity. Re-processing
 * instead looks up translator legs for the system, builds a new translation model, and runs it
 * only after the user confirms in a dialog. The re-run rules mirror BatchActivityModel.CanReRun,
 * but removal here does not accept BatchHold.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnifiedGUI.CADverter.ViewModel;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
	/// <summary>
	/// Model for Translations in the translator framework.
	/// </summary>
	class CADverterActivityModel
	{
		public const string NAME = "Translator Activity";
		public static string ICON = "render_wire_frame_3_16.png";

		readonly IActivities _activities;
		readonly ITranslators _translators;
		/// <summary>
		/// Nothing in this class adds to the selection; it only reads it and clears it in
		/// RemoveActivities.
		/// </summary>
		readonly ObservableCollection<IActivityModel> _selectedActivities = new ObservableCollection<IActivityModel>();

		public CADverterActivityModel(IActivities activities, ITranslators translators)
		{
			_activities = activities;
			_translators = translators;
		}

		public ObservableCollection<IActivityModel> Translations
		{ get { return _activities.Activities; } }

		public ObservableCollection<IActivityModel> SelectedActivities
		{ get { return _selectedActivities; } }

		/// <summary>
		/// Throws if nothing is selected; it reads only the first selected item.
		/// </summary>
		public bool IsInternal
		{ get { return _selectedActivities[0].IsInternal; } }

		public object GetDragData(string format = null)
		{
			// Can only drag one activity at a time!
			if (_selectedActivities.Count == 1)
			{
				var activity = _selectedActivities[0];

				// A null format produces a file drag for Explorer. Any other format hands over the
				// activity object itself.
				if (format == null)
				{
					// Return System.String[] of files in explorer drag/drop
					if (File.Exists(activity.OutputName))
					{
						return new string[] { activity.OutputName };
					}
					else if (activity.IsWrite)
					{
						var readActivity = _activities.Get(activity.ReadID);

						if (readActivity != null && File.Exists(readActivity.OutputName))
						{
							return new string[] { _activities.Get(activity.ReadID).OutputName };
						}
					}

					// When there is no file to drag, the user is told through the status bar and
					// null is returned.
					ServiceLocator.Status.StatusMessage("No output available for " + activity.DisplayName);
					return null;
				}
				else
				{
					// Return custom object for DataFormat.UnifiedActivity drag/drop in the global
					// drag-drop service in the framework
					return activity;
				}
			}
			return null;
		}

		public bool HasSingleActivity()
		{
			return _selectedActivities.Count == 1;
		}

		public bool HasSingleCompletedActivity()
		{
			return _selectedActivities.Count == 1 && _selectedActivities[0].HasCompleted;
		}

		public bool HasOutput()
		{
			// Precedence is the same as in BatchActivityModel.HasOutput: (write or export, and
			// FileName exists) or (direct, and OutputFileName exists).
			return (_selectedActivities[0].IsWrite || _selectedActivities[0].IsExport)
				&& File.Exists(_selectedActivities[0].FileName)
				|| (_selectedActivities[0].IsDirect && File.Exists((_selectedActivities[0] as DirectActivityModel).OutputFileName));
		}

		public string GetOutputPath()
		{
			return Path.GetDirectoryName(_selectedActivities[0].IsDirect
				? (_selectedActivities[0] as DirectActivityModel).OutputFileName
				: _selectedActivities[0].OutputName);
		}

		public bool AreAnyActivitiesRunning()
		{
			foreach (var activity in _selectedActivities)
			{
				// Batched activities count as idle even if they are stoppable, because they run
				// inside the batch script rather than on their own. StopActivities applies the
				// same test.
				if (!activity.HasCompleted && activity.CanStop && activity.Status != ActivityStatus.Batched)
				{
					return true;
				}
			}
			return false; // Can't stop activity that is idle
		}

		public bool HasSingleWithStructure()
		{
			// A structure is available for a direct activity whose input file exists, or for a
			// non-export component activity that has a cached structure file.
			return HasSingleActivity() && (
				(_selectedActivities[0].IsDirect && File.Exists(_selectedActivities[0].FileName))
				|| (!_selectedActivities[0].IsExport && _selectedActivities[0] is IComponentActivity && ServiceLocator.Cache.HasStructureFile(_selectedActivities[0].ID)));
		}

		public bool HasSingleWithViewableOutput()
		{
			// The output counts as viewable only if some translator read leg accepts the direct
			// output file.
			return HasSingleActivity() && _selectedActivities[0].IsDirect
				&& File.Exists((_selectedActivities[0] as DirectActivityModel).OutputFileName)
				&& _translators.GetReadLegForFile((_selectedActivities[0] as DirectActivityModel).OutputFileName) != null;
		}

		public bool CanRemoveAnyActivity()
		{
			foreach (var activity in _selectedActivities)
			{
				if (CanRemove(activity))
					return true;
			}
			return false;
		}

		public void ShowLog()
		{
			ServiceLocator.ViewPanel.ShowView("Translator Logs", true, _selectedActivities[0]);
		}

		public void ShowStructure()
		{
			if(_selectedActivities.Count > 0)
				ServiceLocator.ViewPanel.ShowView("Product Structure", true, _selectedActivities[0]);
		}

		public void ShowStructureOut()
		{
			if (_selectedActivities.Count > 0)
				ServiceLocator.ViewPanel.ShowView("Product Structure", true, (_selectedActivities[0] as DirectActivityModel).OutputFileName);
		}

		public void StopActivities()
		{
			foreach (var activity in _selectedActivities)
			{
				if (!activity.HasCompleted && activity.CanStop && activity.Status != ActivityStatus.Batched)
				{
					activity.Kill();
				}
			}
		}

		public bool CanReRunAnyActivity()
		{
			foreach (var activity in _selectedActivities)
			{
				if (CanReRun(activity))
					return true;
			}
			return false;
		}

		public bool CanReProcessActivity()
		{
			if (_selectedActivities.Count == 1)
			{
				// Structure and export activities are excluded here even when CanReRun would
				// accept them.
				if (_selectedActivities[0].IsRead || _selectedActivities[0].IsWrite ||  _selectedActivities[0].IsDirect)
				{
					return CanReRun(_selectedActivities[0]);
				}
			}
			return false;
		}

		/// <summary>
		/// This calls the CADverterTranslationModel.ReRunTranslation which in turn updates an existing
		/// activity.
		/// </summary>
		public void ReRunActivities()
		{
			foreach (var activity in _selectedActivities)
			{
				if (CanReRun(activity))
				{
					var model = new CADverterTranslationModel(activity);

					// A failed re-run shows a message, and the loop continues with the remaining
					// selection.
					if (!model.ReRunTranslation(true))
					{
						ServiceLocator.Dialog.ShowMessage(this, "Re-run Translation", "The activity could not be re-run at this time:\n\n  " + activity.DisplayName + "\n\nThis can be caused if one or more files are opened in another application.\n\nPlease close all other applications are try again.");
					}
				}
			}
		}

		/// <summary>
		/// This calls the CADverterTranslationModel.RunTranslation which in turn creates a new
		/// activity and then runs the corresponding application once confirmed in a dialog.
		/// </summary>
		public void ReProcessActivity(object viewModel)
		{
			CADverterTranslationModel model = null;
			var activity = _selectedActivities[0];

			if (activity.IsDirect)
			{
				// A direct translator is looked up by source system and SystemWrite. If none is
				// found, model stays null and nothing runs.
				var direct = _translators.GetDirectTranslator(activity.System, (activity as DirectActivityModel).SystemWrite);

				if (direct != null)
					model = new CADverterTranslationModel(_activities, null, direct, activity.FileName);
			}
			else
			{
				// Only the leg matching the activity's kind is looked up. The other leg is passed
				// as null to the model.
				var read = activity.IsRead ? _translators.GetReadLegForName(activity.System) : null;
				var write = activity.IsWrite ? _translators.GetWriteLegForName(activity.System) : null;

				if (read != null || write != null)
					model = new CADverterTranslationModel(_activities, read, write, activity.FileName);
			}

			if (model != null)
			{
				// The translation is confirmed in a Yes/No dialog
				var confirmDialog = new ConfirmTranslationViewModel(model);

				// ShowDialog returns a nullable bool, so a closed dialog (null) is treated the
				// same as No.
				if (ServiceLocator.Dialog.ShowDialog(viewModel, confirmDialog) == true)
				{
					model.RunTranslation();
				}
			}
		}

		public void RemoveActivities()
		{
			foreach (var activity in new List<IActivityModel>(_selectedActivities)) // Copy as we are deleting from the collection!
			{
				if (CanRemove(activity))
				{
					// For a locked activity, the Product Structure view is shown with "Remove".
					// Locked is checked again afterwards, so the activity is removed if it became
					// unlocked by then.
					if (activity.Locked)
					{
						ServiceLocator.ViewPanel.ShowView("Product Structure", false, "Remove");
					}

					if (!activity.Locked)
					{
						_activities.Remove(activity);
					}
				}
			}

			// The whole selection is cleared, including activities that could not be removed.
			_selectedActivities.Clear();
		}

		public AuditTrailViewModel CreateAuditTrail()
		{
			// A read activity is looked up only for write activities; otherwise the audit trail
			// gets null.
			return new AuditTrailViewModel(_selectedActivities[0],
				_selectedActivities[0].IsWrite ? _activities.Get(_selectedActivities[0].ReadID) : null);
		}

		public ActivityPropertiesViewModel CreateProperties()
		{
			// A ReadID of -1 passes null instead of looking up a read activity.
			return new ActivityPropertiesViewModel(_selectedActivities[0], _selectedActivities[0].ReadID == -1 ? null : _activities.Get(_selectedActivities[0].ReadID));
		}

		/// <summary>
		/// The non-short-circuit | evaluates both counts; the result is the same as with ||.
		/// </summary>
		public bool HasActivities
		{ get { return _activities.Activities.Count > 0 | _activities.BatchActivities.Count > 0; } }

		private bool CanReRun(IActivityModel activity)
		{
			if (!activity.Locked && activity.HasCompleted)
			{
				if (activity.IsRead)
				{
					return File.Exists(activity.FileName) && activity.CADverter != null;
				}
				else if (activity.IsWrite)
				{
					return ServiceLocator.Cache.HasViewerFile(activity.ReadID) && activity.CADverter != null;
				}
				else if (activity.IsDirect)
				{
					return File.Exists(activity.FileName) && activity.CADverter != null;
				}
				else if (activity.IsStructure)
				{
					return File.Exists(activity.FileName)
						&& ServiceLocator.Translators.GetPSOWrite() != null
						&& activity.CADverter != null;
				}
				else if (activity.IsExport)
				{
					return File.Exists(ServiceLocator.Cache.GetStructureFile(activity.ID))
						&& ServiceLocator.Translators.GetPSORead() != null
						&& activity.CADverter != null;
				}
			}
			return false;
		}

		private bool CanRemove(IActivityModel activity)
		{
			// Batched activities can be removed here, but BatchHold ones cannot.
			return activity.HasCompleted || activity.Status == ActivityStatus.Batched;
		}
	}
}
