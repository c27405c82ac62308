/*
 * Tracks a PDM-Exchange structure activity: its project, its file, a structure read result and a
 * result for each component. One constructor creates a new Ready activity. The other rebuilds an
 * activity from the comma-separated fields that GetSaveData writes. ReadComponent gets a loader
 * delegate from the view panel and runs it asynchronously into the component cache. For .vwr
 * sources it then also loads the matching .iv file. Every finished load ends with Status set back
 * to Ready and a report through the caller's callback, with a component result of Success or
 * NoEntities.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel.Composition;

using UnifiedGUI.CADverter.Model;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.PDMExchange.Model
{
    internal class PDMExchangeStructureActivityModel : ActivityModel,
        IComponentActivity,
        IStructureActivity,
        IExternalData
    {
        /// <summary>
        /// Set only by the array constructor.
        /// </summary>
        private readonly string _modelName;
        private readonly string _projectID;
        private CADverterResult _structureResult;

        private List<string> _runningComponents = new List<string>();
        /// <summary>
        /// Keyed by component name; GetSaveData writes the entries in this dictionary's enumeration
        /// order.
        /// </summary>
        private Dictionary<string, CADverterResult> _componentResults = new Dictionary<string, CADverterResult>();

        /// <summary>
        /// No translator name is passed to the base; the project ID takes that role in IsMatched.
        /// </summary>
        public PDMExchangeStructureActivityModel(string fileName, string projectID)
            : base(fileName, "PDM-Exchange", null)
        {
            _projectID = projectID;

            Status = ActivityStatus.Ready;
            Result = CADverterResult.Success;
            // Goes through the write-once guard, so it only takes effect if the field still equals
            // None.
            FullReadResult = CADverterResult.Success;
        }

        /// <summary>
        /// Index 0 is the type tag written by GetSaveData. Indexes 1–8, and 9 when there are 14
        /// fields, go to the base class.
        /// </summary>
        public PDMExchangeStructureActivityModel(string[] data)
            : base(data[1], data[2], data[3], data[4], data[5], data[6], data[7], data[8], data.Length == 14 ? data[9] : null)
        {
            // Accepts only 13 fields, or 14 when the optional base field at index 9 is present.
            if (data.Length != 13 && data.Length != 14)
                throw new Exception("Invalid arguments for PDMExchangeStructureActivityModel: " + string.Join(",", data));

            // With 13 fields the last four start at index 9. With 14 fields they start at index
            // 10.
            int offset = data.Length - 4; //always 4 before the end
            // Assigns the field directly, so the FullReadResult write-once guard is not involved.
            if (!Enum.TryParse(data[offset], out _structureResult))
                throw new Exception("Invalid Structure Result: " + data[offset]);
            _projectID = data[offset + 1];
            _modelName = data[offset + 2];
            // GetSaveData writes an empty string here when there are no components.
            if (!string.IsNullOrWhiteSpace(data[offset + 3]))
            {
                // Each entry looks like name=result, for example "A=Success;B=NoEntities". A
                // repeated name makes Add throw.
                foreach (String setting in data[offset + 3].Split(';'))
                {
                    String[] nameAndResult = setting.Split('=');
                    CADverterResult result;
                    if (!Enum.TryParse(nameAndResult[1], out result))
                        throw new Exception("Invalid Component Result: " + nameAndResult[1]);
                    _componentResults.Add(nameAndResult[0], result);
                }
            }
        }

        public string ProjectId { get { return _projectID; } }

        public override string Action
        {
            get { return "PDM-Exchange"; }
        }

        public override string Config
        {
            get { return "<PDM-Exchange>"; }
        }

        public override string ModelName
        {
            get
            {
                return base.ModelName;
            }
        }

        public override bool CanStop
        {
            get { return false; }
        }

        /// <summary>
        /// The field order must match the array constructor: type tag, base fields, then structure
        /// result, project ID, model name and component list as the last four fields.
        /// </summary>
        public override string GetSaveData()
        {
            String componentResults = "";
            foreach (KeyValuePair<string, CADverterResult> component in _componentResults)
                componentResults += component.Key + "=" + component.Value.ToString() + ";";
            // Drops the final separator so the constructor's split produces no empty entry that
            // would fail to parse.
            componentResults = componentResults.TrimEnd(';');

            return string.Join(",",
                    ActivityType.PDMExchange.ToString(),
                    base.GetSaveData(),
                    _structureResult.ToString(),
                    _projectID,
                    _modelName,
                    componentResults);
        }

        /// <summary>
        /// The project ID is compared against translatorName; config, options and parentID are
        /// ignored.
        /// </summary>
        public override bool IsMatched(ActivityType type, string fileName, string translatorName, string config, string[] options, int parentID)
        {
            return type == ActivityType.PDMExchange
                    && translatorName == _projectID
                    && fileName == FileName;
        }

        public override string[] GetCommands()
        {
            return null;
        }

        public override void Kill()
        {
        }

        #region IStructureActivity

        /// <summary>
        /// Write-once: a value is accepted only while the stored result is None. Later writes are
        /// logged and dropped.
        /// </summary>
        public CADverterResult FullReadResult
        {
            get { return _structureResult; }
            set
            {
                if (_structureResult == CADverterResult.None)
                {
                    _structureResult = value;
                    OnPropertyChanged("FullReadResult");
                }
                else
                    ServiceLocator.Log.Debug("Cannot set FullReadResult more than once!");
            }
        }

        /// <summary>
        /// A live view of the dictionary keys, so it reflects later SetComponentResult calls.
        /// </summary>
        public IEnumerable<string> ComponentNames { get { return _componentResults.Keys; } }
        public CADverterResult ComponentResult { get; set; }

        public Process IVProcess { get; set; }
        public Process XRProcess { get; set; }

        /// <summary>
        /// Callers learn the outcome of a component load through the ReadComponent callback
        /// instead.
        /// </summary>
        public bool WaitForComponentResult(int timeout)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null for an unknown name, which keeps it apart from a stored None.
        /// </summary>
        public CADverterResult? GetComponentResult(string name)
        {
            return _componentResults.ContainsKey(name) ? (CADverterResult?)_componentResults[name] : null;
        }

        /// <summary>
        /// Adds or overwrites. ComponentNames is notified even when only a result changes, so bound
        /// views refresh.
        /// </summary>
        public void SetComponentResult(string name, CADverterResult result)
        {
            if (_componentResults.ContainsKey(name))
                _componentResults[name] = result;
            else
                _componentResults.Add(name, result);
            OnPropertyChanged("ComponentNames");
        }

        /// <summary>
        /// The view panel returns a plain object; anything that is not an Action of three strings
        /// becomes null, which ReadComponent treats as having no loader.
        /// </summary>
        private Action<string, string, string> GetLoadComponent()
        {
            return ServiceLocator.ViewPanel.ShowView("PDM-Exchange", false, "GetLoadComponentAction") as Action<string, string, string>;
        }

        /// <summary>
        /// Completes an asynchronous load; on an exception the component is reported as not loaded.
        /// </summary>
        private bool EndLoadComponent(Action<string, string, string> loadComponent, IAsyncResult r, string name, EventHandler<ProcessMonitorEventArgs> callback)
        {
            try
            {
                // EndInvoke rethrows any exception the loader raised on its worker thread.
                loadComponent.EndInvoke(r);
                return true;
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Debug("Component load failed for " + name + ": " + ex.Message);
                SetComponentResult(name, CADverterResult.NoEntities);
                Status = ActivityStatus.Ready;
                // The callback has already fired here, so callers must return without reporting
                // again.
                callback(this, new ProcessMonitorEventArgs(this, null, name, false));
                return false;
            }
        }

        /// <summary>
        /// The loader receives the project ID, the source file and the cache destination file. The
        /// callback's last argument is true only on the no-loader path.
        /// </summary>
        public void ReadComponent(string name, object data, EventHandler<ProcessMonitorEventArgs> callback)
        {
            Action<string, string, string> loadComponent = GetLoadComponent();
            if (loadComponent == null)
                callback(this, new ProcessMonitorEventArgs(this, null, name, true));
            else
            {
                // Marking the component None first shows it as pending through GetComponentResult
                // and notifies ComponentNames.
                SetComponentResult(name, CADverterResult.None);
                Status = ActivityStatus.Component;
                // A TALLANEXTreeNode supplies its File and a string is used as is; null or any
                // other type gives a null file.
                string file = (data as TALLANEXTreeNode) == null ? (data as string) : (data as TALLANEXTreeNode).File;
                // This failure is reported synchronously on the caller's thread, before any
                // asynchronous work starts.
                if (string.IsNullOrEmpty(file))
                {
                    SetComponentResult(name, CADverterResult.NoEntities);
                    Status = ActivityStatus.Ready;
                    callback(this, new ProcessMonitorEventArgs(this, null, name, false));
                }
                else
                {
                    // The completion lambda runs on a worker thread, so callback and property
                    // notifications from it arrive off the caller's thread.
                    loadComponent.BeginInvoke(_projectID, file, ServiceLocator.Cache.GetComponentFile(ID, name),
                        r =>
                        {
                            if (!EndLoadComponent(loadComponent, r, name, callback))
                                return;
                            // Example: "parts/a.VWR" matches, ignoring case, and ChangeExtension
                            // turns it into "parts/a.iv", which is loaded into the IV cache file
                            // as a second step.
                            if (file.EndsWith(".vwr", StringComparison.CurrentCultureIgnoreCase))
                            {
                                file = Path.ChangeExtension(file, ".iv");
                                loadComponent.BeginInvoke(_projectID, file, ServiceLocator.Cache.GetIVComponentFile(ID, name),
                                    r2 =>
                                    {
                                        // Reports Success once the call completes without an
                                        // exception.
                                        if (!EndLoadComponent(loadComponent, r2, name, callback))
                                            return;
                                        SetComponentResult(name, CADverterResult.Success);
                                        Status = ActivityStatus.Ready;
                                        callback(this, new ProcessMonitorEventArgs(this, null, name, false));
                                    }, null);
                            }
                            else
                            {
                                // A source that is not .vwr needs only the single load.
                                SetComponentResult(name, CADverterResult.Success);
                                Status = ActivityStatus.Ready;
                                callback(this, new ProcessMonitorEventArgs(this, null, name, false));
                            }
                        }, null);
                }
            }
        }

        #endregion
    }

}
