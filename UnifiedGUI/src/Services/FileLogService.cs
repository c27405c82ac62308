/*
 * Writes a per-run text log. The constructor creates the folder and overwrites the file with a
 * heading line. Each level method then formats a timestamped line, appends it under _lock and
 * raises LogHandler with it. CopyFile and LogText take the same lock, so they never run during an
 * append made through this instance. LogHandler runs on the caller's thread.
 */
using System;
using System.IO;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// The application log: one file per run under the user's application data, each line stamped
    /// with its time and level. Every line written is also raised through LogHandler.
    /// </summary>
    internal class FileLogService : ILogService
    {
        #region Fields
        private readonly string _fileName;
        private readonly object _lock = new object();
        #endregion

        #region Constructors
        /// <summary>
        /// Starts the file afresh with a heading line naming the run.
        /// </summary>
        internal FileLogService(string fileName, string title)
        {
            _fileName = fileName;
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            // WriteAllText replaces any file left by an earlier run with the same title, so the
            // log holds only this run after the heading.
            File.WriteAllText(_fileName, title + " started " + DateTime.Now.ToString() + Environment.NewLine);
        }

        public static ILogService CreateInstance(string title)
        {
            // For example, the title "Main" gives "Main.log" in the folder returned by
            // Paths.AppDataPath.
            return new FileLogService(Path.Combine(Paths.AppDataPath, title + ".log"), title);
        }
        #endregion

        #region ILogService
        public event Action<string> LogHandler;

        public string FileName { get { return _fileName; } }

        public void Information(string message) { Write("INFO", message); }
        public void Warning(string message) { Write("WARNING", message); }
        public void Error(string message) { Write("ERROR", message); }
        public void Debug(string message) { Write("DEBUG", message); }

        public void Exception(string message, Exception ex)
        {
            // A null exception logs the message alone. Otherwise only ex.Message is appended after
            // ": ", without the stack trace or inner exceptions.
            Write("ERROR", message + (ex != null ? ": " + ex.Message : ""));
        }

        public void CopyFile(string destination)
        {
            lock (_lock)
            {
                // The last argument is true, so an existing file at destination is overwritten.
                File.Copy(_fileName, destination, true);
            }
        }

        public string LogText()
        {
            lock (_lock)
            {
                return File.ReadAllText(_fileName);
            }
        }
        #endregion

        #region Helpers
        private void Write(string level, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + message;
            lock (_lock)
            {
                File.AppendAllText(_fileName, line + Environment.NewLine);
            }
            // The handler is raised after the lock is released, so a slow handler does not hold up
            // other writers. It receives the line without its newline.
            LogHandler?.Invoke(line);
        }
        #endregion
    }
}
