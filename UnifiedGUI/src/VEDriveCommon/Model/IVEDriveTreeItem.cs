/*
 * Tree node with a name, image, processing flag and expand state, giving its query id and
 * reference.
 */
using UnifiedGUI.ViewExtensions;

namespace UnifiedGUI.VEDriveCommon.Model
{
    public interface IVEDriveTreeItem : ITreeItem
    {
        string Name { get; }
        string Image { get; }
        bool IsProcessing { get; }
        int GetQueryID();
        string GetReference();

        bool IsExpanded { get; set; }
    }
}
