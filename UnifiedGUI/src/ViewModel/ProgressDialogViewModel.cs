/*
 * Wraps a BackgroundWorker for a progress dialog. The constructor subscribes to the worker's
 * events and then starts it, so the caller must not start the worker itself. Progress reports
 * update the percentage and, when UserState is non-null, the message. Completion sets the dialog
 * result, and the cancel command asks the worker to stop.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.ViewModel
{
    class ProgressDialogViewModel : PropertyNotifyBase
    {
        private readonly BackgroundWorker _worker;
        private string _message;
        private bool _isIndeterminate;
        private int _percentComplete;
        private RelayCommand _cancelCommand;

        /// <summary>
        /// Init a progress dialog view model based upon a background worker
        /// </summary>
        /// <param name="message">progress dialog caption message</param>
        /// <param name="worker">background worker managing the task we want to report progress on</param>
        public ProgressDialogViewModel(String message, BackgroundWorker worker)
        {
            _worker = worker;
            _message = message;
            _isIndeterminate = true;
            _percentComplete = 0;

            // Without progress reporting, no handler is attached and the dialog stays
            // indeterminate.
            if (worker.WorkerReportsProgress)
            {
                worker.ProgressChanged += (s, a) =>
                {
                    PercentCompleted = a.ProgressPercentage;
                    if (a.UserState != null)
                        Message = a.UserState.ToString();
                };
            }

            worker.RunWorkerCompleted += (s, a) =>
            {
                // The result is true unless the work was cancelled, and an exception in the work
                // also gives true because only Cancelled is checked.
                ServiceLocator.Dialog.SetDialogResult(this, !a.Cancelled);
            };

            // Starting comes last so both handlers are in place before any event can fire.
            worker.RunWorkerAsync();
        }

        public String Message { get { return _message; } private set { _message = value; OnPropertyChanged("Message"); } }

        public Boolean IsIndeterminate { get { return _isIndeterminate; } private set { _isIndeterminate = value; OnPropertyChanged("IsIndeterminate"); } }

        public Int32 PercentCompleted 
        { 
            get { return _percentComplete; }
            private set
            {
                // Starting from 0, a report of 0 changes nothing and stays indeterminate, while a
                // report of 25 stores 25 and switches to determinate.
                if (_percentComplete != value)
                {
                    _percentComplete = value;
                    if (_isIndeterminate) // at first progress report?
                        IsIndeterminate = false;

                    OnPropertyChanged("PercentCompleted");
                }
            }
        }

        /// <summary>
        /// CancelAsync throws InvalidOperationException when cancellation is unsupported, so the
        /// view can use this to hide or disable cancelling.
        /// </summary>
        public Boolean CanCancel { get { return _worker.WorkerSupportsCancellation;  } }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand(param => _worker.CancelAsync(), param => !_worker.CancellationPending);
                return _cancelCommand;
            }
        }
    }
}
