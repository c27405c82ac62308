/*
 * Carries the activity whose change is announced; it is set once in the constructor and is
 * read-only to handlers.
 */
using UnifiedGUI.CADverter.Model;
using System;

namespace UnifiedGUI.TALLANEX.Model
{
    public class ActivityChangedEventArgs : EventArgs
    {
        #region Constructor
        public ActivityChangedEventArgs(IActivityModel activity)
        {
            Activity = activity;
        }
        #endregion

        public IActivityModel Activity
        {
            get;
            private set;
        }
    }
}
