/*
 * Lets the user select one of the shared custom layouts and remove it; RemoveCommand acts on
 * SelectedLayout, and RemoveLayout then rewrites the stored layout entries from the shared
 * collection.
 */
using System.Collections.ObjectModel;
using UnifiedGUI.Model;
using UnifiedGUI.Services;
using UnifiedGUI.ViewModel.Shared;

namespace UnifiedGUI.ViewModel
{
    /// <summary>
    /// Manages the saved custom layouts. Removing one renumbers the stored layout keys, so the
    /// load loop, which stops at the first missing number, still finds every layout.
    /// </summary>
    internal class LayoutOptionsViewModel : PropertyNotifyBase
    {
        private ISplitTabLayout _selectedLayout;
        private RelayCommand _removeCommand;

        /// <summary>
        /// This is the shared collection itself, so a removal here also shows wherever else it is
        /// bound.
        /// </summary>
        public ObservableCollection<ISplitTabLayout> CustomLayouts { get { return SharedData.CustomLayouts; } }

        public ISplitTabLayout SelectedLayout
        {
            get { return _selectedLayout; }
            set { _selectedLayout = value; OnPropertyChanged("SelectedLayout"); }
        }

        public RelayCommand RemoveCommand
        {
            get
            {
                return _removeCommand ?? (_removeCommand = new RelayCommand(
                    p => RemoveLayout(_selectedLayout),
                    p => _selectedLayout != null));
            }
        }

        public void RemoveLayout(ISplitTabLayout layout)
        {
            // The count before removal is the highest stored number: with 3 layouts, removing the
            // second rewrites keys 1 and 2 and deletes key 3.
            int count = SharedData.CustomLayouts.Count;
            // A layout not in the collection leaves the stored keys and the selection untouched.
            if (!SharedData.CustomLayouts.Remove(layout))
            {
                return;
            }

            for (int index = 0; index < SharedData.CustomLayouts.Count; index++)
            {
                // Each remaining layout must be a SplitTabLayout for this cast.
                ServiceLocator.Property.Set<SplitTabLayout>(
                    SplitTabModel.CUSTOM_LAYOUT + (index + 1).ToString(), (SplitTabLayout)SharedData.CustomLayouts[index]);
            }
            ServiceLocator.Property.Remove(SplitTabModel.CUSTOM_LAYOUT + count.ToString());
            // Clearing the selection makes RemoveCommand's condition false until another layout is
            // picked.
            SelectedLayout = null;
        }
    }
}
