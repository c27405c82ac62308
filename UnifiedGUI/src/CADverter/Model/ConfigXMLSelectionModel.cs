/*
 * Tracks which PDF template XML files are selected and turns the user's choice back into a single
 * path or a list file. The constructor needs the TS_3DPDF_PUBLISH_DIR variable. It accepts either
 * an existing .txt list file whose lines are full template paths, or a template name in the
 * publish folder. GetTemplateFiles lists the described .xml files of the template folder with
 * selection flags, and GetTemplateSelection writes the chosen ones back in the form the
 * constructor reads.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnifiedGUI.Services;

#endregion Using Directives

namespace UnifiedGUI.CADverter.Model
{
    internal class ConfigXMLSelectionModel
    {
        #region Fields

        private const string DEFAULT_TEMPLATE = "defaultManifest.xml";
        /// <summary>
        /// Matched against the qualified name as written, so the prefix must be exactly TS_PDF.
        /// </summary>
        private const string XML_DESCRIPTION_ELEMENT = "TS_PDF:TemplateFileDescription";

        private readonly string _defaultPath;
        /// <summary>
        /// Bare file names, compared with the names of listed templates to preselect them.
        /// </summary>
        private readonly List<string> _selectedNames = new List<string>();

        private string _templateSelection;
        private string _templatePath;

        #endregion Fields

        #region Constructors

        public ConfigXMLSelectionModel(string templateSelection)
        {
            _defaultPath = Environment.GetEnvironmentVariable("TS_3DPDF_PUBLISH_DIR");
            if (_defaultPath == null)
            {
                throw new ArgumentNullException("TS_3DPDF_PUBLISH_DIR", "Missing environment variable.");
            }

            _templateSelection = templateSelection;
            // An existing .txt file is a list of template paths, one per line. The folder of the
            // first line becomes the template folder, and only the file name of each line is kept:
            // C:\t\a.xml then D:\b.xml selects a.xml and b.xml in C:\t.
            if (!string.IsNullOrEmpty(_templateSelection) && _templateSelection.EndsWith(".txt") && File.Exists(_templateSelection))
            {
                bool isFirstLine = true;
                string line;
                using (var inputFile = new StreamReader(new FileStream(_templateSelection, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    while ((line = inputFile.ReadLine()) != null)
                    {
                        if (isFirstLine)
                        {
                            _templatePath = Path.GetDirectoryName(line);
                            isFirstLine = false;                            
                        }
                        _selectedNames.Add(Path.GetFileName(line));
                    }
                    // Returning here keeps the setup below from replacing the list's folder with
                    // the publish folder.
                    return;
                }
            }

            // A missing name, or one not found in the publish folder, falls back to
            // defaultManifest.xml.
            if (string.IsNullOrEmpty(_templateSelection) || (!File.Exists(Path.Combine(_defaultPath, _templateSelection))))
            {
                _templateSelection = DEFAULT_TEMPLATE;
            }
            _selectedNames.Add(Path.GetFileName(_templateSelection));
            _templatePath = _defaultPath;
        }

        #endregion Constructors

        #region Properties

        public string TemplatePath
        {
            get { return _templatePath; }
            set { _templatePath = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Only .xml files with a non-empty description are listed; a missing folder gives an empty
        /// list.
        /// </summary>
        public List<SelectableName> GetTemplateFiles()
        {
            var result = new List<SelectableName>();
            
            if (Directory.Exists(_templatePath))
            {
                foreach (string file in Directory.EnumerateFiles(_templatePath, "*.xml"))
                {
                    string description = ReadDescription(file);
                    if (!string.IsNullOrEmpty(description))
                    {
                        string name = Path.GetFileName(file);
                        result.Add(new SelectableName() 
                        {
                            Name = name,
                            Description = description,
                            IsSelected = _selectedNames.Contains(name)
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// With the publish folder and exactly one selection, the result is that file's full path.
        /// Otherwise the full paths of the selected files are written one per line to a list file,
        /// and its path is returned. That file is the .txt the model was built from, overwritten,
        /// or a name from Paths.GetUniqueFileName based on templates_1.txt in the user config
        /// folder; with nothing selected it ends up empty.
        /// </summary>
        public string GetTemplateSelection(IEnumerable<SelectableName> xmlFiles)
        {
            string result;
            bool isDefaultPath = _templatePath == _defaultPath;
            var xmlFileSelected = new List<string>();
            foreach (var file in xmlFiles) 
            {
                if (file.IsSelected) 
                    xmlFileSelected.Add(file.Name);
            }

            if (isDefaultPath && xmlFileSelected.Count == 1)
                result = Path.Combine(_templatePath, xmlFileSelected[0]);
            else
            {
                if (_templateSelection.EndsWith(".txt"))
                    result = _templateSelection;
                else
                    result = Paths.GetUniqueFileName(Path.Combine(Paths.UserConfigPath, "templates_1.txt"));

                using (var outputFile = new StreamWriter( new FileStream(result, FileMode.Create, FileAccess.Write, FileShare.None)))
                {
                    foreach (string xmlFile in xmlFileSelected)
                    {
                        outputFile.WriteLine(Path.Combine(_templatePath, xmlFile));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the text of the first description element, or null when there is none or the
        /// file can't be read or parsed, which keeps the file out of GetTemplateFiles.
        /// </summary>
        private string ReadDescription(string xmlFile)
        {
            var settings = new XmlReaderSettings();
            string description = null;
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            try 
            {
                using (var fStream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var xml = XmlReader.Create(fStream, settings))
                {
                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element &&
                            xml.Name == XML_DESCRIPTION_ELEMENT)
                        {
                            description = xml.ReadElementContentAsString();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            return description;
        }
        #endregion Methods
    }
}
