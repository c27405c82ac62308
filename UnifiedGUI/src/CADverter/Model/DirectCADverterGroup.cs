using System;
using System.Collections.Generic;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// The direct translators that write one CAD system, shown as one tile entry; a dropped file
    /// goes to the translator that accepts its CAD family. The read legs of the systems they read
    /// are kept in read groups by family. The group name is the written system as the translator
    /// titles give it ("STEP-&gt;JT" gives "JT").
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

            ICADverter readLeg = ServiceLocator.Translators.GetReadLegForName(cadverter.ConfigDefinition.CADSystem);
            if (readLeg != null)
            {
                ReadGroup group = FindReadGroup(readLeg.Family);
                if (group == null)
                {
                    group = new ReadGroup(readLeg.Family);
                    _readGroups.Add(group);
                }
                if (!group.CADverters.Contains(readLeg))
                {
                    group.Add(readLeg);
                }
            }
        }

        public bool HasCADverter(string readSystem)
        {
            return _cadverters.Exists(c => c.AcceptFamily(readSystem));
        }

        /// <summary>
        /// The translator that accepts the family; when several do, the one that reads the system
        /// of the family's active read leg.
        /// </summary>
        public ICADverter GetCADverter(string readSystem)
        {
            ICADverter active = FindReadGroup(readSystem)?.ActiveCADverter;
            return _cadverters.Find(c => c.AcceptFamily(readSystem) && (active == null || c.ConfigDefinition.CADSystem == active.ConfigDefinition.CADSystem))
                ?? _cadverters.Find(c => c.AcceptFamily(readSystem));
        }

        private ReadGroup FindReadGroup(string family)
        {
            return _readGroups.Find(g => g.Family == family);
        }

        #endregion Methods
    }
}
