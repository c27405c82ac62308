/*
 * Manages the queue of batched translation activities. Every activity whose status is Batched is
 * written into a temporary .cmd script, which runs as a single external process; on exit, each
 * queued activity's status is refreshed and any that became Ready move back to the main activity
 * list. _batchProcess is the shared state: it is non-null while a batch runs, gates
 * CanExecuteBatch and IsBatchRunning, and is cleared only in the exit callback. ExecuteBatch calls
 * Export first so the script exists before it is started. HasActivities is a computed property, so
 * its change notifications are raised by hand when the queue gains its first item or becomes
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
	class BatchActivityModel : PropertyNotifyBase
	{
		readonly IActivities _activities;
		readonly ITranslators _translators;
		readonly string _batchFileName;

		Process _batchProcess;

		public const string NAME = "Translator Batch";
		public static string ICON = "options_schedule_16.png";

		static readonly char[] ShellSpecialChars = { ' ', '&', '|', '<', '>', '^', '(', ')' };

		public BatchActivityModel(IActivities activities, ITranslators translators)
		{
			_activities = activities;
			_translators = translators;
			// The unique name is chosen once per instance, so every ExecuteBatch on this model
			// rewrites and reuses the same temp path.
			_batchFileName = Paths.GetUniqueFileName(Path.Combine(Paths.TempPath, "batch.cmd"));

			_activities.BatchActivities.CollectionChanged += (s, e) =>
			{
				// Only the empty-to-non-empty transition is signalled here: an Add that leaves
				// exactly one item. The non-empty-to-empty transition is signalled in
				// RemoveActivities.
				if (_activities.BatchActivities.Count == 1 && e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
				{
					OnPropertyChanged("HasActivities");
				}
			};
		}

		public System.Collections.ObjectModel.ObservableCollection<IActivityModel> BatchActivities
		{ get { return _activities.BatchActivities; } }

		public bool HasActivities
		{ get { return BatchActivities.Count > 0; } }

		public bool HasAnyActivities
		{ get { return _activities.Activities.Count > 0 | BatchActivities.Count > 0; } }

		public bool IsBatchRunning
		{ get { return _batchProcess != null; } }

		public bool CanRemoveAnyActivity(IEnumerable<IActivityModel> activities)
		{
			foreach (var activity in activities)
			{
				if (CanRemove(activity))
					return true;
			}
			return false;
		}

		public bool CanReRunAnyActivity(IEnumerable<IActivityModel> activities)
		{
			foreach (var activity in activities)
			{
				if (CanReRun(activity))
					return true;
			}
			return false;
		}

		#region Batch Execution

		public bool CanExecuteBatch()
		{
			return _batchProcess == null;
		}

		public bool HasOutput(IActivityModel activity)
		{
			// && binds tighter than ||, so this reads as (write or export, and FileName exists) or
			// (direct, and OutputFileName exists). Direct activities are assumed to be
			// DirectActivityModel instances.
			return (activity.IsWrite || activity.IsExport) && File.Exists(activity.FileName)
				|| (activity.IsDirect && File.Exists((activity as DirectActivityModel).OutputFileName));
		}

		public bool HasActivityCompleted(IActivityModel activity)
		{
			return activity.HasCompleted;
		}

		public string GetOutputPath(IActivityModel activity)
		{
			return Path.GetDirectoryName(activity.IsDirect ? (activity as DirectActivityModel).OutputFileName : activity.OutputName);
		}

		public IActivityModel GetActivity(int id)
		{
			return _activities.Get(id);
		}

		public void ResetActivities(IEnumerable<IActivityModel> activities)
		{
			foreach (var activity in activities)
			{
				if (CanReRun(activity))
				{
                    // Status reset to ensure changed to Batched
                    activity.Status = ActivityStatus.Batched;
                    var model = new CADverterTranslationModel(activity);
					model.ReRunTranslation(false);
                    // Status reset to Batched - otherwise "Ready"
                    activity.Status = ActivityStatus.Batched;
                }
			}
		}

		public void RemoveActivities(IEnumerable<IActivityModel> activities)
		{
			// The activities are copied first because the caller may pass BatchActivities itself,
			// which RemoveBatch modifies during the loop.
			var activitieGroup = new List<IActivityModel>(activities);

			foreach (var activity in activitieGroup)
			{
				if (CanRemove(activity))
				{
					// Locked activities stay queued even when CanRemove allows them.
					if (!activity.Locked)
					{
						_activities.RemoveBatch(activity);
					}
				}
			}

			// The empty state is signalled only after all removals, matching the Add-only handler
			// in the constructor.
			if (!HasActivities)
			{
				OnPropertyChanged("HasActivities");
			}
		}

		public void RefreshActivity(IActivityModel activity)
		{
			CADverterTranslationModel.UpdateActivityStatus(activity, 0);

			// Only activities that come back as Ready leave the batch queue. Other statuses stay
			// queued.
			if (activity.Status == ActivityStatus.Ready)
			{
				// Marshal back on to UI thread before updating collections
				ServiceLocator.Dispatcher.BeginInvoke(new Action(() => 
				{
					// The removal is queued on the dispatcher, so it runs after this method
					// returns and possibly after later refreshes.
					_activities.BatchActivities.Remove(activity);
					_activities.Activities.Add(activity);
				}));
			}
		}

		public void RefreshActivities(IEnumerable<IActivityModel> activities)
		{
			// The activities are copied because ExecuteBatch passes BatchActivities, which the
			// queued removals change.
			var activitiesCopy = new List<IActivityModel>(activities);

			for (var counter = activitiesCopy.Count - 1; counter >= 0; --counter)
			{
				RefreshActivity(activitiesCopy[counter]);
			}
		}

		public void Export(string fileName)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				using (StreamWriter sw = new StreamWriter(fs))
				{
					WriteBatchHeader(sw);

					foreach (var activity in BatchActivities)
					{
						// Only Batched entries are written. BatchHold and any other statuses are
						// skipped and stay in the queue.
						if (activity.Status != ActivityStatus.Batched)
							continue;

						// Allow batch write for STRUCTURE clashes
						// If write action for a normal structure file we clear the status to start
						if (activity.IsExport)
						{
							activity.Status = ActivityStatus.Initialising;
						}

						// Each command's output is redirected to the activity's cached screen
						// file, and each command gets its own call line followed by a blank line.
						sw.WriteLine("call " + BuildCommand(activity.GetCommands(), ServiceLocator.Cache.GetScreenFile(activity.ID)));
						sw.WriteLine();

						if (activity.IsExport)
						{
							activity.Status = ActivityStatus.Batched;
						}
					}
				}
			}
		}

		public void ExecuteBatch(Action<bool> callback)
		{
			Export(_batchFileName);

			// The exit handler clears _batchProcess before raising IsBatchRunning so that
			// listeners read false. It refreshes the queue and then reports success only for exit
			// code 0. The finally block deletes the script even if the refresh or the callback
			// throws.
			_batchProcess = ServiceLocator.Process.RunProcess(_batchFileName, null, (s, a) =>
			{
				try
				{
					_batchProcess = null;
					OnPropertyChanged("IsBatchRunning");
					RefreshActivities(BatchActivities);
					callback((s as Process).ExitCode == 0);
				}
				finally
				{
					File.Delete(_batchFileName);
				}
			});
			OnPropertyChanged("IsBatchRunning");
		}

		public void CancelBatch()
		{
			if (_batchProcess != null)
			{
				// Kill exceptions are swallowed. _batchProcess is not cleared here; that happens
				// in the exit handler set up in ExecuteBatch.
				try { _batchProcess.Kill(); }
				catch { }
			}
		}

		#endregion

		#region Private Methods

		private bool CanRemove(IActivityModel activity)
		{
			// Unlike CADverterActivityModel.CanRemove, this version also lets BatchHold entries be
			// removed.
			return activity.HasCompleted || activity.Status == ActivityStatus.Batched || activity.Status == ActivityStatus.BatchHold;
		}

		private bool CanReRun(IActivityModel activity)
		{
			// Re-running needs an unlocked, completed activity, a non-null CADverter and the
			// inputs for its kind. A write activity needs the cached viewer file of its read
			// activity. Structure and export activities need the PSO write or read translator.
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

		private void WriteBatchHeader(StreamWriter sw)
		{
			sw.WriteLine("@echo off");
			sw.WriteLine();
			sw.WriteLine("REM ---- Translator Batch File ----");
			sw.WriteLine();
		}

		private string BuildCommand(string[] args, string outfile)
		{
			string command = "";
			foreach (var arg in args)
			{
				string escarg = arg.Trim();

				// Arguments containing a space or a cmd special character are wrapped in quotes
				// with any inner quotes stripped, unless they already start with a quote. For
				// example, a&b becomes "a&b", and say "hi" now becomes "say hi now".
				if (escarg.IndexOfAny(ShellSpecialChars) >= 0 && !escarg.StartsWith("\""))
				{
					escarg = "\"" + escarg.Replace("\"", "") + "\"";
				}

				command = command + escarg + " ";
			}

			// The trailing space comes from the loop: {"x.exe","in file.dat"} with "o.txt" gives
			// x.exe "in file.dat" > "o.txt".
			return command + "> \"" + outfile + "\"";
		}

		#endregion
	}
}
