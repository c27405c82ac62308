namespace UnifiedGUI.DordeRio.Model
{
    /// <summary>
    /// One conversion process offered by the publishing service (a row of GetConversionProcesses).
    /// Name is the key the service takes in a conversion request; DisplayName and Description are
    /// shown to the user.
    /// </summary>
    internal class ProcessEntry
    {
        #region Constructors and Destructor

        public ProcessEntry(string name, string displayName, string description)
        {
            _name = name;
            _displayName = displayName;
            _description = description;
        }

        #endregion // Constructors and Destructor

        #region Properties

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        #endregion // Properties

        #region Fields

        private readonly string _name;
        private readonly string _displayName;
        private readonly string _description;

        #endregion // Fields
    }
}
