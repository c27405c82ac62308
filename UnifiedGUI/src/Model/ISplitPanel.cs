namespace UnifiedGUI.Model
{
    #region Inner Types

    /// <summary>
    /// Interface to an external panel
    /// </summary>
    public interface ISplitPanel
    {
        /// <summary>Gets the panel image</summary>
        string Image { get; }

        /// <summary>Gets the panel name</summary>
        string Name { get; }

        /// <summary>
        /// Arguments and result are untyped, so each panel and its callers must agree on argument
        /// order and types.
        /// </summary>
        object ProcessArgs(params object[] args);
    }
    #endregion Inner Types
}
