/*
 * Starts external programs and shuts down whole trees of child processes, and is reached through
 * one shared instance behind IProcessService. StartProcess launches a program or file with a shell
 * verb. The first RunProcess can set a working directory, appends an optional file argument and
 * logs the command line. The second runs the program without a window and reports its exit through
 * a caller-supplied handler. KillOwnedProcesses is static and walks descendants through WMI.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace UnifiedGUI.Services
{
    class ProcessService : IProcessService
    {

        static readonly IProcessService _instance = new ProcessService();

        ProcessService() { }

        public static IProcessService Instance
        {
            get { return _instance; }
        }

        public Process StartProcess(String name, String action)
        {
            ProcessStartInfo info = new ProcessStartInfo(name);
            info.Verb = action;
            return Process.Start(info);
        }

        public Process RunProcess(String name, String path, String cmdLine, String file)
        {
            ProcessStartInfo info = new ProcessStartInfo(name);

            if (!string.IsNullOrWhiteSpace(path))
            {
                info.WorkingDirectory = path;
            }

            // Example: cmdLine "-v" and file "a.txt" give "-v a.txt". If both are null, the
            // arguments are empty.
            info.Arguments = (cmdLine ?? "") + (file == null ? "" : " " + file);

            ServiceLocator.Log.Information("Running external process: " + name + " " + info.Arguments);

            return Process.Start(info);
        }

        public Process RunProcess(String name, String cmdLine, EventHandler exitHandler)
        {
            ProcessStartInfo info = new ProcessStartInfo(name);
            info.Arguments = cmdLine == null ? "" : cmdLine;

            ServiceLocator.Log.Debug("Running external process: " + name + " " + info.Arguments);

            Process p = new Process() { StartInfo = info };
            // CreateNoWindow only takes effect when UseShellExecute is false. Both are set on the
            // same info object already attached to p, so they apply at Start.
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            // Exited is raised only when EnableRaisingEvents is true, so this and the handler are
            // set before Start.
            p.EnableRaisingEvents = true;
            p.Exited += exitHandler;
            p.Start();

            return p;
        }

        public static void KillOwnedProcesses(int processId)
        {
            // Remove process if it exists
            try
            {
                // Finds only the direct children of processId; deeper descendants are reached by
                // recursion.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ParentProcessId=" + processId);
                ManagementObjectCollection collection = searcher.Get();
                if (collection.Count > 0)
                {
                    foreach (var item in collection)
                    {
                        try
                        {
                            int ownedProcessId = Convert.ToInt32(item["ProcessId"]);
                            // Descends first, so the tree is killed from the leaves upward before
                            // this child.
                            KillOwnedProcesses(ownedProcessId);  // Recursive delete

                            // If the child has already gone, this throws; the per-item catch skips
                            // it so the remaining children are still processed.
                            Process childProcess = Process.GetProcessById(ownedProcessId);
                            if (!childProcess.HasExited)
                            {
                                ServiceLocator.Log.Warning("Killing child process [" + childProcess.ProcessName + "]");
                                childProcess.Kill();
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
}
