using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// Backs the batch panel: it wraps the batch model, tracks the grid selection and exposes the
    /// queue commands.
    /// </summary>
    internal class BatchActivityViewModel : PropertyNotifyBase, ISplitPanel
    {
        #region Plug-in Properties
        public string Name
        {
            get { return "Translator Batch"; }
        }

        public string Image
        {
            get { return "pack://Application:,,,/UnifiedGUI;component/Images/" + BatchActivityModel.ICON; }
        }

        public object ProcessArgs(params object[] args)
        {
            // Only a single activity argument is accepted; it replaces the whole selection on the
            // dispatcher thread because the collection is bound to the UI.
            if (args != null && args.Length == 1 && args[0] is IActivityModel)
            {
                ServiceLocator.Dispatcher.Invoke(() =>
                {
                    _selectedActivities.Clear();
                    _selectedActivities.Add(args[0] as IActivityModel);
                });
            }

            return null;
        }
        #endregion

        private readonly BatchActivityModel _model;
        private ICollectionView _groupView;
        private RelayCommand _holdCommand;
        private RelayCommand _releaseCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _propertiesCommand;
        private RelayCommand _batchRunCommand;
        private RelayCommand _batchStopCommand;
        private RelayCommand _updateResultsCommand;
        private RelayCommand _exportCommand;

        private readonly ObservableCollection<IActivityModel> _selectedActivities = new ObservableCollection<IActivityModel>();

        /// <summary>
        /// The constructor for the view model.
        /// </summary>
        public BatchActivityViewModel(BatchActivityModel model)
        {
            _model = model;
            // Every model property change is forwarded under the same name, so the pass-through
            // properties below stay bound without their own notifications.
            _model.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged(e.PropertyName);

                // The refresh is posted to the dispatcher, since a model notification can arrive
                // off the UI thread.
                if (e.PropertyName == nameof(_model.HasActivities))
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() => RefreshGroupView()));
            };
        }

        #region Model Properties

        /// <summary>
        /// Gets the activities list.
        /// </summary>
        /// <remarks>
        /// The Activity List expected by the framework.
        /// </remarks>
        public ObservableCollection<IActivityModel> ActivityList
        {
            get { return _model.BatchActivities; }
        }

        /// <summary>
        /// Gets the collection of selected activities from the record list.
        /// </summary>
        public ObservableCollection<IActivityModel> SelectedActivities
        {
            get { return _selectedActivities; }
        }

        /// <summary>
        /// Indicates if there are records in the data grid.
        /// </summary>
        public bool HasActivities
        {
            get { return _model.HasActivities; }
        }

        /// <summary>
        /// Gets if the batch is currently running.
        /// </summary>
        public bool IsBatchRunning
        {
            get { return _model.IsBatchRunning; }
        }
        #endregion

        #region Commands
        /// <summary>
        /// For putting batched activities on hold.
        /// </summary>
        public RelayCommand HoldCommand
        {
            get
            {
                if (_holdCommand == null)
                {
                    // A parameter that is not an activity arrives as null, and null means act on
                    // the whole selection.
                    _holdCommand = new RelayCommand(p =>
                    {
                        PutActivitiesOnHold(p as IActivityModel);
                    },
                    p =>
                    {
                        return HasBatchSelection();
                    });
                }
                return _holdCommand;
            }
        }

        /// <summary>
        /// For releasing held activities back into the batch.
        /// </summary>
        public RelayCommand ReleaseCommand
        {
            get
            {
                if (_releaseCommand == null)
                {
                    _releaseCommand = new RelayCommand(p =>
                    {
                        ReleaseHeldActivities(p as IActivityModel);
                    },
                    p =>
                    {
                        return HasHeldSelection();
                    });
                }
                return _releaseCommand;
            }
        }

        /// <summary>
        /// For deleting selected activities from grid.
        /// </summary>
        public RelayCommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                {
                    _removeCommand = new RelayCommand(p =>
                    {
                        RemoveSelectedActivities(p as IActivityModel);
                    },
                    p =>
                    {
                        // Removal is offered only when the model accepts at least one of the
                        // selected activities.
                        return HasSelection() && _model.CanRemoveAnyActivity(_selectedActivities);
                    });
                }
                return _removeCommand;
            }
        }

        /// <summary>
        /// For refreshed selected activity results.
        /// </summary>
        public RelayCommand UpdateResultsCommand
        {
            get
            {
                if (_updateResultsCommand == null)
                {
                    _updateResultsCommand = new RelayCommand(p =>
                    {
                        RefreshActivities(p as IActivityModel);
                    },
                    p =>
                    {
                        // Depends on the model's activity list, not on the selection, so a refresh
                        // with no selection covers every activity.
                        return HasActivities;
                    });
                }
                return _updateResultsCommand;
            }
        }

        /// <summary>
        /// For displaying properties of selected activity.
        /// </summary>
        public RelayCommand PropertiesCommand
        {
            get
            {
                if (_propertiesCommand == null)
                {
                    _propertiesCommand = new RelayCommand(p =>
                    {
                        // The can-execute check allows exactly one selected activity, so index 0
                        // always exists here.
                        ShowProperties(_selectedActivities[0]);
                    },
                    p =>
                    {
                        return HasSingleSelection();
                    });
                }
                return _propertiesCommand;
            }
        }

        /// <summary>
        /// For starting the batch process.
        /// </summary>
        public RelayCommand RunBatchCommand
        {
            get
            {
                if (_batchRunCommand == null)
                {
                    _batchRunCommand = new RelayCommand(p =>
                    {
                        RunBatchProcess();
                    },
                    p =>
                    {
                        // Needs at least one activity still Batched; held activities alone do not
                        // allow a run.
                        return ((!IsBatchRunning) && HasBatchActivities());
                    });
                }
                return _batchRunCommand;
            }
        }

        /// <summary>
        /// For stopping the batch process.
        /// </summary>
        public RelayCommand StopBatchCommand
        {
            get
            {
                if (_batchStopCommand == null)
                {
                    _batchStopCommand = new RelayCommand(p =>
                    {
                        _model.CancelBatch();
                    },
                    p =>
                    {
                        return IsBatchRunning;
                    });
                }
                return _batchStopCommand;
            }
        }

        /// <summary>
        /// For exporting the batch activities to a command(batch) file.
        /// </summary>
        public RelayCommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                {
                    _exportCommand = new RelayCommand(p =>
                    {
                        OnExport();
                    },
                    p =>
                    {
                        // Uses the same rule as running, so an export is never written while the
                        // queue is running or when nothing is Batched.
                        return ((!IsBatchRunning) && HasBatchActivities());
                    });
                }
                return _exportCommand;
            }
        }
        #endregion

        /// <summary>
        /// Sets the view source that will be used for filtering, sorting, and grouping.
        /// </summary>
        /// <param name="viewSource">The collection view source to use.</param>
        public void SetViewSource(CollectionViewSource viewSource)
        {
            // Must be called before hold, release, refresh or run can regroup the grid; until then
            // those refreshes do nothing.
            _groupView = viewSource.View;
        }

        /// <summary>
        /// Status changes do not regroup the grid by themselves, so each status-changing action
        /// calls this afterwards.
        /// </summary>
        private void RefreshGroupView()
        {
            if (_groupView != null)
                _groupView.Refresh();
        }

        /// <summary>
        /// Determines if any one activity exists in the selected list.
        /// </summary>
        /// <returns></returns>
        private bool HasSingleSelection()
        {
            return (_selectedActivities.Count == 1);
        }

        /// <summary>
        /// Determines if any activities exist in the selected list.
        /// </summary>
        /// <returns></returns>
        private bool HasSelection()
        {
            return (_selectedActivities.Count > 0);
        }

        /// <summary>
        /// Determines if any of the selected activities are in the batch process list.
        /// </summary>
        /// <returns></returns>
        private bool HasBatchSelection()
        {
            foreach (IActivityModel activity in _selectedActivities)
            {
                if (activity.Status == ActivityStatus.Batched)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if any of the selected activities are in the held list.
        /// </summary>
        /// <returns></returns>
        private bool HasHeldSelection()
        {
            foreach (IActivityModel activity in _selectedActivities)
            {
                if (activity.Status == ActivityStatus.BatchHold)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if any of the activities are in the batch process list.
        /// </summary>
        /// <returns></returns>
        private bool HasBatchActivities()
        {
            foreach (IActivityModel activity in _model.BatchActivities)
            {
                if (activity.Status == ActivityStatus.Batched)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Initiates the remove calls in the model
        /// </summary>
        private void RemoveSelectedActivities(IActivityModel activity)
        {
            if (activity != null)
            {
                // Removal also deletes cached files, so each path asks for confirmation before
                // calling the model.
                if (ServiceLocator.Dialog.ShowYesNoMessage(this, "Remove Batch Translation Activity", "Are you sure that you want to remove the Batch Translation (and all cached files)?"))
                {
                    _model.RemoveActivities(new IActivityModel[] { activity });
                    // When the removal empties the list, an application-wide flag is set under the
                    // key "ResetActivityCount".
                    if (!HasActivities)
                        Application.Current.Properties["ResetActivityCount"] = "True";
                }
            }
            else
            {
                if (ServiceLocator.Dialog.ShowYesNoMessage(this, "Remove Batch Translation Activity", "Are you sure that you want to remove all selected Batch Translations (and all cached files)?"))
                {
                    _model.RemoveActivities(_selectedActivities);
                    if (!HasActivities)
                        Application.Current.Properties["ResetActivityCount"] = "True";
                }
            }
        }

        /// <summary>
        /// Initiates the properties view call for the selected activity.
        /// </summary>
        private void ShowProperties(IActivityModel activity)
        {
            // The second argument is the model's record for the same read ID, so the dialog gets
            // both the selected item and its stored activity.
            using (ActivityPropertiesViewModel batchPropertiesViewModel = new ActivityPropertiesViewModel(activity, _model.GetActivity(_selectedActivities[0].ReadID)))
            {
                ServiceLocator.Dialog.ShowDialog(this, batchPropertiesViewModel);
            }
        }

        /// <summary>
        /// Sets the selected activities into a hold status.
        /// </summary>
        private void PutActivitiesOnHold(IActivityModel activity)
        {
            // Only Batched activities change here; held, finished and other states are left alone,
            // so pressing hold twice changes nothing more.
            if (activity != null)
            {
                // Toggle Status
                if (activity.Status == ActivityStatus.Batched)
                    activity.Status = ActivityStatus.BatchHold;
            }
            else
            {
                foreach (IActivityModel selected in _selectedActivities)
                {
                    // Toggle Status
                    if (selected.Status == ActivityStatus.Batched)
                        selected.Status = ActivityStatus.BatchHold;
                }
            }

            RefreshGroupView();
        }

        /// <summary>
        /// Release the selected activities from a hold status.
        /// </summary>
        private void ReleaseHeldActivities(IActivityModel activity)
        {
            // The reverse of hold: only BatchHold moves back to Batched, other states are
            // untouched.
            if (activity != null)
            {
                // Toggle Status
                if (activity.Status == ActivityStatus.BatchHold)
                    activity.Status = ActivityStatus.Batched;
            }
            else
            { 
                foreach (IActivityModel selected in _selectedActivities)
                {
                    // Toggle Status
                    if (selected.Status == ActivityStatus.BatchHold)
                        selected.Status = ActivityStatus.Batched;
                }
            }

            RefreshGroupView();
        }

        private void RunBatchProcess()
        {
            // The completion callback may run off the UI thread, so the regroup is posted to the
            // dispatcher.
            _model.ExecuteBatch(result =>
            {
                if (UIPropertyData.IsNotifyingBatchResults)
                {
                    ServiceLocator.Status.AddNotification(BatchActivityModel.NAME, result ? "The batch translations have completed." : "The batch translations did not complete.", BatchActivityModel.NAME);
                }
                ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RefreshGroupView();
                }));
            });
        }

        /// <summary>
        /// Call to export a selected file as a batch file.
        /// </summary>
        private void OnExport()
        {
            // Starts from the last export path and stores the new one only when the dialog is
            // confirmed; a cancel leaves the saved path as it was.
            string filename = PropertyData.BatchExportFile;
            if (ServiceLocator.Dialog.ShowSaveFileDialog(this, "Export Batch File", ref filename, @"Batch Files|*.cmd") == true)
            {
                PropertyData.BatchExportFile = filename;

                _model.Export(filename);
            }
        }


        /// <summary>
        /// Updates the activity results by reading the log files
        /// </summary>
        private void RefreshActivities(IActivityModel activity)
        {
            // A specific activity refreshes just that one; with no parameter every activity in the
            // list is refreshed, not just the selection.
            if (activity != null)
            {
                _model.RefreshActivity(activity);
            }
            else
            {
                _model.RefreshActivities(ActivityList);
            }

            RefreshGroupView();
        }
    }
}
