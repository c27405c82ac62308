/*
 * Client contract for a remote conversion service. It logs in with a SecureString password and
 * lists processes. It submits a file, then polls GetStatus until isComplete is true. It then
 * downloads or requests a callback for the returned file names. Events report server start and end
 * with a string.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace UnifiedGUI.DordeRio.Model
{
  /// <summary>
  /// DordeRio service client; the conversion job is keyed by the Guid from SubmitRequest.
  /// </summary>
  interface IWebService
  {
    event Action<string> ServerStart;
    event Action<string> ServerEnd;
    bool IsSubmitting { get; }
    bool IsLoggedOn { get; }
    bool Login(string userName, SecureString password, out string error);
    void Logout();
    IEnumerable<ProcessEntry> GetProcesses();
    Guid SubmitRequest(string processName, string configName, string fileName, out string message);
    string GetStatus(Guid id, out bool isComplete, out string[] fileNames);
    void DownloadFile(Guid id, string fileName, string outputName);
    bool RequestCallback(Guid id, string fileName, out string message);
  }
}
