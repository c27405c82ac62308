/*
 * Holds one external application entry as an editable object that notifies on change and validates
 * itself through IDataErrorInfo, so bound editors can show a message per field and a combined
 * Error. Error is worked out again from the indexer on each read, so the setters of the three
 * checked fields also raise a change for Error. CommandLine and AllowsMultipleFiles have no check
 * and do not touch it.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace UnifiedGUI.FileBrowser.Model
{
    /// <summary>
    /// An external application the user can run on files: its program, working folder and command
    /// line, and whether it takes all files in one call.
    /// </summary>
    public class ExtAppItem : PropertyNotifyBase, IDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// Fields start empty rather than null, so a new entry reports its name as missing and its
        /// program as not existing.
        /// </summary>
        private string _name = "";
        private string _fullPath = "";
        private string _workingDirectory = "";
        private string _commandLine = "";
        private bool _allowsMultipleFiles;
        #endregion

        #region Properties
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); OnPropertyChanged("Error"); }
        }

        public string FullPath
        {
            get { return _fullPath; }
            set { _fullPath = value; OnPropertyChanged("FullPath"); OnPropertyChanged("Error"); }
        }

        public string WorkingDirectory
        {
            get { return _workingDirectory; }
            set { _workingDirectory = value; OnPropertyChanged("WorkingDirectory"); OnPropertyChanged("Error"); }
        }

        public string CommandLine
        {
            get { return _commandLine; }
            set { _commandLine = value; OnPropertyChanged("CommandLine"); }
        }

        public bool AllowsMultipleFiles
        {
            get { return _allowsMultipleFiles; }
            set { _allowsMultipleFiles = value; OnPropertyChanged("AllowsMultipleFiles"); }
        }
        #endregion

        #region IDataErrorInfo
        /// <summary>
        /// The first problem of the entry, or empty when it can be run.
        /// </summary>
        [XmlIgnore]
        public string Error
        {
            // Returns the first message in the order name, program, working folder, where a null
            // from the indexer means that field is fine. Example: with an empty name and a missing
            // program, only "A name is required." is returned.
            get { return this["Name"] ?? this["FullPath"] ?? this["WorkingDirectory"] ?? ""; }
        }

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Name":
                        return string.IsNullOrWhiteSpace(_name) ? "A name is required." : null;
                    case "FullPath":
                        // File.Exists returns false for an empty path or for a folder, so an entry
                        // without a program file never validates.
                        return !File.Exists(_fullPath) ? "The application does not exist." : null;
                    case "WorkingDirectory":
                        // An empty working folder is allowed; only a folder that is filled in but
                        // does not exist is an error.
                        return !string.IsNullOrWhiteSpace(_workingDirectory) && !Directory.Exists(_workingDirectory) ? "The working directory does not exist." : null;
                }
                // Fields without a check, and unknown names, report no error.
                return null;
            }
        }
        #endregion

        public override string ToString()
        {
            // Lists show the entry by its name.
            return Name;
        }
    }
}
