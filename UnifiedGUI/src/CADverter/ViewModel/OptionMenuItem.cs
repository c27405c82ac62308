/*
 * Holds one named choice of a menu option with a selected flag. The name is fixed at construction.
 * The IsSelected setter raises a change notification on every set, even when the value stays the
 * same.
 */
using UnifiedGUI.Framework;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// One choice of a menu option, ticked or not.
    /// </summary>
    internal class OptionMenuItem : PropertyNotifyBase
    {
        private readonly string _name;
        private bool _isSelected;

        public OptionMenuItem(string name, bool isSelected)
        {
            _name = name;
            _isSelected = isSelected;
        }

        public string Name
        {
            get { return _name; }
        }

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
