namespace UnifiedGUI.Model
{
    #region Inner Types

    /// <summary>
    /// Interface to external data that is intended to be viewed
    /// </summary>
    internal interface IExternalViewData
    {
        /// <summary>Gets the name</summary>
        string Name { get; }
        
        /// <summary>Gets the data</summary>
        string Data { get; }
    }
    #endregion Inner Types
}
