/*
 * Runs delegates on the WPF application's UI thread. A caller already on that thread runs the
 * delegate directly. Any other caller goes through Application.Current.Dispatcher: Invoke waits
 * for the delegate to finish, and BeginInvoke queues it without waiting.
 */
using System.Windows;
using System.Windows.Controls;

namespace UnifiedGUI.Services
{
    internal class DispatcherService : IDispatcher
    {
        private static IDispatcher _instance = new DispatcherService();
        public static IDispatcher Instance => _instance;

        public bool IsUIThread()
        {
            return Application.Current.Dispatcher.CheckAccess();
        }

        public void Invoke(System.Delegate method, params object[] args)
        {
            try
            {
                if (IsUIThread())
                {
                    method.DynamicInvoke(args);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(method, args);
                }
            }
            catch { }
        }

        public void BeginInvoke(System.Delegate method, params object[] args)
        {
            // On the UI thread the delegate runs synchronously before this returns, so callers
            // can't rely on it being deferred.
            if (IsUIThread())
            {
                method.DynamicInvoke(args);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(method, args);
            }
        }
    }
}
