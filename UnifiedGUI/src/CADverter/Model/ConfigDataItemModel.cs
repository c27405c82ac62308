using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// One choice of an option: the name shown to the user and the command it gives the
    /// translator.
    /// </summary>
    internal class ConfigDataItemModel : IConfigDataItem
    {
        private readonly string _name;
        private readonly string _command;

        public ConfigDataItemModel(string name, string command)
        {
            _name = name;
            _command = command;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Command
        {
            get { return _command; }
        }

        public object Clone()
        {
            return new ConfigDataItemModel(_name, _command);
        }

        /// <summary>
        /// The name, so a list of items shows their names.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }
    }
}
