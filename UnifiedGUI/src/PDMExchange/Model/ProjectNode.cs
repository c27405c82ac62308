using System;
using System.Collections.ObjectModel;

namespace UnifiedGUI.PDMExchange.Model
{
    /// <summary>
    /// A PDM-Exchange project as read from the project structure; its children are its sub-projects.
    /// </summary>
    public class ProjectNode : IProjectNode
    {
        readonly string _id;
        readonly string _name;
        readonly string _description;
        readonly bool _isSearchable;
        readonly ObservableCollection<IProjectNode> _children = new ObservableCollection<IProjectNode>();

        public ProjectNode(string id, string name, string description, bool isSearchable)
        {
            _id = id;
            _name = name;
            _description = description;
            _isSearchable = isSearchable;
        }

        #region IProjectNode

        /// <summary>Gets the node name</summary>
        public string Name { get { return _name; } }

        /// <summary>Gets the node ID</summary>
        public string Id { get { return _id; } }

        /// <summary>Gets the node description (can be null)</summary>
        public string Description { get { return _description; } }

        /// <summary>Gets a flag to indicate if the node can be searched</summary>
        public bool IsSearchable { get { return _isSearchable; } }

        /// <summary>Gets the sub-projects</summary>
        public ObservableCollection<IProjectNode> Children { get { return _children; } }

        /// <summary>
        /// Orders by name, the order the project lists are sorted in, then by the other values, so
        /// 0 means the same project shown the same way and the tree merge keeps the existing node.
        /// </summary>
        public int CompareTo(IProjectNode other)
        {
            int difference = string.Compare(_name, other.Name);
            if (difference == 0)
                difference = string.CompareOrdinal(_id, other.Id);
            if (difference == 0)
                difference = string.CompareOrdinal(_description, other.Description);
            if (difference == 0)
                difference = _isSearchable.CompareTo(other.IsSearchable);
            return difference;
        }

        #endregion IProjectNode
    }
}
