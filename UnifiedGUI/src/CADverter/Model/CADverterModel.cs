/*
 * Holds one converter's description and its named user option sets, and tracks which set is
 * active. The active set's name is stored in the property service under ACTIVE_CONFIG plus the
 * converter name. It is read back when the model is built and written again whenever ActiveConfig
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    internal class CADverterModel : PropertyNotifyBase, ICADverter
    {
        /// <summary>
        /// Prefix for the property key; the converter name is appended to it.
        /// </summary>
        internal const string ACTIVE_CONFIG = "CADverter.Config.";

        private readonly string _cadverter;
        private readonly string _executable;
        private readonly IConfigDefinition _configDefinition;
        private readonly ObservableCollection<IUserOptions> _userOptions;

        private IUserOptions _activeConfig;
        
        public CADverterModel(string cadverter, string executable, IConfigDefinition configDefinition, IUserOptions[] userOptions)
        {
            _cadverter = cadverter;
            _executable = executable;
            _configDefinition = configDefinition;
            _userOptions = new ObservableCollection<IUserOptions>(userOptions);

            // Falls back to the name "<default>" when no choice has been stored yet.
            string active = ServiceLocator.Property.Get(ACTIVE_CONFIG + _cadverter, "<default>");

            _activeConfig = null;

            // The first option set whose name matches wins. If none matches, the first set is
            // used, and with an empty array the active config stays null. The constructor does not
            // set IsActive on the chosen set.
            for (int i = 0; i < userOptions.Length && _activeConfig == null; i++)
            {
                if (userOptions[i].Name == active)
                {
                    _activeConfig = userOptions[i];
                }
            }

            if (_activeConfig == null && userOptions.Length > 0)
            {
                _activeConfig = userOptions[0];
            }
        }

        #region ICADverter

        public string CADverterName => _cadverter;
        public string Name => _configDefinition.Title;
        public string Family => _configDefinition.CADFamily;
        /// <summary>
        /// Takes the part of the title before "-&gt;"; for example, a title "STEP-&gt;JT" gives
        /// "STEP".
        /// </summary>
        public string ReadName => _configDefinition.Title.Substring(0, _configDefinition.Title.IndexOf("->"));

        /// <summary>
        /// Builds the icon location by joining the icon folder and the definition's icon file name
        /// with the platform separator.
        /// </summary>
        public Uri Image => new Uri(Paths.IconPath + Path.DirectorySeparatorChar + _configDefinition.Icon);
        public Uri ImageWrite => new Uri(Paths.IconPath + Path.DirectorySeparatorChar + _configDefinition.IconWrite);

        public IUserOptions ActiveConfig
        {
            get { return _activeConfig; }
            set
            { 
                // Values are compared by reference, and assigning the current set again does
                // nothing.
                if (_activeConfig != value)
                {
                    var prev = _activeConfig;
                    
                    _activeConfig = value;

                    // Listeners are told of the change before the old set is marked inactive and
                    // the new one active.
                    OnPropertyChanged(nameof(ActiveConfig));

                    if (prev != null)
                    {
                        prev.IsActive = false;
                    }

                    if (_activeConfig != null)
                    {
                        _activeConfig.IsActive = true;

                        ServiceLocator.Property.Set(ACTIVE_CONFIG + _cadverter, _activeConfig.Name);
                    }
                    else
                    {
                        // Clearing the selection deletes the stored key, so the next constructor
                        // looks up "<default>" again.
                        ServiceLocator.Property.Remove(ACTIVE_CONFIG + _cadverter);
                    }
                }
            }
        }

        public ObservableCollection<IUserOptions> ConfigOptions => _userOptions;
        public IConfigDefinition ConfigDefinition => _configDefinition;

        public bool AcceptFamily(string family)
        {
            return _configDefinition.AcceptFamily(family);
        }
        #endregion
    }
}
