using System;
using System.Collections.Generic;
using UnifiedGUI.Framework;

namespace UnifiedGUI.TALLANEX.Model
{
    /// <summary>
    /// PSOBase is the base class for all PSO object types (eg. PSOInstance and PSOObject) 
    /// and therefore provides properties common to all.
    /// </summary>
    public abstract class PSOBase : PropertyNotifyBase
    {
        private readonly string _name;
        private readonly List<PSOAttribute> _attributes = new List<PSOAttribute>();

        private bool _isLoading = true;

        public abstract bool HasChildren();

        public PSOBase(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public List<PSOAttribute> Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// This is a one-way latch: it may only be set to false, and only once. Setting true, or
        /// setting false a second time, throws.
        /// </summary>
        public virtual bool IsLoading
        {
            get { return _isLoading; }
            set {
                if (!_isLoading || value) {
                    throw new Exception("Invalid state for IsLoading");
                }
                _isLoading = false;
                OnPropertyChanged("IsLoading");
            }
        }
    }
}
