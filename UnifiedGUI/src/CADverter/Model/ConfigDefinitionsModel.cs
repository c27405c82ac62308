/*
 * Loads one translator configuration definition from a DTD-validated XML file and exposes it as
 * read-only properties plus an observable list of pages. The constructor gets the translator kind
 * and the CAD system names from the file name. It then parses the config element through
 * ReadConfig, its page children through ReadPage, and the nested data and item elements through
 * ReadData and ReadItem, nesting in that order. Each parse method gets a subtree reader positioned
 * before its element, so each starts with Read(). Pages forward their Changed event as
 * DefinitionChanged until Dispose unhooks them, and Clone copies the fields and clones each page.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using UnifiedGUI.Services;

#endregion Using Directives

namespace UnifiedGUI.CADverter.Model
{
    internal class ConfigDefinitionsModel : IConfigDefinition, ICloneable, IDisposable
    {
        #region Enums

        /// <summary>
        /// Element names expected at each nesting level: config, then page, then data, which may
        /// hold further data or item elements.
        /// </summary>
        private const string E_ROOT = "config";
        private const string E_PAGE = "page";
        private const string E_DATA = "data";
        private const string E_ITEM = "item";

        /// <summary>
        /// Attributes accepted on the config element; any other attribute name makes ReadConfig
        /// throw.
        /// </summary>
        private const string A_NAME = "name";
        private const string A_FAMILY = "family";
        private const string A_FAMILY_WRITE = "family_write";
        private const string A_ICON = "icon";
        private const string A_ICON_WRITE = "icon_write";
        private const string A_HELP = "help";
        private const string A_FILTER = "filter";
        private const string A_FILTER_WRITE = "filter_write";

        /// <summary>
        /// Attributes accepted on data elements by ReadData; item elements accept only name and
        /// command.
        /// </summary>
        private const string A_DESC = "description";
        private const string A_TYPE = "type";
        private const string A_WHEN = "when";
        private const string A_COMMAND = "command";
        private const string A_CTRUE = "command_true";
        private const string A_CFALSE = "command_false";
        private const string A_VALUE = "value";
        private const string A_DEFAULT = "default";
		/// <summary>
		/// Also read from the config element, alongside name, family, icon, help and filter.
		/// </summary>
		private const string A_EXCLUDE_WRITE = "exclude_write";
		#endregion Enums

		#region Field

		/// <summary>
		/// _name is the file name without folder or extension, e.g. CATIA_CADDS; the displayed
		/// title comes from the name attribute instead.
		/// </summary>
		private string _name;
        private string _cadSystem;
        /// <summary>
        /// Set only for direct definitions; stays null for read and write legs.
        /// </summary>
        private string _cadSystemWrite;
        private string _cadFamily;
        private string _cadFamilyWrite;
        private TranslatorType _type;
        private string _title;
        private string _icon;
        private string _iconWrite;
        private string _help;
        private string _filter;
        private string _filterWrite;
        private string _excludeWrite;

		private readonly ObservableCollection<IConfigPage> _pages = new ObservableCollection<IConfigPage>();

        #endregion Field

        #region Constructor

        /// <summary>
        /// Copy constructor used by Clone; it copies every scalar field and then fills its own page
        /// list.
        /// </summary>
        private ConfigDefinitionsModel(ConfigDefinitionsModel copy)
        {
            this._cadFamily = copy._cadFamily;
            this._cadFamilyWrite = copy._cadFamilyWrite;
            this._cadSystem = copy._cadSystem;
            this._cadSystemWrite = copy._cadSystemWrite;
            this._filter = copy._filter;
            this._filterWrite = copy._filterWrite;
            this._help = copy._help;
            this._icon = copy._icon;
            this._iconWrite = copy._iconWrite;
            this._name = copy._name;
            this._title = copy._title;
            this._type = copy._type;
            this._excludeWrite = copy._excludeWrite;
			foreach (var page in copy._pages)
            {
                // Each page goes through IConfigPage.Clone; a result that is not an IConfigPage is
                // added as null by the as cast.
                this._pages.Add(page.Clone() as IConfigPage);
            }
        }

        public ConfigDefinitionsModel(string fileName)
        {
            // The name is the text between the last backslash and the last dot, e.g.
            // C:\cfg\CATIA_Read.xml gives CATIA_Read; only a backslash counts as a folder
            // separator.
            int nameStart = fileName.LastIndexOf('\\') + 1;
            _name = fileName.Substring(nameStart, fileName.LastIndexOf('.') - nameStart);

            // Read leg: CATIA_Read gives the system CATIA, the text before the first underscore.
            if (_name.EndsWith("_Read", StringComparison.OrdinalIgnoreCase))
            {
                _type = TranslatorType.ReadLeg;
                _cadSystem = _name.Substring(0, _name.IndexOf('_'));
            }
            else if (_name.StartsWith("Write_", StringComparison.OrdinalIgnoreCase))
            {
                // Write leg: Write_CADDS gives the system CADDS, the text after the first
                // underscore.
                _type = TranslatorType.WriteLeg;
                _cadSystem = _name.Substring(_name.IndexOf('_') + 1);
            }
            else
            {
                // Any other name is a direct translator split at the first underscore, e.g.
                // CATIA_CADDS reads CATIA and writes CADDS; a name with no underscore makes
                // Substring throw.
                _type = TranslatorType.Direct;
                _cadSystem = _name.Substring(0, _name.IndexOf('_'));
                _cadSystemWrite = _name.Substring(_name.IndexOf('_') + 1);
            }

            string currentDir = Directory.GetCurrentDirectory();
            // The reader is built from a stream with no base URI, so a relative DTD reference
            // resolves against the process current directory; switching to the file's folder makes
            // such a reference load from beside the file.
            Directory.SetCurrentDirectory(fileName.Substring(0, fileName.LastIndexOf('\\')));

            try
            {
                // DTD validation is on with no validation handler, so a document that breaks its
                // DTD throws while being read.
                var settings = new XmlReaderSettings() {
                    ValidationType = ValidationType.DTD,
                    DtdProcessing = DtdProcessing.Parse,
                    IgnoreComments = true,
                    IgnoreWhitespace = true,
                    XmlResolver = new XmlUrlResolver()
                };
                using (var fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var xml = XmlReader.Create(fStream, settings))
                {
                    // Only element nodes are passed on, so the declaration and doctype are
                    // skipped; after ReadSubtree the outer reader resumes past the element's end,
                    // so only top-level elements reach ReadConfig.
                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            ReadConfig(xml.ReadSubtree());
                        }
                    }
                }
            }
            finally
            {
                // Restored in finally because the current directory is process-wide, and a parse
                // failure would otherwise leave it changed.
                Directory.SetCurrentDirectory(currentDir);
            }
        }

        #endregion Constructor

        #region Event

        /// <summary>
        /// Raised whenever a page loaded by ReadPage reports Changed.
        /// </summary>
        public event Action DefinitionChanged;

        #endregion Event

        #region Property

        /// <summary>
        /// Title is the config element's name attribute, not the file-derived Name.
        /// </summary>
        public string Title { get { return _title; } }

        public string Help { get { return _help; } }
        public string Icon { get { return _icon; } }
        public string IconWrite { get { return _iconWrite; } }

        public string Name { get { return _name; } }

        public string CADSystem { get { return _cadSystem; } }
        public string CADSystemWrite { get { return _cadSystemWrite; } }

        /// <summary>
        /// CADFamily falls back to CADSystem when the file gives no family; CADFamilyWrite falls
        /// back to CADSystemWrite only for direct definitions.
        /// </summary>
        public string CADFamily { get { return _cadFamily; } }
        public string CADFamilyWrite { get { return _cadFamilyWrite; } }

        public string Filter { get { return _filter; } }
        public string FilterWrite { get { return _filterWrite; } }

        public TranslatorType TranslatorType { get { return _type; } }
        public bool IsReadLeg { get { return _type == TranslatorType.ReadLeg; } }
        public bool IsWriteLeg { get { return _type == TranslatorType.WriteLeg; } }
        public bool IsDirect { get { return _type == TranslatorType.Direct; } }

		public ObservableCollection<IConfigPage> Pages { get { return _pages; } }

		public string ExcludeWrite { get { return _excludeWrite; } }

		#endregion Property

		#region Method

		/// <summary>
		/// Takes the last comma-separated entry of the write filter, or of the read filter when the
		/// write filter is blank, e.g. CATIA,CATPart,CATProduct gives CATProduct. A filter without
		/// commas is returned whole, and null means neither filter is set.
		/// </summary>
		public string GetFileExtension()
        {
            if (!string.IsNullOrWhiteSpace(_filterWrite))
            {
                return _filterWrite.Substring(_filterWrite.LastIndexOf(',') + 1);
            }
            else if (!string.IsNullOrWhiteSpace(_filter))
            {
                return _filter.Substring(_filter.LastIndexOf(',') + 1);
            }
            return null;
        }

        /// <summary>
        /// Builds a file-dialog filter string. The first comma-separated part is the label, and
        /// each later part adds a label|pattern pair. Parts starting with an underscore are used as
        /// literal names; the others get a *. prefix. For example CADDS,cadds,_pd gives All
        /// Files|*.*|CADDS|*.cadds|CADDS|_pd, while a list with a single part adds nothing.
        /// </summary>
        public string FileFilterWrite()
        {
            string filter = "All Files|*.*";

            // Direct definitions list their output types in filter_write; legs use filter.
            string list = IsDirect ? _filterWrite : _filter;
            if (!string.IsNullOrEmpty(list))
            {
                var filterParts = list.Split(',');
                for (int i = 1; i < filterParts.Length; ++i)
                {
                    filter += ("|" + filterParts[0] + (filterParts[i].StartsWith("_") ? "|" : "|*.") + filterParts[i]);
                }
            }
            return filter;
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the family, which ReadConfig defaults to the
        /// CAD system.
        /// </summary>
        public bool AcceptFamily(string family) { return _cadFamily == family; }

        public void Dispose()
        {
            // The try surrounds the whole loop, so an exception from one page ends the loop and is
            // swallowed.
            try
            {
                foreach (IConfigPage page in _pages)
                {
                    page.Changed -= OnPageChanged;
                    page.Dispose();
                }
            }
            catch { }
		}

        public object Clone() { return new ConfigDefinitionsModel(this); }

        private void ReadConfig(XmlReader xml)
        {
            // The subtree reader starts before its element, so this Read moves onto the root
            // element.
            xml.Read();

            // Find config element
            if (xml.Name != E_ROOT)
            {
                throw new Exception("Invalid Config XML file format - expected <config> but found <" + xml.Name + ">: " + xml.BaseURI);
            }

            // If the root has no attributes, the reader stays on the element and its name falls to
            // the default case and throws, so at least one attribute is required.
            xml.MoveToFirstAttribute();
            do
            {
                switch (xml.Name)
                {
                    case A_NAME:
                        this._title = xml.Value;
                        break;
                    case A_FAMILY:
                        this._cadFamily = xml.Value;
                        break;
                    case A_FAMILY_WRITE:
                        this._cadFamilyWrite = xml.Value;
                        break;
                    case A_ICON:
                        this._icon = xml.Value;
                        break;
                    case A_ICON_WRITE:
                        this._iconWrite = xml.Value;
                        break;
                    case A_HELP:
                        this._help = xml.Value;
                        break;
                    case A_FILTER:
                        this._filter = xml.Value;
                        break;
                    case A_FILTER_WRITE:
                        this._filterWrite = xml.Value;
                        break;
                    case A_EXCLUDE_WRITE:
                        this._excludeWrite = xml.Value;
                        break;
                    default:
                        throw new Exception("Error processing " + xml.BaseURI + " (unknown attribute: " + xml.Name + ")");
                }
            }
            while (xml.MoveToNextAttribute());

            // A missing or empty family defaults to the system taken from the file name.
            if (string.IsNullOrEmpty(_cadFamily))
            {
                _cadFamily = _cadSystem;
            }

            // _cadSystemWrite is only set for direct names, so legs keep a null write family
            // unless family_write is given.
            if (!string.IsNullOrEmpty(_cadSystemWrite) && string.IsNullOrEmpty(_cadFamilyWrite))
            {
                _cadFamilyWrite = _cadSystemWrite;
            }

            // Find page element
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    if (xml.Name != E_PAGE)
                    {
                        throw new Exception("Invalid Config XML file format - expected <page> but found <" + xml.Name + ">: " + xml.BaseURI);
                    }
                    // ReadPage then checks that this single attribute is name.
                    if (!xml.HasAttributes || xml.AttributeCount != 1)
                    {
                        throw new Exception("Invalid Config XML file format - node <page> must contain one attribute: " + xml.BaseURI);
                    }

                    // Reading the page as a subtree lets this loop continue after the page's end
                    // tag, so only direct children of config are checked here.
                    this._pages.Add(ReadPage(xml.ReadSubtree()));
                }
            }
        }

        /// <summary>
        /// Creates a page from the name attribute and flattens each data tree into the page's
        /// options in document order: the data itself, then each child followed by its own children
        /// and grandchildren. Options more than three levels below a top-level data element are not
        /// added to the page here.
        /// </summary>
        private IConfigPage ReadPage(XmlReader xml)
        {
            xml.Read();

            xml.MoveToFirstAttribute();
            if (xml.Name != A_NAME)
            {
                throw new Exception("Invalid Config XML file format for " + this._name + " - expected attribute 'name' but found '" + xml.Name + "'");
            }

            var result = new ConfigPageModel(xml.Value);

            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    if (xml.Name != E_DATA)
                    {
                        throw new Exception("Invalid Config XML file format - expected <data> but found <" + xml.Name + ">: " + xml.BaseURI);
                    }

                    var data = ReadData(xml.ReadSubtree());
                    result.AddOption(data);
                    foreach (var child in data.Children)
                    {
                        result.AddOption(child);
                        foreach (var child1 in child.Children)
                        {
                            // AddOption failures for second- and third-level children are logged
                            // as warnings and skipped, and a failing second-level child also skips
                            // its own children; failures for the top-level data or its direct
                            // children propagate and stop the load.
                            try
                            {
                                result.AddOption(child1);
                                foreach (var child2 in child1.Children)
                                {
                                    try
                                    {
                                        result.AddOption(child2);
                                    }
                                    catch (Exception e)
                                    {
                                        ServiceLocator.Log.Warning("Invalid configuration item [" + xml.BaseURI + "] : " + e.Message);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                ServiceLocator.Log.Warning("Invalid configuration item [" + xml.BaseURI + "] : " + e.Message);
                            }
                        }
                    }
                }
            }

            // The handler is removed again in Dispose.
            result.Changed += OnPageChanged;

            return result;
        }

        /// <summary>
        /// Builds one option from a data element, recursing into nested data options and item
        /// choices; childDepth is the nesting level and sets the name's indentation.
        /// </summary>
        private ConfigPageDataModel ReadData(XmlReader xml, int childDepth = 0)
        {
            string name = null, description = null, type = null, when = null, command = null, commandTrue = null, commandFalse = null, value = null, defaultValue = null;
            xml.Read();

            xml.MoveToFirstAttribute();
            do
            {
                // Only data attribute values get environment variable expansion, e.g. %TEMP%
                // becomes the temp folder path; config and item values are used as written.
                string attributeValue = Environment.ExpandEnvironmentVariables(xml.Value);
                switch (xml.Name)
                {
                    case A_NAME:
                        name = attributeValue;
                        break;
                    case A_DESC:
                        description = attributeValue;
                        break;
                    case A_TYPE:
                        type = attributeValue;
                        break;
                    case A_WHEN:
                        when = attributeValue;
                        break;
                    case A_COMMAND:
                        command = attributeValue;
                        break;
                    case A_CTRUE:
                        commandTrue = attributeValue;
                        break;
                    case A_CFALSE:
                        commandFalse = attributeValue;
                        break;
                    case A_VALUE:
                        value = attributeValue;
                        break;
                    case A_DEFAULT:
                        defaultValue = attributeValue;
                        break;
                    default:
                        throw new Exception("Error processing " + xml.BaseURI + " (unknown attribute: " + xml.Name + ")");
                }
            }
            while (xml.MoveToNextAttribute());

            OptionType typeEnum;
            // Parsing ignores case; a missing type attribute leaves type null, so TryParse fails
            // and the element is rejected.
            if (!Enum.TryParse(type, true, out typeEnum))
            {
                throw new Exception("Error processing " + xml.BaseURI + " (unknown value for type attribute: " + type + ")");
            }

            Tuple<string, string>[] externalChoices = null;
            // For an external choice, value names an environment variable that points to a list
            // file, and command is the prefix for each choice. On success value becomes the first
            // choice, and an empty file leaves value null with no choices. On any failure value
            // and default are cleared and command holds the error message.
            if (typeEnum == OptionType.ExtChoice)
            {
                try
                {
                    externalChoices = ReadExternalChoice(value, command);
                    if (externalChoices != null && externalChoices.Length > 0)
                    {
                        value = externalChoices[0].Item1;
                    }
                    else
                    {
                        value = null;
                    }
                }
                catch (Exception e)
                {
                    value = null;
                    defaultValue = null;
                    command = e.Message;
                }
            }

            if (childDepth > 0)
            {
                // Two spaces per level, so a depth-2 option named Mode becomes four spaces
                // followed by Mode.
                name = "".PadLeft(childDepth * 2) + name;
            }
            var result = new ConfigPageDataModel(name, description, typeEnum, when, command, commandTrue, commandFalse, value, defaultValue);

            if (typeEnum == OptionType.ExtChoice)
            {
                // externalChoices is null only when reading failed, so such an option is disabled;
                // an empty list keeps it enabled.
                if (externalChoices != null)
                {
                    foreach (var item in externalChoices)
                    {
                        result.AddItem(new ConfigDataItemModel(item.Item1, item.Item2));
                    }
                }
                else
                {
                    result.IsEnabled = false;
                }
            }

            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    if (xml.Name != E_DATA && xml.Name != E_ITEM)
                    {
                        throw new Exception("Invalid Config XML file format - expected <data> or <item> but found <" + xml.Name + ">: " + xml.BaseURI);
                    }

                    // Nested data go one level deeper; item elements become choices of this
                    // option.
                    if (xml.Name == E_DATA)
                    {
                        result.AddOption(ReadData(xml.ReadSubtree(), childDepth + 1));
                    }
                    else
                    {
                        result.AddItem(ReadItem(xml.ReadSubtree()));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads an item with only name and command attributes; any other attribute throws, and so
        /// does an item with no attributes, because the element name falls to the default case.
        /// </summary>
        private ConfigDataItemModel ReadItem(XmlReader xml)
        {
            string name = null, command = null;
            xml.Read();

            xml.MoveToFirstAttribute();
            do
            {
                switch (xml.Name)
                {
                    case A_NAME:
                        name = xml.Value;
                        break;
                    case A_COMMAND:
                        command = xml.Value;
                        break;
                    default:
                        throw new Exception("Error processing: " + xml.BaseURI + " (unknown attribute: " + xml.Name + " for element <item>)");
                }
            }
            while (xml.MoveToNextAttribute());

            return new ConfigDataItemModel(name, command);
        }

        /// <summary>
        /// Returns one label/command pair per line of the file named by the variable envVar. The
        /// command is the prefix, a space and the line, quoted when the line contains a space:
        /// prefix -load with the line My Part gives -load "My Part". A missing variable or an
        /// unreadable file throws, and ReadData catches both.
        /// </summary>
        private Tuple<string, string>[] ReadExternalChoice(string envVar, string command)
        {
            var result = new List<Tuple<string, string>>();

            string fileName = Environment.GetEnvironmentVariable(envVar);
            if (fileName != null)
            {
                try
                {
                    using (var inputFile = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        string line;
                        while ((line = inputFile.ReadLine()) != null)
                        {
                            result.Add(Tuple.Create(line, command + " " + (line.IndexOf(' ') == -1 ? line : "\"" + line + "\"")));
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Exception reading external choice file: " + fileName, e);
                }
            }
            else
            {
                throw new Exception("Failed to read external choice environment variable: " + envVar);
            }

            return result.ToArray();
        }

        private void OnPageChanged() 
        {
            DefinitionChanged?.Invoke();
        }

        #endregion Method
    }
}
