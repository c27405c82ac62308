using UnifiedGUI.Services;

namespace UnifiedGUI.Model
{
    /// <summary>
    /// The user's interface options, kept in the property service.
    /// </summary>
    internal static class UIPropertyData
    {
        private const string SHOW_BATCH_MESSAGE = "UI.ShowBatchMessage";
        private const string NOTIFY_BATCH_RESULTS = "UI.NotifyBatchResults";
        private const string NOTIFY_CADVERTER_ISSUES = "UI.NotifyCADverterIssues";

        /// <summary>Whether adding to the batch shows its explaining message.</summary>
        public static bool IsShowingBatchMessage
        {
            get { return ServiceLocator.Property.Get(SHOW_BATCH_MESSAGE, true); }
            set { ServiceLocator.Property.Set(SHOW_BATCH_MESSAGE, value); }
        }

        /// <summary>Whether finished batch runs raise a notification.</summary>
        public static bool IsNotifyingBatchResults
        {
            get { return ServiceLocator.Property.Get(NOTIFY_BATCH_RESULTS, true); }
            set { ServiceLocator.Property.Set(NOTIFY_BATCH_RESULTS, value); }
        }

        /// <summary>Whether translator problems raise a notification.</summary>
        public static bool IsNotifyingCADverterIssues
        {
            get { return ServiceLocator.Property.Get(NOTIFY_CADVERTER_ISSUES, true); }
            set { ServiceLocator.Property.Set(NOTIFY_CADVERTER_ISSUES, value); }
        }
    }
}
