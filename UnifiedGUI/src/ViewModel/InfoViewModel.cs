/*
 * Gathers system, platform, process and environment-variable details into InfoModel rows, once, in
 * the constructor. It exposes them as one list sorted by type and then name. Every value is read
 * at construction, so the dialog shows a snapshot taken when this view model was built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnifiedGUI.Model;

namespace UnifiedGUI.ViewModel
{
    /// <summary>
    /// The Info dialog: system, platform, process and environment details, grouped by their type.
    /// </summary>
    internal class InfoViewModel
    {
        public InfoViewModel()
        {
            var items = new List<InfoModel>
            {
                new InfoModel(InfoModel.InfoType.System, "Machine Name", Environment.MachineName),
                new InfoModel(InfoModel.InfoType.System, "User Name", Environment.UserName),
                new InfoModel(InfoModel.InfoType.System, "Processor Count", Environment.ProcessorCount.ToString()),
                new InfoModel(InfoModel.InfoType.Platform, "Operating System", Environment.OSVersion.ToString()),
                new InfoModel(InfoModel.InfoType.Platform, "64-bit Operating System", Environment.Is64BitOperatingSystem.ToString()),
                new InfoModel(InfoModel.InfoType.Platform, "CLR Version", Environment.Version.ToString())
            };

            // The Process object is disposed once its name, id and working set have been read.
            // "64-bit Process" and "Current Directory" come from Environment instead.
            using (Process process = Process.GetCurrentProcess())
            {
                items.Add(new InfoModel(InfoModel.InfoType.Process, "Process", process.ProcessName + " (" + process.Id + ")"));
                items.Add(new InfoModel(InfoModel.InfoType.Process, "64-bit Process", Environment.Is64BitProcess.ToString()));
                // WorkingSet64 is a byte count, shown as a plain number without units.
                items.Add(new InfoModel(InfoModel.InfoType.Process, "Working Set", process.WorkingSet64.ToString()));
                items.Add(new InfoModel(InfoModel.InfoType.Process, "Current Directory", Environment.CurrentDirectory));
            }

            // GetEnvironmentVariables returns a non-generic IDictionary, so each entry's Key and
            // Value are cast to string.
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                items.Add(new InfoModel(InfoModel.InfoType.EnvVar, (string)variable.Key, (string)variable.Value));
            }

            // OrderBy on the enum sorts by its underlying values. The groups therefore appear in
            // the enum's order, not in the order the rows were added above.
            Items = items.OrderBy(i => i.Type).ThenBy(i => i.Name).ToList();
        }

        /// <summary>The details, ordered by type and then name.</summary>
        public List<InfoModel> Items { get; private set; }
    }
}
