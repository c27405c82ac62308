#region Using Directives

using System;

using UnifiedGUI.Services;

#endregion Using Directives

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// A read-leg job: the translator reads the CAD file into the activity's cached viewer file,
    /// which write jobs and the viewer then use. Saved as one comma-joined record and rebuilt from
    /// it.
    /// </summary>
    internal class ReadActivityModel : ActivityModel
    {
        #region Fields

        private readonly string _configName;
        private readonly string[] _options;
        private string[] _configOptions;

        #endregion Fields

        #region Construtors

        public ReadActivityModel(string fileName, string CADFormat, string configName, string[] options)
            : base(fileName, CADFormat)
        {
            _configName = configName;
            _options = options;
        }

        /// <summary>
        /// The base takes data[1..8] and, only in the 13-field form, data[9]; the last three fields
        /// are always config, options, config options.
        /// </summary>
        public ReadActivityModel(string[] data)
            : base(data[1], data[2], data[3], data[4], data[5], data[6], data[7], data[8], data.Length == 13 ? data[9] : null)
        {
            if (data.Length != 12 && data.Length != 13)
            {
                throw new Exception("Invalid arguments for ReadActivityModel: " + string.Join(",", data));
            }

            int offset = data.Length - 3;
            _configName = data[offset];
            string options = data[++offset];
            _options = options.Length == 0 ? null : options.Split(';');
            if (!string.IsNullOrEmpty(data[++offset]))
            {
                _configOptions = data[offset].Split(';');
            }
        }

        #endregion Construtors

        #region Properties

        public override string Action { get { return "Read"; } }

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
                ActivityType.Read.ToString(),
                base.GetSaveData(),
                _configName,
                _options != null && _options.Length > 0 ? string.Join(";", _options) : string.Empty,
                _configOptions != null && _configOptions.Length > 0 ? string.Join(";", _configOptions) : string.Empty
            };
            return string.Join(",", data);
        }

        /// <summary>
        /// A read of the same file (unchanged since), by the same translator with the same
        /// configuration and options.
        /// </summary>
        public override bool IsMatched(ActivityType type, string fileName, string translatorName, string config, string[] options, int parentID)
        {
            return type == ActivityType.Read
                && IsMatched(fileName, translatorName)
                && (_configName ?? "") == (config ?? "")
                && string.Join(";", _options ?? new string[0]) == string.Join(";", options ?? new string[0]);
        }

        public override string[] GetCommands()
        {
            return GetLegCommands(FileName, ServiceLocator.Cache.GetViewerFile(ID), _configName, _options, ref _configOptions);
        }

        public override void Reset()
        {
            base.Reset();
            _configOptions = null;
        }

        #endregion Methods
    }
}
