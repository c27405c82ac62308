/*
 * Represents a queued direct translation from one CAD format to another, built either from its
 * parts or from a saved record split into fields. GetSaveData writes the record that the array
 * constructor reads back. GetCommands builds the translator command line from the base commands
 * plus config, search path, user options and a progress file. Config commands for a named config
 * are fetched on the first GetCommands and cached until Reset.
 */
#region Using Directives

using System.IO;
using System.Collections.Generic;
using System;

using UnifiedGUI.Services;
using System.Linq;

#endregion Using Directives

namespace UnifiedGUI.CADverter.Model
{
    internal class DirectActivityModel : ActivityModel
    {
        #region Fields

        private string _outputFileName;
        private readonly string _writeFormat;
        private readonly string _configName;
        private readonly string[] _options;
        private string[] _configOptions;
        /// <summary>
        /// Set when a config option mentions search_path; nothing here clears it, so the default
        /// search path stays off for later calls on this object.
        /// </summary>
        bool searchpath;

        #endregion Fields

        #region Construtors

        public DirectActivityModel(string inputFileName, string outputFileName, string readFormat, string writeFormat, string configName, string[] options)
            : base(inputFileName, readFormat, ServiceLocator.Translators.GetDirectCADverterName(readFormat, writeFormat))
        {
            _outputFileName = outputFileName;
            _writeFormat = writeFormat;
            _configName = configName;
            _options = options;
        }

        /// <summary>
        /// data[0] is the activity type tag written by GetSaveData; fields 1 to 8, plus field 9 in
        /// a 15-field record, go to the base class.
        /// </summary>
        public DirectActivityModel(string[] data)
            : base(data[1], data[2], data[3], data[4], data[5], data[6], data[7], data[8], data.Length == 15 ? data[9] : null)
        {
            if (data.Length != 14 && data.Length != 15)
            {
                throw new Exception("Invalid arguments for WriteActivityModel: " + data?.ToString());
            }

            // The last five fields belong to this class: 9 to 13 in a 14-field record, 10 to 14 in
            // a 15-field one. Options and config options are joined with semicolons, and an empty
            // field means none.
            int offset = data.Length - 5;
            _outputFileName = data[offset];
            _writeFormat = data[++offset];
            _configName = data[++offset];
            string options = data[++offset];
            _options = options.Length == 0 ? null : options.Split(';');
            if (!string.IsNullOrEmpty(data[++offset]))
            {
                _configOptions = data[offset].Split(';');
            }
        }

        #endregion Construtors

        #region Properties

        public string SystemWrite { get { return _writeFormat; } }

        public string OutputFileName
        {
            get { return _outputFileName; }
            set { _outputFileName = value; }
        }

        public override string Action { get { return "Direct"; } }

        public override string SystemText { get { return this.System + " to " + SystemWrite; } }

        public override bool IsUserDefined { get { return (string.IsNullOrWhiteSpace(_configName) && _options != null); } }

        /// <summary>
        /// Shows the config name if set; otherwise &lt;default&gt; when there are no options and
        /// &lt;user-defined&gt; when there are.
        /// </summary>
        public override string Config { get { return string.IsNullOrWhiteSpace(_configName) ? (_options == null ? "<default>" : "<user-defined>") : _configName; } }

        public override string[] ConfigOptions { get { return _configOptions; } }

        public override string Options { get { return _options == null ? null : string.Join(",", _options); } }

        #endregion Properties

        #region Methods

        public override string GetSaveData()
        {
            // Field order must match the array constructor; lists use semicolons because the
            // fields themselves are joined with commas.
            string[] data = new string[]
            {
                ActivityType.Direct.ToString(),
                base.GetSaveData(),
                _outputFileName,
                _writeFormat,
                _configName,
                _options != null && _options.Length > 0 ? string.Join(";", _options) : string.Empty,
                _configOptions != null && _configOptions.Length > 0 ? string.Join(";", _configOptions) : string.Empty
            };
            return string.Join(",", data);
        }

        public override bool IsMatched(ActivityType type, string fileName, string translatorName, string config, string[] options, int parentID)
        {
            // Returns false for any arguments.
            return false;
        }

        public override string[] GetCommands()
        {
            // For CADDS output the target is created as a directory unless its name is _pd, _ps or
            // _db in any letter case, or it already exists.
            if (_writeFormat == "CADDS" && Path.GetFileName(_outputFileName.ToLowerInvariant()) != "_pd" && Path.GetFileName(_outputFileName.ToLowerInvariant()) != "_ps" && Path.GetFileName(_outputFileName.ToLowerInvariant()) != "_db" && !Directory.Exists(_outputFileName))
            {
                Directory.CreateDirectory(_outputFileName);
            }
            var commands = GetCommands(FileName, _outputFileName, CADverterName);
            if (!string.IsNullOrWhiteSpace(_configName))
            {
                // Positions 6 and 7 assume the base list has at least six entries; Insert throws
                // otherwise.
                commands.Insert(6, "-c");
                commands.Insert(7, SingleCommand(_configName));
                // Config commands are fetched only when not cached; Reset clears the cache.
                if (_configOptions == null)
                {
                    StoreConfigOptions();
                }
            }
            // Check if the user used explicit options (search path)
            if (ConfigOptions != null)
            {
                for (int i = 0; i < ConfigOptions.Length; i++)
                {
                    if (ConfigOptions[i].Contains("search_path"))
                    {
                        searchpath = true;                       
                    }
                }
            }
            if (searchpath == false)
            {
                // CADDS gets the input directory, or the folder holding an input file, and that
                // folder's parent, each quoted and joined with Path.PathSeparator: input file
                // C:\jobs\part gives "C:\jobs" and "C:\". For a root folder the parent is null and
                // only one path is added.
                if (System == "CADDS")
                {
                    var file = Directory.Exists(FileName) ? FileName : Path.GetDirectoryName(FileName);
                    string dir = Path.GetDirectoryName(file);
                    commands.Add("search_path");
                    commands.Add(@"""" + file + @""""
                        + (dir == null ? "" : Path.PathSeparator + @"""" + dir + @""""));
                }
                else if (System == "CATIA")
                {
                    // CATIA gets the input file's folder, unquoted.
                    string file = Path.GetDirectoryName(FileName);
                    commands.Add("search_path");
                    commands.Add(file);
                }
            }           
            if (_options != null)
            {
                commands.AddRange(_options);
            }
            commands.Add("progress_file");
            // XML progress applies only when XML logs are on and neither side is SurfDB; the
            // progress_xml flag follows the file path.
            if (UseXMLLogs && System != "SurfDB" && _writeFormat != "SurfDB")
            {
                commands.Add(SingleCommand(ServiceLocator.Cache.GetProgressXMLFile(ID, true)));
                commands.Add("progress_xml");
            }
            else
            {
                commands.Add(SingleCommand(ServiceLocator.Cache.GetProgressFile(ID, true)));
            }

            return commands.ToArray();
        }

        public override void Reset()
        {
            // Clearing the cache makes the next GetCommands fetch the config commands again.
            base.Reset();
            _configOptions = null;
        }

        private void StoreConfigOptions()
        {
            _configOptions = ServiceLocator.Translators.GetUserConfigCommands(this.CADverter, _configName);
        }

        #endregion Methods
    }
}
