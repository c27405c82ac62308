/*
 * Presents a ConfigManagerModel in the configuration manager panel. The model holds the translator
 * list, the selected translator and the selected option set, and it carries out activating,
 * copying, deleting, saving and generating. This class adds confirmations, dialogs and change
 * notifications on top. The translator list is built at construction from the favourite groups
 * manager. It is rebuilt when the favourite state changes, or when the groups change while
 * favourites are shown. After any step that may change the selection or the option list,
 * OnSelectionChanged re-announces SelectedConfiguration and CanEditOptions so that bindings read
 * them again from the model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// Backs the "Configuration Manager" panel: the translators (all, or those of the favourite
    /// groups), the option sets of the selected one, and the commands that activate, create, copy,
    /// delete, edit, save and generate option sets.
    /// </summary>
    internal class ConfigManagerViewModel : PropertyNotifyBase, ISplitPanel
    {
        #region Plug-in Properties
        public string Name
        {
            get { return ConfigManagerModel.NAME; }
        }

        public string Image
        {
            get { return "pack://Application:,,,/UnifiedGUI;component/Images/" + ConfigManagerModel.ICON; }
        }

        /// <summary>
        /// A translator argument becomes the selected translator.
        /// </summary>
        public object ProcessArgs(params object[] args)
        {
            // Only a single ICADverter argument is used, and it goes through the property setter
            // so the same notifications are raised as for a selection made in the list.
            if (args != null && args.Length == 1 && args[0] is ICADverter)
            {
                SelectedCADverter = args[0] as ICADverter;
            }
            return null;
        }
        #endregion

        private readonly ConfigManagerModel _model;
        private readonly IFavouriteGroupsManager _favouritesManager;
        private RelayCommand _activateCommand;
        private RelayCommand _newCommand;
        private RelayCommand _copyCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _editCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _helpCommand;
        private RelayCommand _generateCommand;

        public ConfigManagerViewModel(ConfigManagerModel model, IFavouriteGroupsManager favouritesManager)
        {
            _model = model;
            _favouritesManager = favouritesManager;
            // The list is built before the favourite handlers are attached, so it exists before
            // any favourite event can rebuild it.
            _model.BuildTranslatorList(_favouritesManager);

            // The list follows the tile's favourites.
            _favouritesManager.OnFavouriteStateChange += RebuildTranslatorList;
            // A change of groups only matters when the list is filtered by favourites; while all
            // translators are shown it is ignored.
            _favouritesManager.OnFavouriteGroupChange += () =>
            {
                if (_favouritesManager.IsShowingFavourites)
                {
                    RebuildTranslatorList();
                }
            };
        }

        #region Model Properties

        public List<ICADverter> ConfigurableCADverters
        {
            get { return _model.ConfigurableCADverters; }
        }

        public ICADverter SelectedCADverter
        {
            get { return _model.SelectedCADverter; }
            set
            {
                // Changing translator can change the option sets, so the setter also re-announces
                // the selected configuration and the edit state.
                _model.SelectedCADverter = value;
                OnPropertyChanged("SelectedCADverter");
                OnSelectionChanged();
            }
        }

        public ObservableCollection<UserOptionsModel> OptionDefinitions
        {
            get { return _model.OptionDefinitions; }
        }

        public UserOptionsModel SelectedConfiguration
        {
            get { return _model.SelectedConfiguration; }
            set
            {
                _model.SelectedConfiguration = value;
                // OnSelectionChanged also raises SelectedConfiguration, so this setter needs no
                // separate notification.
                OnSelectionChanged();
            }
        }

        public bool IsShowingFavourites
        {
            get { return _favouritesManager.IsShowingFavourites; }
            // The value is only forwarded to the manager; the list is rebuilt and
            // IsShowingFavourites re-announced only if the manager then raises its state-change
            // event.
            set { _favouritesManager.IsShowingFavourites = value; }
        }

        public bool CanEditOptions
        {
            get { return _model.CanEditOptions; }
        }

        #endregion

        #region Commands

        public ICommand ActivateCommand
        {
            get
            {
                return _activateCommand ?? (
                    _activateCommand = new RelayCommand(p => _model.ActivateSelected(),
                                                        p => _model.CanActivateSelected));
            }
        }

        public ICommand NewCommand
        {
            get
            {
                return _newCommand ?? (
                    _newCommand = new RelayCommand(p =>
                    {
                        // The model decides which set is selected after creating one, and
                        // OnSelectionChanged tells the view to read it again.
                        _model.CreateNewOption();
                        OnSelectionChanged();
                    },
                    p => _model.SelectedCADverter != null));
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (
                    _copyCommand = new RelayCommand(p =>
                    {
                        string copiedName;
                        // The copy's name is returned by the model but not used here.
                        _model.CopyOptions(out copiedName);
                        OnSelectionChanged();
                    },
                    p => _model.SelectedConfiguration != null));
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (
                    _deleteCommand = new RelayCommand(p => OnDelete(),
                                                      p => _model.CanEditOptions));
            }
        }

        /// <summary>
        /// Edits the selected option set in the options dialog and stores it when confirmed.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                return _editCommand ?? (
                    _editCommand = new RelayCommand(p => OnEdit(),
                                                    p => _model.CanEditOptions));
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (
                    _saveCommand = new RelayCommand(p => _model.SaveSelectedConfiguration(),
                                                    p => _model.CanEditOptions));
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                return _helpCommand ?? (
                    _helpCommand = new RelayCommand(p => ServiceLocator.Dialog.ShowHelp(_model.Help),
                                                    p => _model.HasHelp));
            }
        }

        /// <summary>
        /// Makes the Visualise (read leg) and Export (write leg) sets from a direct translator's
        /// selected set.
        /// </summary>
        public ICommand GenerateCommand
        {
            get
            {
                return _generateCommand ?? (
                    _generateCommand = new RelayCommand(p => OnGenerate(),
                                                        p => _model.IsDirectSelected && _model.SelectedConfiguration != null));
            }
        }

        #endregion

        #region Private Methods

        private void RebuildTranslatorList()
        {
            // The selected translator may no longer be in the rebuilt list, so every property that
            // depends on the list or the selection is re-announced.
            _model.BuildTranslatorList(_favouritesManager);
            OnPropertyChanged("IsShowingFavourites");
            OnPropertyChanged("ConfigurableCADverters");
            OnPropertyChanged("SelectedCADverter");
            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            OnPropertyChanged("SelectedConfiguration");
            OnPropertyChanged("CanEditOptions");
        }

        private void OnDelete()
        {
            // The set's name is read before deletion for the prompt, and a "no" answer leaves
            // everything unchanged.
            if (ServiceLocator.Dialog.ShowYesNoMessage(this, "Delete Options", "Are you sure that you want to delete the options: " + _model.SelectedConfiguration.Name + "?"))
            {
                _model.DeleteOptions();
                // After a deletion the first remaining set becomes selected; for example, deleting
                // the only set leaves SelectedConfiguration null.
                _model.SelectedConfiguration = _model.OptionDefinitions.Count > 0 ? _model.OptionDefinitions[0] : null;
                OnSelectionChanged();
            }
        }

        private void OnEdit()
        {
            // The wizard is built from the translator's option definition and is disposed when the
            // block ends, whether or not the edit was confirmed.
            using (var wizard = new ConfigWizardViewModel(_model.SelectedCADverter.ConfigDefinition))
            {
                wizard.SetUserConfig(_model.SelectedConfiguration);
                // The && short-circuits, so StoreUserOptions runs only after a true dialog result,
                // and the set is saved only if StoreUserOptions also returns true.
                if (ServiceLocator.Dialog.ShowDialog(this, wizard) == true
                    && wizard.OptionsTableViewModel.StoreUserOptions(_model.SelectedConfiguration))
                {
                    _model.SaveSelectedConfiguration();
                }
            }
        }

        private void OnGenerate()
        {
            string readName, writeName;
            // Both out names are read with Length, so they must not be null, and an empty name is
            // shown as a placeholder in the message.
            _model.GenerateOptions(out readName, out writeName);
            ServiceLocator.Dialog.ShowMessage(this, "Generate Options",
                "Visualise options: " + (readName.Length > 0 ? readName : "<no read translator>") + "\n" +
                "Export options: " + (writeName.Length > 0 ? writeName : "<no write translator>"));
        }

        #endregion
    }
}
