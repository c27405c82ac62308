/*
 * Logging contract for debug, information, warning, error and exception messages. An event carries
 * each message, and the log text and file name can be read or copied.
 */
using System;

namespace UnifiedGUI.Services
{
    public interface ILogService
    {
        void Information(string message);
        void Warning(string message);
        void Error(string message);
        void Exception(string message, Exception ex);
        void Debug(string message);
        event Action<string> LogHandler;
        void CopyFile(string destination);
        string LogText();
        string FileName { get; }
    }
}
