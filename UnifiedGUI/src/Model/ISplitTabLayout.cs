using System.Windows.Controls;

namespace UnifiedGUI.Model
{
    #region Inner Types

    /// <summary>
    /// An interface to the model that defines a Splittable Panel Control
    /// </summary>
    public interface ISplitTabLayout
    {
        /// <summary>Gets the layout name</summary>
        string Name { get; }

        /// <summary>Gets a flag to indicate if this is a single view</summary>
        bool IsSingleView { get; }

        /// <summary>Is this the first set of splits (i.e. no parent of the same type)</summary>
        bool IsFirstSplit { get; }

        /// <summary>Is this the last set of splits (i.e. no children of the same type)</summary>
        bool IsLastSplit { get; }

        /// <summary>Gets the direction of this layout</summary>
        bool IsHorizontal { get; }

        /// <summary>Gets the number of panels on this layout</summary>
        int PanelCount { get; }
        
        /// <summary>
        /// PanelName, PanelLocation and GridLengths take the same panel index, bounded by
        /// PanelCount.
        /// </summary>
        string PanelName(int index);
        
        SplitTabLayout.CornerPosition PanelLocation(int index);
        
        double GridLengths(int index);
    }
    #endregion Inner Types
}
