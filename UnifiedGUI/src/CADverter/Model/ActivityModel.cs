/*
 * Holds the state of one CADverter activity (a read, write, direct, structure, export or DordeRio
 * translation step). It turns that state into command lines, status text, icons and a
 * comma-separated save record. An activity is built in one of two ways: fresh from a file name,
 * reserving a new ID and picking a translator by format, or restored from the fields GetSaveData
 * writes, which also moves the shared next-ID counter past the restored ID. Status and Result are
 * guarded setters, and each change raises property notifications by name so bound views refresh
 * their text and icon.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;

using UnifiedGUI.Data;
using UnifiedGUI.Services;
using UnifiedGUI.Framework;
using UnifiedGUI.DordeRio.Model;


namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// Base implementation of an Activity Model.
    /// </summary>
    internal abstract partial class ActivityModel : PropertyNotifyBase, IActivityModel
    {
        /// <summary>
        /// Set once in a constructor: the fresh constructor takes the next unused ID from
        /// GetNextActivityID, and the restore constructor parses the saved one.
        /// </summary>
        private readonly int _ID;
        private readonly string _CADFormat;
        protected readonly string _translatorName;
        /// <summary>
        /// The input's last write time when the activity was created, or the creation time if the
        /// file was absent; IsMatched compares it with the file's current write time to tell
        /// whether the input has changed since.
        /// </summary>
        private readonly DateTime _fileDate;
        private DateTime _activityDate;
        private string _fileName;
        /// <summary>
        /// Output file name and result pairs; null unless restored from non-empty saved data or set
        /// by AdjustOutputFile.
        /// </summary>
        private KeyValuePair<string, CADverterResult>[] _outputResults;
        private ActivityStatus _status;
        private CADverterResult _result;
        /// <summary>
        /// Resolved lazily from _translatorName by the CADverter property and cached there.
        /// </summary>
        private ICADverter _translator;
        /// <summary>
        /// Path whose creation tells a running translation to stop; set by SetKillFile and created
        /// by Kill.
        /// </summary>
        private string _killFile;

        /// <summary>
        /// Action label of the subclass; AuditTrailModel uses it in command file names and as zip
        /// group titles.
        /// </summary>
        public abstract string Action { get; }

        /// <summary>
        /// A null or empty translatorName means the translator is looked up by format: the read
        /// name for read and structure activities, the write name for write and export ones; other
        /// subclasses are left with a null name.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "UnifiedGUI.Services.Logger.Info(System.String)")]
        public ActivityModel(string fileName, string CADFormat, string translatorName = null)
        {
            _fileName = fileName;
            _CADFormat = CADFormat;

            // obtain/ reserve an ID
            _ID = GetNextActivityID();

            // A null or missing file gives the current time as file date, which IsMatched will
            // later compare against the file's real write time.
            if (fileName != null && File.Exists(fileName))
                _fileDate = File.GetLastWriteTime(fileName);
            else
                _fileDate = DateTime.Now;

            _activityDate = DateTime.Now;
            _status = ActivityStatus.Initialising;
            _result = CADverterResult.None;

            // identify the translators that handle the steps
            if (string.IsNullOrEmpty(translatorName))
            {
                // These tests check the runtime type with `is`, so they already give the subclass
                // answer here in the base constructor.
                if (IsRead || IsStructure)
                    _translatorName = ServiceLocator.Translators.GetReadCADverterName(_CADFormat);
                else if (IsWrite || IsExport)
                    _translatorName = ServiceLocator.Translators.GetWriteCADverterName(_CADFormat);
            }
            else
            {
                // translators were provided
                _translatorName = translatorName;
            }
        }

        /// <summary>
        /// Restore an activity from persisted data
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="format"></param>
        /// <param name="translatorName"></param>
        /// <param name="fileName"></param>
        /// <param name="fileDate"></param>
        /// <param name="activityDate"></param>
        /// <param name="status"></param>
        /// <param name="result"></param>
        /// <param name="outputResults"></param>
        public ActivityModel(string ID, string format, string translatorName, string fileName,
            string fileDate, string activityDate, string status, string result, string outputResults)
        {
            // int.Parse throws on a non-numeric ID before any other field is read.
            _ID = int.Parse(ID);
            // Enum.TryParse accepts enum names and numeric strings; anything else aborts the
            // restore with an exception.
            if (!Enum.TryParse<ActivityStatus>(status, out _status))
                throw new Exception("Invalid ActivityModel status: " + status);

            if (!Enum.TryParse<CADverterResult>(result, out _result))
                throw new Exception("Invalid ActivityModel result: " + result);

            _CADFormat = format;
            _translatorName = translatorName;
            _fileName = fileName; // may be (3D) xml file

            // Both dates were saved as DateTime.Ticks by GetSaveData, so they restore exactly,
            // with an unspecified DateTimeKind.
            _fileDate = new DateTime(long.Parse(fileDate));
            _activityDate = new DateTime(long.Parse(activityDate));

            // The field holds name;result pairs as GetSaveData writes them, e.g.
            // "a.x;Success;b.x;Failed" splits into 4 parts, giving (4+1)/2 = 2 pairs: (a.x,
            // Success) and (b.x, Failed).
            if (!string.IsNullOrWhiteSpace(outputResults))
            {
                string[] splitOutputs = outputResults.Split(';');
                int numPairs = (splitOutputs.Length + 1) / 2;
                _outputResults = new KeyValuePair<string, CADverterResult>[numPairs];
                for (int i = 0; i < numPairs; i++)
                {
                    _outputResults[i] = new KeyValuePair<string, CADverterResult>(splitOutputs[i * 2], (CADverterResult)Enum.Parse(typeof(CADverterResult), splitOutputs[i * 2 + 1]));
                }
            }

            // take the saved ID and prepare for IDs of translations not yet created
            UpdateNextID(_ID);

            // Batched activities are handed to CADverterTranslationModel to refresh their status;
            // internal activities saved in any other unfinished status are forced to Ready while
            // keeping their saved result, so a stuck None result shows "Failed to complete the
            // translation".
            if (_status == ActivityStatus.Batched)
                CADverterTranslationModel.UpdateActivityStatus(this);
            else if (IsInternal && _status != ActivityStatus.Ready && _status != ActivityStatus.BatchHold)
            {
                // the activity should have completed, but for some reason (crash etc.) the status did not change
                // mark the translation as complete - user can resume from the last completed step.
                _status = ActivityStatus.Ready;
                ServiceLocator.Log.Debug("Reset status for activity " + _ID.ToString());
            }
        }
        #region IActivityModel Members

        #region General Properties

        /// <summary>
        /// D5 zero-pads the ID: ID 42 with model name "part" gives "00042: part".
        /// </summary>
        public string DisplayName { get { return _ID.ToString("D5") + ": " + ModelName; } }

        /// Gets the ID for the model.
        public int ID
        {
            get { return _ID; }
        }

        /// Gets the file name of the model
        public string FileName
        {
            get { return _fileName; }
        }

        /// Gets the 'CAD' name of the model
        public virtual string ModelName
        {
            get
            {
                // Derived from the current _fileName on every call, so it follows any rename made
                // by AdjustOutputFile.
                return CADverterService.GetCADModelName(_fileName);
            }
        }

        /// Gets the 'CAD' name of the resulting model (for multiple output files only returns the last file name)
        public string OutputName
        {
            // Recomputed from _fileName each time, so it reflects the file name AdjustOutputFile
            // last set.
            get
            {
                // always calculate the resulting CAD file name
                return CADverterService.GetCADDSFile(_fileName);
            }
        }

        public KeyValuePair<string, CADverterResult>[] OutputResults
        {
            get { return _outputResults; }
        }

        public string System
        {
            get { return _CADFormat; }
        }

        public virtual string SystemText
        {
            get { return _CADFormat; }
        }
        #endregion

        #region Translator Properties

        /// <summary>
        /// The lookup runs on first access and the result is cached; a null result is looked up
        /// again on the next access.
        /// </summary>
        public ICADverter CADverter
        {
            get
            {
                if (_translator == null)
                    _translator = ServiceLocator.Translators.GetCADverterFromName(_translatorName);

                return _translator;
            }
        }

        public string CADverterName
        {
            get
            {
                return _translatorName;
            }
        }

        #endregion

        #region Type identification

        public bool IsRead
        {
            get
            {
                return this is ReadActivityModel;
            }
        }

        public bool IsWrite
        {
            get
            {
                return this is WriteActivityModel;
            }
        }

        public bool IsDirect
        {
            get
            {
                return this is DirectActivityModel;
            }
        }

        public bool IsStructure
        {
            get
            {
                return this is StructureActivityModel;
            }
        }
        /// <summary>
        /// True only for structure activities, and only when TSBINLAUNCHERPATH is set and non-empty
        /// and the file named by the Solrelia.BinFileGenerate property exists; the environment and
        /// file are checked again on every read.
        /// </summary>
        public bool IsXR
        {
            get
            {
                bool isActivityXR = false;

                string xrFileGenKey = "Solrelia.BinFileGenerate";
                string XR_PATH = Environment.GetEnvironmentVariable("TSBINLAUNCHERPATH");
                if (!string.IsNullOrEmpty(XR_PATH))
                {
                    // Resolves any %VAR% references inside the launcher path before it is checked
                    // for blanks.
                    XR_PATH = Environment.ExpandEnvironmentVariables(XR_PATH);
                    if (File.Exists(ServiceLocator.SolreliaProps.GetProperty(xrFileGenKey)) &&
                            !string.IsNullOrWhiteSpace(XR_PATH))
                     isActivityXR = true;
                }
                
                return this is StructureActivityModel && isActivityXR;
            }
        }

        public bool IsExport
        {
            get
            {
                return this is ExportActivityModel;
            }
        }

        public bool IsDordeRio
        {
            get
            {
                return this is DordeRioActivityModel;
            }
        }

        /// <summary>
        /// DordeRio and any other subclass count as not internal. The restore constructor resets
        /// stuck statuses only for internal activities.
        /// </summary>
        public bool IsInternal
        {
            get
            {
                return IsRead || IsWrite || IsDirect || IsStructure || IsExport;
            }
        }

        /// <summary>
        /// Base activities report no remote output; subclasses may override.
        /// </summary>
        public virtual bool HasRemoteOutput { get { return false; } }

        #endregion

        /// <summary>
        /// Possible values are:
        /// <list type="Activity">
        ///   <item>"false" - editable, buttons available</item>
        ///   <item>"true" - not editable, buttons not available</item>
        /// </list>
        /// </summary>
        public bool Locked { get; set; }
        #endregion

        #region Activity-specific IActivityModel Members

        /// <summary>
        /// -1 is the base answer, meaning no read activity is linked.
        /// </summary>
        public virtual int ReadID { get { return -1; } }

        public virtual bool CanStop { get { return true; } }

        /// <summary>
        /// Activity type
        /// Set for read, write and direct activities.
        /// </summary>
        public virtual bool IsUserDefined { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Activity config
        /// Set for read, write and direct activities.
        /// </summary>
        public virtual string Config { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Activity config options (?)
        /// Set for read, write and direct activities.
        /// </summary>
        public virtual string[] ConfigOptions { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Activity options (...at the moment, this excludes 'config' options?).
        /// Set for read, write and direct activities.
        /// </summary>
        public virtual string Options { get { throw new NotImplementedException(); } }
        #endregion

        #region Command methods
        public virtual string[] GetCommands() { throw new NotImplementedException(); }
        public virtual bool IsMatched(ActivityType type, string fileName, string translatorName, string config, string[] options, int parentID)
        { throw new NotImplementedException(); }
        #endregion

        #region Status

        /// <summary>
        /// Writes the field directly, so unlike the Status setter it works even on a completed
        /// activity; only StatusText is notified.
        /// </summary>
        protected void ResetStatus()
        {
            _status = ActivityStatus.Initialising;
            OnPropertyChanged("StatusText");
        }

        #endregion

        #region Status data

        public DateTime Date
        {
            get { return _activityDate; }
        }

        public string DateText
        {
            // "g" is the general short date and short time pattern of the current culture.
            get { return _activityDate.ToString("g"); }
        }

        public ActivityStatus Status
        {
            get { return _status; }
            // Once HasCompleted is true, only Structure, Component or Ready are accepted (export
            // activities accept anything); e.g. a Ready activity set to Running is refused and
            // only logged, while setting an unchanged value does nothing.
            set
            {
                if (value != _status)
                {
                    if (!HasCompleted ||
                        value == ActivityStatus.Structure ||
                        value == ActivityStatus.Component ||
                        value == ActivityStatus.Ready ||
                        IsExport)
                    {
                        _status = value;
                        OnPropertyChanged("Status");
                        OnPropertyChanged("StatusText");
                        OnPropertyChanged("StatusImage");
                    }
                    else
                        ServiceLocator.Log.Debug("Cannot set status on completed activity (ID=" + _ID.ToString() + ", status=" + _status.ToString() + ", new status=" + value.ToString() + ")");
                }
            }
        }

        public CADverterResult Result
        {
            get { return _result; }
            // The result can be written only while it is None, e.g. after Kill sets Interrupted a
            // later Failed is logged and ignored; Reset and ResetResult put it back to None.
            set
            {
                if (_result == CADverterResult.None)
                {
                    _result = value;
                    OnPropertyChanged("Result");
                    OnPropertyChanged("StatusImage");
                    OnPropertyChanged("StatusText");
                }
                else
                    ServiceLocator.Log.Debug("Cannot set result more than once! (ID=" + _ID.ToString() + ", status=" + value.ToString() + ")");
            }
        }

        public string StatusText
        {
            get
            {
                // Ready is the only status whose text depends on the result; statuses not listed
                // give null.
                switch (_status)
                {
                    case ActivityStatus.Batched:
                        return "Available for batch processing";
                    case ActivityStatus.BatchHold:
                        return "Removed from batch processing.";
                    case ActivityStatus.Component:
                        return "Reading component data...";
                    case ActivityStatus.Initialising:
                        return "Translation initialising";
                    case ActivityStatus.Ready:
                        return ResultToText(_result);
                    case ActivityStatus.Running:
                        return "Translation running...";
                    case ActivityStatus.Structure:
                        return "Reading structure data...";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// None is reported as a failure because a Ready activity still holding None never
        /// delivered a result; values not listed give "Unknown state".
        /// </summary>
        public static string ResultToText(CADverterResult result)
        {
            switch (result)
            {
                case CADverterResult.Failed:
                    return "Failed to translate";
                case CADverterResult.Interrupted:
                    return "Translation aborted by user";
                case CADverterResult.License:
                    return "Failed to obtain a translator license";
                case CADverterResult.NoEntities:
                    return "No entities were found to translate";
                case CADverterResult.ReadErrors:
                    return "Completed with read errors";
                case CADverterResult.RWErrors:
                    return "Completed with errors";
                case CADverterResult.Signal:
                    return "Failed due to exception";
                case CADverterResult.Startup:
                    return "Failed to start";
                case CADverterResult.Success:
                    return "Successfully completed";
                case CADverterResult.WriteErrors:
                    return "Completed with write errors";
                case CADverterResult.None:
                    return "Failed to complete the translation";
                case CADverterResult.NoOutput:
                    return "Conversion aborted - no output produced";
                case CADverterResult.FailedToOpenFile:
                    return "Failed to open file";
                case CADverterResult.APIError:
                    return "API error detected";
                case CADverterResult.InvalidResourse:
                    return "Failed due to an invalid resource";
                case CADverterResult.InvalidInstall:
                    return "Failed due to an invalid installation";
                case CADverterResult.InvalidData:
                    return "Failed due to invalid data";
                case CADverterResult.SaveAsExeIssue:
                    return "Failed to save EXE";
                default:
                    return "Unknown state";
            }
        }

        /// <summary>
        /// Image file names under the Images folder of the UnifiedGUI assembly, combined into a
        /// pack URI by StatusImage.
        /// </summary>
        const string ICON_INIT = "save_16.png";
        const string ICON_BATCH = "schedule_3_16.png";
        const string ICON_HOLD = "pause_16.png";
        const string ICON_RUN = "external_component_hide_3_1.png";
        const string ICON_COMPLETE = "tick_16.png";
        const string ICON_FAIL = "cross_2_16.png";
        const string ICON_NONE = "astrix_16.png";
        const string ICON_WARNING = "question_16.png";
        const string ICON_COMPONENT = "render_wire_frame_3_16.png";
        const string ICON_STRUCTURE = "assembly_part_16.png";

        public string StatusImage
        {
            get
            {
                string icon = null;
                // Statuses not listed leave icon null, so StatusImage returns null for them.
                switch (_status)
                {
                    case ActivityStatus.Batched:
                        icon = ICON_BATCH;
                        break;
                    case ActivityStatus.BatchHold:
                        icon = ICON_HOLD;
                        break;
                    case ActivityStatus.Component:
                        icon = ICON_COMPONENT;
                        break;
                    case ActivityStatus.Initialising:
                        icon = ICON_INIT;
                        break;
                    case ActivityStatus.Ready:
                        // For Ready, Success shows a tick, the completed-with-errors results show
                        // a question mark, NoEntities shows ICON_NONE, and every other listed
                        // result shows a cross.
                        switch (_result)
                        {
                            case CADverterResult.Failed:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.Interrupted:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.License:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.NoEntities:
                                icon = ICON_NONE;
                                break;
                            case CADverterResult.None:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.ReadErrors:
                                icon = ICON_WARNING;
                                break;
                            case CADverterResult.RWErrors:
                                icon = ICON_WARNING;
                                break;
                            case CADverterResult.Signal:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.Startup:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.Success:
                                icon = ICON_COMPLETE;
                                break;
                            case CADverterResult.WriteErrors:
                                icon = ICON_WARNING;
                                break;
                            case CADverterResult.NoOutput:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.FailedToOpenFile:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.InvalidResourse:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.InvalidInstall:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.APIError:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.InvalidData:
                                icon = ICON_FAIL;
                                break;
                            case CADverterResult.SaveAsExeIssue:
                                icon = ICON_FAIL;
                                break;
                        }
                        break;
                    case ActivityStatus.Running:
                        icon = ICON_RUN;
                        break;
                    case ActivityStatus.Structure:
                        icon = ICON_STRUCTURE;
                        break;
                }
                if (string.IsNullOrWhiteSpace(icon))
                    return null;
                // Pack URI to the image resource inside the UnifiedGUI assembly, usable directly
                // as a WPF image source.
                return @"pack://Application:,,,/UnifiedGUI;component/Images/" + icon;
            }
        }

        /// <summary>
        /// Returns true if the translation has completed.
        /// </summary>
        public bool HasCompleted
        {
            get
            {
                // Every status outside the four pending ones counts as completed, including
                // Structure and Component, which is why the Status setter names those two
                // explicitly.
                return _status != ActivityStatus.Initialising &&
                       _status != ActivityStatus.Running &&
                       _status != ActivityStatus.Batched &&
                       _status != ActivityStatus.BatchHold;
            }
        }

        #endregion

        /// <summary>
        /// Assigns the fields directly rather than through the guarded setters, so a completed
        /// activity with an old result can be rerun.
        /// </summary>
        public virtual void Reset()
        {
            // Set date to when translations is reset
            _activityDate = DateTime.Now;
            OnPropertyChanged("Date");
            OnPropertyChanged("DateText");

            // Set status to reset (used when an old result is had and the user wants to rerun)
            _status = ActivityStatus.Initialising;
            OnPropertyChanged("Status");
            OnPropertyChanged("StatusText");
            OnPropertyChanged("StatusImage");

            // Clear result
            _result = CADverterResult.None;
            OnPropertyChanged("Result");
            OnPropertyChanged("StatusImage");
        }

        public void ResetResult ()
        {
            // Clears only the result, without notifications, so the next Result assignment is
            // accepted.
            _result = CADverterResult.None;
        }



        public void SetKillFile(string killFile)
        {
            _killFile = killFile;
        }

        /// <summary>
        /// Does nothing when no kill file was set or the file already exists; only a Running
        /// activity is moved to Ready with Interrupted, and a failure to create the file is logged
        /// rather than thrown.
        /// </summary>
        public virtual void Kill()
        {
            if (_killFile != null && !File.Exists(_killFile))
            {
                try
                {
                    // File.Create returns an open stream; closing it at once leaves an empty file
                    // and releases the handle.
                    File.Create(_killFile).Close();
                    if (_status == ActivityStatus.Running)
                    {
                        Status = ActivityStatus.Ready;
                        Result = CADverterResult.Interrupted;
                    }
                }
                catch (Exception e)
                {
                    ServiceLocator.Log.Exception("Failed to create kill file: " + _killFile, e);
                }
            }
        }

        #region Protected members

        /// <summary>
        /// Determines if the current activity matches the given file and translator
        /// </summary>
        /// <param name="fileName">The filename</param>
        /// <param name="translatorName">The translator name</param>
        /// <returns>true, if the current activity matches the given parameters</returns>
        protected bool IsMatched(string fileName, string translatorName)
        {
            // A match needs the exact same translator name, the same file after full-path
            // normalisation (a relative and an absolute path to one file match), and an unchanged
            // last write time.
            if (_translatorName == translatorName &&
                Path.GetFullPath(_fileName) == Path.GetFullPath(fileName))
                return _fileDate.Equals(File.GetLastWriteTime(fileName));

            return false;
        }

        /// <summary>
        /// The list is laid out as index 0 script, 1 translator, 2 "-i", 3 input, 4 "-o", 5 output,
        /// 6 "confirm", 7 ID; GetLegCommands relies on these positions, and null is returned when
        /// the translator or either path is missing.
        /// </summary>
        protected List<string> GetCommands(string input, string output, string translatorName)
        {
            if (translatorName == null)
            {
                ServiceLocator.Log.Debug("No translator in GetCommands for activity: " + ModelName + ", ID=" + _ID.ToString());
                return null;
            }
            if (input == null || output == null)
            {
                ServiceLocator.Log.Debug("NULL data in GetCommands for activity: " + ModelName + ", ID=" + _ID.ToString());
                return null;
            }


            return new List<string> { 
                Path.Combine(Paths.BinPath, "cad_run.cmd"),
                translatorName,
                "-i", SingleCommand(input),
                "-o", SingleCommand(output), "confirm",
                _ID.ToString() };
        }

        /// <summary>
        /// The command line of a read or write leg: the base arguments, the named config (its
        /// commands looked up once into configOptions), the explicit options and the progress file.
        /// </summary>
        protected string[] GetLegCommands(string input, string output, string configName, string[] options, ref string[] configOptions)
        {
            var commands = GetCommands(input, output, CADverterName);
            if (!string.IsNullOrWhiteSpace(configName))
            {
                // Inserting at 6 and 7 puts the config before "confirm", e.g. "... -o out -c cfg
                // confirm 7".
                commands.Insert(6, "-c");
                commands.Insert(7, SingleCommand(configName));
                // configOptions is passed by ref and filled only when still null, so the caller's
                // cached array is reused on later calls.
                if (configOptions == null)
                {
                    configOptions = ServiceLocator.Translators.GetUserConfigCommands(CADverter, configName);
                }
            }
            if (options != null)
            {
                commands.AddRange(options);
            }
            return WithProgressFile(commands);
        }

        /// <summary>
        /// Adds the progress file of this activity (XML unless the system is SurfDB or XML logs
        /// are off) and returns the command line.
        /// </summary>
        protected string[] WithProgressFile(List<string> commands)
        {
            // The path follows "progress_file"; in XML mode a trailing "progress_xml" flag is
            // added after it.
            commands.Add("progress_file");
            if (UseXMLLogs && System != "SurfDB")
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

        /// <summary>
        /// Unlike DisplayName the ID is not zero-padded, e.g. "42: part".
        /// </summary>
        public override string ToString()
        {
            return (_ID.ToString() + ": " + ModelName);
        }

        /// <summary>
        /// Produces the nine comma-separated fields in the order the restore constructor reads
        /// them, with dates as ticks and output results flattened to "name;result;name;result".
        /// </summary>
        public virtual string GetSaveData()
        {
            string resultFile = string.Empty;
            if (_outputResults != null)
            {
                for (int iResultFiles = 0; iResultFiles < _outputResults.Length; iResultFiles++)
                {
                    resultFile += (iResultFiles > 0 ? ";" : "") + _outputResults[iResultFiles].Key + ";" + _outputResults[iResultFiles].Value.ToString();
                }
            }
            string[] commaSeparated = { _ID.ToString(), _CADFormat, _translatorName, _fileName,
                                            _fileDate.Ticks.ToString(), _activityDate.Ticks.ToString(),
                                            _status.ToString(), _result.ToString(),
                                            resultFile};

            return String.Join(",", commaSeparated);
        }

        public void AdjustOutputFile(KeyValuePair<string, CADverterResult>[] outputNameResult)
        {
            try
            {
                string outputFileName = null;
                int fileResultPairIndex = 0;
                if (outputNameResult != null && outputNameResult.Length != 0)
                {
                    // The last pair is the one used, e.g. with 3 pairs the index is 2.
                    fileResultPairIndex = outputNameResult.Length - 1;
                }
                // use the given file...
                if (outputNameResult != null
                    && outputNameResult.Length != 0
                    && !string.IsNullOrWhiteSpace(outputNameResult[fileResultPairIndex].Key))
                {
                    // direct translations can have a different output file
                    if (IsDirect)
                        (this as DirectActivityModel).OutputFileName = outputNameResult[fileResultPairIndex].Key;
                    else
                        _fileName = outputNameResult[fileResultPairIndex].Key;

                    outputFileName = outputNameResult[fileResultPairIndex].Key;
                    _outputResults = outputNameResult;
                }

                else if (IsDirect)
                {
                    // With no usable reported name, a direct activity falls back to the output
                    // file name it already holds.
                    string outputFile = (this as DirectActivityModel).OutputFileName;
                    if (!string.IsNullOrEmpty(outputFile))
                        outputFileName = outputFile;
                }

                // Note: sometimes the logs cannot identify the output file,
                //       e.g. .pdf, .cgr compression of .vrml, .nff .obj and .xgl

                // attempt to adjust the filename if wrong/ not reported by the translator
                if (CADverter != null && ((IsDirect && (String.IsNullOrWhiteSpace(outputFileName) || !File.Exists(outputFileName)))
                    || !IsRead && !File.Exists(FileName) && !Directory.Exists(FileName)))
                {
                    // get the conversion output file
                    string filename = (IsDirect ? (this as DirectActivityModel).OutputFileName : FileName);

                    // create an array of all the filters that will be searched for the files
                    string filters = CADverter.ConfigDefinition.FilterWrite;
                    // if there was no set write file filter use the read filters
                    if (string.IsNullOrEmpty(filters))
                    {
                        // The write filter is preferred, and the read filter is used only when
                        // there is no write filter.
                        filters = CADverter.ConfigDefinition.Filter;
                    }
                    if (!string.IsNullOrEmpty(filters))
                    {
                        // Everything up to the first comma is dropped and the rest are tried as
                        // extensions, e.g. "IGES,igs,iges" tries .igs then .iges; with no comma,
                        // IndexOf gives -1, so the whole string is kept.
                        filters = filters.Substring(filters.IndexOf(',') + 1);
                        string[] exts = filters.Split(',');

                        string correctedOuputFileName;
                        for (int i = 0; i < exts.Length; i++)
                        {
                            // A direct activity writing CADDS produces a directory, so the
                            // candidate is a path inside it rather than a changed extension.
                            if (IsDirect && (this as DirectActivityModel).SystemWrite == "CADDS")
                                correctedOuputFileName = filename + "\\" + exts[i];
                            else
                                correctedOuputFileName = Path.ChangeExtension(filename, exts[i]);

                            // The first candidate that exists as a file or directory wins and is
                            // announced, so bindings show the corrected name.
                            if (File.Exists(correctedOuputFileName) || Directory.Exists(correctedOuputFileName))
                            {
                                if (IsDirect)
                                {
                                    (this as DirectActivityModel).OutputFileName = correctedOuputFileName;
                                    OnPropertyChanged("OutputFileName");
                                }
                                else
                                {
                                    _fileName = correctedOuputFileName;
                                    OnPropertyChanged("FileName");
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ServiceLocator.Log.Exception("Failed to adjust output name.", e);
            }
        }

        #endregion

        #region Private members

        // Save to the current ID status structures
        protected bool UseXMLLogs
        {
            // Follows CADverterLogsModel.HasXMLFilters, which WithProgressFile uses to choose
            // between XML and plain progress files.
            get { return CADverterLogsModel.HasXMLFilters; }
        }

        /// <summary>
        /// Quotes an argument that contains a space unless it already starts with a quote, e.g. My
        /// Part.igs becomes "My Part.igs", while a name without spaces is returned unchanged.
        /// </summary>
        protected string SingleCommand(string cmd)
        {
            // space prefix version 5 requires either "\" around the string or no space
            if (cmd.Contains(" ") && !cmd.StartsWith("\""))
                return "\"" + cmd + "\"";
            else
                return cmd;
        }
        #endregion
    }
}
