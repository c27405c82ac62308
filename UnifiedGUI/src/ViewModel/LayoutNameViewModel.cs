using System.Collections.Generic;
using UnifiedGUI.Services;

namespace UnifiedGUI.ViewModel
{
    /// <summary>
    /// Asks a name for a new custom layout. OK is allowed for a name that is not blank and not
    /// already taken.
    /// </summary>
    internal class LayoutNameViewModel : PropertyNotifyBase
    {
        private readonly List<string> _existingNames;
        private string _name = "";
        private RelayCommand _OKCommand;

        public LayoutNameViewModel(List<string> existingNames)
        {
            _existingNames = existingNames;
        }

        public List<string> ExistingNames { get { return _existingNames; } }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public RelayCommand OKCommand
        {
            get
            {
                return _OKCommand ?? (_OKCommand = new RelayCommand(
                    p => ServiceLocator.Dialog.SetDialogResult(this, true),
                    p => IsValid()));
            }
        }

        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(_name) && !_existingNames.Contains(_name.Trim());
        }
    }
}
