namespace UnifiedGUI.PDMExchangeService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GetCachedQueriesCompletedEventHandler(object sender, GetCachedQueriesCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GetContentCompletedEventHandler(object sender, GetContentCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GetProjectContentLastModifiedDateCompletedEventHandler(object sender, GetProjectContentLastModifiedDateCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GetProjectStructureCompletedEventHandler(object sender, GetProjectStructureCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GetProjectsLastModifiedDateCompletedEventHandler(object sender, GetProjectsLastModifiedDateCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void QueryCompletedEventHandler(object sender, QueryCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void QueryCompletionCompletedEventHandler(object sender, QueryCompletionCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void RemoveCachedQueriesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void RenameProjectCompletedEventHandler(object sender, RenameProjectCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void SendContentCompletedEventHandler(object sender, SendContentCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void SendUpdatedPsobjectCompletedEventHandler(object sender, SendUpdatedPsobjectCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void SetFormatCompletedEventHandler(object sender, SetFormatCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ShapeSpaceFunctionListCompletedEventHandler(object sender, ShapeSpaceFunctionListCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ShapeSpaceFunctionParameterInfoCompletedEventHandler(object sender, ShapeSpaceFunctionParameterInfoCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ShapeSpaceRunFunctionCompletedEventHandler(object sender, ShapeSpaceRunFunctionCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ShapeSpaceRunRawCommandCompletedEventHandler(object sender, ShapeSpaceRunRawCommandCompletedEventArgs e);
}
