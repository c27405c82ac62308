using System.ComponentModel;
using System.IO;
using UnifiedGUI.Framework;

namespace UnifiedGUI.CADverter.ViewModel
{
    /// <summary>
    /// One entry of a file list: a file name and its description. A name that is given must name
    /// an existing file.
    /// </summary>
    internal class FileNameDescription : PropertyNotifyBase, IDataErrorInfo
    {
        private string _name;
        private string _description;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public string Error
        {
            get { return this["Name"]; }
        }

        public string this[string propertyName]
        {
            get
            {
                if (propertyName == "Name" && !string.IsNullOrEmpty(_name) && !File.Exists(_name))
                {
                    return "The file does not exist";
                }
                return "";
            }
        }
    }
}
