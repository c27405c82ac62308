using System;
using System.Security;
using System.Data;
using System.Windows;
using UnifiedGUI.PDMExchangeService;
using UnifiedGUI.Framework;

namespace UnifiedGUI.PDMExchange.Model
{
    /// <summary>
    /// Client-side contract over the PDM Exchange web service. RenameProject, DeleteProject and
    /// UploadAssembly return strings rather than a bool or bare ID. Callers therefore have to
    /// interpret the returned text to tell success from an error message.
    /// </summary>
    public interface IPDMExchangeClientService
    {
        /// <summary>Send username and password to Web Service</summary>
        /// <param name="name">The user name</param>
        /// <param name="password">The password (secured using SecureString)</param>
        /// <returns>True if login successful, otherwise false</returns>
        bool Login(string name, SecureString password);

        /// <summary>Logout of Web Service</summary>
        void Logout();

        /// <summary>Request project structure from Web Service</summary>
        /// <returns>A dataset representing the PDM Exchange project structure</returns>
        DataSet GetProjectStructure();

        /// <summary>Request contents of a project from the Web Service</summary>
        /// <param name="projectId">The project ID of the contents</param>
        /// <param name="fileName">The filename (bytes ignored)</param>
        /// <param name="isForViewing">Indicates if the file is for viewing (xr) or downloading</param>
        /// <returns>A dataset representing the contents of a project</returns>
        DataSet GetContent(string projectId, string fileName, bool isForViewing);

        /// <summary>Request last projects modifed date from Web Service</summary>
        /// <returns>The last date modified</returns>
        DateTime GetProjectsModifiedDate();

        /// <summary>Request last contents modifed date from Web Service</summary>
        /// <param name="projectId">The project ID of the contents</param>
        /// <returns>The last date modified</returns>
        DateTime GetContentsModifiedDate(string projectId);

        /// <summary>Send exported file to Web Service</summary>
        /// <param name="projectId">The GUID of the project</param>
        /// <param name="fileName">The filename</param>
        /// <param name="fileBytes">The byte array of the file</param>
        /// <returns>A GUID of the uploaded file</returns>
        string SendContent(string projectId, string fileName, byte[] fileBytes);

        /// <summary>Upload an assembly to Web Service</summary>
        /// <param name="originalId">The ID of the original file</param>
        /// <param name="projectId">The ID of the parent project</param>
        /// <param name="fileName">The export file name</param>
        /// <param name="fileBytes">The export file data</param>
        /// <returns>The uploaded assembly ID if successful else the error string</returns>
        string UploadAssembly(string originalId, string projectId, string fileName, byte[] fileBytes);

        /// <summary>Create a new project</summary>
        /// <param name="parentID">The parent ID of the project</param>
        /// <param name="name">The name of the project</param>
        /// <param name="description">The description of the project</param>
        /// <returns>The ID of the new project</returns>
        string CreateProject(string parentID, string name, string description);

        /// <summary>Rename project</summary>
        /// <param name="projectID">The ID of the project</param>
        /// <param name="name">The new name of the project</param>
        /// <param name="description">The new description of the project</param>
        /// <param name="isURLRenamed">Whether to make the appropriate changes to the URL</param>
        /// <returns>Whether the project was successfully renamed</returns>
        string RenameProject(string projectID, string name, string description, bool isURLRenamed);

        /// <summary>Delete project</summary>
        /// <param name="projectID">The ID of the project</param>
        /// <returns>Whether the project was successfully deleted</returns>
        string DeleteProject(string projectID);

        /// <summary>
        /// Takes a function name and returns its parameter table, the same shape as
        /// Asmx.ShapeSpaceFunctionParameterInfo.
        /// </summary>
        DataTable GetShapeSpaceParameters(string functionName);

        /// <summary>
        /// Search options travel as KeyValuePairObj, the string key and value pair of the
        /// PDMExchangeService proxy. The result has the DataSet shape returned by
        /// Asmx.ShapeSpaceRunFunction.
        /// </summary>
        DataSet PerformShapeSpaceSearch(string projectID, string type, KeyValuePairObj[] options);
    }
}
