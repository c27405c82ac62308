using System;
using System.Collections.Generic;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// The direct translators that write one CAD system, shown as one tile entry. They are split
    /// into read groups by the CAD family they read, so a dropped file finds its translator by its
    /// family; the group name is the written system as the translator titles give it ("STEP-&gt;JT"
    /// gives "JT").
    /// </summary>
    internal class DirectCADverterGroup : PropertyNotifyBase, ICADverterGroup
    {
        #region Fields

        private readonly IFavouriteGroupsManager _manager;
        private readonly string _name;
        private readonly List<ICADverter> _cadverters = new List<ICADverter>();
        private readonly List<ReadGroup> _readGroups = new List<ReadGroup>();
        private bool _isDropValid;

        #endregion Fields

        #region Constructors

        public DirectCADverterGroup(IFavouriteGroupsManager manager, ICADverter cadverter)
        {
            _manager = manager;
            string title = cadverter.ConfigDefinition.Title ?? "";
            int arrow = title.IndexOf("->");
            _name = arrow < 0 ? cadverter.ConfigDefinition.CADSystemWrite : title.Substring(arrow + 2);
            Add(cadverter);
        }

        #endregion Constructors

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The written system's icon, from the first translator of the group.
        /// </summary>
        public Uri Image
        {
            get { return _cadverters[0].ImageWrite; }
        }

        public List<ICADverter> CADverters
        {
            get { return _cadverters; }
        }

        public List<ReadGroup> ReadGroups
        {
            get { return _readGroups; }
        }

        public bool IsDropValid
        {
            get { return _isDropValid; }
            set
            {
                _isDropValid = value;
                OnPropertyChanged("IsDropValid");
            }
        }

        public bool IsFavourite
        {
            get { return _manager.IsFavourite(this); }
            set
            {
                _manager.SetFavourite(this, value);
                OnPropertyChanged("IsFavourite");
            }
        }

        #endregion Properties

        #region Methods

        public void Add(ICADverter cadverter)
        {
            _cadverters.Add(cadverter);

            ReadGroup group = FindReadGroup(cadverter.Family);
            if (group == null)
            {
                group = new ReadGroup(cadverter.Family);
                _readGroups.Add(group);
            }
            group.Add(cadverter);
        }

        public bool HasCADverter(string readSystem)
        {
            return FindReadGroup(readSystem) != null;
        }

        /// <summary>
        /// The active translator of the read group for this family, or null.
        /// </summary>
        public ICADverter GetCADverter(string readSystem)
        {
            return FindReadGroup(readSystem)?.ActiveCADverter;
        }

        private ReadGroup FindReadGroup(string family)
        {
            return _readGroups.Find(g => g.Family == family);
        }

        #endregion Methods
    }
}
