using System;
using System.Diagnostics;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// Reports the end of a monitored translator run (or of a component read) to the caller that
    /// asked for it.
    /// </summary>
    public class ProcessMonitorEventArgs : EventArgs
    {
        /// <summary>
        /// process is null when nothing was started, for example when a finished run is reused;
        /// data carries what the caller asked about, such as a component name.
        /// </summary>
        public ProcessMonitorEventArgs(IActivityModel activity, Process process, object data, bool isCancelled)
        {
            Activity = activity;
            Process = process;
            Data = data;
            IsCancelled = isCancelled;
        }

        /// <summary>Gets the activity that ran</summary>
        public IActivityModel Activity { get; private set; }

        /// <summary>Gets the translator process, or null</summary>
        public Process Process { get; private set; }

        /// <summary>Gets the data the run was for</summary>
        public object Data { get; private set; }

        /// <summary>Gets whether the run was stopped before it finished</summary>
        public bool IsCancelled { get; private set; }
    }
}
