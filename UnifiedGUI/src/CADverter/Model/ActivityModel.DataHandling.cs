using UnifiedGUI.Data;
using UnifiedGUI.Services;
using UnifiedGUI.Framework;

namespace UnifiedGUI.CADverter.Model
{
    internal abstract partial class ActivityModel : PropertyNotifyBase, IActivityModel
    {
        #region Utility methods (not part of interface)

        private static int _nextID = 1;
        private static object _IDLock = new object();

        /// <summary>
        /// Hands out the next unused ID under _IDLock. If the application property
        /// "ResetActivityCount" is "True", numbering restarts at 1 once and the flag is set back. A
        /// missing property throws, and the error is ignored.
        /// </summary>
        private static int GetNextActivityID()
        {
            int nextID = -1;

            lock (_IDLock)
            {
                try
                {
                    ResetActivityCount();
                }
                catch { }

                // get an ID that is unused
                while (!ServiceLocator.Cache.IsIDClean(_nextID))
                    _nextID++;
                nextID = _nextID++;
            }

            return nextID;
        }

        /// <summary>
        /// Kept apart from GetNextActivityID, so that where the WPF application cannot be loaded
        /// the failure is ignored like a missing property.
        /// </summary>
        private static void ResetActivityCount()
        {
            if (global::System.Windows.Application.Current.Properties["ResetActivityCount"].ToString() == "True")
            {
                _nextID = 1;
                global::System.Windows.Application.Current.Properties["ResetActivityCount"] = "False";
            }
        }

        /// <summary>
        /// The given id has been used, update next id as required
        /// </summary>
        /// <param name="id"></param>
        private static void UpdateNextID(int id)
        {
            // Moves the counter past a restored ID. Restoring 12 while _nextID is 5 makes the next
            // new ID 13; lower IDs leave it alone.
            lock (_IDLock)
            {
                if (_nextID <= id)
                    _nextID = id + 1;
            }
        }
        #endregion
    }
}
