using System;
using System.ComponentModel;
using System.Windows;
using UnifiedGUI.Framework;
using System.Collections.ObjectModel;

namespace UnifiedGUI.PDMExchange.Model
{
    #region Inner Types

    /// <summary>
    /// An interface to the model that defines a project node
    /// </summary>
    public interface IProjectNode : IComparable<IProjectNode>
    {
        /// <summary>Gets the node name</summary>
        string Name { get; }
        
        /// <summary>Gets the node ID</summary>
        string Id { get; }
        
        /// <summary>Gets the node description (can be null)</summary>
        string Description { get; }

        /// <summary>Gets a flag to indicate if the node can be searched</summary>
        bool IsSearchable { get; }

        /// <summary>Gets a child collection if this is a project (or null if N/A)</summary>
        ObservableCollection<IProjectNode> Children { get; }
    }
    #endregion Inner Types
}
