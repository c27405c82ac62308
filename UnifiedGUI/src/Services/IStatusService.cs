/*
 * Publishes status messages, notifications and background tasks to subscribers through three
 * events. It also defines ITask, a named, stoppable unit of work with progress and a Completed
 * event.
 */
using System;
using UnifiedGUI.Model;

namespace UnifiedGUI.Services
{
    public interface IStatusService
    {
        void StatusMessage(string message);
        /// <summary>
        /// activationData is a params array, so any number of values may follow activationName.
        /// </summary>
        void AddNotification(string title, string message, string activationName, params object[] activationData);
        void AddBackgroundTask(ITask task);      
        event Action<string> StatusHandler;
        event Action<Notification> NotificationHandler;
        event Action<ITask> TaskAddedHandler;

    }

    public interface ITask
    {
        string Name { get; }
        bool IsIndeterminate { get; }
        double ProgressValue { get; }
        bool HasCompleted { get; }
        bool CanStop { get; }
        void Start();
        void Stop(bool isWaiting = false);

        event Action<ITask> Completed;
    }
}
