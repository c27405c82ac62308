/*
 * Exposes a viewer-settings model to a WPF view as bindable properties and two commands. Each
 * property reads and writes straight through to the model, which holds all the state. ApplyCommand
 * hands the current values to the model's ApplyChanges. ResetCommand calls the model's Reset and
 * then raises change notifications so bound controls reread every property.
 */
using System.Windows.Media;

using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;


namespace UnifiedGUI.CADviewer.ViewModel
{
    internal class ViewerSettingsViewModel : PropertyNotifyBase
    {
        private readonly IDialogService _dialog;
        private readonly ViewerSettingsModel _model;

        public ViewerSettingsViewModel(IDialogService dialog, ViewerSettingsModel model)
        {
            _dialog = dialog;
            _model = model;
        }

        /// <summary>
        /// Writes go to the model without a change notification, so the view picks up a changed
        /// value only when a reset announces it.
        /// </summary>
        public HighlightColourValue HighlightColour
        {
            get { return _model.HighlightColour; }
            set { _model.HighlightColour = value; }
        }

        public float LightIntensity
        {
            get { return _model.LightIntensity; }
            set { _model.LightIntensity = value; }
        }

        public Color BackgroundUpper
        {
            get { return _model.BackgroundUpper; }
            set
            {
                // The setter notifies after writing to the model, so bindings reread the colour
                // that was just stored.
                _model.BackgroundUpper = value;
                OnPropertyChanged("BackgroundUpper");
            }
        }

        public Color BackgroundLower
        {
            get { return _model.BackgroundLower; }
            set
            {
                _model.BackgroundLower = value;
                OnPropertyChanged("BackgroundLower");
            }
        }

        #region Commands

        private RelayCommand _resetCommand;
        public RelayCommand ResetCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                if (_resetCommand == null) _resetCommand = new RelayCommand((param) => OnReset());
                return _resetCommand;
            }
        }

        private RelayCommand _applySettingsCommand;
        public RelayCommand ApplyCommand
        {
            get
            {
                if (_applySettingsCommand == null)
                    _applySettingsCommand = new RelayCommand((param) => { _model.ApplyChanges(); });
                return _applySettingsCommand;
            }
        }

        private void OnReset()
        {
            // Reset changes the model without going through these setters, so all four properties
            // are announced afterwards; without this the controls would keep showing the old
            // values.
            _model.Reset();
            OnPropertyChanged("LightIntensity");
            OnPropertyChanged("HighlightColour");
            OnPropertyChanged("BackgroundUpper");
            OnPropertyChanged("BackgroundLower");
        }
        #endregion
    }
}
