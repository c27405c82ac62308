/*
 * Runs a delegate on the WPF UI thread through one shared instance.
 */
using System;
using System.Windows;

namespace TDPManager.Services
{
    internal interface IDispatcherService
    {
        void BeginInvoke(Action method, params object[] args);
    }

    internal class DispatcherService : IDispatcherService
    {
        #region Instance holder
        private static DispatcherService _instance = new DispatcherService();
        private DispatcherService() { }
        public static IDispatcherService Instance { get { return _instance; } }
        #endregion

        #region IDispatcherService Members
        public void BeginInvoke(Action method, params object[] args)
        {
            // On the UI thread the delegate runs at once and synchronously; from any other thread
            // it is queued on the application dispatcher and the call returns without waiting.
            if (IsUIThread())
            {
                method.DynamicInvoke(args);
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(method, args);
        }
        #endregion

        #region Internals
        private bool IsUIThread()
        {
            return Application.Current.Dispatcher.CheckAccess();
        }
        #endregion
    }
}
