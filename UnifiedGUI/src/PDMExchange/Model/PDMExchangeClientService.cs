/*
 * Wraps the PDM-Exchange web service and its Authentication service behind
 * IPDMExchangeClientService. It logs their failures and returns null, false or DateTime.MinValue
 * in their place. Construction checks both addresses and probes the service, so an instance exists
 * only after a server has answered. Login signs in by a Forms cookie or by Windows credentials,
 * depending on the mode the Authentication service reports, and Logout drops both. Each data call
 * goes through the one client, which shares its cookie container with the Authentication service,
 * so it carries whatever sign-in Login last set up.
 */
using System;
using System.Data;
using System.Net;
using System.Security;
using UnifiedGUI.AuthenticationService;
using UnifiedGUI.PDMExchangeService;
using UnifiedGUI.Services;

namespace UnifiedGUI.PDMExchange.Model
{
    public class PDMExchangeClientService : IPDMExchangeClientService
    {
        #region Fields

        /// <summary>
        /// Proxy for the PDM-Exchange calls; its cookie container and credentials carry the
        /// sign-in.
        /// </summary>
        private readonly Asmx _client;
        /// <summary>
        /// Proxy for the Authentication service, used by Login for the mode query and the Forms
        /// sign-in.
        /// </summary>
        private readonly Authentication _authentication;

        #endregion

        #region Constructor

        /// <summary>
        /// Uses the service addresses of the application settings.
        /// </summary>
        public PDMExchangeClientService()
            : this(Properties.Settings.Default.UnifiedGUI_PDMExchangeService_Asmx, Properties.Settings.Default.UnifiedGUI_Authentication_Authentication)
        {
        }

        public PDMExchangeClientService(string url, string authenticationUrl)
        {
            // Both addresses are required; a blank one throws before any proxy is created.
            if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(authenticationUrl))
            {
                throw new ArgumentNullException("Null or empty URL");
            }

            _client = new Asmx();
            _client.Url = url;
            _authentication = new Authentication();
            _authentication.Url = authenticationUrl;

            // The sign-in cookie set by the Authentication service is kept in one container that
            // both services share, so it goes with every PDM-Exchange call.
            _client.CookieContainer = _authentication.CookieContainer = new CookieContainer();

            // Trigger an exception if the web service was not found:
            if (!IsWebServiceAlive())
            {
                // A service that cannot be reached fails construction here, after
                // IsWebServiceAlive has logged the reason as a warning.
                throw new ArgumentException("The PDM-Exchange Web Service is not available");
            }
        }

        #endregion

        #region IPDMExchangeClientService

        public bool Login(string name, SecureString password)
        {
            try
            {
                // NetworkCredential only turns the SecureString into plain text for the web calls.
                string plainPassword = new NetworkCredential(name, password).Password;

                // The mode is queried on every login; this is a web call itself and can throw into
                // the handlers below.
                if (_authentication.Mode() == AuthenticationMode.Forms)
                {
                    // Forms authentication: the service checks the name and password and sets
                    // its cookie in the shared container.
                    LoginResult result = _authentication.Login(name, plainPassword);
                    // A null result, or any error code other than NoError, counts as a refused
                    // sign-in.
                    return result != null && result.ErrorCode == LoginErrorCode.NoError;
                }

                // Windows authentication: the credentials go with each call, and a call that
                // needs them shows whether they are accepted.
                _client.Credentials = new NetworkCredential(name, plainPassword);
                // Any call that succeeds proves the credentials; a 401 answer instead lands in the
                // WebException handler and gives false.
                _client.GetProjectsLastModifiedDate();
                return true;
            }
            catch (WebException webEx)
            {
                HttpWebResponse response = webEx.Response as HttpWebResponse;
                // A 401 answer means a wrong name or password, so it returns false without a log
                // entry; any other web failure is logged and also ends in false.
                if (webEx.Status == WebExceptionStatus.ProtocolError && response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return false;
                }
                ServiceLocator.Log.Exception("Failed to login to the PDM-Exchange service", webEx);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to login to the PDM-Exchange service", ex);
            }
            return false;
        }

        public void Logout()
        {
            // Forget the sign-in cookie and any credentials
            _client.CookieContainer = _authentication.CookieContainer = new CookieContainer();
            // The fresh container drops the Forms cookie for both proxies at once, and clearing
            // the credentials ends a Windows sign-in; nothing is sent to the server.
            _client.Credentials = null;
        }

        public DataSet GetProjectStructure()
        {
            try
            {
                // Failures are logged and return null (or no date) instead of throwing, and every
                // other call here follows the same pattern.
                return _client.GetProjectStructure();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to obtain the PDM-Exchange project structure", ex);
                return null;
            }
        }

        public DataSet GetContent(string projectId, string fileName, bool isForViewing)
        {
            try
            {
                return _client.GetContent(projectId, fileName, isForViewing);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to get content from the PDM-Exchange service (project id={0}, file={1})", projectId, fileName), ex);
                return null;
            }
        }

        public DateTime GetProjectsModifiedDate()
        {
            try
            {
                return _client.GetProjectsLastModifiedDate();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to obtain the PDM-Exchange projects modified date", ex);
                // DateTime.MinValue is the no-date result; it compares earlier than any real date.
                return DateTime.MinValue;
            }
        }

        public DateTime GetContentsModifiedDate(string projectId)
        {
            try
            {
                return _client.GetProjectContentLastModifiedDate(projectId);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to obtain the PDM-Exchange contents modified date (project id={0})", projectId), ex);
                return DateTime.MinValue;
            }
        }

        public string SendContent(string projectId, string fileName, byte[] fileBytes)
        {
            try
            {
                // Sends the whole file as one byte array and returns the server's string reply, or
                // null when the call failed.
                return _client.SendContent(projectId, fileName, fileBytes);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to send {0} to the PDM-Exchange service", fileName), ex);
                return null;
            }
        }

        public string UploadAssembly(string originalId, string projectId, string fileName, byte[] fileBytes)
        {
            try
            {
                // Calls SendUpdatedPsobject with originalId first, ahead of the project, name and
                // bytes; null means the call failed.
                return _client.SendUpdatedPsobject(originalId, projectId, fileName, fileBytes);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to upload assembly {0} to the PDM-Exchange service", fileName), ex);
                return null;
            }
        }

        public string CreateProject(string parentID, string name, string description)
        {
            try
            {
                // Returns the server's reply for the new project under parentID, or null on
                // failure.
                return _client.CreateProject(parentID, name, description);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to create project {0}", name), ex);
                return null;
            }
        }

        public string RenameProject(string projectID, string name, string description, bool isURLRenamed)
        {
            try
            {
                // Passes isURLRenamed through unchanged; null means the call failed.
                return _client.RenameProject(projectID, name, description, isURLRenamed);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to rename project (id={0})", projectID), ex);
                return null;
            }
        }

        public string DeleteProject(string projectID)
        {
            try
            {
                // Returns the server's reply, or null when the delete call failed.
                return _client.DeleteProject(projectID);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to delete project (id={0})", projectID), ex);
                return null;
            }
        }

        public DataTable GetShapeSpaceParameters(string functionName)
        {
            try
            {
                // Returns the parameter table of the named shape function, or null on failure.
                return _client.ShapeSpaceFunctionParameterInfo(functionName);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to obtain the shape search parameters ({0})", functionName), ex);
                return null;
            }
        }

        public DataSet PerformShapeSpaceSearch(string projectID, string type, KeyValuePairObj[] options)
        {
            try
            {
                // Runs the shape function of the given type in the project with the given option
                // pairs; null means failure.
                return _client.ShapeSpaceRunFunction(projectID, type, options);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to run the shape search ({0})", type), ex);
                return null;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Probes with the same call that the Windows login uses, because any answer from it shows
        /// the address is served.
        /// </summary>
        private bool IsWebServiceAlive()
        {
            try
            {
                // Ask the modified date - this will fail if we are not signed in yet, etc...:
                _client.GetProjectsLastModifiedDate();
                return true;
            }
            // "pseudo-exceptions" thrown by the client - possibly correct response from the server:
            catch (WebException webEx)
            {
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = webEx.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 shows the server is there and only wants a sign-in, which is the
                        // expected answer before Login, so the service counts as alive.
                        return true;
                    }
                }
                // Other protocol errors, as well as timeouts and unresolved hosts, are logged as
                // warnings, and the method falls through to false.
                ServiceLocator.Log.Warning("Could not locate the PDM-Exchange Web Service: " + webEx.Message);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Warning("Failed to locate the PDM-Exchange Web Service: " + ex.Message);
            }
            return false;
        }

        #endregion
    }
}
