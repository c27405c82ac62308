using System;
using System.IO;
using System.Threading;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.DordeRio.Model
{
    /// <summary>
    /// A file submitted to a Publish 3D Automated conversion process. The conversion runs on the
    /// server: the activity submits the file, polls its status until it is complete, then
    /// downloads the output files beside the submitted one. The process name is the activity's
    /// System.
    /// </summary>
    internal class DordeRioActivityModel : ActivityModel, IRemoteOutput
    {
        /// <summary>
        /// Milliseconds between two status requests.
        /// </summary>
        internal static int PollInterval = 2000;

        private readonly IWebService _webService;
        private Guid _conversionId;
        private string[] _outputNames = new string[0];
        private int _isRunning;

        public DordeRioActivityModel(IWebService webService, string fileName, string processName) : base(fileName, processName, null)
        {
            _webService = webService;
        }

        /// <summary>
        /// Restores a saved job: "DordeRio", the 9 fields of the base, the conversion Guid and the
        /// output names separated by ';'. A job saved before it completed is taken up again by
        /// Start once signed in.
        /// </summary>
        public DordeRioActivityModel(string[] data) : base(
                data[1], data[2], data[3], data[4], data[5], data[6], data[7], data[8], data[9])
        {
            if (data.Length != 12)
            {
                throw new Exception("Invalid arguments for DordeRioActivityModel: " + string.Join(",", data));
            }

            _webService = WebService.Instance;
            _conversionId = Guid.Parse(data[10]);

            if (!string.IsNullOrWhiteSpace(data[11]))
            {
                _outputNames = data[11].Split(';');
            }
        }

        public override string Action { get { return "Publish"; } }

        /// <summary>
        /// Jobs are submitted with the process's default configuration.
        /// </summary>
        public override string Config { get { return "<default>"; } }

        /// <summary>
        /// A job on the server can't be stopped from here.
        /// </summary>
        public override bool CanStop { get { return false; } }

        public override bool HasRemoteOutput { get { return true; } }

        public override string GetSaveData()
        {
            // Field order must match the reading constructor. Output names must not contain ','
            // or ';', since these split the line when it is read back.
            string[] list = { ActivityType.DordeRio.ToString(), base.GetSaveData(), _conversionId.ToString(), string.Join(";", _outputNames) };
            return String.Join(",", list);
        }

        public override bool IsMatched(ActivityType type, string fileName, string translatorName, string config, string[] options, int parentID)
        {
            // Matching checks only the type, the process and the file name.
            return type == ActivityType.DordeRio && translatorName == System && fileName == FileName;
        }

        public override string[] GetCommands() { return null; }

        #region Job

        /// <summary>
        /// Runs the job on a worker thread; does nothing while it already runs or once it has
        /// completed.
        /// </summary>
        public void Start()
        {
            if (!HasCompleted)
            {
                ThreadPool.QueueUserWorkItem(s => Run());
            }
        }

        /// <summary>
        /// Submits the file unless it has been already, requests a callback for it, polls its
        /// status until complete and downloads its outputs. Polling stops, and the job stays
        /// Running, when the service is signed out.
        /// </summary>
        internal void Run()
        {
            if (Interlocked.Exchange(ref _isRunning, 1) == 1)
                return;

            try
            {
                string message;
                if (_conversionId == Guid.Empty)
                {
                    Status = ActivityStatus.Running;
                    _conversionId = _webService.SubmitRequest(System, null, FileName, out message);
                    ServiceLocator.Log.Information(DisplayName + ": " + message);

                    if (_conversionId == Guid.Empty)
                    {
                        Status = ActivityStatus.Ready;
                        Result = CADverterResult.Failed;
                        return;
                    }

                    RequestCallback(out message);
                    ServiceLocator.Log.Information(DisplayName + ": " + message);
                }

                bool isComplete = false;
                string[] fileNames = null;
                while (IsConnected())
                {
                    string status = _webService.GetStatus(_conversionId, out isComplete, out fileNames);
                    if (isComplete)
                    {
                        ServiceLocator.Log.Information(DisplayName + ": " + status);
                        break;
                    }

                    Thread.Sleep(PollInterval);
                }

                if (isComplete)
                {
                    _outputNames = fileNames;
                    OnPropertyChanged("OutputNames");

                    bool isDownloaded = true;
                    foreach (string outputName in _outputNames)
                    {
                        isDownloaded &= DownloadOutput(outputName);
                    }

                    Status = ActivityStatus.Ready;
                    Result = !isDownloaded ? CADverterResult.Failed : _outputNames.Length > 0 ? CADverterResult.Success : CADverterResult.NoOutput;
                }
            }
            catch (Exception x)
            {
                ServiceLocator.Log.Exception("Failed to follow the conversion of " + DisplayName, x);
            }
            finally
            {
                _isRunning = 0;
            }
        }

        /// <summary>
        /// Where an output of the job is downloaded: the folder of the submitted file.
        /// </summary>
        public string GetOutputFile(string outputName)
        {
            return Path.Combine(Path.GetDirectoryName(FileName), outputName);
        }

        #endregion

        #region IRemoteOutput

        public string[] OutputNames { get { return _outputNames; } }

        public bool IsConnected()
        {
            return _webService != null && _webService.IsLoggedOn;
        }

        public bool DownloadOutput(string outputName)
        {
            try
            {
                _webService.DownloadFile(_conversionId, outputName, GetOutputFile(outputName));
                return true;
            }
            catch (Exception x)
            {
                ServiceLocator.Log.Exception("Failed to download " + outputName + " of " + DisplayName, x);
                return false;
            }
        }

        public bool RequestCallback(out string message)
        {
            return _webService.RequestCallback(_conversionId, Path.GetFileName(FileName), out message);
        }

        #endregion
    }
}
