/*
 * Relays status messages, notifications and background tasks to the handlers subscribed to its
 * three events, through a single shared instance. Each method checks its event for subscribers and
 * does nothing if there are none, so anything sent before a subscriber attaches is dropped.
 */
using UnifiedGUI.Model;

namespace UnifiedGUI.Services
{
    public sealed class StatusNotification : IStatusService
    {
        #region Constructors and Destructor

        /// <summary>
        /// Together with the static readonly field, the private constructor makes Instance the only
        /// object of this type.
        /// </summary>
        private StatusNotification()
        {
        }

        #endregion // Constructors and Destructor

        #region Methods

        public void StatusMessage(string message)
        {
            if (StatusHandler != null)
            {
                StatusHandler(message);
            }
        }

        public void AddNotification(string title, string message, string activationName, params object[] activationData)
        {
            if (NotificationHandler != null)
            {
                // Each call wraps the title, message, activation name and data in a new
                // Notification, so every handler receives that same new object.
                NotificationHandler(new Notification(title, message, activationName, activationData));
            }
        }

        public void AddBackgroundTask(ITask task)
        {
            if (TaskAddedHandler != null)
            {
                TaskAddedHandler(task);
            }
        }

        #endregion // Methods

        #region Properties

        public static StatusNotification Instance
        {
            get
            {
                return instance;
            }
        }

        #endregion // Properties

        #region Events

        public event System.Action<string> StatusHandler;
        public event System.Action<Notification> NotificationHandler;
        public event System.Action<ITask> TaskAddedHandler;

        #endregion // Events

        #region Fields

        /// <summary>
        /// Created by the static initializer when the class is first used, before Instance can
        /// return it.
        /// </summary>
        private static readonly StatusNotification instance = new StatusNotification();

        #endregion // Fields
    }
}
