/*
 * Checks for a TALLANEX license through the native ts_utils entry point and keeps it alive with a
 * one-shot timer that re-arms itself. Initialise calls ts_utils(1); a zero result sets
 * HasTALLANEXLicense and starts the heartbeat. The heartbeat calls ts_utils(2), and on a non-zero
 * result it clears the flag, stops the timer and invokes the licenseChange callback. Refresh
 * retries ts_utils(1) and restarts the heartbeat, and Close disposes the timer and calls
 * ts_utils(3) if the license is still held.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using UnifiedGUI.Services;

namespace UnifiedGUI.Security
{
    internal static class LicenseManager
    {
        [DllImport("ts_utils.dll", EntryPoint = "ts_utils")]
        private static extern int ts_utils(int type);

        /// <summary>
        /// In milliseconds, so each heartbeat check comes 30 seconds after the previous one was
        /// scheduled.
        /// </summary>
        private const int HEARTBEAT_INTERVAL = 30000;

        private static Timer _timer;
        private static ILogService _log;

        public static bool HasTALLANEXLicense { get; private set; }

        public static void Initialise(ILogService log, Action licenseChange)
        {
            _log = log;

            var ret = ts_utils(1);

            if (ret == 0)
            {
                HasTALLANEXLicense = true;

                _log.Information("Running in TALLANEX mode.");

                // A period of -1 makes each arming fire once, and the callback re-arms only after
                // a successful check, so the next check is scheduled only once the current one has
                // passed.
                _timer = new Timer(s =>
                {
                    if (HasTALLANEXLicense)
                    {
                        ret = ts_utils(2);

                        if (ret != 0)
                        {
                            HasTALLANEXLicense = false;

                            // Disabling the timer stops further heartbeats after a loss; Refresh
                            // is the path that restarts it.
                            _timer.Change(-1, -1);

                            _log.Warning("The TALLANEX License has been lost.");

                            if (licenseChange != null)
                            {
                                licenseChange();
                            }
                        }
                        else
                        {
                            _timer.Change(HEARTBEAT_INTERVAL, -1);
                        }
                    }
                }, null, HEARTBEAT_INTERVAL, -1);
            }
            else
            {
                _log.Information("Running in standard mode.");
            }
        }

        public static bool Refresh()
        {
            var ret = ts_utils(1);

            if (ret == 0)
            {
                HasTALLANEXLicense = true;

                _log.Information("Reacquired the TALLANEX license.");

                // Re-arms the same one-shot timer created in Initialise, resuming the heartbeat
                // after a loss.
                _timer.Change(HEARTBEAT_INTERVAL, -1);

                return HasTALLANEXLicense;
            }

            // When the license is still unavailable, returns false without touching the flag or
            // the timer.
            return false;
        }

        public static void Close()
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                // ts_utils(3) is called only while the license is held, and the flag is cleared
                // afterwards, so a second Close makes no native call.
                if (HasTALLANEXLicense)
                {
                    ts_utils(3);
                    HasTALLANEXLicense = false;
                }
            }
            catch (Exception e)
            {
                // A failure during shutdown is logged instead of propagating to the caller.
                _log.Exception("Failed to close license manager", e);
            }
        }
    }
}
