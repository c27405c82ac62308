using System.Windows.Input;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// Yes/No dialog view model shown before a translation runs: what is translated, by which
    /// translator and options, to which file, and whether it goes to the batch.
    /// </summary>
    internal class ConfirmTranslationViewModel : PropertyNotifyBase
    {
        private readonly CADverterTranslationModel _model;
        private RelayCommand _yesCommand;
        private RelayCommand _noCommand;

        public ConfirmTranslationViewModel(CADverterTranslationModel model)
        {
            _model = model;
        }

        public string InputFile { get { return _model.InputFile; } }

        public string OutputFile { get { return _model.OutputFile; } }

        public string TranslatorName { get { return _model.TranslatorName; } }

        public string ConfigName { get { return _model.ConfigName; } }

        public bool IsBatchMode { get { return _model.IsBatchMode; } }

        /// <summary>
        /// Clearing it stops the dialog from being shown for later translations.
        /// </summary>
        public bool IsShowingConfirm
        {
            get { return PropertyData.ShowConfirm; }
            set
            {
                PropertyData.ShowConfirm = value;
                OnPropertyChanged("IsShowingConfirm");
            }
        }

        public ICommand YesCommand
        {
            get
            {
                return _yesCommand ?? (
                    _yesCommand = new RelayCommand(p => ServiceLocator.Dialog.SetDialogResult(this, true)));
            }
        }

        public ICommand NoCommand
        {
            get
            {
                return _noCommand ?? (
                    _noCommand = new RelayCommand(p => ServiceLocator.Dialog.SetDialogResult(this, false)));
            }
        }
    }
}
