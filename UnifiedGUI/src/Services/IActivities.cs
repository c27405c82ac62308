/*
 * Store of activity models kept in two observable collections, one for single activities and one
 * for batch activities. Each collection has a flag saying whether it holds any entries. Activities
 * can be looked up by integer id, or as completed activities by type, file and translator.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnifiedGUI.CADverter.Model;

namespace UnifiedGUI.Services
{
    public interface IActivities : INotifyPropertyChanged
    {
        bool HasActivities { get; }
        bool HasBatchActivities { get; }
        ObservableCollection<IActivityModel> Activities { get; }
        ObservableCollection<IActivityModel> BatchActivities { get; }
        void Add(IActivityModel activity);
        void AddBatch(IActivityModel activity);
        /// <summary>
        /// The parent is an int, the same kind of id that Get takes and GetAvailableIDs returns.
        /// </summary>
        IActivityModel FindCompleted(ActivityType type, string file, string translatorName, string config, string[] options, int parentID);
        /// <summary>
        /// The same lookup with no configuration, options or parent.
        /// </summary>
        IActivityModel FindCompleted(ActivityType type, string file, string translatorName);
        IActivityModel Get(int id);
        void Remove(IActivityModel activity);
        void RemoveBatch(IActivityModel activity);

        int[] GetAvailableIDs();
    }
}
