/*
 * Acts as the view model for the "Translator Logs" panel, passing data and selection through to a
 * model it builds from the supplied activities. Every property change the model raises is
 * forwarded to the view. The constructor also keeps one selected activity valid across two lists,
 * regular and batch. It uses their default collection views to pick the first item when nothing is
 * selected and to reselect when the selected item is removed. Two lazily created commands let the
 * view refresh the model or save the current log to a file the user picks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    internal class CADverterLogsViewModel : PropertyNotifyBase, ISplitPanel
    {
        #region Private Members

        /// <summary>
        /// Holds all data and selection state; the properties below read and write through to it.
        /// </summary>
        private readonly CADverterLogsModel _model;
        private RelayCommand _saveAsCommand;
        private RelayCommand _refreshCommand;

        #endregion

        #region Constructor/Destructor

        public CADverterLogsViewModel(IActivities activities)
        {
            _model = new CADverterLogsModel(activities);
            // NoXMLLog is computed here rather than in the model, so a HasXMLLog change must also
            // raise NoXMLLog or bindings to it would go stale.
            _model.PropertyChanged += (s, a) =>
            {
                OnPropertyChanged(a.PropertyName);
                if (a.PropertyName == "HasXMLLog")
                    OnPropertyChanged("NoXMLLog");
            };

            // These are the default views WPF bindings use for the same collections, so moving
            // their current item here also moves it in any bound list.
            ICollectionView activityView = CollectionViewSource.GetDefaultView(Activities);
            ICollectionView batchView = CollectionViewSource.GetDefaultView(BatchActivities);

            // select first activity
            if (!activityView.IsEmpty)
            {
                // Regular activities take priority; the batch list is only used when the regular
                // list is empty.
                activityView.MoveCurrentToFirst();
                SelectedActivity = activityView.CurrentItem as IActivityModel;
            }
            else if (!batchView.IsEmpty)
            {
                batchView.MoveCurrentToFirst();
                SelectedActivity = batchView.CurrentItem as IActivityModel;
            }

            // watch for changes to documents
            //  removing selected document, select nothing or first document

            activityView.CollectionChanged += (s, e) =>
            {
                // removed document
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove && 
                    !batchView.Contains(SelectedActivity) && !activityView.Contains(SelectedActivity))
                {
                    // Both views are checked so removing an item from one list leaves a selection
                    // in the other list alone; otherwise the first remaining regular activity is
                    // chosen, or the selection is cleared.
                    if (!activityView.IsEmpty)
                    {
                        activityView.MoveCurrentToFirst();
                        SelectedActivity = activityView.CurrentItem as IActivityModel;
                        return;
                    }
                    SelectedActivity = null;
                }
                else if (SelectedActivity == null && !activityView.IsEmpty)
                {
                    // If nothing was selected and items are added, the first regular activity
                    // becomes selected automatically.
                    activityView.MoveCurrentToFirst();
                    SelectedActivity = activityView.CurrentItem as IActivityModel;
                }
            };
            batchView.CollectionChanged += (s, e) =>
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove && 
                    !activityView.Contains(SelectedActivity) && !batchView.Contains(SelectedActivity))
                {
                    // Unlike the regular-list handler, this reselection is queued on the
                    // dispatcher, so it runs after the current change notification has finished.
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!batchView.IsEmpty)
                        {
                            batchView.MoveCurrentToFirst();
                            SelectedActivity = batchView.CurrentItem as IActivityModel;
                            return;
                        }
                        SelectedActivity = null;
                    }));
                }
                else if (SelectedActivity == null && !batchView.IsEmpty)
                {
                    // As for regular activities, an empty selection picks up the first batch item
                    // once one exists.
                    batchView.MoveCurrentToFirst();
                    SelectedActivity = batchView.CurrentItem as IActivityModel;
                }
            };
        }

        #endregion

        #region IPanel

        public string Name
        {
            get { return "Translator Logs"; }
        }

        public string Image
        {
            get { return @"pack://Application:,,,/UnifiedGUI;component/Images/document-1_16.png"; }
        }

        /// <summary>
        /// Only a single IActivityModel argument changes the selection; null, several arguments or
        /// any other type are ignored, and the result is null in every case.
        /// </summary>
        public object ProcessArgs(params object[] args)
        {
            if (args != null && args.Length == 1 && args[0] is IActivityModel)
                SelectedActivity = args[0] as IActivityModel;

            return null;
        }

        #endregion

        #region Public Properties

        public bool HasActivities { get { return _model.HasActivities; } }
        public ObservableCollection<IActivityModel> Activities { get { return _model.Activities; } }
        public ObservableCollection<IActivityModel> BatchActivities { get { return _model.BatchActivities; } }
        public bool HasTranslations { get { return _model.HasTranslations; } }
        public ObservableCollection<string> Translations { get { return _model.Translations; } }
        public IEnumerable<string> XMLLogFilters { get { return _model.XMLLogFilters; } }
        public IActivityModel SelectedActivity
        {
            get { return _model.SelectedActivity; }
            set { _model.SelectedActivity = value; }
        }

        public string SelectedTranslation
        {
            get { return _model.SelectedTranslation; }
            set { _model.SelectedTranslation = value; }
        }

        public string SelectedLog
        {
            get { return _model.SelectedLog; }
            set { _model.SelectedLog = value; }
        }

        public bool HasXMLLog { get { return _model.HasXMLLog; } }
        /// <summary>
        /// Always the inverse of HasXMLLog, so the view can bind visibility to either state.
        /// </summary>
        public bool NoXMLLog { get { return !HasXMLLog; } }
        public string LogText { get { return _model.LogText; } }
        public string XMLLogFile { get { return _model.XMLLogFile; } }
        public bool WordWrap 
        {
            get { return _model.WordWrap; }
            set 
            { 
                // The value is stored in the model first, then a WordWrap notification is raised
                // from here.
                _model.WordWrap = value;
                OnPropertyChanged("WordWrap");
            }
        }

        #endregion

        #region Public Commands

        public ICommand SaveAsCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same instance; the
                // command parameter is ignored.
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand((param) =>
                    {
                        OnSaveAs();
                    }); 
                }
                return _saveAsCommand;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                if (_refreshCommand == null)
                {
                    // Refresh is delegated to the model; the resulting property changes reach the
                    // view through the forwarding handler.
                    _refreshCommand = new RelayCommand((param) =>
                    {
                        _model.Refresh();
                    });
                }
                return _refreshCommand;
            }
        }

        #endregion

        #region Private Methods

        private void OnSaveAs()
        {
            // The model's suggested name is the dialog's starting value; passed by ref, it comes
            // back as the path the user chose.
            string logFile = _model.GenerateSaveFileName();

            // Saving only happens when the dialog result equals true; cancelling does nothing.
            if (ServiceLocator.Dialog.ShowSaveFileDialog(this, "Save translator Log File", ref logFile,
                "All Files|*.*|Text Files|*.txt") == true)
            {
                // SaveAs reports failure as false, and the user is then pointed to the event log.
                if (!_model.SaveAs(logFile))
                    ServiceLocator.Dialog.ShowErrorMessage(this, "File Error", "Failed to save log file.\n\nCheck the event log for details.");

            }
        }

        #endregion
    }
}
