using UnifiedGUI.Framework;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// One layer of the layer mask, on or off; it shows as its number.
    /// </summary>
    internal class LayerItem : PropertyNotifyBase
    {
        private readonly int _layer;
        private bool _isOn;

        public LayerItem(int layer, bool isOn)
        {
            _layer = layer;
            _isOn = isOn;
        }

        public bool IsOn
        {
            get { return _isOn; }
            set
            {
                _isOn = value;
                OnPropertyChanged("IsOn");
            }
        }

        public void Toggle()
        {
            IsOn = !_isOn;
        }

        public override string ToString()
        {
            return _layer.ToString();
        }
    }
}
