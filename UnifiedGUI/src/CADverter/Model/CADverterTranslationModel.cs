using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using UnifiedGUI.Model;
using UnifiedGUI.Services;
using UnifiedGUI.TALLANEX.Model;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// Runs translations through the translator launcher (cad_run.cmd in Paths.BinPath). It makes
    /// the activities for a file, starts their steps, or hands them to the batch, and sets each
    /// activity's status, result and output from the launcher's exit code and progress file.
    /// </summary>
    /// <remarks>
    /// The exit code is a CADverterResult (1 is Success); 0 means it is not known, as for a run
    /// of the batch script, and the progress file decides. The progress file, written by the
    /// launcher, is text with one "OUTPUT &lt;result&gt; &lt;file&gt;" line per output file and a
    /// final "RESULT &lt;result&gt;" line, or, with progress_xml, an XML document with
    /// &lt;output file="..." result="..."/&gt; and &lt;result&gt; elements. The launcher stops,
    /// with the result Interrupted, when the file named like its progress file plus ".kill"
    /// appears.
    /// </remarks>
    internal class CADverterTranslationModel
    {
        #region Fields

        private const string KILL_EXTENSION = ".kill";

        private readonly IActivities _activities;
        private readonly ICADverter _read;
        private readonly ICADverter _write;
        private readonly string _fileName;
        private readonly IActivityModel _activity;
        private readonly IUserOptions _readConfig;
        private bool _isBatchMode;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// For running an existing activity again.
        /// </summary>
        public CADverterTranslationModel(IActivityModel activity)
            : this(CADverterActivities.Instance, null, null, activity)
        {
        }

        /// <summary>
        /// A translation of a file by a read leg, a write leg (the read leg is then found for the
        /// file), both, or a direct translator given as the write leg. Each leg runs with its
        /// active option set, and the batch mode is the user's current setting.
        /// </summary>
        public CADverterTranslationModel(IActivities activities, ICADverter read, ICADverter write, string fileName)
        {
            _activities = activities;
            _read = read;
            _write = write;
            _fileName = fileName;
            _readConfig = read?.ActiveConfig;
            WriteConfig = write?.ActiveConfig;
            _isBatchMode = PropertyData.IsBatchMode;
            if (write != null && fileName != null)
            {
                OutputFile = GetOutputFile(fileName, write);
            }
        }

        /// <summary>
        /// A translation that starts from an existing activity, such as reading its structure.
        /// </summary>
        public CADverterTranslationModel(IActivities activities, ICADverter read, ICADverter write, IActivityModel activity)
            : this(activities, read, write, activity.FileName)
        {
            _activity = activity;
        }

        #endregion Constructors

        #region Properties

        /// <summary>Whether the translation goes to the batch instead of running at once.</summary>
        public bool IsBatchMode
        {
            get { return _isBatchMode; }
        }

        /// <summary>The file to translate.</summary>
        public string InputFile
        {
            get { return _fileName; }
        }

        /// <summary>
        /// The file the write leg or direct translator writes: the input's name with the written
        /// format's extension, in the user's output folder or else the input's folder.
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>The name of the translator that gives the result.</summary>
        public string TranslatorName
        {
            get { return (_write ?? _read)?.Name; }
        }

        /// <summary>The option set of the write leg or direct translator.</summary>
        public IUserOptions WriteConfig { get; set; }

        /// <summary>The name of the option set the result comes from.</summary>
        public string ConfigName
        {
            get { return (_write != null ? WriteConfig : _readConfig)?.Name; }
        }

        #endregion Properties

        #region Translation

        /// <summary>
        /// Creates the activities of the translation and starts them, or adds them to the batch. A
        /// write leg starts when its read is done; a finished read of the same file is used again.
        /// </summary>
        public void RunTranslation()
        {
            if (_write != null && _write.ConfigDefinition.IsDirect)
            {
                Start(ActivityFactory.CreateDirectActivity(_fileName, OutputFile, _write.ConfigDefinition.CADSystem, _write.ConfigDefinition.CADSystemWrite, GetConfigName(WriteConfig), null), null);
                return;
            }

            ICADverter read = _read ?? ServiceLocator.Translators.GetReadLegForFile(_fileName);
            if (read == null)
            {
                ServiceLocator.Log.Warning("No translator can read the file: " + _fileName);
                return;
            }
            string readConfig = GetConfigName(_read != null ? _readConfig : read.ActiveConfig);

            if (_write == null)
            {
                Start(ActivityFactory.CreateReadActivity(_fileName, read.ConfigDefinition.CADSystem, readConfig, null), null);
                return;
            }

            IActivityModel readActivity = _isBatchMode ? null : _activities.FindCompleted(ActivityType.Read, _fileName, read.CADverterName, readConfig, null, -1);
            if (readActivity != null)
            {
                Start(CreateWriteActivity(readActivity.ID), null);
            }
            else
            {
                readActivity = ActivityFactory.CreateReadActivity(_fileName, read.ConfigDefinition.CADSystem, readConfig, null);
                if (_isBatchMode)
                {
                    // The batch script runs its steps in order, so the write follows the read.
                    Start(readActivity, null);
                    Start(CreateWriteActivity(readActivity.ID), null);
                }
                else
                {
                    Start(readActivity, () =>
                    {
                        if (ServiceLocator.Cache.HasViewerFile(readActivity.ID))
                        {
                            Start(CreateWriteActivity(readActivity.ID), null);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs the activity of this model again, in place. With isRunning false it is only reset,
        /// for the batch script to run (an export still reads its structure first). False when the
        /// cached files of the activity cannot be cleared.
        /// </summary>
        public bool ReRunTranslation(bool isRunning)
        {
            var activity = _activity;
            try
            {
                // An export starts again from the structure it was given.
                ServiceLocator.Cache.ClearFiles(activity.ID, activity.IsExport ? new[] { ServiceLocator.Cache.GetStructureFile(activity.ID) } : null);
                activity.Reset();
            }
            catch (Exception e)
            {
                ServiceLocator.Log.Exception("Failed to reset activity: " + activity.DisplayName, e);
                return false;
            }

            _isBatchMode = !isRunning;
            if (activity.IsExport)
            {
                activity.Status = ActivityStatus.Structure;
                RunExport(activity as ExportActivityModel);
            }
            else if (isRunning && activity.IsStructure)
            {
                RunStructure(activity as StructureActivityModel, null);
            }
            else if (isRunning)
            {
                activity.Status = ActivityStatus.Running;
                Run(activity, activity.GetCommands(), exitCode =>
                {
                    UpdateActivityStatus(activity, exitCode);
                    Notify(activity);
                });
            }
            return true;
        }

        /// <summary>
        /// Exports a structure file (this model's file) through the PSO reader and the write leg.
        /// In batch mode the structure is read now and the write is left to the batch.
        /// </summary>
        public void ExportStructure(string exportFile, int parentID, ExportContentType contentType, bool isBatchMode)
        {
            var activity = ActivityFactory.CreateExportActivity(_fileName, _write.ConfigDefinition.CADSystem, GetConfigName(WriteConfig), exportFile, parentID, contentType) as ExportActivityModel;

            // The PSO reader takes the structure from the activity's cache.
            File.Copy(_fileName, ServiceLocator.Cache.GetStructureFile(activity.ID), true);

            _isBatchMode = isBatchMode;
            if (isBatchMode)
            {
                _activities.AddBatch(activity);
            }
            else
            {
                _activities.Add(activity);
            }
            RunExport(activity);
        }

        /// <summary>
        /// Reads the product structure of this model's file, or of its activity, into a structure
        /// activity and calls completed when the structure file is there (or the read failed). A
        /// finished structure read of the same data is used again. Returns the structure activity,
        /// so the caller can stop it.
        /// </summary>
        public IActivityModel ReadStructure(EventHandler<ProcessMonitorEventArgs> completed)
        {
            StructureActivityModel activity;
            if (_activity != null && !_activity.IsExport)
            {
                // The structure of a translation is written from its viewer file.
                activity = _activities.FindCompleted(ActivityType.Structure, _activity.FileName, ServiceLocator.Translators.GetReadCADverterName(_activity.System), null, null, _activity.ID) as StructureActivityModel;
                if (activity == null)
                {
                    activity = ActivityFactory.CreateStructureActivity(_activity.FileName, _activity.System, _activity.ID, _activity.ModelName) as StructureActivityModel;
                    ServiceLocator.Dispatcher.Invoke(new Action(() => _activities.Add(activity)));
                    RunStructure(activity, completed);
                    return activity;
                }
            }
            else
            {
                // An export is viewed by reading the file it wrote.
                ICADverter read = _activity != null ? ServiceLocator.Translators.GetReadLegForName(_activity.System) : _read;
                string format = read != null ? read.ConfigDefinition.CADSystem : "PSO";
                activity = _activities.FindCompleted(ActivityType.Structure, _fileName, ServiceLocator.Translators.GetReadCADverterName(format), null, null, -1) as StructureActivityModel;
                if (activity == null)
                {
                    activity = ActivityFactory.CreateStructureActivity(_fileName, format) as StructureActivityModel;
                    ServiceLocator.Dispatcher.Invoke(new Action(() => _activities.Add(activity)));
                    if (read != null)
                    {
                        RunStructure(activity, completed);
                        return activity;
                    }

                    // A structure file (PSOXML) is the structure itself.
                    File.Copy(_fileName, ServiceLocator.Cache.GetStructureFile(activity.ID), true);
                    activity.FullReadResult = CADverterResult.Success;
                    activity.Result = CADverterResult.Success;
                    activity.Status = ActivityStatus.Ready;
                }
            }

            completed?.Invoke(this, new ProcessMonitorEventArgs(activity, null, null, false));
            return activity;
        }

        #endregion Translation

        #region Activity status

        /// <summary>
        /// Sets the activity's result and output from its progress file, as after a batch run.
        /// </summary>
        public static void UpdateActivityStatus(IActivityModel activity)
        {
            UpdateActivityStatus(activity, 0);
        }

        /// <summary>
        /// Sets the result from the exit code, or from the progress file when the code is 0, and
        /// makes the activity Ready. With code 0 and no progress file the step has not run yet, so
        /// the activity is left as it is. Output files are taken only from steps that write files
        /// for the user, not from reads into the cache.
        /// </summary>
        public static void UpdateActivityStatus(IActivityModel activity, int exitCode)
        {
            KeyValuePair<string, CADverterResult>[] outputs;
            CADverterResult? progress = ReadProgress(ServiceLocator.Cache.GetProgressXMLFile(activity.ID, false), ServiceLocator.Cache.GetProgressFile(activity.ID, false), out outputs);
            if (progress == null && exitCode == 0)
            {
                return;
            }

            if (!activity.IsRead)
            {
                activity.AdjustOutputFile(outputs);
            }
            activity.Result = GetResult(exitCode, progress);
            activity.Status = ActivityStatus.Ready;
        }

        #endregion Activity status

        #region Private methods

        private IActivityModel CreateWriteActivity(int readID)
        {
            return ActivityFactory.CreateWriteActivity(OutputFile, _write.ConfigDefinition.CADSystem, GetConfigName(WriteConfig), null, readID);
        }

        /// <summary>
        /// Adds the activity to the batch, or to the activities and runs it; then runs after it
        /// has finished.
        /// </summary>
        private void Start(IActivityModel activity, Action then)
        {
            if (_isBatchMode)
            {
                activity.Status = ActivityStatus.Batched;
                _activities.AddBatch(activity);
                return;
            }

            ServiceLocator.Dispatcher.Invoke(new Action(() => _activities.Add(activity)));
            activity.Status = ActivityStatus.Running;
            Run(activity, activity.GetCommands(), exitCode =>
            {
                UpdateActivityStatus(activity, exitCode);
                Notify(activity);
                then?.Invoke();
            });
        }

        /// <summary>
        /// The export reads its structure (status Structure) and then writes (status Running); in
        /// batch mode it is Batched after the read, for the batch script to write.
        /// </summary>
        private void RunExport(ExportActivityModel activity)
        {
            Run(activity, activity.GetCommands(), exitCode =>
            {
                activity.FullReadResult = GetStructureResult(activity, exitCode);
                if (activity.FullReadResult != CADverterResult.Success)
                {
                    activity.Result = activity.FullReadResult;
                    activity.Status = ActivityStatus.Ready;
                    Notify(activity);
                }
                else if (_isBatchMode)
                {
                    activity.Status = ActivityStatus.Batched;
                }
                else
                {
                    activity.Status = ActivityStatus.Initialising;
                    string[] commands = activity.GetCommands();
                    activity.Status = ActivityStatus.Running;
                    Run(activity, commands, code =>
                    {
                        UpdateActivityStatus(activity, code);
                        Notify(activity);
                    });
                }
            });
        }

        /// <summary>
        /// Reads the CAD file (unless the structure comes from a parent's viewer file), then writes
        /// the structure file; completed is called at the end, or when the read fails.
        /// </summary>
        private void RunStructure(StructureActivityModel activity, EventHandler<ProcessMonitorEventArgs> completed)
        {
            if (activity.ReadID != -1)
            {
                RunPSOWrite(activity, completed);
                return;
            }

            activity.Status = ActivityStatus.Running;
            Run(activity, activity.GetStructureReadCommands(), exitCode =>
            {
                KeyValuePair<string, CADverterResult>[] outputs;
                CADverterResult result = GetResult(exitCode, ReadProgress(ServiceLocator.Cache.GetProgressXMLFile(activity.ID, false), ServiceLocator.Cache.GetProgressFile(activity.ID, false), out outputs));
                activity.Result = result;
                if (ServiceLocator.Cache.HasViewerFile(activity.ID) && result != CADverterResult.Interrupted)
                {
                    RunPSOWrite(activity, completed);
                }
                else
                {
                    activity.FullReadResult = result;
                    activity.Status = ActivityStatus.Ready;
                    Notify(activity);
                    completed?.Invoke(this, new ProcessMonitorEventArgs(activity, null, null, result == CADverterResult.Interrupted));
                }
            });
        }

        private void RunPSOWrite(StructureActivityModel activity, EventHandler<ProcessMonitorEventArgs> completed)
        {
            if (ServiceLocator.Translators.GetPSOWrite() == null)
            {
                activity.FullReadResult = CADverterResult.InvalidInstall;
                activity.Result = CADverterResult.InvalidInstall;
                activity.Status = ActivityStatus.Ready;
                completed?.Invoke(this, new ProcessMonitorEventArgs(activity, null, null, false));
                return;
            }

            activity.Status = ActivityStatus.Structure;
            Process process = null;
            process = Run(activity, activity.GetPSOWriteCommands(), exitCode =>
            {
                activity.FullReadResult = GetStructureResult(activity, exitCode);
                // A structure nested under another activity has only this step to report.
                if (activity.ReadID != -1)
                {
                    activity.Result = activity.FullReadResult;
                }
                activity.Status = ActivityStatus.Ready;
                Notify(activity);
                completed?.Invoke(this, new ProcessMonitorEventArgs(activity, process, null, activity.FullReadResult == CADverterResult.Interrupted));
            });
            activity.IVProcess = process;
        }

        /// <summary>
        /// Starts the launcher with the activity's commands; exited gets its exit code, on another
        /// thread. A launcher that cannot start counts as the result Startup.
        /// </summary>
        private Process Run(IActivityModel activity, string[] commands, Action<int> exited)
        {
            string killFile = GetKillFile(commands);
            if (File.Exists(killFile))
            {
                File.Delete(killFile);
            }
            activity.SetKillFile(killFile);

            Action<int> onExit = exitCode =>
            {
                try
                {
                    exited(exitCode);
                }
                catch (Exception e)
                {
                    ServiceLocator.Log.Exception("Failed to complete activity: " + activity.DisplayName, e);
                }
            };

            try
            {
                return ServiceLocator.Process.RunProcess(commands[0], string.Join(" ", commands, 1, commands.Length - 1), (s, a) => onExit((s as Process).ExitCode));
            }
            catch (Exception e)
            {
                ServiceLocator.Log.Exception("Failed to start the translator: " + commands[0], e);
                onExit((int)CADverterResult.Startup);
                return null;
            }
        }

        /// <summary>
        /// Tells the user about a translation that did not succeed, when the user wants to know.
        /// </summary>
        private static void Notify(IActivityModel activity)
        {
            if (activity.Result != CADverterResult.Success && UIPropertyData.IsNotifyingCADverterIssues)
            {
                ServiceLocator.Status.AddNotification(activity.DisplayName, activity.StatusText, CADverterActivityModel.NAME, activity);
            }
        }

        private static CADverterResult GetStructureResult(IActivityModel activity, int exitCode)
        {
            KeyValuePair<string, CADverterResult>[] outputs;
            return GetResult(exitCode, ReadProgress(ServiceLocator.Cache.GetStructureProgressXMLFile(activity.ID), ServiceLocator.Cache.GetStructureProgressFile(activity.ID), out outputs));
        }

        /// <summary>
        /// A known exit code wins; otherwise the progress file's result, or None when it gave none.
        /// </summary>
        private static CADverterResult GetResult(int exitCode, CADverterResult? progress)
        {
            if (exitCode != 0 && Enum.IsDefined(typeof(CADverterResult), exitCode))
            {
                return (CADverterResult)exitCode;
            }
            return progress ?? CADverterResult.None;
        }

        /// <summary>
        /// Reads the XML progress file, or else the text one. Null when neither exists; None when
        /// the run reported no result.
        /// </summary>
        private static CADverterResult? ReadProgress(string xmlFile, string textFile, out KeyValuePair<string, CADverterResult>[] outputs)
        {
            var files = new List<KeyValuePair<string, CADverterResult>>();
            CADverterResult? result = null;
            try
            {
                if (File.Exists(xmlFile))
                {
                    result = CADverterResult.None;
                    using (var fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var xml = XmlReader.Create(fs))
                    {
                        while (xml.Read())
                        {
                            if (xml.NodeType == XmlNodeType.Element && xml.Name == "output")
                            {
                                files.Add(new KeyValuePair<string, CADverterResult>(xml.GetAttribute("file"), ParseResult(xml.GetAttribute("result"))));
                            }
                            else if (xml.NodeType == XmlNodeType.Element && xml.Name == "result")
                            {
                                result = ParseResult(xml.ReadElementContentAsString());
                            }
                        }
                    }
                }
                else if (File.Exists(textFile))
                {
                    result = CADverterResult.None;
                    using (var fs = new FileStream(textFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(fs))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string[] words = line.Split(new[] { ' ' }, 3);
                            if (words[0] == "OUTPUT" && words.Length == 3)
                            {
                                files.Add(new KeyValuePair<string, CADverterResult>(words[2], ParseResult(words[1])));
                            }
                            else if (words[0] == "RESULT" && words.Length > 1)
                            {
                                result = ParseResult(words[1]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ServiceLocator.Log.Exception("Failed to read progress file: " + (File.Exists(xmlFile) ? xmlFile : textFile), e);
            }

            outputs = files.Count > 0 ? files.ToArray() : null;
            return result;
        }

        private static CADverterResult ParseResult(string text)
        {
            CADverterResult result;
            return Enum.TryParse(text, out result) ? result : CADverterResult.None;
        }

        /// <summary>
        /// The kill file is named after the progress file given to the launcher.
        /// </summary>
        private static string GetKillFile(string[] commands)
        {
            int index = Array.IndexOf(commands, "progress_file");
            return commands[index + 1].Trim('"') + KILL_EXTENSION;
        }

        /// <summary>
        /// The default option set runs as no named configuration.
        /// </summary>
        private static string GetConfigName(IUserOptions config)
        {
            return config == null || config.Name == UserOptionsModel.DEFAULT ? null : config.Name;
        }

        private static string GetOutputFile(string fileName, ICADverter write)
        {
            string folder = PropertyData.OutputPath;
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.GetDirectoryName(fileName);
            }
            string extension = write.ConfigDefinition.GetFileExtension();
            return Path.Combine(folder, CADverterService.GetCADModelName(fileName) + (string.IsNullOrWhiteSpace(extension) ? "" : "." + extension));
        }

        #endregion Private methods
    }
}
