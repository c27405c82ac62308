/*
 * Holds process-wide observable lists of predefined and custom split-tab layouts and of visible
 * panel names, so every caller reads and changes the same instances.
 */
using System.Collections.ObjectModel;
using UnifiedGUI.Model;

namespace UnifiedGUI.ViewModel.Shared
{
    public static class SharedData
    {
        public static ObservableCollection<ISplitTabLayout> PredefinedLayouts = new ObservableCollection<ISplitTabLayout>();
        public static ObservableCollection<ISplitTabLayout> CustomLayouts = new ObservableCollection<ISplitTabLayout>();
        public static ObservableCollection<string> VisiblePanels = new ObservableCollection<string>();
    }
}
