#pragma warning disable 1591

namespace UnifiedGUI.PDMExchangeService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AsmxSoap", Namespace="http://tempuri.org/")]
    public partial class Asmx : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CreateProjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteProjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback EstimatedQueryCompTimeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCachedQueriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetProjectContentLastModifiedDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetProjectStructureOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetProjectsLastModifiedDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback QueryOperationCompleted;
        
        private System.Threading.SendOrPostCallback QueryCompletionOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoveCachedQueriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback RenameProjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendUpdatedPsobjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetFormatOperationCompleted;
        
        private System.Threading.SendOrPostCallback ShapeSpaceFunctionListOperationCompleted;
        
        private System.Threading.SendOrPostCallback ShapeSpaceFunctionParameterInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback ShapeSpaceRunFunctionOperationCompleted;
        
        private System.Threading.SendOrPostCallback ShapeSpaceRunRawCommandOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public Asmx() {
            this.Url = global::UnifiedGUI.Properties.Settings.Default.UnifiedGUI_PDMExchangeService_Asmx;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event CreateProjectCompletedEventHandler CreateProjectCompleted;
        
        /// <remarks/>
        public event DeleteFileCompletedEventHandler DeleteFileCompleted;
        
        /// <remarks/>
        public event DeleteProjectCompletedEventHandler DeleteProjectCompleted;
        
        /// <remarks/>
        public event EstimatedQueryCompTimeCompletedEventHandler EstimatedQueryCompTimeCompleted;
        
        /// <remarks/>
        public event GetCachedQueriesCompletedEventHandler GetCachedQueriesCompleted;
        
        /// <remarks/>
        public event GetContentCompletedEventHandler GetContentCompleted;
        
        /// <remarks/>
        public event GetProjectContentLastModifiedDateCompletedEventHandler GetProjectContentLastModifiedDateCompleted;
        
        /// <remarks/>
        public event GetProjectStructureCompletedEventHandler GetProjectStructureCompleted;
        
        /// <remarks/>
        public event GetProjectsLastModifiedDateCompletedEventHandler GetProjectsLastModifiedDateCompleted;
        
        /// <remarks/>
        public event QueryCompletedEventHandler QueryCompleted;
        
        /// <remarks/>
        public event QueryCompletionCompletedEventHandler QueryCompletionCompleted;
        
        /// <remarks/>
        public event RemoveCachedQueriesCompletedEventHandler RemoveCachedQueriesCompleted;
        
        /// <remarks/>
        public event RenameProjectCompletedEventHandler RenameProjectCompleted;
        
        /// <remarks/>
        public event SendContentCompletedEventHandler SendContentCompleted;
        
        /// <remarks/>
        public event SendUpdatedPsobjectCompletedEventHandler SendUpdatedPsobjectCompleted;
        
        /// <remarks/>
        public event SetFormatCompletedEventHandler SetFormatCompleted;
        
        /// <remarks/>
        public event ShapeSpaceFunctionListCompletedEventHandler ShapeSpaceFunctionListCompleted;
        
        /// <remarks/>
        public event ShapeSpaceFunctionParameterInfoCompletedEventHandler ShapeSpaceFunctionParameterInfoCompleted;
        
        /// <remarks/>
        public event ShapeSpaceRunFunctionCompletedEventHandler ShapeSpaceRunFunctionCompleted;
        
        /// <remarks/>
        public event ShapeSpaceRunRawCommandCompletedEventHandler ShapeSpaceRunRawCommandCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateProject", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateProject(string parentId, string name, string description) {
            object[] results = this.Invoke("CreateProject", new object[] {
                        parentId,
                        name,
                        description});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateProjectAsync(string parentId, string name, string description) {
            this.CreateProjectAsync(parentId, name, description, null);
        }
        
        /// <remarks/>
        public void CreateProjectAsync(string parentId, string name, string description, object userState) {
            if ((this.CreateProjectOperationCompleted == null)) {
                this.CreateProjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateProjectOperationCompleted);
            }
            this.InvokeAsync("CreateProject", new object[] {
                        parentId,
                        name,
                        description}, this.CreateProjectOperationCompleted, userState);
        }
        
        private void OnCreateProjectOperationCompleted(object arg) {
            if ((this.CreateProjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateProjectCompleted(this, new CreateProjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteFile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteFile(string projectId, string fileName) {
            object[] results = this.Invoke("DeleteFile", new object[] {
                        projectId,
                        fileName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteFileAsync(string projectId, string fileName) {
            this.DeleteFileAsync(projectId, fileName, null);
        }
        
        /// <remarks/>
        public void DeleteFileAsync(string projectId, string fileName, object userState) {
            if ((this.DeleteFileOperationCompleted == null)) {
                this.DeleteFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteFileOperationCompleted);
            }
            this.InvokeAsync("DeleteFile", new object[] {
                        projectId,
                        fileName}, this.DeleteFileOperationCompleted, userState);
        }
        
        private void OnDeleteFileOperationCompleted(object arg) {
            if ((this.DeleteFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteFileCompleted(this, new DeleteFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteProject", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteProject(string projectId) {
            object[] results = this.Invoke("DeleteProject", new object[] {
                        projectId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteProjectAsync(string projectId) {
            this.DeleteProjectAsync(projectId, null);
        }
        
        /// <remarks/>
        public void DeleteProjectAsync(string projectId, object userState) {
            if ((this.DeleteProjectOperationCompleted == null)) {
                this.DeleteProjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteProjectOperationCompleted);
            }
            this.InvokeAsync("DeleteProject", new object[] {
                        projectId}, this.DeleteProjectOperationCompleted, userState);
        }
        
        private void OnDeleteProjectOperationCompleted(object arg) {
            if ((this.DeleteProjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteProjectCompleted(this, new DeleteProjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/EstimatedQueryCompTime", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string EstimatedQueryCompTime(int queryID) {
            object[] results = this.Invoke("EstimatedQueryCompTime", new object[] {
                        queryID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void EstimatedQueryCompTimeAsync(int queryID) {
            this.EstimatedQueryCompTimeAsync(queryID, null);
        }
        
        /// <remarks/>
        public void EstimatedQueryCompTimeAsync(int queryID, object userState) {
            if ((this.EstimatedQueryCompTimeOperationCompleted == null)) {
                this.EstimatedQueryCompTimeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEstimatedQueryCompTimeOperationCompleted);
            }
            this.InvokeAsync("EstimatedQueryCompTime", new object[] {
                        queryID}, this.EstimatedQueryCompTimeOperationCompleted, userState);
        }
        
        private void OnEstimatedQueryCompTimeOperationCompleted(object arg) {
            if ((this.EstimatedQueryCompTimeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EstimatedQueryCompTimeCompleted(this, new EstimatedQueryCompTimeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCachedQueries", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetCachedQueries() {
            object[] results = this.Invoke("GetCachedQueries", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void GetCachedQueriesAsync() {
            this.GetCachedQueriesAsync(null);
        }
        
        /// <remarks/>
        public void GetCachedQueriesAsync(object userState) {
            if ((this.GetCachedQueriesOperationCompleted == null)) {
                this.GetCachedQueriesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCachedQueriesOperationCompleted);
            }
            this.InvokeAsync("GetCachedQueries", new object[0], this.GetCachedQueriesOperationCompleted, userState);
        }
        
        private void OnGetCachedQueriesOperationCompleted(object arg) {
            if ((this.GetCachedQueriesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCachedQueriesCompleted(this, new GetCachedQueriesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetContent", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetContent(string projectId, string fileName, bool isForViewing) {
            object[] results = this.Invoke("GetContent", new object[] {
                        projectId,
                        fileName,
                        isForViewing});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void GetContentAsync(string projectId, string fileName, bool isForViewing) {
            this.GetContentAsync(projectId, fileName, isForViewing, null);
        }
        
        /// <remarks/>
        public void GetContentAsync(string projectId, string fileName, bool isForViewing, object userState) {
            if ((this.GetContentOperationCompleted == null)) {
                this.GetContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetContentOperationCompleted);
            }
            this.InvokeAsync("GetContent", new object[] {
                        projectId,
                        fileName,
                        isForViewing}, this.GetContentOperationCompleted, userState);
        }
        
        private void OnGetContentOperationCompleted(object arg) {
            if ((this.GetContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetContentCompleted(this, new GetContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetProjectContentLastModifiedDate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetProjectContentLastModifiedDate(string projectId) {
            object[] results = this.Invoke("GetProjectContentLastModifiedDate", new object[] {
                        projectId});
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public void GetProjectContentLastModifiedDateAsync(string projectId) {
            this.GetProjectContentLastModifiedDateAsync(projectId, null);
        }
        
        /// <remarks/>
        public void GetProjectContentLastModifiedDateAsync(string projectId, object userState) {
            if ((this.GetProjectContentLastModifiedDateOperationCompleted == null)) {
                this.GetProjectContentLastModifiedDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetProjectContentLastModifiedDateOperationCompleted);
            }
            this.InvokeAsync("GetProjectContentLastModifiedDate", new object[] {
                        projectId}, this.GetProjectContentLastModifiedDateOperationCompleted, userState);
        }
        
        private void OnGetProjectContentLastModifiedDateOperationCompleted(object arg) {
            if ((this.GetProjectContentLastModifiedDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetProjectContentLastModifiedDateCompleted(this, new GetProjectContentLastModifiedDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetProjectStructure", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetProjectStructure() {
            object[] results = this.Invoke("GetProjectStructure", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void GetProjectStructureAsync() {
            this.GetProjectStructureAsync(null);
        }
        
        /// <remarks/>
        public void GetProjectStructureAsync(object userState) {
            if ((this.GetProjectStructureOperationCompleted == null)) {
                this.GetProjectStructureOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetProjectStructureOperationCompleted);
            }
            this.InvokeAsync("GetProjectStructure", new object[0], this.GetProjectStructureOperationCompleted, userState);
        }
        
        private void OnGetProjectStructureOperationCompleted(object arg) {
            if ((this.GetProjectStructureCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetProjectStructureCompleted(this, new GetProjectStructureCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetProjectsLastModifiedDate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetProjectsLastModifiedDate() {
            object[] results = this.Invoke("GetProjectsLastModifiedDate", new object[0]);
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public void GetProjectsLastModifiedDateAsync() {
            this.GetProjectsLastModifiedDateAsync(null);
        }
        
        /// <remarks/>
        public void GetProjectsLastModifiedDateAsync(object userState) {
            if ((this.GetProjectsLastModifiedDateOperationCompleted == null)) {
                this.GetProjectsLastModifiedDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetProjectsLastModifiedDateOperationCompleted);
            }
            this.InvokeAsync("GetProjectsLastModifiedDate", new object[0], this.GetProjectsLastModifiedDateOperationCompleted, userState);
        }
        
        private void OnGetProjectsLastModifiedDateOperationCompleted(object arg) {
            if ((this.GetProjectsLastModifiedDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetProjectsLastModifiedDateCompleted(this, new GetProjectsLastModifiedDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Query", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet Query(string query) {
            object[] results = this.Invoke("Query", new object[] {
                        query});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void QueryAsync(string query) {
            this.QueryAsync(query, null);
        }
        
        /// <remarks/>
        public void QueryAsync(string query, object userState) {
            if ((this.QueryOperationCompleted == null)) {
                this.QueryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnQueryOperationCompleted);
            }
            this.InvokeAsync("Query", new object[] {
                        query}, this.QueryOperationCompleted, userState);
        }
        
        private void OnQueryOperationCompleted(object arg) {
            if ((this.QueryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.QueryCompleted(this, new QueryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/QueryCompletion", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int QueryCompletion(int queryID) {
            object[] results = this.Invoke("QueryCompletion", new object[] {
                        queryID});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void QueryCompletionAsync(int queryID) {
            this.QueryCompletionAsync(queryID, null);
        }
        
        /// <remarks/>
        public void QueryCompletionAsync(int queryID, object userState) {
            if ((this.QueryCompletionOperationCompleted == null)) {
                this.QueryCompletionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnQueryCompletionOperationCompleted);
            }
            this.InvokeAsync("QueryCompletion", new object[] {
                        queryID}, this.QueryCompletionOperationCompleted, userState);
        }
        
        private void OnQueryCompletionOperationCompleted(object arg) {
            if ((this.QueryCompletionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.QueryCompletionCompleted(this, new QueryCompletionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RemoveCachedQueries", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void RemoveCachedQueries(int queryID) {
            this.Invoke("RemoveCachedQueries", new object[] {
                        queryID});
        }
        
        /// <remarks/>
        public void RemoveCachedQueriesAsync(int queryID) {
            this.RemoveCachedQueriesAsync(queryID, null);
        }
        
        /// <remarks/>
        public void RemoveCachedQueriesAsync(int queryID, object userState) {
            if ((this.RemoveCachedQueriesOperationCompleted == null)) {
                this.RemoveCachedQueriesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoveCachedQueriesOperationCompleted);
            }
            this.InvokeAsync("RemoveCachedQueries", new object[] {
                        queryID}, this.RemoveCachedQueriesOperationCompleted, userState);
        }
        
        private void OnRemoveCachedQueriesOperationCompleted(object arg) {
            if ((this.RemoveCachedQueriesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoveCachedQueriesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RenameProject", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RenameProject(string projectId, string name, string description, bool isURLRenamed) {
            object[] results = this.Invoke("RenameProject", new object[] {
                        projectId,
                        name,
                        description,
                        isURLRenamed});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void RenameProjectAsync(string projectId, string name, string description, bool isURLRenamed) {
            this.RenameProjectAsync(projectId, name, description, isURLRenamed, null);
        }
        
        /// <remarks/>
        public void RenameProjectAsync(string projectId, string name, string description, bool isURLRenamed, object userState) {
            if ((this.RenameProjectOperationCompleted == null)) {
                this.RenameProjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRenameProjectOperationCompleted);
            }
            this.InvokeAsync("RenameProject", new object[] {
                        projectId,
                        name,
                        description,
                        isURLRenamed}, this.RenameProjectOperationCompleted, userState);
        }
        
        private void OnRenameProjectOperationCompleted(object arg) {
            if ((this.RenameProjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RenameProjectCompleted(this, new RenameProjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendContent", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendContent(string projectId, string fileName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] fileBytes) {
            object[] results = this.Invoke("SendContent", new object[] {
                        projectId,
                        fileName,
                        fileBytes});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void SendContentAsync(string projectId, string fileName, byte[] fileBytes) {
            this.SendContentAsync(projectId, fileName, fileBytes, null);
        }
        
        /// <remarks/>
        public void SendContentAsync(string projectId, string fileName, byte[] fileBytes, object userState) {
            if ((this.SendContentOperationCompleted == null)) {
                this.SendContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendContentOperationCompleted);
            }
            this.InvokeAsync("SendContent", new object[] {
                        projectId,
                        fileName,
                        fileBytes}, this.SendContentOperationCompleted, userState);
        }
        
        private void OnSendContentOperationCompleted(object arg) {
            if ((this.SendContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendContentCompleted(this, new SendContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendUpdatedPsobject", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendUpdatedPsobject(string originalId, string projectId, string fileName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] fileBytes) {
            object[] results = this.Invoke("SendUpdatedPsobject", new object[] {
                        originalId,
                        projectId,
                        fileName,
                        fileBytes});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void SendUpdatedPsobjectAsync(string originalId, string projectId, string fileName, byte[] fileBytes) {
            this.SendUpdatedPsobjectAsync(originalId, projectId, fileName, fileBytes, null);
        }
        
        /// <remarks/>
        public void SendUpdatedPsobjectAsync(string originalId, string projectId, string fileName, byte[] fileBytes, object userState) {
            if ((this.SendUpdatedPsobjectOperationCompleted == null)) {
                this.SendUpdatedPsobjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendUpdatedPsobjectOperationCompleted);
            }
            this.InvokeAsync("SendUpdatedPsobject", new object[] {
                        originalId,
                        projectId,
                        fileName,
                        fileBytes}, this.SendUpdatedPsobjectOperationCompleted, userState);
        }
        
        private void OnSendUpdatedPsobjectOperationCompleted(object arg) {
            if ((this.SendUpdatedPsobjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendUpdatedPsobjectCompleted(this, new SendUpdatedPsobjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetFormat", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SetFormat(string format) {
            object[] results = this.Invoke("SetFormat", new object[] {
                        format});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void SetFormatAsync(string format) {
            this.SetFormatAsync(format, null);
        }
        
        /// <remarks/>
        public void SetFormatAsync(string format, object userState) {
            if ((this.SetFormatOperationCompleted == null)) {
                this.SetFormatOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetFormatOperationCompleted);
            }
            this.InvokeAsync("SetFormat", new object[] {
                        format}, this.SetFormatOperationCompleted, userState);
        }
        
        private void OnSetFormatOperationCompleted(object arg) {
            if ((this.SetFormatCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetFormatCompleted(this, new SetFormatCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ShapeSpaceFunctionList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataTable ShapeSpaceFunctionList() {
            object[] results = this.Invoke("ShapeSpaceFunctionList", new object[0]);
            return ((System.Data.DataTable)(results[0]));
        }
        
        /// <remarks/>
        public void ShapeSpaceFunctionListAsync() {
            this.ShapeSpaceFunctionListAsync(null);
        }
        
        /// <remarks/>
        public void ShapeSpaceFunctionListAsync(object userState) {
            if ((this.ShapeSpaceFunctionListOperationCompleted == null)) {
                this.ShapeSpaceFunctionListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnShapeSpaceFunctionListOperationCompleted);
            }
            this.InvokeAsync("ShapeSpaceFunctionList", new object[0], this.ShapeSpaceFunctionListOperationCompleted, userState);
        }
        
        private void OnShapeSpaceFunctionListOperationCompleted(object arg) {
            if ((this.ShapeSpaceFunctionListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ShapeSpaceFunctionListCompleted(this, new ShapeSpaceFunctionListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ShapeSpaceFunctionParameterInfo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataTable ShapeSpaceFunctionParameterInfo(string functionName) {
            object[] results = this.Invoke("ShapeSpaceFunctionParameterInfo", new object[] {
                        functionName});
            return ((System.Data.DataTable)(results[0]));
        }
        
        /// <remarks/>
        public void ShapeSpaceFunctionParameterInfoAsync(string functionName) {
            this.ShapeSpaceFunctionParameterInfoAsync(functionName, null);
        }
        
        /// <remarks/>
        public void ShapeSpaceFunctionParameterInfoAsync(string functionName, object userState) {
            if ((this.ShapeSpaceFunctionParameterInfoOperationCompleted == null)) {
                this.ShapeSpaceFunctionParameterInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnShapeSpaceFunctionParameterInfoOperationCompleted);
            }
            this.InvokeAsync("ShapeSpaceFunctionParameterInfo", new object[] {
                        functionName}, this.ShapeSpaceFunctionParameterInfoOperationCompleted, userState);
        }
        
        private void OnShapeSpaceFunctionParameterInfoOperationCompleted(object arg) {
            if ((this.ShapeSpaceFunctionParameterInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ShapeSpaceFunctionParameterInfoCompleted(this, new ShapeSpaceFunctionParameterInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ShapeSpaceRunFunction", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet ShapeSpaceRunFunction(string projectId, string functionName, KeyValuePairObj[] options) {
            object[] results = this.Invoke("ShapeSpaceRunFunction", new object[] {
                        projectId,
                        functionName,
                        options});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void ShapeSpaceRunFunctionAsync(string projectId, string functionName, KeyValuePairObj[] options) {
            this.ShapeSpaceRunFunctionAsync(projectId, functionName, options, null);
        }
        
        /// <remarks/>
        public void ShapeSpaceRunFunctionAsync(string projectId, string functionName, KeyValuePairObj[] options, object userState) {
            if ((this.ShapeSpaceRunFunctionOperationCompleted == null)) {
                this.ShapeSpaceRunFunctionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnShapeSpaceRunFunctionOperationCompleted);
            }
            this.InvokeAsync("ShapeSpaceRunFunction", new object[] {
                        projectId,
                        functionName,
                        options}, this.ShapeSpaceRunFunctionOperationCompleted, userState);
        }
        
        private void OnShapeSpaceRunFunctionOperationCompleted(object arg) {
            if ((this.ShapeSpaceRunFunctionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ShapeSpaceRunFunctionCompleted(this, new ShapeSpaceRunFunctionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ShapeSpaceRunRawCommand", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet ShapeSpaceRunRawCommand(string projectId, string command) {
            object[] results = this.Invoke("ShapeSpaceRunRawCommand", new object[] {
                        projectId,
                        command});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public void ShapeSpaceRunRawCommandAsync(string projectId, string command) {
            this.ShapeSpaceRunRawCommandAsync(projectId, command, null);
        }
        
        /// <remarks/>
        public void ShapeSpaceRunRawCommandAsync(string projectId, string command, object userState) {
            if ((this.ShapeSpaceRunRawCommandOperationCompleted == null)) {
                this.ShapeSpaceRunRawCommandOperationCompleted = new System.Threading.SendOrPostCallback(this.OnShapeSpaceRunRawCommandOperationCompleted);
            }
            this.InvokeAsync("ShapeSpaceRunRawCommand", new object[] {
                        projectId,
                        command}, this.ShapeSpaceRunRawCommandOperationCompleted, userState);
        }
        
        private void OnShapeSpaceRunRawCommandOperationCompleted(object arg) {
            if ((this.ShapeSpaceRunRawCommandCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ShapeSpaceRunRawCommandCompleted(this, new ShapeSpaceRunRawCommandCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class KeyValuePairObj {
        
        private string keyField;
        
        private string valueField;
        
        /// <remarks/>
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        /// <remarks/>
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void CreateProjectCompletedEventHandler(object sender, CreateProjectCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CreateProjectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CreateProjectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void DeleteFileCompletedEventHandler(object sender, DeleteFileCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DeleteFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DeleteFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void DeleteProjectCompletedEventHandler(object sender, DeleteProjectCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DeleteProjectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DeleteProjectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void EstimatedQueryCompTimeCompletedEventHandler(object sender, EstimatedQueryCompTimeCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EstimatedQueryCompTimeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal EstimatedQueryCompTimeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
