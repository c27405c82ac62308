using System.Windows;

namespace UnifiedGUI.Framework
{
    #region Inner Types

    /// <summary>
    /// Both members have the WPF drag-and-drop event signature, so they can be attached directly to
    /// DragOver and Drop.
    /// </summary>
    public interface IDropHandler
    {
        /// <summary>
        /// Provides drag enter functionality.
        /// </summary>
        void DragOverEvent(object sender, DragEventArgs e);
        
        /// <summary>
        /// Provides drop functionality.
        /// </summary>
        void DropEvent(object sender, DragEventArgs e);
    }
    #endregion Inner Types
}
