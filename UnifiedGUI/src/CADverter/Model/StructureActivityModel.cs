#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnifiedGUI.Services;

#endregion Using Directives

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// Reads the product structure of a CAD file: the read leg caches the viewer file, then the
    /// PSO writer turns it into the cached structure file. A structure step nested under another
    /// activity (ReadID) starts from that activity's viewer file and only runs the PSO writer.
    /// Saved as one comma-joined record and rebuilt from it.
    /// </summary>
    internal class StructureActivityModel : ActivityModel, IComponentActivity, IStructureActivity
    {
        #region Fields

        private readonly int _parentID = -1;
        private readonly string _modelName;
        private readonly Dictionary<string, CADverterResult> _componentResults = new Dictionary<string, CADverterResult>();
        private CADverterResult _structureResult;

        #endregion Fields

        #region Construtors

        public StructureActivityModel(string fileName, string CADFormat)
            : base(fileName, CADFormat)
        {
        }

        public StructureActivityModel(string fileName, string CADFormat, int parentID, string modelName)
            : base(fileName, CADFormat)
        {
            _parentID = parentID;
            _modelName = modelName;
        }

        /// <summary>
        /// The base takes data[1..8] and, only in the 14-field form, data[9]; the last four fields
        /// are always structure result, read ID, model name and the component results as
        /// "name=Result;name=Result".
        /// </summary>
        public StructureActivityModel(string[] data)
            : base(data[1], data[2], data[3], data[4], data[5], data[6], data[7], data[8], data.Length == 14 ? data[9] : null)
        {
            if (data.Length != 13 && data.Length != 14)
            {
                throw new Exception("Invalid arguments for StructureActivityModel: " + string.Join(",", data));
            }

            int offset = data.Length - 4;
            if (!Enum.TryParse(data[offset], out _structureResult))
            {
                throw new Exception("Invalid Structure Result: " + data[offset]);
            }
            _parentID = int.Parse(data[offset + 1]);
            _modelName = data[offset + 2];
            if (!string.IsNullOrWhiteSpace(data[offset + 3]))
            {
                foreach (string component in data[offset + 3].Split(';'))
                {
                    string[] values = component.Split('=');
                    CADverterResult result;
                    if (!Enum.TryParse(values[1], out result))
                    {
                        throw new Exception("Invalid Component Result: " + values[1]);
                    }
                    _componentResults.Add(values[0], result);
                }
            }
        }

        #endregion Construtors

        #region Properties

        public override string Action { get { return "Structure"; } }

        public override string Config { get { return "<default>"; } }

        public override int ReadID { get { return _parentID; } }

        public override string ModelName
        {
            get { return string.IsNullOrEmpty(_modelName) ? base.ModelName : _modelName; }
        }

        /// <summary>
        /// Write-once, like Result: later assignments are logged and ignored until Reset.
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
                {
                    ServiceLocator.Log.Debug("Cannot set FullReadResult more than once!");
                }
            }
        }

        public IEnumerable<string> ComponentNames { get { return _componentResults.Keys; } }

        public CADverterResult ComponentResult { get; set; }

        /// <summary>The PSO writer, which also writes the component files.</summary>
        public Process IVProcess { get; set; }

        public Process XRProcess { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Waits for the component files to be written; true once the writer has finished.
        /// </summary>
        public bool WaitForComponentResult(int timeout)
        {
            return IVProcess == null || IVProcess.WaitForExit(timeout);
        }

        public CADverterResult? GetComponentResult(string name)
        {
            return _componentResults.ContainsKey(name) ? _componentResults[name] : (CADverterResult?)null;
        }

        public void SetComponentResult(string name, CADverterResult result)
        {
            _componentResults[name] = result;
            OnPropertyChanged("ComponentNames");
        }

        public override string GetSaveData()
        {
            string components = "";
            foreach (var component in _componentResults)
            {
                components += component.Key + "=" + component.Value.ToString() + ";";
            }

            string[] data = new string[]
            {
                ActivityType.Structure.ToString(),
                base.GetSaveData(),
                _structureResult.ToString(),
                _parentID.ToString(),
                _modelName,
                components.TrimEnd(';')
            };
            return string.Join(",", data);
        }

        /// <summary>
        /// The structure of the same file (unchanged since), read by the same translator or from
        /// the same activity.
        /// </summary>
        public override bool IsMatched(ActivityType type, string fileName, string translatorName, string config, string[] options, int parentID)
        {
            return type == ActivityType.Structure
                && parentID == _parentID
                && IsMatched(fileName, translatorName);
        }

        /// <summary>
        /// The step still to run: the read, unless it is done or belongs to the parent activity.
        /// </summary>
        public override string[] GetCommands()
        {
            return (Status == ActivityStatus.Structure || _parentID != -1) ? GetPSOWriteCommands() : GetStructureReadCommands();
        }

        /// <summary>
        /// Reads the CAD file into the viewer file of this activity.
        /// </summary>
        public string[] GetStructureReadCommands()
        {
            return WithProgressFile(GetCommands(FileName, ServiceLocator.Cache.GetViewerFile(ID), CADverterName));
        }

        /// <summary>
        /// Writes the viewer file (this activity's, or the parent's) as the structure file.
        /// </summary>
        public string[] GetPSOWriteCommands()
        {
            string viewerFile = ServiceLocator.Cache.GetViewerFile(_parentID == -1 ? ID : _parentID);
            var commands = GetCommands(viewerFile, ServiceLocator.Cache.GetStructureFile(ID), ServiceLocator.Translators.GetPSOWrite()?.CADverterName);
            commands.Add("progress_file");
            if (UseXMLLogs && System != "SurfDB")
            {
                commands.Add(SingleCommand(ServiceLocator.Cache.GetStructureProgressXMLFile(ID)));
                commands.Add("progress_xml");
            }
            else
            {
                commands.Add(SingleCommand(ServiceLocator.Cache.GetStructureProgressFile(ID)));
            }
            return commands.ToArray();
        }

        public override void Reset()
        {
            base.Reset();
            _structureResult = CADverterResult.None;
            _componentResults.Clear();
        }

        #endregion Methods
    }
}
