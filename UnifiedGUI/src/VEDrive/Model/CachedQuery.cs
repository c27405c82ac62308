/*
 * Represents one server-side cached query and polls its progress once a status function is
 * attached. AddStatusUpdateFunc stores the function and starts a one-shot timer. Each callback
 * asks for (percent, time-left), updates Status and TimeLeft, and re-arms the timer itself: every
 * 2 s while the values change and every 5 s while they stay the same. Polling stops when the query
 * reaches 100 %, when the status function returns null, or on Dispose. Changes to Status and
 * TimeLeft also announce StatusText, which is derived from them.
 */
using System;
using UnifiedGUI.Framework;

namespace UnifiedGUI.VEDrive.Model
{
    internal class CachedQuery : PropertyNotifyBase, ICachedQuery, IDisposable
    {
        #region Constants

        /// <summary>
        /// Delay before the first poll and after any poll that brought new values; TIME_LONG_MS is
        /// used when nothing changed.
        /// </summary>
        private const int TIME_SHORT_MS = 2 * 1000; //  2s
        private const int TIME_LONG_MS = 5 * 1000; //  5s

        #endregion

        #region Fields

        private System.Threading.Timer _estimateTimer;
        /// <summary>
        /// Given the query Id, returns (percent complete, time-left text), or null when the status
        /// could not be read.
        /// </summary>
        private Func<int, Tuple<int, string>> _getCompletionStatus;

        private int _status;
        private string _timeLeft;

        #endregion

        #region Constructor

        /// <summary>
        /// Defaults for a newly submitted query: the reference file is named after the id (e.g. id
        /// 42 gives "42.xml"), with 0 % and an initialising message.
        /// </summary>
        public CachedQuery(int id, string queryString, string date)
            : this(id, queryString, string.Concat(id.ToString(), ".xml"), 0, "Initialising...", date)
        {
        }

        public CachedQuery(int id, string queryString, string refFile, int status, string timeLeft, string date)
        {
            this.Id = id;
            this.QueryString = queryString;
            this.RefFile = refFile;
            this.Status = status;
            this.TimeLeft = timeLeft;
            this.Date = date;
        }

        #endregion

        public int Id { get; private set; }
        public string QueryString { get; private set; }
        public string RefFile { get; private set; }
        public string Date { get; private set; }

        public int Status
        {
            get { return _status; }
            // StatusText is computed from Status, so its change is raised here too; IsCompleted is
            // raised only by the poller when the status reaches 100.
            private set
            {
                _status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusText");
            }
        }

        public string TimeLeft
        {
            get { return _timeLeft; }
            private set
            {
                _timeLeft = value;
                OnPropertyChanged("TimeLeft");
                OnPropertyChanged("StatusText");
            }
        }

        public string StatusText
        {
            // E.g. Status 40 with TimeLeft "3 min" shows "40% (3 min)"; a status of exactly 100
            // shows "Ready".
            get { return (IsCompleted ? "Ready" : string.Format("{0}% ({1})", this.Status, this.TimeLeft)); }
        }

        public bool IsCompleted
        {
            get { return this.Status == 100; }
        }

        /// <summary>
        /// Stops any pending poll; a second call finds the field null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_estimateTimer != null)
            {
                try
                {
                    _estimateTimer.Dispose();
                    _estimateTimer = null;
                }
                catch
                {
                }
            }
        }

        public void AddStatusUpdateFunc(Func<int, Tuple<int, string>> getCompletionStatus)
        {
            _getCompletionStatus = getCompletionStatus;
            // A period of Infinite makes the timer fire once after 2 s; each callback decides
            // whether and when to fire again through Change.
            _estimateTimer = new System.Threading.Timer(UpdateCompletionStatus, null, TIME_SHORT_MS, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread from System.Threading.Timer, so the property-change
        /// notifications below are raised on that thread.
        /// </summary>
        private void UpdateCompletionStatus(object state)
        {
            if (!IsCompleted)
            {
                Tuple<int, string> statusData = _getCompletionStatus(this.Id);

                if (statusData == null)
                {
                    // We did not manage to get the status from the web service, stop polling:
                    try
                    {
                        _estimateTimer.Dispose();
                        _estimateTimer = null;
                    }
                    catch
                    {
                    }

                    // Set error state if not complete:
                    if (Status != 100)
                    {
                        // 0 % together with the message marks the failure; polling is not
                        // restarted from here.
                        Status = 0;
                        TimeLeft = "Status not available at this time";
                    }
                }
                else if (Status != statusData.Item1 || TimeLeft != statusData.Item2)
                {
                    // Both new values are stored before deciding how to continue, so StatusText
                    // reflects the latest poll.
                    Status = statusData.Item1;
                    TimeLeft = statusData.Item2;
                    if (Status == 100)
                    {
                        // The query has completed, cancel the timer:
                        if (_estimateTimer != null)
                        {
                            try
                            {
                                _estimateTimer.Dispose();
                                _estimateTimer = null;
                            }
                            catch
                            {
                            }
                        }
                        // IsCompleted has no setter of its own, so its change is announced here
                        // once the status reaches 100.
                        OnPropertyChanged("IsCompleted");
                    }
                    else
                    {
                        // Set a short timer to check on the next update:
                        try
                        {
                            _estimateTimer.Change(TIME_SHORT_MS, System.Threading.Timeout.Infinite);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // No need for the timer to expire that often, use a longer timeout:
                    if (_estimateTimer != null)
                    {
                        try
                        {
                            // The values are unchanged since the last poll, so the poller backs
                            // off to 5 s; the next change brings it back to 2 s.
                            _estimateTimer.Change(TIME_LONG_MS, System.Threading.Timeout.Infinite);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
