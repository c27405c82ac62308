/*
 * Tests for the UI thread and calls delegates with arguments, either synchronously or queued.
 */
using System;

namespace UnifiedGUI.Services
{
    public interface IDispatcher
    {
        bool IsUIThread();
        void Invoke(Delegate method, params object[] args);
        void BeginInvoke(Delegate method, params object[] args);
    }
}
