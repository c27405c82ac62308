/*
 * Keeps the application's list of translation activities and a separate list of batch activities,
 * loads both from two item stores when the single instance is created, and writes each list back
 * to its store whenever that list changes and again at shutdown. CreateInstance must run once
 * before Instance is used, because Instance stays null until then. Lookups such as Get,
 * FindCompleted and GetAvailableIDs search the lists in memory. Remove and RemoveBatch also clear
 * the activity's files from the cache service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnifiedGUI.Data;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// Not imported as ICADverterActivities to to control initialization.
    /// </summary>
    internal class CADverterActivities : PropertyNotifyBase, IActivities
    {
        /// <summary>
        /// Set only by CreateInstance and reset only by ClearInstanceForUnitTesting.
        /// </summary>
        private static CADverterActivities _instance;

        private readonly ObservableCollection<IActivityModel> _translationList = new ObservableCollection<IActivityModel>();
        private readonly ObservableCollection<IActivityModel> _batchTranslationList = new ObservableCollection<IActivityModel>();
        /// <summary>
        /// Store backing the translation list; SaveData writes it.
        /// </summary>
        private readonly IItemStore _activityStore;
        /// <summary>
        /// Store backing the batch list; SaveBatchData writes it.
        /// </summary>
        private readonly IItemStore _batchStore;

        /// <summary>
        /// Problem in our scheme of MEF imports. This needs to be constructed after MEF has done it's work.
        /// </summary>
        /// <param name="activityStore"></param>
        /// <param name="batchStore"></param>
        private CADverterActivities(IItemStore activityStore, IItemStore batchStore)
        {
            _activityStore = activityStore;
            _batchStore = batchStore;

            // Non-batch activities

            
            var ids = new HashSet<int>();

            foreach (var data in activityStore.ReadItems())
            {
                try
                {
                    var activity = ActivityFactory.LoadActivity(data);

                    if (activity != null)
                    {
                        // IDs must be unique within the translation list: the first activity read
                        // with a given ID is kept and any later one is logged and dropped.
                        if (!ids.Contains(activity.ID))
                        {
                            ids.Add(activity.ID);
                            _translationList.Add(activity);
                        }
                        else
                        {
                            ServiceLocator.Log.Warning("Rejected activity with duplicate ID: " + activity.DisplayName);
                        }
                    }
                }
                catch (Exception x)
                {
                    // A record that fails to load is logged and skipped, so one bad record does
                    // not stop the rest from loading.
                    ServiceLocator.Log.Exception("Failed to load activity data: " + data, x);
                }
            }

            // Batch activities

            foreach (var data in batchStore.ReadItems())
            {
                try
                {
                    var activity = ActivityFactory.LoadActivity(data);

                    if (activity != null)
                    {
                        // Saved mid batch convert to normal activity.

                        if (activity.Status == ActivityStatus.Ready)
                        {
                            // Ready batch entries move to the translation list without the
                            // duplicate-ID check applied to the activity store above.
                            _translationList.Add(activity);
                        }
                        else
                        {
                            _batchTranslationList.Add(activity);
                        }
                    }
                }
                catch (Exception x)
                {
                    ServiceLocator.Log.Exception("Failed to load activity data: " + data, x);
                }
            }

            // The handlers are attached only after loading, so filling the lists here does not
            // write them straight back to the stores.
            _translationList.CollectionChanged += (s, a) => SaveData();
            _batchTranslationList.CollectionChanged += (s, a) => SaveBatchData();
            // A final save of both lists at shutdown.
            ShutdownService.Instance.ShuttingDown += () =>
            {
                SaveData();
                SaveBatchData();
            };
        }

        public static void CreateInstance(IItemStore activityStore, IItemStore batchStore)
        {
            // A second call throws instead of replacing the loaded lists and attaching a second
            // set of save handlers.
            if (_instance != null)
            {
                throw new Exception("Attempt to create multiple instances of singleton class: " + nameof(CADverterActivities));
            }

            _instance = new CADverterActivities(activityStore, batchStore);
        }

        public static void ClearInstanceForUnitTesting()
        {
            _instance = null;
        }

        public static IActivities Instance =>    _instance;

        /// <summary>
        /// HasActivities and HasBatchActivities are announced only by Add, AddBatch, Remove and
        /// RemoveBatch, when a count moves between 0 and 1 or reaches 0.
        /// </summary>
        public bool HasActivities => _translationList.Count > 0;

        public bool HasBatchActivities => _batchTranslationList.Count > 0;

        public ObservableCollection<IActivityModel> Activities => _translationList;
        public ObservableCollection<IActivityModel> BatchActivities => _batchTranslationList;

        public void Add(IActivityModel activity)
        {
            _translationList.Add(activity);

            // A count of 1 after the add means the list was empty, so HasActivities has just
            // changed from false to true.
            if (_translationList.Count == 1)
            {
                OnPropertyChanged(nameof(HasActivities));
            }
        }

        public void AddBatch(IActivityModel activity)
        {
            // The add is queued on the dispatcher, so the activity is not yet in BatchActivities
            // when this method returns.
            ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
            {
                _batchTranslationList.Add(activity);

                if (_batchTranslationList.Count == 1)
                {
                    OnPropertyChanged(nameof(HasBatchActivities));
                }
            }));
        }

        public IActivityModel Get(int id)
        {
            // IDs of zero or below never match and give null. Otherwise the translation list is
            // searched before the batch list and the first match is returned.
            if (id > 0)
            {
                foreach (var item in AllItems())
                {
                    if (item.ID == id)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        public IActivityModel FindCompleted(ActivityType type, string file, string translatorName, string config, string[] options, int parentID)
        {
            // Only finds matches in the translation list.

            for (int i = 0; i < _translationList.Count; i++)
            {
                // Runs that ended with a License or Interrupted result, and runs that have not
                // completed, are never reported as completed.
                if (_translationList[i].IsMatched(type, file, translatorName, config, options, parentID) && 
                    _translationList[i].Result != CADverterResult.License &&
                    _translationList[i].Result != CADverterResult.Interrupted &&
                    _translationList[i].HasCompleted)
                {
                    // For structure jobs, don't report as completed unless the structure file exists in the cache.

                    if (type == ActivityType.Structure)
                    {
                        if (ServiceLocator.Cache.HasStructureFile(_translationList[i].ID))
                        {
                            return _translationList[i];
                        }
                    }
                    else if (type == ActivityType.Write ||
                             ServiceLocator.Cache.HasViewerFile(_translationList[i].ID) ||
                             (type == ActivityType.VEDrive && ServiceLocator.Cache.HasStructureFile(_translationList[i].ID)) ||
                             (type == ActivityType.PDMExchange && ServiceLocator.Cache.HasStructureFile(_translationList[i].ID)))
                    {
                        return _translationList[i];
                    }
                }
            }

            return null;
        }

        public IActivityModel FindCompleted(ActivityType type, string file, string translatorName)
        {
            // Passes null config and options and a parent ID of -1 to the full overload.
            return FindCompleted(type, file, translatorName, null, null, -1);
        }

        public void Remove(IActivityModel activity)
        {
            if (_translationList.Remove(activity))
            {
                // Cached files are cleared only when the activity was actually in the list.
                ServiceLocator.Cache.ClearFiles(activity.ID, null);

                if (_translationList.Count == 0)
                {
                    OnPropertyChanged(nameof(HasActivities));
                }
            }

            // Delete exchange file if it exists and nothing else is using it.

            if (activity.IsXR)
            {
                bool xrUsage = false;

                for (int i = 0; i < _translationList.Count; i++)
                {
                    // Because the activity has already been removed, any entry found here is
                    // another XR activity for the same model. Example: if two XR activities share
                    // a model name, removing the first keeps the exchange files and removing the
                    // second clears them.
                    if (_translationList[i].IsXR && _translationList[i].ModelName == activity.ModelName && _translationList[i].ID != activity.ID)
                    {
                        xrUsage = true;
                    }
                }

                if (!xrUsage)
                {
                    ServiceLocator.Cache.ClearXRFiles(activity.ModelName, null);
                }
            }
        }

        public void RemoveBatch(IActivityModel activity)
        {
            // Unlike Remove, removing a batch activity does not touch exchange files.
            if (_batchTranslationList.Remove(activity))
            {
                ServiceLocator.Cache.ClearFiles(activity.ID, null);

                if (_batchTranslationList.Count == 0)
                {
                    OnPropertyChanged(nameof(HasBatchActivities));
                }
            }
        }

        public int[] GetAvailableIDs()
        {
            // The array is sized from both counts, so the lists must not change while it is being
            // filled.
            var ids = new int[_translationList.Count + _batchTranslationList.Count];

            int index = 0;

            foreach (var item in AllItems())
            {
                ids[index++] = item.ID;
            }
            
            return ids;
        }

        /// <summary>
        /// Lazily yields the translation list followed by the batch list; callers must not change
        /// either list while enumerating.
        /// </summary>
        private IEnumerable<IActivityModel> AllItems()
        {
            foreach (var item in _translationList)
            {
                yield return item;
            }

            foreach (var item in _batchTranslationList)
            {
                yield return item;
            }
        }

        private void SaveData()
        {
            // Runs on every change to the translation list, serializing all of its entries each
            // time.
            var items = new List<string>();

            foreach (var item in _translationList)
            {
                try
                {
                    items.Add(item.GetSaveData());
                }
                catch (Exception x)
                {
                    ServiceLocator.Log.Exception("Failed to save Activity data.", x);
                }
            }

            // Passes the full list of serialized entries to the store in one call.
            _activityStore.WriteItems(items);
        }

        private void SaveBatchData()
        {
            // Same as SaveData, but for the batch list and its own store.
            var items = new List<string>();

            foreach (var item in _batchTranslationList)
            {
                try
                {
                    items.Add(item.GetSaveData());
                }
                catch (Exception x)
                {
                    ServiceLocator.Log.Exception("Failed to save Batch Activity data.", x);
                }
            }

            _batchStore.WriteItems(items);
        }
    }
}
