/*
 * Tree item holding child items in an observable collection, added through AddChild.
 */
using System.Collections.ObjectModel;
using UnifiedGUI.ViewExtensions;

namespace UnifiedGUI.VEDriveCommon.Model
{
    public interface IVEDriveTreeBranch : IVEDriveTreeItem, ITreeItem
    {
        ObservableCollection<IVEDriveTreeItem> Children { get; }
        void AddChild(IVEDriveTreeItem child);
    }
}
