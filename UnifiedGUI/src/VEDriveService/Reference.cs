namespace UnifiedGUI.VEDriveService {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Data;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SharePointASMXSoap", Namespace="http://tempuri.org/")]
    public partial class SharePointASMX : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback EstimatedQueryCompTimeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCachedQueriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback QueryOperationCompleted;
        
        private System.Threading.SendOrPostCallback QueryCompletionOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoveCachedQueriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetFormatOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public SharePointASMX() {
            this.Url = global::UnifiedGUI.Properties.Settings.Default.UnifiedGUI_VEDriveService_SharePointASMX;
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
        
        public event EstimatedQueryCompTimeCompletedEventHandler EstimatedQueryCompTimeCompleted;
        
        public event GetCachedQueriesCompletedEventHandler GetCachedQueriesCompleted;
        
        public event GetContentCompletedEventHandler GetContentCompleted;
        
        public event QueryCompletedEventHandler QueryCompleted;
        
        public event QueryCompletionCompletedEventHandler QueryCompletionCompleted;
        
        public event RemoveCachedQueriesCompletedEventHandler RemoveCachedQueriesCompleted;
        
        public event SetFormatCompletedEventHandler SetFormatCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/EstimatedQueryCompTime", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string EstimatedQueryCompTime(int queryID) {
            object[] results = this.Invoke("EstimatedQueryCompTime", new object[] {
                        queryID});
            return ((string)(results[0]));
        }
        
        public void EstimatedQueryCompTimeAsync(int queryID) {
            this.EstimatedQueryCompTimeAsync(queryID, null);
        }
        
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
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCachedQueries", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetCachedQueries() {
            object[] results = this.Invoke("GetCachedQueries", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        public void GetCachedQueriesAsync() {
            this.GetCachedQueriesAsync(null);
        }
        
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
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetContent", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetContent(int queryID, string reference) {
            object[] results = this.Invoke("GetContent", new object[] {
                        queryID,
                        reference});
            return ((System.Data.DataSet)(results[0]));
        }
        
        public void GetContentAsync(int queryID, string reference) {
            this.GetContentAsync(queryID, reference, null);
        }
        
        public void GetContentAsync(int queryID, string reference, object userState) {
            if ((this.GetContentOperationCompleted == null)) {
                this.GetContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetContentOperationCompleted);
            }
            this.InvokeAsync("GetContent", new object[] {
                        queryID,
                        reference}, this.GetContentOperationCompleted, userState);
        }
        
        private void OnGetContentOperationCompleted(object arg) {
            if ((this.GetContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetContentCompleted(this, new GetContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Query", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet Query(string query) {
            object[] results = this.Invoke("Query", new object[] {
                        query});
            return ((System.Data.DataSet)(results[0]));
        }
        
        public void QueryAsync(string query) {
            this.QueryAsync(query, null);
        }
        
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
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/QueryCompletion", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int QueryCompletion(int queryID) {
            object[] results = this.Invoke("QueryCompletion", new object[] {
                        queryID});
            return ((int)(results[0]));
        }
        
        public void QueryCompletionAsync(int queryID) {
            this.QueryCompletionAsync(queryID, null);
        }
        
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
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RemoveCachedQueries", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void RemoveCachedQueries(int queryID) {
            this.Invoke("RemoveCachedQueries", new object[] {
                        queryID});
        }
        
        public void RemoveCachedQueriesAsync(int queryID) {
            this.RemoveCachedQueriesAsync(queryID, null);
        }
        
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
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetFormat", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SetFormat(string format) {
            object[] results = this.Invoke("SetFormat", new object[] {
                        format});
            return ((bool)(results[0]));
        }
        
        public void SetFormatAsync(string format) {
            this.SetFormatAsync(format, null);
        }
        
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void EstimatedQueryCompTimeCompletedEventHandler(object sender, EstimatedQueryCompTimeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EstimatedQueryCompTimeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal EstimatedQueryCompTimeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GetCachedQueriesCompletedEventHandler(object sender, GetCachedQueriesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetCachedQueriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetCachedQueriesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.Data.DataSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Data.DataSet)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GetContentCompletedEventHandler(object sender, GetContentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetContentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetContentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.Data.DataSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Data.DataSet)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void QueryCompletedEventHandler(object sender, QueryCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class QueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal QueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.Data.DataSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Data.DataSet)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void QueryCompletionCompletedEventHandler(object sender, QueryCompletionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class QueryCompletionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal QueryCompletionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void RemoveCachedQueriesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void SetFormatCompletedEventHandler(object sender, SetFormatCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SetFormatCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SetFormatCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
}
