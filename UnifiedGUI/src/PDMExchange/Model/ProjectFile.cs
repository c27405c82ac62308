using System;

namespace UnifiedGUI.PDMExchange.Model
{
    /// <summary>
    /// A file of a PDM-Exchange project, as listed by the project's content.
    /// </summary>
    public class ProjectFile : IComparable<ProjectFile>
    {
        readonly string _name;
        readonly string _type;
        readonly bool _isViewable;

        public ProjectFile(string name, string type, bool isViewable)
        {
            _name = name;
            _type = type;
            _isViewable = isViewable;
        }

        /// <summary>Gets the file name</summary>
        public string Name { get { return _name; } }

        /// <summary>Gets the file type</summary>
        public string Type { get { return _type; } }

        /// <summary>Gets a flag to indicate if the file can be visualised</summary>
        public bool IsViewable { get { return _isViewable; } }

        /// <summary>
        /// Orders by name, the order the file lists are sorted in, then by type and viewability, so
        /// 0 means the same file shown the same way and the list merge keeps the existing item.
        /// </summary>
        public int CompareTo(ProjectFile other)
        {
            int difference = _name.CompareTo(other.Name);
            if (difference == 0)
                difference = string.CompareOrdinal(_type, other.Type);
            if (difference == 0)
                difference = _isViewable.CompareTo(other.IsViewable);
            return difference;
        }
    }
}
