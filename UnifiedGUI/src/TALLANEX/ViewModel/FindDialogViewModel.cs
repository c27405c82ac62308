/*
 * Exposes a find dialog's search options and commands to the view by forwarding properties to an
 * `IFindModel`. Model `PropertyChanged` events are re-raised here under the same name, so the view
 * sees changes made through these setters or by the model itself. The three commands run the
 * model's previous, next and all searches, each enabled only while the model's `CanSearch` returns
 * true.
 */
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.Framework;

namespace UnifiedGUI.TALLANEX.ViewModel
{
    internal class FindDialogViewModel: PropertyNotifyBase
    {
        private readonly IFindModel _model;
        private RelayCommand _previousCommand;
        private RelayCommand _nextCommand;
        private RelayCommand _allCommand;
        
        public FindDialogViewModel(IFindModel model)
        {
            _model = model;
            // Re-raising by name works because each forwarding property here shares its name with
            // the model property.
            _model.PropertyChanged += (s, e) => OnPropertyChanged(e.PropertyName);
        }

        public bool IsNoMatch { get { return _model.IsNoMatch; } }

        public string Text
        {
            get { return _model.Text; }
            set { _model.Text = value; }
        }

        public bool IsSearchingNodeNames
        {
            get { return _model.IsSearchingNodeNames; }
            set { _model.IsSearchingNodeNames = value; }
        }

        public bool IsSearchingPropertyNames
        {
            get { return _model.IsSearchingPropertyNames; }
            set { _model.IsSearchingPropertyNames = value; }
        }
        
        public bool IsSearchingPropertyValues
        {
            get { return _model.IsSearchingPropertyValues; }
            // Raises its own change notice too, so the view is told whether or not the model
            // raises one.
            set { _model.IsSearchingPropertyValues = value; OnPropertyChanged("IsSearchingPropertyValues"); }
        }

        public bool IsSearchingAllProperties
        {
            get { return _model.IsSearchingAllProperties; }
            // Only the derived `IsSearchingSelectedProperty` is notified here;
            // `IsSearchingAllProperties` itself is announced only through a model event.
            set { _model.IsSearchingAllProperties = value; OnPropertyChanged("IsSearchingSelectedProperty"); }
        }

        /// <summary>
        /// Has no setter, so it changes only through `IsSearchingAllProperties`.
        /// </summary>
        public bool IsSearchingSelectedProperty { get {return !IsSearchingAllProperties;} }

        public System.Collections.Generic.IEnumerable<string> PropertyNames { get { return _model.PropertyNames; } }

        public string PropertyName
        {
            get { return _model.PropertyName;  }
            set {_model.PropertyName = value;}
        }

        public bool IsCaseMatched
        {
            get { return _model.IsCaseMatched; }
            set { _model.IsCaseMatched = value; }
        }

        public RelayCommand PreviousCommand
        {
            get
            {
                // Each command is built on first read and then cached, so the view binds to one
                // instance.
                return _previousCommand ?? (_previousCommand = new RelayCommand(param => _model.FindPrevious(),
                    param => _model.CanSearch()));
            }
        }

        public RelayCommand NextCommand
        {
            get
            {
                return _nextCommand ??
                       (_nextCommand = new RelayCommand(param => _model.FindNext(), param => _model.CanSearch()));
            }
        }

        public RelayCommand AllCommand
        {
            get
            {
                return _allCommand ??  (_allCommand = new RelayCommand(param => _model.FindAll(), param => _model.CanSearch()));
            }
        }
    }
}
