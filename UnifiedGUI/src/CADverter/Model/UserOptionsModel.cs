using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// Model that represents a set of user options. This class provides custom save and load functions.
    /// </summary>
    internal class UserOptionsModel : PropertyNotifyBase, IUserOptions
    {
        #region Properties

        /// <summary>
        /// The name of a user defined set of options
        /// </summary>
        public const string USER_DEFINED = "<user-defined>";

        /// <summary>
        /// The name of the default set of options
        /// </summary>
        public const string DEFAULT = "<default>";

        /// <summary>
        /// The name of the DTD file for validation of XML data
        /// </summary>
        public const string USER_CONFIG_DTD = "options.dtd";

        /// <summary>
        /// The name of the options element in the XML file
        /// </summary>
        private const string E_OPTIONS = "options";

        /// <summary>
        /// The name of the page element in the XML file
        /// </summary>
        private const string E_PAGE = "page";

        /// <summary>
        /// The name of the data element in the XML file
        /// </summary>
        private const string E_DATA = "data";

        /// <summary>
        /// The name of the name attribute in the XML file
        /// </summary>
        private const string A_NAME = "name";

        /// <summary>
        /// The name of the description attribute in the XML file
        /// </summary>
        private const string A_DESC = "description";

        /// <summary>
        /// The name of the command attribute in the XML file
        /// </summary>
        private const string A_CMD = "command";

        private string _fileName;

        private string _name;

        private string _cadverter;

        private string _description;

        private bool _isReadOnly;

        readonly ObservableCollection<IPageItem> _pages = new ObservableCollection<IPageItem>();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Constructor starting with a specific set of options
        /// </summary>
        /// <param name="cadverter">The name of the CADverter object</param>
        /// <param name="name">The name of the options</param>
        /// <param name="description">The description of the user options</param>
        public UserOptionsModel(string cadverter, string name, string description)
        {
            _cadverter = cadverter;

            if (name == null)
            {
                _name = DEFAULT;
                _description = "Run the translator with default options";
            }
            else
            {
                _name = name;
                _description = description;
                _isReadOnly = false;
                string fileName = _name + ".xml";
                foreach (char invalidChar in Path.GetInvalidFileNameChars())
                {
                    if (fileName.Contains(invalidChar.ToString()))
                        fileName = fileName.Replace(invalidChar, '_');
                }
                _fileName = Path.Combine(Paths.UserConfigPath, fileName);
            }
        }

        /// <summary>
        /// Constructor for loading from file
        /// </summary>
        /// <param name="xmlFile">The name of the xml file to load</param>
        public UserOptionsModel(string xmlFile, bool isReadOnly)
        {
            _fileName = xmlFile;
            _isReadOnly = isReadOnly;
            _name = Path.GetFileNameWithoutExtension(xmlFile);
            ReadXMLFile(xmlFile);
        }

        /// <summary>
        /// Gets the name of the CADverter
        /// </summary>
        public string CADverter
        {
            get { return _cadverter; }
        }

        /// <summary>
        /// Is this options file read-only (i.e standard config)?
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
        }

        /// <summary>
        /// Gets/sets the name of the user options
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = ServiceLocator.Translators.GetValidUserConfigName(value);
                    string newName = Path.Combine(Paths.UserConfigPath, _name + ".xml");
                    if (_fileName != null && File.Exists(_fileName))
                    {
                        File.Move(_fileName, newName);
                    }
                    if (_fileName != null)
                        _fileName = newName;
                    if (IsActive)
                        ServiceLocator.Property.Set(CADverterModel.ACTIVE_CONFIG + _cadverter, _name);
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Gets/sets the description of the user options
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                WriteXMLFile();
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Gets the collection of options pages
        /// </summary>
        public ObservableCollection<IPageItem> Pages
        {
            get { return _pages; }
        }

        /// <summary>
        /// Is there any option data on these pages?
        /// </summary>
        public bool IsEmpty
        {
            get { return _pages.Count == 0; }
        }

        /// <summary>
        /// Gets/sets a flag indicating if this option set is the current option set
        /// </summary>
        public bool IsActive
        {
            get
            {
                var cadverter = ServiceLocator.Translators.GetCADverterFromName(_cadverter);
                return cadverter != null && cadverter.ActiveConfig == this;
            }

            set
            {
                if (value)
                {
                    var cadverter = ServiceLocator.Translators.GetCADverterFromName(_cadverter);
                    if (cadverter != null)
                        cadverter.ActiveConfig = this;
                }
                OnPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Clears all the options
        /// </summary>
        public void Clear()
        {
            _pages.Clear();
        }

        /// <summary>
        /// Adds a new page of options. Options of the same name create seperate pages.
        /// </summary>
        /// <param name="name">The page name</param>
        public IPageItem AddPage(string name)
        {
            PageItem page = new PageItem();
            page.Name = name;
            page.Data = new List<IDataItem>();
            Pages.Add(page);
            return page;
        }

        /// <summary>
        /// Allows a new data of the same name (command-line option) to be added
        /// </summary>
        /// <param name="page">The owner page</param>
        /// <param name="name">The data name</param>
        /// <param name="command">The command string</param>
        public void AddData(IPageItem page, string name, string command)
        {
            DataItem dataItem = new DataItem();
            dataItem.Name = name;
            dataItem.Command = command;
            page.Data.Add(dataItem);
        }

        /// <summary>
        /// Delete this options file from the user area
        /// </summary>
        public void Remove()
        {
            if (_fileName != null && File.Exists(_fileName))
            {
                try
                {
                    File.Delete(_fileName);
                }
                catch (Exception)
                {
                    // Ignore file delete failures
                }
            }
        }

        /// <summary>
        /// Returns a list of all commands
        /// </summary>
        public string[] GetCommands()
        {
            var commands = new List<string>();
            foreach (PageItem page in _pages)
            {
                foreach (DataItem dataItem in page.Data)
                    commands.Add(dataItem.Command);
            }
            return commands.ToArray();
        }

        /// <summary>
        /// Save the options to the current file
        /// </summary>
        public void Save()
        {
            WriteXMLFile();
        }

        /// <summary>
        /// Write the xml file
        /// </summary>
        private void WriteXMLFile()
        {
            using (FileStream file = new FileStream(_fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            using (XmlWriter xml = XmlWriter.Create(file))
            {
                xml.WriteStartDocument();
                xml.WriteDocType(E_OPTIONS, null, USER_CONFIG_DTD, null);

                // Write out the options
                xml.WriteStartElement(E_OPTIONS);
                xml.WriteAttributeString(A_NAME, _cadverter);
                xml.WriteAttributeString(A_DESC, _description);

                // Write each page
                foreach (PageItem page in _pages)
                {
                    xml.WriteStartElement(E_PAGE);
                    xml.WriteAttributeString(A_NAME, page.Name);

                    // Write each data item
                    foreach (DataItem data in page.Data)
                    {
                        xml.WriteStartElement(E_DATA);
                        xml.WriteAttributeString(A_NAME, data.Name);
                        xml.WriteAttributeString(A_CMD, data.Command);
                        xml.WriteEndElement();
                    }

                    // End of page pairs
                    xml.WriteEndElement();
                }

                // End of structure and file
                xml.WriteEndElement();
                xml.WriteEndDocument();
            }
        }

        /// <summary>
        /// Read the XML file
        /// </summary>
        private void ReadXMLFile(string xmlFile)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.DTD;
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            settings.XmlResolver = new XmlUrlResolver();
            string curDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(xmlFile.Substring(0, xmlFile.LastIndexOf('\\')));
            
            try
            {
                using (FileStream file = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (XmlReader xml = XmlReader.Create(file, settings))
                {

                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            // Find the start of the options
                            if (xml.Name != E_OPTIONS)
                                throw new Exception("Invalid Options XML file format - expected <" + E_OPTIONS + "> but found <" + xml.Name + ">: " + xml.BaseURI);
                            else if (!xml.HasAttributes || xml.AttributeCount != 2)
                                throw new Exception("Invalid Options XML file format - node <" + E_OPTIONS + "> must contain two attributes: " + xml.BaseURI);

                            // Read attributes from the options element
                            xml.MoveToFirstAttribute();
                            do
                            {
                                switch (xml.Name)
                                {
                                    case A_NAME:
                                        _cadverter = xml.Value;
                                        break;

                                    case A_DESC:
                                        _description = xml.Value;
                                        break;

                                    default:
                                        throw new Exception("Error processing " + xml.BaseURI + " (unknown attribute: " + xml.Name + ")");
                                }
                            } while (xml.MoveToNextAttribute());

                            // Cycle through the pages
                            while (xml.Read())
                            {
                                if (xml.NodeType == XmlNodeType.Element)
                                {
                                    if (xml.Name != E_PAGE)
                                        throw new Exception("Invalid Options XML file format - expected <" + E_PAGE + "> but found <" + xml.Name + ">: " + xml.BaseURI);
                                    else if (!xml.HasAttributes || xml.AttributeCount != 1)
                                        throw new Exception("Invalid Options XML file format - node <" + E_PAGE + "> must contain one attribute: " + xml.BaseURI);

                                    XmlReader page = xml.ReadSubtree();
                                    _pages.Add(ReadPage(page));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An options file that can't be read whole is reported and left without its
                // translator, so the caller skips it.
                ServiceLocator.Log.Exception("Failed to read translator options: " + xmlFile, e);
                _cadverter = null;
            }
            finally
            {
                Directory.SetCurrentDirectory(curDir);
            }
        }

        /// <summary>
        /// Read each Page instance from the XML file
        /// </summary>
        /// <param name="xml">The Reader</param>
        private PageItem ReadPage(XmlReader xml)
        {
            // Move into the page
            xml.Read();

            // Check there is one attribute
            if (!xml.HasAttributes || xml.AttributeCount != 1)
                throw new Exception("Invalid Options XML file format - node <" + E_PAGE + "> must contain one attributes: " + xml.BaseURI);

            // Read the name attribute
            xml.MoveToFirstAttribute();
            if (xml.Name != A_NAME)
                throw new Exception("Invalid Options XML file format - expected attribute 'name' but found '" + xml.Name + "' in file: " + xml.BaseURI);

            PageItem page = new PageItem();
            page.Data = new List<IDataItem>();
            page.Name = xml.Value;

            // Read the children
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    // Find the data elements
                    if (xml.Name != E_DATA)
                        throw new Exception("Invalid Options XML file format - expected <" + E_DATA + "> but found <" + xml.Name + ">: " + xml.BaseURI);
                    else if (!xml.HasAttributes || xml.AttributeCount != 2)
                        throw new Exception("Invalid Options XML file format - node <" + E_DATA + "> must contain two attributes: " + xml.BaseURI);

                    // Read attributes from the data xml node
                    xml.MoveToFirstAttribute();

                    DataItem dataItem = new DataItem();

                    do
                    {
                        switch (xml.Name)
                        {
                            case A_NAME:
                                dataItem.Name = xml.Value;
                                break;

                            case A_CMD:
                                dataItem.Command = xml.Value;
                                break;

                            default:
                                throw new Exception("Error processing " + xml.BaseURI + " (unknown attribute: " + xml.Name + ")");
                        }
                    } while (xml.MoveToNextAttribute());
                    
                    page.Data.Add(dataItem);
                }
            }
            return page;
        }

        #endregion Methods

        #region Inner Types

        public struct DataItem : IDataItem
        {
            public string Name { get; set; }
            public string Command { get; set; }
        }

        /// <summary>
        /// Sub class used for the list of pages
        /// </summary>
        public class PageItem : IPageItem
        {
            public string Name { get; set; }

            public List<IDataItem> Data { get; set; }
        }

        #endregion Inner Types
    }
}
