/*
 * Tracks a VE Drive structure activity: its full-read result, VE Drive ID, model name and a result
 * for each component. It can be saved as one comma-separated line and rebuilt from it. One
 * constructor starts a fresh Ready activity from a file name and ID. The other rebuilds an
 * activity from the split fields that GetSaveData writes. ReadComponent loads a component
 * asynchronously through a loader delegate fetched from the view panel, records the outcome with
 * SetComponentResult, and then calls the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.VEDrive.Model
{
    internal class VEDriveStructureActivityModel : ActivityModel, IStructureActivity, IComponentActivity, IExternalData
    {
        private readonly String _modelName;
        private readonly Int32 _veDriveID;
        private CADverterResult _structureResult;
        private List<String> _runningComponents = new List<String>();
        private Dictionary<String, CADverterResult> _componentResults = new Dictionary<String, CADverterResult>();

        public VEDriveStructureActivityModel(String fileName, Int32 id) : base(fileName, "VEDrive", null)
        {
            _veDriveID = id;
            Status = ActivityStatus.Ready;
            Result = CADverterResult.Success;
            FullReadResult = CADverterResult.Success;
        }

        public VEDriveStructureActivityModel(String[] data) : base(
                data[1], data[2], data[3], data[4], data[5], data[6], data[7], data[8], data.Length == 14 ? data[9] : null)
        {
            if(data.Length != 13 && data.Length != 14)
            {
                throw new Exception("Invalid arguments for VEDStructureActivityModel: " + data?.ToString());
            }
            
            // The last four fields are structure result, VE Drive ID, model name and component
            // list, in GetSaveData's order; with 13 fields they start at index 9, with 14 at index
            // 10 because index 9 went to the base.
            Int32 veDriveIndex = data.Length - 4;

            if (!Enum.TryParse(data[veDriveIndex], out _structureResult))
            {
                throw new Exception("Invalid Structure Result: " + data[veDriveIndex]);
            }

            _veDriveID = Int32.Parse(data[veDriveIndex + 1]);
            _modelName = data[veDriveIndex + 2];

            // The field has the form name=Result;name=Result, so "A=Success;B=None" yields two
            // entries; an entry without '=' throws IndexOutOfRangeException and a repeated name
            // makes Add throw.
            if (!String.IsNullOrWhiteSpace(data[veDriveIndex + 3]))
            {
                foreach (var component in data[veDriveIndex + 3].Split(';'))
                {
                    var vals = component.Split('=');
                    if (!Enum.TryParse(vals[1], out CADverterResult result))
                    {
                        throw new Exception("Invalid Component Result: " + vals[1]);
                    }
                    _componentResults.Add(vals[0], result);
                }
            }
        }

        public override String Action { get { return "VE Drive"; } }

        public override String Config { get { return "<VE Drive>"; } }

        public override String ModelName { get { return base.ModelName; } }

        public CADverterResult FullReadResult
        {
            get
            {
                return _structureResult;
            }
            set
            {
                // The value is replaced only while it is still None; later assignments are logged
                // and ignored.
                if (_structureResult == CADverterResult.None)
                {
                    _structureResult = value;
                    OnPropertyChanged("FullReadResult");
                }
                else
                {
                    ServiceLocator.Log.Debug("Cannot set FullReadResult more than once!");
                }
            }
        }

        public IEnumerable<String> ComponentNames { get { return _componentResults.Keys; } }

        public override String GetSaveData()
        {
            // Builds name=Result pairs joined by ';' with the trailing separator trimmed, the
            // format the array constructor parses back.
            String componentResults = "";
            foreach(var component in _componentResults)
            {
                componentResults += component.Key + "=" + component.Value.ToString() + ";";
            }
            componentResults = componentResults.TrimEnd(';');

            String[] list = {ActivityType.VEDrive.ToString(), base.GetSaveData(), _structureResult.ToString(), _veDriveID.ToString(), _modelName, componentResults};
            return String.Join(",", list);
        }

        /// <summary>
        /// Only type, VE Drive ID and file name decide the match; translator name, config and
        /// options are ignored.
        /// </summary>
        public override Boolean IsMatched(ActivityType type, String fileName, String translatorName, String config, 
            String[] options, Int32 veDriveID)
        {
            return ((type == ActivityType.VEDrive) && (veDriveID == _veDriveID) && (fileName == FileName));
        }

        public override String[] GetCommands() { return null; }
        public override void Kill(){}

        #region IComponentActivity
        public CADverterResult ComponentResult { get; set; }

        public Process IVProcess { get; set; }

        public Process XRProcess { get; set; }

        public Boolean WaitForComponentResult(Int32 timeout)
        {
            return false;
        }


        /// <summary>
        /// Returns null for a name with no recorded result, which keeps it distinct from a stored
        /// None.
        /// </summary>
        public CADverterResult? GetComponentResult(String name)
        {
            return _componentResults.ContainsKey(name) ? _componentResults[name] : (CADverterResult?) null;
        }

        /// <summary>
        /// Inserts or overwrites the entry, then raises ComponentNames changed even when only a
        /// value changed, so listeners re-read the set.
        /// </summary>
        public void SetComponentResult(String name, CADverterResult result)
        {
            if (_componentResults.ContainsKey(name))
            {
                _componentResults[name] = result;
            }
            else
            {
                _componentResults.Add(name, result);
            }
            OnPropertyChanged("ComponentNames");
        }

        /// <summary>
        /// The as-cast yields null when the view panel returns something other than an
        /// Action&lt;Int32, String, String&gt;.
        /// </summary>
        private Action<Int32, String, String> GetLoadComponent()
        {
            return ServiceLocator.ViewPanel.ShowView("VE Drive", false, "GetLoadComponentAction") as Action<Int32, String, String>;
        }

        public void ReadComponent(String name, Object data, EventHandler<ProcessMonitorEventArgs> callback)
        {
            var loadComponent = GetLoadComponent();
            if (loadComponent != null)
            {
                SetComponentResult(name, CADverterResult.None);
                Status = ActivityStatus.Component;
                // The file comes from a TALLANEXTreeNode's File or from data itself when it is a
                // string; any other type gives null.
                String file = data is TALLANEXTreeNode ? (data as TALLANEXTreeNode).File : data as String;

                // With no file there is nothing to load, so the component is recorded as
                // NoEntities and the callback fires synchronously.
                if (String.IsNullOrEmpty(file))
                {
                    SetComponentResult(name, CADverterResult.NoEntities);
                    Status = ActivityStatus.Ready;
                    callback(this, new ProcessMonitorEventArgs(this, null, name, false));
                }
                else
                {
                    // Runs the loader on a thread-pool thread with the VE Drive ID, source file
                    // and this component's cache path; the lambda runs on completion, so the
                    // status change and the callback happen off the caller's thread.
                    loadComponent.BeginInvoke(_veDriveID, file, ServiceLocator.Cache.GetComponentFile(ID, name), r =>
                    {
                        CADverterResult loadResult = CADverterResult.Success;
                        try
                        {
                            // EndInvoke rethrows any loader exception, which turns a failed load
                            // into a None result instead of Success.
                            loadComponent.EndInvoke(r);
                        }
                        catch (Exception ex)
                        {
                            ServiceLocator.Log.Debug("Component load failed for " + name + ": " + ex.Message);
                            loadResult = CADverterResult.None;
                        }
                        SetComponentResult(name, loadResult);
                        Status = ActivityStatus.Ready;
                        callback(this, new ProcessMonitorEventArgs(this, null, name, false));
                    }, null);
                }
            }
            else
            {
                // Without a loader, no status or result is changed, and the caller is notified at
                // once with true as the last argument.
                callback(this, new ProcessMonitorEventArgs(this, null, name, true));
            }
        }
        #endregion
    }
}
