using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using UnifiedGUI.DordeRioAutomatedService;
using UnifiedGUI.Services;

namespace UnifiedGUI.DordeRio.Model
{
    /// <summary>
    /// The Publish 3D Automated conversion service, over the WCF client of IConversionService. One
    /// client is kept for the whole session, so the sign-in cookie it receives goes with every later
    /// call. Each server call is framed by ServerStart and ServerEnd.
    /// </summary>
    internal class WebService : IWebService
    {
        #region Constructors and Destructor

        private WebService(ConversionServiceClient client)
        {
            _client = client;
        }

        #endregion // Constructors and Destructor

        #region Singleton

        /// <summary>
        /// The service at the endpoint of the program's configuration, or null when it is not
        /// configured or can't be reached. It is looked for once, on first use.
        /// </summary>
        public static IWebService Instance
        {
            get
            {
                if (!_isInstanceSought)
                {
                    _isInstanceSought = true;
                    try
                    {
                        _instance = Connect(new ConversionServiceClient());
                    }
                    catch (Exception x)
                    {
                        ServiceLocator.Log.Exception("The Publish 3D Automated service is not configured.", x);
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Makes the instance over the given binding and address in place of the configured
        /// endpoint; null when the service can't be reached there.
        /// </summary>
        internal static IWebService CreateInstance(Binding binding, EndpointAddress address)
        {
            _isInstanceSought = true;
            _instance = Connect(new ConversionServiceClient(binding, address));
            return _instance;
        }

        /// <summary>
        /// Any answer, a fault included (the caller is not signed in yet), shows the service is
        /// there.
        /// </summary>
        private static WebService Connect(ConversionServiceClient client)
        {
            try
            {
                client.WhoAmI();
            }
            catch (FaultException)
            {
            }
            catch (Exception x)
            {
                client.Abort();
                ServiceLocator.Log.Exception("The Publish 3D Automated service can't be reached: " + client.Endpoint.Address, x);
                return null;
            }

            return new WebService(client);
        }

        #endregion // Singleton

        #region IWebService Members

        public event Action<string> ServerStart;
        public event Action<string> ServerEnd;

        public bool IsSubmitting
        {
            get
            {
                return _submitting > 0;
            }
        }

        public bool IsLoggedOn
        {
            get
            {
                return _isLoggedOn;
            }
        }

        /// <summary>
        /// A refused sign-in gives false with the reason in error; so does a failed call.
        /// </summary>
        public bool Login(string userName, SecureString password, out string error)
        {
            error = string.Empty;
            try
            {
                _isLoggedOn = ServerCall("Signing in to Publish 3D Automated...",
                    () => _client.Login(userName, new NetworkCredential(string.Empty, password).Password));

                if (!_isLoggedOn)
                {
                    error = "The user name or password is incorrect.";
                }
            }
            catch (Exception x)
            {
                _isLoggedOn = false;
                error = x.Message;
                ServiceLocator.Log.Exception("Failed to sign in to Publish 3D Automated.", x);
            }

            return _isLoggedOn;
        }

        public void Logout()
        {
            try
            {
                ServerCall("Signing out of Publish 3D Automated...", () =>
                {
                    _client.Logout();
                    return true;
                });
            }
            catch (Exception x)
            {
                ServiceLocator.Log.Exception("Failed to sign out of Publish 3D Automated.", x);
            }

            _isLoggedOn = false;
        }

        /// <summary>
        /// One entry a row of the service's process table (columns Name, DisplayName, Description).
        /// </summary>
        public IEnumerable<ProcessEntry> GetProcesses()
        {
            DataTable table = ServerCall("Reading the conversion processes...", () => _client.GetConversionProcesses());

            var processes = new List<ProcessEntry>();
            foreach (DataRow row in table.Rows)
            {
                processes.Add(new ProcessEntry(row["Name"].ToString(), row["DisplayName"].ToString(), row["Description"].ToString()));
            }

            return processes;
        }

        /// <summary>
        /// Sends the file's name and contents. A refused or failed request gives Guid.Empty, with
        /// the reason in message.
        /// </summary>
        public Guid SubmitRequest(string processName, string configName, string fileName, out string message)
        {
            Interlocked.Increment(ref _submitting);
            try
            {
                var request = new ConversionRequest
                {
                    ProcessName = processName,
                    ConfigName = configName,
                    FileName = Path.GetFileName(fileName),
                    FileData = File.ReadAllBytes(fileName)
                };

                ConversionRequestResponse response = ServerCall("Submitting " + request.FileName + "...", () => _client.SubmitConversionRequest(request));

                message = response.Message;
                return response.Success ? response.ConversionGuid : Guid.Empty;
            }
            catch (Exception x)
            {
                message = x.Message;
                ServiceLocator.Log.Exception("Failed to submit " + fileName + " to " + processName, x);
                return Guid.Empty;
            }
            finally
            {
                Interlocked.Decrement(ref _submitting);
            }
        }

        public string GetStatus(Guid id, out bool isComplete, out string[] fileNames)
        {
            ConversionStatusResponse response = ServerCall("Reading the conversion status...",
                () => _client.GetConversionStatus(new ConversionStatusRequest { ConversionGuid = id }));

            isComplete = response.IsComplete;
            fileNames = response.OutputFiles ?? new string[0];
            return response.Status;
        }

        /// <summary>
        /// Writes the output file fileName of the conversion to outputName; throws, with the
        /// service's reason, when it sends no data.
        /// </summary>
        public void DownloadFile(Guid id, string fileName, string outputName)
        {
            ConversionResultsDownloadResponse response = ServerCall("Downloading " + fileName + "...",
                () => _client.DownloadFile(new ConversionResultsDownloadRequest { ConversionGuid = id, FileName = fileName }));

            if (response.FileData == null)
            {
                throw new Exception(response.Message ?? "No data for " + fileName);
            }

            File.WriteAllBytes(outputName, response.FileData);
        }

        public bool RequestCallback(Guid id, string fileName, out string message)
        {
            try
            {
                RequestCallbackResponse response = ServerCall("Requesting a callback for " + fileName + "...",
                    () => _client.RequestCallback(new RequestCallbackRequest { ConversionGuid = id, FileName = fileName }));

                message = response.Message;
                return response.Success;
            }
            catch (Exception x)
            {
                message = x.Message;
                ServiceLocator.Log.Exception("Failed to request a callback for " + fileName, x);
                return false;
            }
        }

        #endregion // IWebService Members

        #region Methods

        /// <summary>
        /// Raises ServerStart with the text, makes the call and raises ServerEnd with the same
        /// text, whether the call succeeds or throws.
        /// </summary>
        private T ServerCall<T>(string text, Func<T> call)
        {
            ServerStart?.Invoke(text);
            try
            {
                return call();
            }
            finally
            {
                ServerEnd?.Invoke(text);
            }
        }

        #endregion // Methods

        #region Fields

        private static IWebService _instance;
        private static bool _isInstanceSought;

        private readonly ConversionServiceClient _client;

        private bool _isLoggedOn;
        private int _submitting;

        #endregion // Fields
    }
}
