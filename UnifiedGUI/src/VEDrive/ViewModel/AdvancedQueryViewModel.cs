/*
 * Backs the advanced-query dialog by exposing an AdvancedQueryModel to the view. Property reads
 * and writes pass straight through to the model, and every PropertyChanged the model raises is
 * re-raised here under the same name, so this class holds no state of its own beyond its commands.
 * Each command is built on first access and then reused. The add and apply commands ask the model
 * whether they are enabled, while the remove commands depend only on a current selection. Apply
 * closes the dialog with a true result, which the caller reads to decide whether to run the query.
 */
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.VEDrive.Model;

namespace UnifiedGUI.VEDrive.ViewModel
{
    class AdvancedQueryViewModel : PropertyNotifyBase
    {
        private readonly AdvancedQueryModel _model;

        #region Constructor

        public AdvancedQueryViewModel(AdvancedQueryModel model)
        {
            _model = model;
            // Names are forwarded unchanged, so a model property reaches the view only if this
            // class exposes a property with the same name.
            _model.PropertyChanged += (s, e) => OnPropertyChanged(e.PropertyName);
        }

        #endregion Constructor

        public System.Collections.ObjectModel.ObservableCollection<ListItem> QueryItems
        {
            get { return _model.QueryItems; }
        }

        public System.Collections.ObjectModel.ObservableCollection<ListItem> ClaimItems
        {
            get { return _model.ClaimItems; }
        }

        public int StartValue
        {
            get { return _model.StartValue; }
            set { _model.StartValue = value; }
        }

        public int StopValue
        {
            get { return _model.StopValue; }
            set { _model.StopValue = value; }
        }

        public int DecimationValue
        {
            get { return _model.DecimationValue; }
            set { _model.DecimationValue = value; }
        }

        public ListItem SelectedQuery
        {
            get { return _model.SelectedQuery; }
            set { _model.SelectedQuery = value; }
        }

        public ListItem SelectedClaim
        {
            get { return _model.SelectedClaim; }
            set { _model.SelectedClaim = value; }
        }

        public bool HasDecimation
        {
            get { return _model.HasDecimation; }
            set
            {
                _model.HasDecimation = value;
                // Raised directly here as well as through any notification the model forwards via
                // the constructor handler.
                OnPropertyChanged("HasDecimation");
            }
        }

        private RelayCommand _addQueryCommand;

        public RelayCommand AddQuery
        {
            get
            {
                if (_addQueryCommand == null)
                    _addQueryCommand = new RelayCommand(p => _model.AddQuery(), p => _model.CanAddQuery());
                return _addQueryCommand;
            }
        }

        private RelayCommand _removeQueryCommand;

        public RelayCommand RemoveQuery
        {
            get
            {
                if (_removeQueryCommand == null)
                    _removeQueryCommand = new RelayCommand(p => _model.RemoveQuery(), p => SelectedQuery != null);
                return _removeQueryCommand;
            }
        }

        private RelayCommand _addClaimCommand;

        public RelayCommand AddClaim
        {
            get
            {
                if (_addClaimCommand == null)
                    _addClaimCommand = new RelayCommand(p => _model.AddClaim(), p => _model.CanAddClaim());
                return _addClaimCommand;
            }
        }

        private RelayCommand _removeClaimCommand;

        public RelayCommand RemoveClaim
        {
            get
            {
                if (_removeClaimCommand == null)
                    _removeClaimCommand = new RelayCommand(p => _model.RemoveClaim(), p => SelectedClaim != null);
                return _removeClaimCommand;
            }
        }

        private RelayCommand _applyCommand;

        public RelayCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                    _applyCommand = new RelayCommand(p => ServiceLocator.Dialog.SetDialogResult(this, true), p => _model.IsValid());
                return _applyCommand;
            }
        }

        
    }
}
