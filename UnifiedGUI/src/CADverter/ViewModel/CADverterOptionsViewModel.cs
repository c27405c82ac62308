using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// Translator options dialog. Edits go to local copies and reach PropertyData only when OK is
    /// pressed, so cancelling leaves the stored settings unchanged.
    /// </summary>
    internal class CADverterOptionsViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        private RelayCommand _browseCommand;
        private RelayCommand _okCommand;

        private bool _showConfirm;
        private string _outputPath;

        public CADverterOptionsViewModel()
        {
            _showConfirm = PropertyData.ShowConfirm;
            _outputPath = PropertyData.OutputPath;
        }

        #region IDataError implementation
        public string Error
        {
            get { return this["OutputPath"]; }
        }

        /// <summary>
        /// The output folder may be blank (the input file's folder is used) or must exist.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == "OutputPath" && !string.IsNullOrWhiteSpace(_outputPath) && !Directory.Exists(_outputPath))
                {
                    return "The folder does not exist";
                }
                return "";
            }
        }
        #endregion

        /// <summary>Whether translations are confirmed before they run.</summary>
        public bool ShowConfirm
        {
            get { return _showConfirm; }
            set
            {
                _showConfirm = value;
                OnPropertyChanged("ShowConfirm");
            }
        }

        /// <summary>The folder for translated files; blank for the input file's folder.</summary>
        public string OutputPath
        {
            get { return _outputPath; }
            set
            {
                _outputPath = value;
                OnPropertyChanged("OutputPath");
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

        public ICommand OKCommand
        {
            get
            {
                return _okCommand ?? (
                    _okCommand = new RelayCommand(p => OnOK(), p => string.IsNullOrEmpty(Error)));
            }
        }

        private void OnBrowse()
        {
            string path = _outputPath;
            if (ServiceLocator.Dialog.ShowBrowsePathDialog(this, "Select the Output Folder", ref path) == true)
            {
                OutputPath = path;
            }
        }

        private void OnOK()
        {
            PropertyData.ShowConfirm = _showConfirm;
            PropertyData.OutputPath = _outputPath;

            ServiceLocator.Dialog.SetDialogResult(this, true);
        }
    }
}
