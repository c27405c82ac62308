/*
 * Starts external processes and returns the Process; one RunProcess overload also takes an exit
 * EventHandler.
 */
using System.Diagnostics;

namespace UnifiedGUI.Services
{
    public interface IProcessService
    {
        Process StartProcess(string name, string action);
        Process RunProcess(string name, string path, string cmdLine, string file);
        Process RunProcess(string name, string cmdLine, System.EventHandler exitHandler);
    }
}
