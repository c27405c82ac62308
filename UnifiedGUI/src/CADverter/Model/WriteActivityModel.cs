#region Using Directives

using System;

using UnifiedGUI.Services;

#endregion Using Directives

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// A write-leg job: the translator writes the viewer file cached by its read job (ReadID) to
    /// the output file, which is this activity's file. Saved as one comma-joined record and
    /// rebuilt from it.
    /// </summary>
    internal class WriteActivityModel : ActivityModel
    {
        #region Fields

        private readonly string _configName;
        private readonly string[] _options;
        private readonly int _parentID;
        private string[] _configOptions;

        #endregion Fields

        #region Construtors

        public WriteActivityModel(string fileName, string CADFormat, string configName, string[] options, int parent)
            : base(fileName, CADFormat)
        {
            _configName = configName;
            _options = options;
            _parentID = parent;
        }

        /// <summary>
        /// The base takes data[1..8] and, only in the 14-field form, data[9]; the last four fields
        /// are always config, options, config options, read ID.
        /// </summary>
        public WriteActivityModel(string[] data)
            : base(data[1], data[2], data[3], data[4], data[5], data[6], data[7], data[8], data.Length == 14 ? data[9] : null)
        {
            if (data.Length != 13 && data.Length != 14)
            {
                throw new Exception("Invalid arguments for WriteActivityModel: " + string.Join(",", data));
            }

            int offset = data.Length - 4;
            _configName = data[offset];
            string options = data[++offset];
            _options = options.Length == 0 ? null : options.Split(';');
            if (!string.IsNullOrEmpty(data[++offset]))
            {
                _configOptions = data[offset].Split(';');
            }
            _parentID = int.Parse(data[++offset]);
        }

        #endregion Construtors

        #region Properties

        public override string Action { get { return "Write"; } }

        public override int ReadID { get { return _parentID; } }

        public override bool IsUserDefined { get { return (string.IsNullOrWhiteSpace(_configName) && _options != null); } }

        public override string Config { get { return string.IsNullOrWhiteSpace(_configName) ? (_options == null ? "<default>" : "<user-defined>") : _configName; } }

        public override string[] ConfigOptions { get { return _configOptions; } }

        public override string Options { get { return _options == null ? null : string.Join(",", _options); } }

        #endregion Properties

        #region Methods

        public override string GetSaveData()
        {
            string[] data = new string[]
            {
                ActivityType.Write.ToString(),
                base.GetSaveData(),
                _configName,
                _options != null && _options.Length > 0 ? string.Join(";", _options) : string.Empty,
                _configOptions != null && _configOptions.Length > 0 ? string.Join(";", _configOptions) : string.Empty,
                _parentID.ToString()
            };
            return string.Join(",", data);
        }

        /// <summary>
        /// A write of the same read job to the same file, by the same translator with the same
        /// configuration and options.
        /// </summary>
        public override bool IsMatched(ActivityType type, string fileName, string translatorName, string config, string[] options, int parentID)
        {
            return type == ActivityType.Write
                && parentID == _parentID
                && translatorName == CADverterName
                && fileName == FileName
                && (_configName ?? "") == (config ?? "")
                && string.Join(";", _options ?? new string[0]) == string.Join(";", options ?? new string[0]);
        }

        public override string[] GetCommands()
        {
            return GetLegCommands(ServiceLocator.Cache.GetViewerFile(_parentID), FileName, _configName, _options, ref _configOptions);
        }

        public override void Reset()
        {
            base.Reset();
            _configOptions = null;
        }

        #endregion Methods
    }
}
