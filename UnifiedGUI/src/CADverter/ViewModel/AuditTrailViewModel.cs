/*
 * Wraps an AuditTrailModel for a save dialog. The read-only properties pass straight through to
 * the model, and AuditFile is the one editable value, checked by the model's GetError. The Browse
 * command lets the user pick a .zip path through the dialog service. The Save command is enabled
 * only while that check reports no error; it calls the model's Save and then closes the dialog
 * with a true result.
 */
using System.ComponentModel;
using System.Windows.Input;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// Dialog view model for saving an activity's audit trail: the zip of its input, output,
    /// commands and cached files (and its read activity's, for a write).
    /// </summary>
    internal class AuditTrailViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        private readonly AuditTrailModel _model;
        private RelayCommand _browseCommand;
        private RelayCommand _saveCommand;

        /// <summary>
        /// parent may be null.
        /// </summary>
        public AuditTrailViewModel(IActivityModel activity, IActivityModel parent)
        {
            // The model is built once and holds all the state; this view model keeps none of its
            // own besides the cached commands.
            _model = new AuditTrailModel(activity, parent);
        }

        #region IDataError implementation
        public string Error
        {
            // Error reports only the AuditFile check, so only that property can disable the Save
            // command.
            get { return this["AuditFile"]; }
        }

        public string this[string propertyName]
        {
            // Validation comes straight from the model; a null or empty string is treated as no
            // error by the Save command.
            get { return _model.GetError(propertyName); }
        }
        #endregion

        public string ModelName { get { return _model.ModelName; } }
        public string StatusImage { get { return _model.StatusImage; } }
        public string Status { get { return _model.Status; } }
        public string InputFile { get { return _model.InputFile; } }
        public bool IsWrite { get { return _model.IsWrite; } }
        public string OutputFile { get { return _model.OutputFile; } }

        public string AuditFile
        {
            get { return _model.AuditFile; }
            set
            {
                _model.AuditFile = value;
                // Raising the change lets WPF re-query the IDataErrorInfo indexer, so the error
                // shown follows the new path.
                OnPropertyChanged("AuditFile");
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                return _browseCommand ?? (
                    _browseCommand = new RelayCommand(p => OnBrowse()));
            }
        }

        /// <summary>
        /// Saving starts the zip in the background and closes the dialog.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (
                    _saveCommand = new RelayCommand(p =>
                    {
                        // Save is called before the dialog result is set, so the dialog closes
                        // only after Save has returned.
                        _model.Save();
                        ServiceLocator.Dialog.SetDialogResult(this, true);
                    },
                    p => string.IsNullOrEmpty(Error)));
            }
        }

        private void OnBrowse()
        {
            string fileName = AuditFile;
            // The current path seeds the dialog, and a cancelled dialog (false or null) leaves
            // AuditFile unchanged.
            if (ServiceLocator.Dialog.ShowSaveFileDialog(this, "Save Audit Trail", ref fileName, "Zip Files|*.zip") == true)
            {
                AuditFile = fileName;
            }
        }
    }
}
