/*
 * Disposable cached query with id, query text, date, status and time left. A supplied function
 * maps an int to an int and string pair.
 */
using System;

namespace UnifiedGUI.VEDrive.Model
{
    interface ICachedQuery : IDisposable
    {
        int Id { get; }
        string QueryString { get; }
        string Date { get; }
        string RefFile { get; }
        int Status { get; }
        string TimeLeft { get; }
        string StatusText { get; }
        bool IsCompleted { get; }

        void AddStatusUpdateFunc(Func<int, Tuple<int, string>> getCompletionStatus);
    }
}
