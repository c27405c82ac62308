// Stand-in for the DordeRio Publish conversion service (WCF, basicHttpBinding) that UnifiedGUI
// calls: answers its SOAP 1.1 messages, converts submitted files with the translator launcher
// stand-in (cad_run) and keeps each job in <data>/dorderio/jobs/<guid>.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace ServiceStandIn
{
    internal sealed class DordeRioStandIn
    {
        public const string Ns = "http://tempuri.org/";
        public const string ContractNs = "http://schemas.datacontract.org/2004/07/DordeRioAutomatedService";
        public const string ArraysNs = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
        public const string CookieName = "DordeRioAuth";

        private readonly StandInServer _server;
        private readonly string _root;
        private readonly string _launcher;
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();

        public DordeRioStandIn(StandInServer server, string launcher)
        {
            _server = server;
            _root = Path.Combine(server.DataFolder, "dorderio");
            _launcher = launcher ?? Path.Combine(Path.GetDirectoryName(typeof(DordeRioStandIn).Assembly.Location), "cad_run.cmd");
            Directory.CreateDirectory(Path.Combine(_root, "jobs"));
        }

        public void Handle(SoapCall call)
        {
            if (call.Operation == "Login")
            {
                bool ok = _server.IsUser(call.Text("username"), call.Text("password"));
                if (ok)
                    NewSession(call, call.Text("username"));
                call.Reply(Ns, ok);
                return;
            }

            string token = call.Cookie(CookieName);
            string user;
            lock (_sessions)
            {
                if (token == null || !_sessions.TryGetValue(token, out user))
                {
                    call.Fault("Not signed in");
                    return;
                }
            }

            var request = call.Element("request");
            switch (call.Operation)
            {
                case "Logout":
                    lock (_sessions) _sessions.Remove(token);
                    call.Reply(Ns, (object)null);
                    break;
                case "WhoAmI":
                    call.Reply(Ns, user);
                    break;
                case "GetConversionProcesses":
                    var processes = new DataTable("Processes");
                    processes.Columns.Add("Name");
                    processes.Columns.Add("DisplayName");
                    processes.Columns.Add("Description");
                    foreach (var process in Processes())
                        processes.Rows.Add(process[0], process[1], process[2]);
                    call.Reply(Ns, processes);
                    break;
                case "SubmitConversionRequest":
                    Submit(call, user, call.Text("ProcessName", request), call.Text("FileName", request), call.Bytes("FileData", request));
                    break;
                case "GetConversionStatus":
                    string jobFolder = JobFolder(user, call.Text("ConversionGuid", request));
                    string status = Status(jobFolder);
                    string[] outputs = status == null ? new string[0] : Directory.GetFiles(Path.Combine(jobFolder, "output")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
                    ReplyContract(call, "IsComplete", status != null, "OutputFiles", outputs, "Status", status ?? "Converting");
                    break;
                case "DownloadFile":
                    string name = StandInServer.FileName(call.Text("FileName", request));
                    string file = Path.Combine(JobFolder(user, call.Text("ConversionGuid", request)), "output", name);
                    bool exists = name.Length > 0 && File.Exists(file);
                    ReplyContract(call, "FileData", exists ? File.ReadAllBytes(file) : null, "FileName", name, "Message", exists ? null : "No such output file: " + name);
                    break;
                case "RequestCallback":
                    // Records that the client wants to be told when this output is ready.
                    string callbackFolder = JobFolder(user, call.Text("ConversionGuid", request));
                    string callbackFile = call.Text("FileName", request);
                    File.AppendAllText(Path.Combine(callbackFolder, "callbacks.txt"), callbackFile + Environment.NewLine);
                    ReplyContract(call, "Message", Status(callbackFolder) == null ? "Callback registered for " + callbackFile : "The conversion has finished", "Success", true);
                    break;
                default:
                    call.Fault("Unknown operation: " + call.Operation);
                    break;
            }
        }

        private void NewSession(SoapCall call, string user)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (_sessions) _sessions[token] = user;
            call.Response.AppendHeader("Set-Cookie", CookieName + "=" + token + "; path=/");
        }

        /// <summary>
        /// processes.txt: "Name|DisplayName|Description" a line.
        /// </summary>
        private IEnumerable<string[]> Processes()
        {
            string file = Path.Combine(_root, "processes.txt");
            if (!File.Exists(file))
                return new string[0][];
            return File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => (l + "||").Split('|'));
        }

        private string JobFolder(string user, string guid)
        {
            Guid id;
            string folder = Guid.TryParse(guid, out id) ? Path.Combine(_root, "jobs", id.ToString()) : null;
            if (folder == null || !Directory.Exists(folder) || File.ReadAllLines(Path.Combine(folder, "job.txt"))[0] != user)
                throw new Exception("Unknown conversion: " + guid);
            return folder;
        }

        /// <summary>
        /// The job's status text once the conversion has finished, null while it runs.
        /// </summary>
        private static string Status(string folder)
        {
            string file = Path.Combine(folder, "status.txt");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        private void Submit(SoapCall call, string user, string processName, string fileName, byte[] data)
        {
            string name = StandInServer.FileName(fileName);
            string error = !Processes().Any(p => p[0] == processName) ? "Unknown process: " + processName
                : name.Length == 0 || data == null ? "No file was sent"
                : null;
            if (error != null)
            {
                ReplyContract(call, "ConversionGuid", Guid.Empty, "Message", error, "Success", false);
                return;
            }

            var id = Guid.NewGuid();
            string folder = Path.Combine(_root, "jobs", id.ToString());
            Directory.CreateDirectory(Path.Combine(folder, "input"));
            Directory.CreateDirectory(Path.Combine(folder, "output"));
            string input = Path.Combine(folder, "input", name);
            File.WriteAllBytes(input, data);
            File.WriteAllLines(Path.Combine(folder, "job.txt"), new[] { user, processName, name, DateTime.Now.ToString("s") });
            ThreadPool.QueueUserWorkItem(_ => Convert(folder, processName, input));
            ReplyContract(call, "ConversionGuid", id, "Message", "Submitted " + name + " to " + processName, "Success", true);
        }

        /// <summary>
        /// Runs the translator launcher stand-in as CADverter does, the process as the translator:
        /// cad_run "process" -i "input" -o "output/process_file" confirm 0 progress_file "progress.txt".
        /// Its exit code 1 (Success) completes the job.
        /// </summary>
        private void Convert(string folder, string processName, string input)
        {
            string output = Path.Combine(folder, "output", processName + "_" + Path.GetFileName(input));
            string status;
            try
            {
                var start = new ProcessStartInfo(_launcher, string.Format("\"{0}\" -i \"{1}\" -o \"{2}\" confirm 0 progress_file \"{3}\"",
                    processName, input, output, Path.Combine(folder, "progress.txt"))) { UseShellExecute = false };
                using (var process = Process.Start(start))
                {
                    process.WaitForExit();
                    status = process.ExitCode == 1 ? "Complete" : "Failed (exit code " + process.ExitCode + ")";
                }
            }
            catch (Exception ex)
            {
                status = "Failed: " + ex.Message;
            }
            File.WriteAllText(Path.Combine(folder, "status.txt"), status);
        }

        /// <summary>
        /// Answers a data contract result; its members are written in name order, as the
        /// DataContractSerializer reads them.
        /// </summary>
        private static void ReplyContract(SoapCall call, params object[] members)
        {
            call.Reply(Ns, w =>
            {
                w.WriteAttributeString("xmlns", "a", null, ContractNs);
                for (int i = 0; i < members.Length; i += 2)
                {
                    w.WriteStartElement((string)members[i], ContractNs);
                    object value = members[i + 1];
                    if (value == null)
                        w.WriteAttributeString("nil", SoapCall.XsiNs, "true");
                    else if (value is string[])
                        foreach (string item in (string[])value)
                            w.WriteElementString("string", ArraysNs, item);
                    else
                        SoapCall.WriteValue(w, value);
                    w.WriteEndElement();
                }
            });
        }
    }
}
