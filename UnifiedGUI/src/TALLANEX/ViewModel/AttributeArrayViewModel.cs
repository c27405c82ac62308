/*
 * Backs a dialog for editing a delimited array attribute. The constructor splits a
 * delimiter-joined string into ArrayValue entries, commands add, delete and reorder them, and
 * GetValues joins them back with the current Delimiter. IDataErrorInfo validates Name and
 * Delimiter, and Apply is enabled only when those checks pass, at least one entry exists and every
 * entry's own Error is empty. Every editing command is disabled when IsReadOnly is set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.TALLANEX.ViewModel
{
    class AttributeArrayViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        private readonly ObservableCollection<ArrayValue> _values = new ObservableCollection<ArrayValue>();

        private string _delimiter;
        private ArrayValue _selectedValue;
        private RelayCommand _applyCommand;
        private RelayCommand _addCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _upCommand;
        private RelayCommand _downCommand;


        /// <summary>
        /// Split keeps empty tokens, so "a,,b" with ',' gives three entries, the middle one empty,
        /// while a null or whitespace-only string gives no entries. DataType is assigned before the
        /// loop because each ArrayValue is built with it.
        /// </summary>
        public AttributeArrayViewModel(string name, AttributeType dataType, char delimiter, string values, bool isReadOnly)
        {
            IsReadOnly = isReadOnly;

            Name = name;
            DataType = dataType;
            Delimiter = delimiter.ToString();

            if (!string.IsNullOrWhiteSpace(values))
            {
                foreach (string token in values.Split(delimiter))
                {
                    _values.Add(new ArrayValue(DataType) { Value = token });
                }
            }
        }


        #region IDataErrorInfo implementation
        /// <summary>
        /// Joining both property messages makes Error empty only when Name and Delimiter are both
        /// valid, which CanApply relies on.
        /// </summary>
        public string Error => this["Name"] + this["Delimiter"];
        public string this[string propertyName]
        {
            get
            {
                string msg = string.Empty;

                if (propertyName == "Name" && string.IsNullOrWhiteSpace(Name))
                    msg = "The Name field must be set.";

                // String and char arrays accept any delimiter that no entry contains, since such
                // an entry would split into extra tokens when the joined text is split again. For
                // other types, a first character that is a digit, or a delimiter of exactly "." or
                // "-", is rejected.
                if (propertyName == "Delimiter")
                {
                    if (string.IsNullOrEmpty(_delimiter))
                    {
                        msg = "The Delimiter cannot be null.";
                    }
                    else if (DataType == AttributeType.Strings || DataType == AttributeType.Chars)
                    {
                        foreach (ArrayValue value in _values)
                        {
                            if (value.Value.Contains(_delimiter))
                            {
                                msg = "The Delimiter appears in at least one Value.";
                                break;
                            }
                        }
                    }
                    else if (char.IsDigit(_delimiter[0]) || _delimiter == "." || _delimiter == "-")
                    {
                        msg = "The Delimiter cannot be a numerical character, '.' or '-'.";
                    }
                }

                return msg;
            }
        }
        #endregion


        #region Public properties
        public bool IsReadOnly { get; private set; }
        public string Name { get; set; }
        public AttributeType DataType { get; private set; }
        public string Delimiter
        {
            get => _delimiter;
            set { _delimiter = value; OnPropertyChanged(nameof(Delimiter)); }
        }
        public ObservableCollection<ArrayValue> Values => _values;

        public ArrayValue SelectedValue
        {
            get => _selectedValue;
            set { _selectedValue = value; OnPropertyChanged(nameof(SelectedValue)); }
        }

        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                    _addCommand = new RelayCommand(param => AddNewValue(), param => !IsReadOnly);

                return _addCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                    _deleteCommand = new RelayCommand(param => RemoveValue(), param => (!IsReadOnly && SelectedValue != null));

                return _deleteCommand;
            }
        }

        public ICommand UpCommand
        {
            get
            {
                if (_upCommand == null)
                    _upCommand = new RelayCommand(param => MoveUp(),
                        param => (!IsReadOnly && SelectedValue != null && _values.IndexOf(SelectedValue) > 0));

                return _upCommand;
            }
        }

        public ICommand DownCommand
        {
            get
            {
                if (_downCommand == null)
                    _downCommand = new RelayCommand(param => MoveDown(),
                        param => (!IsReadOnly && SelectedValue != null && _values.IndexOf(SelectedValue) < _values.Count - 1));

                return _downCommand;
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                    _applyCommand = new RelayCommand(param => ApplyChanges(), param => CanApply());

                return _applyCommand;
            }
        }
        #endregion


        #region Public methods
        public string GetValues()
        {
            string values = "";

            foreach (ArrayValue value in _values)
            {
                // The separator goes before every value except the first, so entries "1", "2", "3"
                // with delimiter ";" produce "1;2;3".
                values += ((values.Length == 0) ? "" : Delimiter.ToString()) + value.Value;
            }

            return values;
        }
        #endregion


        #region Private methods
        private void AddNewValue()
        {
            ArrayValue value = new ArrayValue(DataType);
            _values.Add(value);
            // Selecting the new entry lets Delete and the move commands act on it straight away.
            SelectedValue = value;
        }

        private void RemoveValue()
        {
            int index = _values.IndexOf(SelectedValue);
            _values.Remove(SelectedValue);
            // After removal, the entry now at the same index is selected, or the previous one if
            // the last entry was removed; removing the only entry clears the selection.
            if (index < _values.Count)
                SelectedValue = _values[index];
            else if (index > 0)
                SelectedValue = _values[index - 1];
            else
                SelectedValue = null;
        }

        private void MoveUp()
        {
            int index = _values.IndexOf(SelectedValue);
            // Move shifts the same object rather than replacing it, so SelectedValue still refers
            // to the moved entry and the up and down checks use its new index.
            _values.Move(index, (index - 1));
        }

        private void MoveDown()
        {
            int index = _values.IndexOf(SelectedValue);
            _values.Move(index, (index + 1));
        }

        private bool CanApply()
        {
            // An empty list cannot be applied even when Name and Delimiter are valid.
            if (Error != string.Empty || _values.Count == 0)
                return false;

            foreach (ArrayValue value in _values)
            {
                if (value.Error != string.Empty)
                    return false;
            }

            return true;
        }

        private void ApplyChanges()
        {
            // A true dialog result marks the edit as accepted for the code that opened the dialog.
            ServiceLocator.Dialog.SetDialogResult(this, true);
        }
        #endregion
    }
}
