using System;
using System.IO;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// Dialog view model for choosing which model of a CATIA file is translated and, for that
    /// model, which sets (numbers separated by spaces).
    /// </summary>
    internal class CatiaFileViewModel : PropertyNotifyBase
    {
        private readonly string _fileName;
        private readonly bool _isSets;
        private int _model = 1;
        private string _sets;
        private RelayCommand _okCommand;

        /// <summary>
        /// For choosing the model; a value that is not a number starts at model 1.
        /// </summary>
        public CatiaFileViewModel(string fileName, string model)
        {
            _fileName = fileName;
            int.TryParse(model, out _model);
            _model = Math.Max(_model, 1);
        }

        /// <summary>
        /// For choosing the sets of the given model.
        /// </summary>
        public CatiaFileViewModel(string fileName, string model, string sets)
            : this(fileName, model)
        {
            _isSets = true;
            _sets = sets;
        }

        public string Title
        {
            get { return (_isSets ? "Sets of model " + _model.ToString() + " in " : "Model in ") + Path.GetFileName(_fileName); }
        }

        public bool IsSets
        {
            get { return _isSets; }
        }

        public int Model
        {
            get { return _model; }
            set
            {
                _model = value;
                OnPropertyChanged("Model");
            }
        }

        public string Sets
        {
            get { return _sets; }
            set
            {
                _sets = value;
                OnPropertyChanged("Sets");
            }
        }

        public ICommand OKCommand
        {
            get
            {
                return _okCommand ?? (
                    _okCommand = new RelayCommand(p => ServiceLocator.Dialog.SetDialogResult(this, true),
                                                  p => _model > 0 && (!_isSets || !string.IsNullOrWhiteSpace(_sets))));
            }
        }

        public int GetModel()
        {
            return _model;
        }

        /// <summary>
        /// The set numbers separated by single spaces.
        /// </summary>
        public string GetSets()
        {
            return string.Join(" ", (_sets ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
