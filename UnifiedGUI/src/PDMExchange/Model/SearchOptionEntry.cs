/*
 * Holds one option of a search definition: a text value and a selection flag, each raising a
 * change notification through the base class. Turning the option on asks the shared search manager
 * to deselect the options listed as incompatible with it; turning it off asks nothing of the
 * manager.
 */
using System;
using UnifiedGUI.Framework;

namespace UnifiedGUI.PDMExchange.Model
{
    /// <summary>
    /// One option of the shape search definition. Selecting it deselects the options it is
    /// incompatible with, through the search manager.
    /// </summary>
    internal class SearchOptionEntry : PropertyNotifyBase, ISearchOptionEntry
    {
        /// <summary>
        /// Shared by the options of one definition; it is the way this option reaches its
        /// neighbours.
        /// </summary>
        readonly ISearchManager _searchManager;
        readonly string _id;
        readonly string _name;
        readonly string _description;
        readonly string[] _incompatibleIDs;
        string _value;
        bool _isSelected;

        public SearchOptionEntry(ISearchManager searchManager, string id, string name, string description, string[] incompatibleIDs)
        {
            _searchManager = searchManager;
            _id = id;
            _name = name;
            _description = description;
            // The definition lists the incompatible options separated by spaces, so an empty list
            // arrives as one empty name.
            _incompatibleIDs = Array.FindAll(incompatibleIDs ?? new string[0], s => !string.IsNullOrWhiteSpace(s));
        }

        #region ISearchOptionEntry

        public string Id { get { return _id; } }

        public string Name { get { return _name; } }

        public string Description { get { return _description; } }

        public string Value
        {
            get { return _value; }
            set
            {
                // Assigning the current value again raises no notification.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    // The notification goes out before the incompatible options are deselected,
                    // and only a change to selected triggers the deselection.
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    if (_isSelected && HasIncompatibilities)
                        _searchManager.DeselectOptions(_incompatibleIDs);
                }
            }
        }

        /// <summary>
        /// False when the list held only blank names, e.g. a definition giving " " leaves no IDs,
        /// so selecting the option never calls the manager.
        /// </summary>
        public bool HasIncompatibilities { get { return _incompatibleIDs.Length > 0; } }

        public string[] IncompatibleIDs { get { return _incompatibleIDs; } }

        #endregion ISearchOptionEntry
    }
}
