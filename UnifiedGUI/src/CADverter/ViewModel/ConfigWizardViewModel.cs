/*
 * Wraps a private copy of a translator configuration for an options dialog. The constructor clones
 * the definition it is given and builds the options table over that copy, so edits never touch the
 * caller's object. Reload, clear and OK are lazily created commands whose enablement and actions
 * are handed to the table view model, and OK closes the dialog with a true result. SetUserConfig
 * feeds the table and changes the title suffix, and Dispose releases both the table and the clone.
 */
using System;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    internal class ConfigWizardViewModel : IDisposable
    {
        private readonly IConfigDefinition _config;
        private readonly OptionsTableControlViewModel _optionsViewModel;
        private IUserOptions _userOptions;
        private RelayCommand _reloadCommand;
        private RelayCommand _clearCommand;
        private RelayCommand _applyCommand;

        public ConfigWizardViewModel(IConfigDefinition config)
        {
            // Dispose releases this clone, not the argument, so the caller keeps ownership of its
            // own instance.
            this._config = (config.Clone() as IConfigDefinition);
            this._optionsViewModel = new OptionsTableControlViewModel(this._config);
        }

        public OptionsTableControlViewModel OptionsTableViewModel
        {
            get
            {
                return this._optionsViewModel;
            }
        }

        public String Title
        {
            get
            {
                // For a direct config with systems A and B and no user options, the title is
                // "Translator Options for A to B [default]". Otherwise the leg is named "A Read"
                // or "A Write", and the brackets hold the user options' name.
                return "Translator Options for " + (this._config.IsDirect ? (this._config.CADSystem + " to " + this._config.CADSystemWrite) : (this._config.CADSystem + (this._config.IsReadLeg ? " Read" : " Write"))) + " [" + (this._userOptions == null ? "default" : this._userOptions.Name) + "]";
            }
        }

        public ICommand ReloadCommand
        {
            get
            {
                return _reloadCommand ?? (_reloadCommand = new RelayCommand(
                    param => this.OnReload(),
                    param => this.CanReload()));
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand ?? (_clearCommand = new RelayCommand(
                    param => this.OnClear(),
                    param => this.CanReset()));
            }
        }

        public ICommand OKCommand
        {
            get
            {
                // OK is enabled under the same condition as the Reload command.
                return _applyCommand ?? (_applyCommand = new RelayCommand(
                    param => this.OnApply(),
                    param => this.CanReload()));
            }
        }

        public void SetUserConfig(IUserOptions userOptions)
        {
            // The title getter reads this field on every call, so the title reflects the latest
            // user options.
            this._userOptions = userOptions;
            this._optionsViewModel.SetUserOptions(userOptions);
        }

        public void SetInputFile(String fileName)
        {
            this._optionsViewModel.SetInputFile(fileName);
        }

        private Boolean CanReset()
        {
            return this._optionsViewModel.CanReset();
        }

        private Boolean CanReload()
        {
            return this._optionsViewModel.CanReload();
        }

        private void OnReload()
        {
            this._optionsViewModel.Reload();
        }

        private void OnClear()
        {
            this._optionsViewModel.Reset();
        }

        private void OnApply()
        {
            ServiceLocator.Dialog.SetDialogResult(this, true);
        }

        public void Dispose()
        {
            this._optionsViewModel.Dispose();
            this._config.Dispose();
        }
    }
}
