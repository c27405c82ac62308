/*
 * Dialog view model for choosing template XML files from a folder held in ConfigXMLSelectionModel.
 * Construction, and every change of TemplatePath, rebuild XMLFiles from the model's template files
 * and set IsValid according to whether any were found. The path error shown to the user follows
 * IsValid. Apply is enabled once an item is selected; it stores the model's pick in TemplateFile
 * and then closes the dialog with a true result.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    class ConfigXMLSelectionViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        private readonly IDialogService _dialog;
        private readonly ConfigXMLSelectionModel _model;
        private RelayCommand _templatePathCommand;
        private RelayCommand _applyCommand;
        private readonly ObservableCollection<SelectableName> _xmlFiles = new ObservableCollection<SelectableName>();

        public ConfigXMLSelectionViewModel(IDialogService dialog, ConfigXMLSelectionModel model)
        {
            _dialog = dialog;
            _model = model;

            // Fills the list and sets IsValid from the start, so the initial path is already
            // checked.
            RefreshFiles();
        }

        #region IDataError implementation
        public string Error
        {
            get
            {
                //This is a bit quirky because we want to display the error in the Template File edit box, therefore
                //we need to handle it here....
                return this["TemplatePath"];
            }
        }

        public string this[string propertyName]
        {
            get
            {
                string retVal = "";

                // get the input validation error text
                if (propertyName == "TemplatePath" && !IsValid) 
                { 
                    retVal = "The path is not a valid template directory";
                }

                return retVal;
            }
        }
        #endregion

        public string TemplateFile { get; private set; }

        public string TemplatePath
        {
            get
            {
                return _model.TemplatePath;
            }
            set
            {
                // Only a real change triggers a refresh; assigning the same path does nothing.
                if (_model.TemplatePath != value)
                {
                    _model.TemplatePath = value;
                    // The list and IsValid are rebuilt before the notification, so anything that
                    // re-reads the error after TemplatePath changes sees the new validity. IsValid
                    // raises no notification of its own.
                    RefreshFiles();
                    OnPropertyChanged("TemplatePath");
                }
            }
        }

        public bool IsValid {get; private set;}

        public ObservableCollection<SelectableName> XMLFiles
        {
            get
            {
                return _xmlFiles;
            }
        }

        public RelayCommand TemplatePathCommand
        {
            get
            {
                return _templatePathCommand ?? (
                    _templatePathCommand = new RelayCommand(p => SelectTemplatePath()));
            }
        }
        public RelayCommand ApplyCommand
        {
            get
            {
                return _applyCommand ?? (
                    _applyCommand = new RelayCommand(p => OnApply(), p => CanApply()));
            }
        }

        private void RefreshFiles()
        {
            _xmlFiles.Clear();

            foreach (var t in _model.GetTemplateFiles())
            {
                _xmlFiles.Add(t);
            }

            // An empty list marks the path as invalid.
            IsValid = _xmlFiles.Count > 0;
        }

        private void SelectTemplatePath()
        {
            var fileName = TemplatePath;
            if (_dialog.ShowBrowsePathDialog(this, "Select the Template Path", ref fileName) == true)
            {
                // Assigned through the setter, so the list is refreshed.
                TemplatePath = fileName;
            }
        }

        /// <summary>
        /// True as soon as any item is selected; an empty list gives false.
        /// </summary>
        private bool CanApply()
        {
            foreach (var f in _xmlFiles)
            {
                if (f.IsSelected)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnApply()
        {
            // TemplateFile is filled before the dialog result is set, so a caller reading it after
            // a true result gets the selection.
            TemplateFile = _model.GetTemplateSelection(_xmlFiles);

            _dialog.SetDialogResult(this, true);
        }
    }
}
