namespace UnifiedGUI.DordeRioAutomatedService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DordeRioAutomatedService.IConversionService")]
    public interface IConversionService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/Login", ReplyAction="http://tempuri.org/IConversionService/LoginResponse")]
        bool Login(string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/RefreshCookie", ReplyAction="http://tempuri.org/IConversionService/RefreshCookieResponse")]
        bool RefreshCookie();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/Logout", ReplyAction="http://tempuri.org/IConversionService/LogoutResponse")]
        void Logout();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/WhoAmI", ReplyAction="http://tempuri.org/IConversionService/WhoAmIResponse")]
        string WhoAmI();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/GetConversionProcesses", ReplyAction="http://tempuri.org/IConversionService/GetConversionProcessesResponse")]
        System.Data.DataTable GetConversionProcesses();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/GetConfigNamesForProcess", ReplyAction="http://tempuri.org/IConversionService/GetConfigNamesForProcessResponse")]
        System.Data.DataTable GetConfigNamesForProcess(string processName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/GetSubmittedJobInfo", ReplyAction="http://tempuri.org/IConversionService/GetSubmittedJobInfoResponse")]
        System.Data.DataTable GetSubmittedJobInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/SubmitConversionRequest", ReplyAction="http://tempuri.org/IConversionService/SubmitConversionRequestResponse")]
        ConversionRequestResponse SubmitConversionRequest(ConversionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/GetConversionStatus", ReplyAction="http://tempuri.org/IConversionService/GetConversionStatusResponse")]
        ConversionStatusResponse GetConversionStatus(ConversionStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/GetOutputDirectory", ReplyAction="http://tempuri.org/IConversionService/GetOutputDirectoryResponse")]
        string GetOutputDirectory(System.Guid conversionGuid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/DownloadFile", ReplyAction="http://tempuri.org/IConversionService/DownloadFileResponse")]
        ConversionResultsDownloadResponse DownloadFile(ConversionResultsDownloadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConversionService/RequestCallback", ReplyAction="http://tempuri.org/IConversionService/RequestCallbackResponse")]
        RequestCallbackResponse RequestCallback(RequestCallbackRequest request);
    }
}
