using System;
using System.Net;
using System.Data;
using UnifiedGUI.Services;
using UnifiedGUI.VEDriveService;

namespace UnifiedGUI.VEDrive.Model
{
    public class VEDriveClientService : IVEDriveClientService
    {
        #region Fields

        private readonly SharePointASMX _client;

        #endregion

        #region Constructor

        public VEDriveClientService(string url)
        {
            if(string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("Null or empty URL");
            }

            _client = new SharePointASMX();
            _client.Url = url;
            // Credentials are sent with the first request instead of waiting for a 401 challenge.
            _client.PreAuthenticate = true;

            // Trigger an exception is the web service was not found:
            if (!IsWebServiceAlive())
            {
                throw new ArgumentException("The VE Drive Web Service is not available");
            }
        }

        #endregion

        #region IVEDriveClientService

        public bool Login(string name, string password)
        {
            #region Authenticate the client using Windows Authentication

            try
            {
                // Each user name gets its own connection group, so connections authenticated as
                // one user are not reused for another.
                _client.ConnectionGroupName = name;

                System.Net.CredentialCache cache = new System.Net.CredentialCache();
                // "Basic" would represent the protocol for HTTP authentication. In our case
                // we don't want this anymore, we'll use Windows (Negotiate) authentication:
                cache.Add(new System.Uri(_client.Url), "Negotiate", new System.Net.NetworkCredential(name, password));
                _client.Credentials = cache;
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to login to the VE Drive service", ex);
                return false;
            }

            #endregion

            #region Check the service is reachable

            try
            {
                // Attempt to set a working format - this will fail if we do not have the correct permissions, etc...:
                _client.SetFormat("VWR");

                return true;
            }
            catch (WebException webEx)
            {
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = webEx.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return false;
                    }
                }
                ServiceLocator.Log.Exception("Failed to login to the VE Drive service", webEx);
            }
            return false;

            #endregion
        }

        public void Logout()
        {
        }

        public string GetCachedQueries()
        {
            try
            {
                // Failures are logged and return null instead of throwing, and every other call
                // here follows the same pattern.
                return _client.GetCachedQueries().GetXml();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to obtain the VE Drive query cache", ex);
                return null;
            }
        }

        public void RemoveQuery(int id)
        {
            try
            {
                // A failed removal is only logged, so the caller cannot tell that it failed.
                _client.RemoveCachedQueries(id);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to remove query (id={0})", id), ex);
            }
        }

        public Tuple<int, string> GetCompletionStatus(int id)
        {
            try
            {
                string timeLeft = string.Empty;
                int status = _client.QueryCompletion(id);

                // An estimate is only requested while the query is unfinished, so a finished query
                // reports an empty time left.
                if (status < 100)
                {
                    timeLeft = _client.EstimatedQueryCompTime(id);
                }
                return Tuple.Create<int, string>(status, timeLeft);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception(string.Format("Failed to obtain the VE Drive query estimation (query id={0})", id), ex);
                // Null tells the caller polling should stop.
                return null;
            }
        }

        public string Query(string query)
        {
            try
            {
                return _client.Query(query).GetXml();
            }
            catch(Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to query the VE Drive service", ex);
                return null;
            }
        }

        public string GetContent(int queryID, string reference)
        {
            try
            {
                // Use the generic retrieval mechanism, so we do not have to decide what
                // pieces of data we are returning, and which to ignore - the client
                // will do it for us:
                DataSet ds = _client.GetContent(queryID, reference);
                if (ds == null)
                {
                    // The operation failed to update our data cache, so we give up
                    // at this point, returning no data:
                    return null;
                }

                // Serialise the data and return it as a string:
                return ds.GetXml();
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Exception("Failed to get content from the VE Drive service", ex);
                return null;
            }
        }

        #endregion

        #region Private methods

        private bool IsWebServiceAlive()
        {
            try
            {
                // Attempt to set a working format - this will fail if we do not have the correct permissions, etc...:
                _client.SetFormat("VWR");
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
                        return true;
                    }
                }
                ServiceLocator.Log.Warning("Could not locate the VE Drive Web Service: " + webEx.Message);
            }
            catch (Exception ex)
            {
                ServiceLocator.Log.Warning("Failed to locate the VE Drive Web Service: " + ex.Message);
            }
            return false;
        }
        #endregion
    }
}
