using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// A named page of options. The page holds its options and their nested options side by side,
    /// as the definition reader adds them, and follows their values to keep CanReset and CanReload
    /// up to date.
    /// </summary>
    internal class ConfigPageModel : PropertyNotifyBase, IConfigPage
    {
        #region Fields

        /// <summary>
        /// The definition reader puts options on the page down to three levels below a top-level
        /// option; deeper options are only reached through their parent.
        /// </summary>
        private const int MAX_DEPTH = 3;

        private readonly string _name;
        private readonly ObservableCollection<IConfigPageData> _options = new ObservableCollection<IConfigPageData>();
        private bool _canReset;
        private bool _canReload;

        #endregion Fields

        #region Constructors

        public ConfigPageModel(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Copy constructor behind Clone: the top-level options are cloned (with their children)
        /// and put on the page the same way again, so the copy's nested options are the ones its
        /// parents switch on and off.
        /// </summary>
        private ConfigPageModel(ConfigPageModel copy)
        {
            _name = copy._name;

            var nested = new HashSet<IConfigPageData>();
            foreach (var option in copy._options)
            {
                foreach (var child in option.Children)
                {
                    nested.Add(child);
                }
            }
            foreach (var option in copy._options)
            {
                if (!nested.Contains(option))
                {
                    AddTree(option.Clone() as IConfigPageData, 0);
                }
            }
        }

        #endregion Constructors

        #region Events

        public event Action Changed;

        #endregion Events

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public bool CanReset
        {
            get { return _canReset; }
            set
            {
                if (_canReset != value)
                {
                    _canReset = value;
                    OnPropertyChanged("CanReset");
                }
            }
        }

        public bool CanReload
        {
            get { return _canReload; }
            set
            {
                if (_canReload != value)
                {
                    _canReload = value;
                    OnPropertyChanged("CanReload");
                }
            }
        }

        public ObservableCollection<IConfigPageData> Options
        {
            get { return _options; }
        }

        #endregion Properties

        #region Methods

        public void AddOption(IConfigPageData data)
        {
            _options.Add(data);
            data.PropertyChanged += OnOptionChanged;
            UpdateFlags();
        }

        public void Reset()
        {
            if (CanReset)
            {
                foreach (var option in _options)
                {
                    option.Reset();
                }
            }
        }

        public void Reload()
        {
            if (CanReload)
            {
                foreach (var option in _options)
                {
                    option.Reload();
                }
            }
        }

        public void Clear()
        {
            foreach (var option in _options)
            {
                option.Clear();
            }
            UpdateFlags();
        }

        public object Clone()
        {
            return new ConfigPageModel(this);
        }

        public void Dispose()
        {
            foreach (var option in _options)
            {
                option.PropertyChanged -= OnOptionChanged;
            }
        }

        private void AddTree(IConfigPageData data, int depth)
        {
            AddOption(data);
            if (depth < MAX_DEPTH)
            {
                foreach (var child in data.Children)
                {
                    AddTree(child, depth + 1);
                }
            }
        }

        /// <summary>
        /// A page can be reset when any of its options differs from its reset value, and reloaded
        /// when any differs from its stored value.
        /// </summary>
        private void UpdateFlags()
        {
            bool canReset = false;
            bool canReload = false;
            foreach (var option in _options)
            {
                canReset |= option.CanReset;
                canReload |= option.CanReload();
            }
            CanReset = canReset;
            CanReload = canReload;
        }

        private void OnOptionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                UpdateFlags();
                Changed?.Invoke();
            }
        }

        #endregion Methods
    }
}
