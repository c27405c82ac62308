/*
 * Backs a status panel that shows the current status message, the running tasks and a list of
 * notifications. The constructor subscribes to the status service's events; notification and task
 * list changes are applied through the dispatcher, and each added task stays listed until it
 * completes or is cancelled. Commands let the view open the notification popup, cancel a task, and
 * act on or dismiss notifications. The derived properties MessageText, HasNotifications,
 * HasNewNotification and IsPopupOpen are kept in step by raising change notifications by hand.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.ViewModel
{
    internal class StatusPanelViewModel : PropertyNotifyBase
    {
        #region Init

        private readonly ObservableCollection<ITask> _tasks = new ObservableCollection<ITask>();
        private readonly ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();

        /// <summary>
        /// Guards every add and remove on _tasks, whether it comes from a dispatcher callback or
        /// from OnCancel.
        /// </summary>
        private object listLock = new object();

        private string _statusMessage = "";

        /// <summary>
        /// Marks notifications that arrived while the popup was closed; OpenPopup clears it.
        /// </summary>
        private bool _hasNewNotification;

        public StatusPanelViewModel()
        {
            ServiceLocator.Status.StatusHandler += (msg) => { this.StatusMessage = msg; };
            ServiceLocator.Status.NotificationHandler += (notification) =>
            {
                ServiceLocator.Dispatcher.Invoke(new Action(() =>
                {
                    // Read before Add so that HasNotifications is raised only when the list goes
                    // from empty to one item.
                    var hadNotifications = this.HasNotifications;
                    _notifications.Add(notification);
                    if (!IsPopupOpen)
                        HasNewNotification = true;
                    this.OnPropertyChanged("Notifications");
                    this.OnPropertyChanged("MessageText");
                    if (!hadNotifications)
                        this.OnPropertyChanged("HasNotifications");
                }));
            };
            ServiceLocator.Status.TaskAddedHandler += (task) =>
            {
                // Invoke waits for the dispatcher, so the task is already listed before its
                // Completed handler is attached and it is started.
                ServiceLocator.Dispatcher.Invoke(new Action(() =>
                {
                    lock (listLock)
                    {
                        _tasks.Add(task);
                    }
                }));
                // Subscribed before Start so that a completion raised during or right after
                // starting still removes the task; removing a task that OnCancel already took out
                // does nothing.
                task.Completed += (t) =>
                {
                    ServiceLocator.Dispatcher.Invoke(new Action(() =>
                    {
                        lock (listLock)
                        {
                            _tasks.Remove(t);
                        }
                    }));
                };
                task.Start();
            };
        }

        #endregion

        #region Properties

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (value != _statusMessage)
                {
                    _statusMessage = value;
                }
                // The change event is raised even when the new message equals the old one.
                this.OnPropertyChanged("StatusMessage");
            }
        }

        public ObservableCollection<ITask> Tasks { get => _tasks; }
        public ObservableCollection<Notification> Notifications => _notifications;

        /// <summary>
        /// A count of 1 gives "1 Message"; 0 gives "0 Messages" and 3 gives "3 Messages".
        /// </summary>
        public string MessageText { get => _notifications.Count == 1 ? "1 Message" : _notifications.Count.ToString() + " Messages"; }

        public bool HasNotifications { get => _notifications.Count > 0; }
        public bool HasNewNotification
        {
            get => _hasNewNotification;
            private set
            {
                if (_hasNewNotification != value)
                {
                    _hasNewNotification = value;
                    this.OnPropertyChanged("HasNewNotification");
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change event; the methods that set it raise IsPopupOpen
        /// themselves.
        /// </summary>
        public bool IsPopupOpen { get; set; }


        #endregion

        #region Commands

        private RelayCommand _cancelCommand;
        /// <summary>
        /// Each command is created on first access and then cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    // Enabled only for a parameter that is an ITask reporting CanStop.
                    _cancelCommand = new RelayCommand(param => OnCancel(param), param => CanCancel(param));
                }
                return _cancelCommand;
            }
        }

        private RelayCommand _openPopupCommand;
        public ICommand OpenPopupCommand
        {
            get
            {
                if (_openPopupCommand == null)
                {
                    _openPopupCommand = new RelayCommand(p => OpenPopup());
                }
                return _openPopupCommand;
            }
        }

        private RelayCommand _activateNotificationCommand;
        public ICommand ActivateNotificationCommand
        {
            get
            {
                if (_activateNotificationCommand == null)
                {
                    _activateNotificationCommand = new RelayCommand(p => ActivateNotification(p as Notification));
                }
                return _activateNotificationCommand;
            }
        }

        private RelayCommand _removeNotificationCommand;
        public ICommand RemoveNotificationCommand
        {
            get
            {
                if (_removeNotificationCommand == null)
                {
                    _removeNotificationCommand = new RelayCommand(p => RemoveNotification(p as Notification));
                }
                return _removeNotificationCommand;
            }
        }

        private RelayCommand _removeAllNotificationsCommand;
        public ICommand RemoveAllNotificationsCommand
        {
            get
            {
                if (_removeAllNotificationsCommand == null)
                {
                    _removeAllNotificationsCommand = new RelayCommand(p => RemoveAllNotifications());
                }
                return _removeAllNotificationsCommand;
            }
        }
        #endregion

        #region HandleCommand
        private void OnCancel(object param)
        {
            // Stops the task and then drops it from the list at once, instead of waiting for its
            // Completed handler to remove it.
            if (param is ITask)
            {
                (param as ITask).Stop(false);
                lock (listLock)
                {
                    _tasks.Remove(param as ITask);
                }
            }
        }

        private bool CanCancel(object param)
        {
            return param is ITask && (param as ITask).CanStop;
        }

        private void OpenPopup()
        {
            // Opening the popup counts as having seen every notification, so the new-notification
            // flag is reset.
            IsPopupOpen = true;
            OnPropertyChanged("IsPopupOpen");
            HasNewNotification = false;
        }

        private void ActivateNotification(Notification notification)
        {
            // Shows the view named by the notification, passing its activation data, and then
            // removes the notification as handled.
            ServiceLocator.ViewPanel.ShowView(notification.ActivationName, true, notification.ActivationData);
            RemoveNotification(notification);
        }

        private void RemoveNotification(Notification notification)
        {
            _notifications.Remove(notification);
            OnPropertyChanged("MessageText");
            // When the last notification is gone, HasNotifications is raised and the popup is
            // closed because nothing is left to show.
            if (!HasNotifications)
            {
                OnPropertyChanged("HasNotifications");
                IsPopupOpen = false;
                OnPropertyChanged("IsPopupOpen");
            }
        }

        private void RemoveAllNotifications()
        {
            // Raises every dependent property unconditionally, even if the list was already empty.
            _notifications.Clear();
            OnPropertyChanged("MessageText");
            OnPropertyChanged("HasNotifications");
            IsPopupOpen = false;
            OnPropertyChanged("IsPopupOpen");
        }
        #endregion
    }
}
