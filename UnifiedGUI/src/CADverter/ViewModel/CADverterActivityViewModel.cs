/*
 * Exposes a CADverterActivityModel to the activity panel. The translation list and the selection
 * come straight from the model. Each command pairs a model action with a model query that enables
 * it, and is created on first access and then reused. ProcessArgs lets other code select one
 * activity, changing the selection through the dispatcher so that the bound collection is changed
 * on the UI thread. A handler on the translations collection re-announces HasActivities after
 * every add or remove. Removing asks for confirmation first, and when it empties the list it sets
 * an application-wide flag.
 */
using System.Collections.ObjectModel;
using System.Windows;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;
using UnifiedGUI.ViewExtensions;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// Backs the "Translator Activity" panel: the list of translations with its selection, their
    /// commands, and the output of the selected translation to drag out.
    /// </summary>
    internal class CADverterActivityViewModel : PropertyNotifyBase, ISplitPanel, IDragSource
    {
        #region Plug-in Properties
        public string Name
        {
            get { return CADverterActivityModel.NAME; }
        }

        public string Image
        {
            // The icon name from the model is appended to a pack URI pointing into the UnifiedGUI
            // assembly's Images folder.
            get { return "pack://Application:,,,/UnifiedGUI;component/Images/" + CADverterActivityModel.ICON; }
        }

        /// <summary>
        /// A single activity argument becomes the selection.
        /// </summary>
        public object ProcessArgs(params object[] args)
        {
            // Anything other than exactly one IActivityModel argument is ignored, so null args,
            // two activities or a string all do nothing; the result is null in every case.
            if (args != null && args.Length == 1 && args[0] is IActivityModel)
            {
                // Invoke is synchronous, so the selection has already changed by the time
                // ProcessArgs returns.
                ServiceLocator.Dispatcher.Invoke(new System.Action(() =>
                {
                    // Clearing before adding makes the passed activity the only selection; for
                    // example, three selected rows become just this one.
                    _model.SelectedActivities.Clear();
                    _model.SelectedActivities.Add(args[0] as IActivityModel);
                }));
            }

            return null;
        }
        #endregion

        private readonly CADverterActivityModel _model;
        private RelayCommand _stopCommand;
        private RelayCommand _reRunCommand;
        private RelayCommand _reProcessCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _showLogCommand;
        private RelayCommand _showStructureCommand;
        private RelayCommand _showStructureOutCommand;
        private RelayCommand _openOutputCommand;
        private RelayCommand _auditTrailCommand;
        private RelayCommand _propertiesCommand;

        public CADverterActivityViewModel(CADverterActivityModel model)
        {
            _model = model;
            // The handler does not look at the change itself; every collection change re-announces
            // HasActivities, and bindings then read the value from the model.
            _model.Translations.CollectionChanged += (s, e) => OnPropertyChanged("HasActivities");
        }

        #region Model Properties

        public ObservableCollection<IActivityModel> Translations
        {
            get { return _model.Translations; }
        }

        public ObservableCollection<IActivityModel> SelectedActivities
        {
            get { return _model.SelectedActivities; }
        }

        public bool HasActivities
        {
            get { return _model.HasActivities; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Stops the selected translations that are running (their kill files are made).
        /// </summary>
        public RelayCommand StopCommand
        {
            get
            {
                // The command is created on first read and cached, so every binding gets the same
                // instance, and whether it is enabled is asked of the model each time.
                return _stopCommand ?? (
                    _stopCommand = new RelayCommand(p => _model.StopActivities(),
                                                    p => _model.AreAnyActivitiesRunning()));
            }
        }

        public RelayCommand ReRunCommand
        {
            get
            {
                return _reRunCommand ?? (
                    _reRunCommand = new RelayCommand(p => _model.ReRunActivities(),
                                                     p => _model.CanReRunAnyActivity()));
            }
        }

        public RelayCommand ReProcessCommand
        {
            get
            {
                return _reProcessCommand ?? (
                    _reProcessCommand = new RelayCommand(p => _model.ReProcessActivity(this),
                                                         p => _model.CanReProcessActivity()));
            }
        }

        public RelayCommand RemoveCommand
        {
            get
            {
                return _removeCommand ?? (
                    _removeCommand = new RelayCommand(p => OnRemove(),
                                                      p => _model.SelectedActivities.Count > 0 && _model.CanRemoveAnyActivity()));
            }
        }

        public RelayCommand ShowLogCommand
        {
            get
            {
                return _showLogCommand ?? (
                    _showLogCommand = new RelayCommand(p => _model.ShowLog(),
                                                       p => _model.HasSingleActivity()));
            }
        }

        public RelayCommand ShowStructureCommand
        {
            get
            {
                return _showStructureCommand ?? (
                    _showStructureCommand = new RelayCommand(p => _model.ShowStructure(),
                                                             p => _model.HasSingleWithStructure()));
            }
        }

        public RelayCommand ShowStructureOutCommand
        {
            get
            {
                return _showStructureOutCommand ?? (
                    _showStructureOutCommand = new RelayCommand(p => _model.ShowStructureOut(),
                                                                p => _model.HasSingleWithViewableOutput()));
            }
        }

        /// <summary>
        /// Opens the folder of the selected translation's output.
        /// </summary>
        public RelayCommand OpenOutputCommand
        {
            get
            {
                return _openOutputCommand ?? (
                    _openOutputCommand = new RelayCommand(p => ServiceLocator.Process.StartProcess(_model.GetOutputPath(), "open"),
                                                          p => _model.HasSingleActivity() && _model.HasOutput()));
            }
        }

        public RelayCommand AuditTrailCommand
        {
            get
            {
                return _auditTrailCommand ?? (
                    _auditTrailCommand = new RelayCommand(p => ServiceLocator.Dialog.ShowDialog(this, _model.CreateAuditTrail()),
                                                          p => _model.HasSingleCompletedActivity()));
            }
        }

        public RelayCommand PropertiesCommand
        {
            get
            {
                return _propertiesCommand ?? (
                    _propertiesCommand = new RelayCommand(p =>
                    {
                        // The properties view model is disposable, and the using block disposes it
                        // after the dialog closes, even if ShowDialog throws.
                        using (var properties = _model.CreateProperties())
                        {
                            ServiceLocator.Dialog.ShowDialog(this, properties);
                        }
                    },
                    p => _model.HasSingleActivity()));
            }
        }

        #endregion

        #region IDragSource

        public object GetDragData(string format = null)
        {
            // The model supplies the drag data for the requested format; when no format is given
            // it receives null.
            return _model.GetDragData(format);
        }

        #endregion

        /// <summary>
        /// Removing also deletes the cached files, so it is confirmed first.
        /// </summary>
        private void OnRemove()
        {
            // Nothing is removed unless the user answers yes.
            if (ServiceLocator.Dialog.ShowYesNoMessage(this, "Remove Translation Activity", "Are you sure that you want to remove all selected Translations (and all cached files)?"))
            {
                _model.RemoveActivities();
                // The check runs after the removal, so the flag is set only when this removal left
                // no translations.
                if (!_model.HasActivities)
                {
                    // The flag is stored as the string "True" in the application's shared
                    // Properties, and it is not cleared anywhere in this class.
                    Application.Current.Properties["ResetActivityCount"] = "True";
                }
            }
        }
    }
}
