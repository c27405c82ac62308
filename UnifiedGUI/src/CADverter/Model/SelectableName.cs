using UnifiedGUI.Framework;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// A named entry with a description that the user can tick.
    /// </summary>
    internal class SelectableName : PropertyNotifyBase
    {
        private bool _isSelected;

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
