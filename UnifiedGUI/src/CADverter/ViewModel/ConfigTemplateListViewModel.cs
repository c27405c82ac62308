/*
 * Dialog view model that edits a list of XML template files, one path per line, whose descriptions
 * come from a TS_PDF:TemplateFileDescription element inside each template. Setting
 * TemplateListFile validates the path and, if the file exists, loads it into Files. The commands
 * let the user start a new list, open another one, add templates through a file dialog or remove
 * them. Apply is enabled only for a usable path with no entry errors. OnApply writes just the
 * names back and closes the dialog with a true result, so on the next load the descriptions are
 * normally re-read from the templates.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Xml;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel 
{
    class ConfigTemplateListViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        private readonly IDialogService _dialog;
        private readonly string _description;
        /// <summary>
        /// Compared with the reader's qualified name, so the prefix must be exactly TS_PDF; the
        /// same element under another prefix is not found.
        /// </summary>
        private const string XML_DESCRIPTION_ELEMENT = "TS_PDF:TemplateFileDescription";
        private readonly ObservableCollection<FileNameDescription> _files = new ObservableCollection<FileNameDescription>();

        private RelayCommand _fileCommand;
        private RelayCommand _newTemplateListCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _selectFileCommand;
        private RelayCommand _applyCommand;

        private string _templateListFile;
        private bool _isValid;
        private FileNameDescription _selectedFile;

        public ConfigTemplateListViewModel(IDialogService dialog, string command, string description, string fileName)
        {			
			_dialog = dialog;
            _description = description;

            // A missing file name, or the name defaultManifest.xml, is replaced by a name derived
            // from configure\templates.txt under the application data folder, so that manifest is
            // never edited as a template list.
            TemplateListFile = !string.IsNullOrEmpty(fileName) && (fileName != "defaultManifest.xml") ? fileName : Services.Paths.GetUniqueFileName(Path.Combine(Services.Paths.AppDataPath, @"configure\templates.txt"));
        }

        #region IDataError implementation
        public string Error
        {
            get
            {
                //This is a bit quirky because we want to display the error in the Template File edit box, therefore
                //we need to handle it here....
                return this["TemplateListFile"];
            }
        }

        public string this[string propertyName]
        {
            get
            {
                string retVal = "";

                // get the input validation error text
                if (propertyName == "TemplateListFile" && !IsValid) 
                { 
                    retVal = "The path is not valid";
                }

                return retVal;
            }
        }
        #endregion

        public string TemplateListFile
        {
            get
            {
                return _templateListFile;
            }
            set
            {
                _templateListFile = value;
                // Valid when the file exists or its folder does. Only an existing file is loaded,
                // so a path to a file not yet created keeps the entries already in Files.
                IsValid = File.Exists(_templateListFile) || Directory.Exists(Path.GetDirectoryName(_templateListFile));
                if (File.Exists(_templateListFile))
                {
                    LoadTemplateListFile();
                }
                OnPropertyChanged("TemplateListFile");
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                _isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        public ObservableCollection<FileNameDescription> Files
        {
            get
            {
                return _files;
            }
        }

        public FileNameDescription SelectedFile
        {
            get
            {
                return _selectedFile;
            }
            set
            {
                _selectedFile = value;
                OnPropertyChanged("SelectedFile");
            }
        }


        public RelayCommand NewTemplateListCommand
        {
            get
            {
                return _newTemplateListCommand ?? (
                    _newTemplateListCommand = new RelayCommand(p => NewTemplateListFile()));
            }
        }
        public RelayCommand FileCommand
        {
            get
            {
                return _fileCommand ?? (
                    _fileCommand = new RelayCommand(p => OpenTemplateListFile()));
            }
        }
        public RelayCommand RemoveCommand
        {
            get
            {
                return _removeCommand ?? (
                    _removeCommand = new RelayCommand(p => OnRemove(), p => _selectedFile != null));
            }
        }
        public RelayCommand SelectFileCommand
        {
            get
            {
                return _selectFileCommand ?? (
                    _selectFileCommand = new RelayCommand(p => SelectTemplateFile(p as FileNameDescription)));
            }
        }
        public RelayCommand ApplyCommand
        {
            get
            {
                return _applyCommand ?? (
                    _applyCommand = new RelayCommand(p => OnApply(), p => CanApply()));
            }
        }

        private void NewTemplateListFile()
        {
            // Goes through the TemplateListFile setter, so the new path is validated and, if a
            // file already exists there, loaded. Otherwise the current entries stay and are
            // written to the new path on Apply.
            TemplateListFile = Services.Paths.GetUniqueFileName(Path.Combine(Services.Paths.AppDataPath, @"configure\templates.txt")); 
        }

        private void OpenTemplateListFile()
        {
            string listFile = _templateListFile;
            // Only .txt files are offered, and the setter runs only when the user confirms.
            if (_dialog.ShowOpenFileDialog(this, _description, ref listFile, false, "Text Files|*.txt") == true)
            {
                TemplateListFile = listFile;
            }
        }

        /// <summary>
        /// Uses the same pairing rule as plain list files: a line is taken as a template when the
        /// previous line was taken as a description, or when it names an existing file. Each
        /// template's description is first read from its XML, and a following line that is not an
        /// existing file replaces it. For example, t1.xml, note, t2.xml gives t1 described as note
        /// and t2 with its XML description.
        /// </summary>
        private void LoadTemplateListFile()
        {
            if (File.Exists(_templateListFile))
            {
                string fileName;
                string firstFile = string.Empty;
                string description = string.Empty;
                bool testingFirstFile = true;

                _files.Clear();
                using (FileStream fs = new FileStream(_templateListFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        while((fileName = sr.ReadLine()) != null)
                        {
                            // If there is no first file and we were testing a first file or this is a valid filename then process it...
                            //
                            if (testingFirstFile || !string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
                            {
                                // After this point we don't just have whitespace and we might have a file.  Only store the previous if we have actually
                                // stored a first file...
                                //
                                if (!string.IsNullOrWhiteSpace(firstFile))
                                {
                                    _files.Add(new FileNameDescription { Name = firstFile, Description = description });
                                }
                                firstFile = fileName;
                                // Runs for every line taken as a template, even a blank one;
                                // ReadDescription then returns null because the exception from
                                // opening it is caught.
                                description = ReadDescription(firstFile);
                                testingFirstFile = false;
                            }
                            else
                            {
                                description = fileName;
                                testingFirstFile = true;
                            }
                        }
                        // At the end we need to store what we have got...
                        if (!string.IsNullOrWhiteSpace(firstFile))
                        {
                            _files.Add(new FileNameDescription { Name = firstFile, Description = description });
                        }
                    }
                }
            }
        }

        private void OnRemove()
        {
            // Selects the entry now at the removed position, or the previous one if the last entry
            // was removed. Removing index 1 of two selects index 0.
            var index = _files.IndexOf(_selectedFile);
            _files.RemoveAt(index);
            if (_files.Count > 0)
            {
                if (index == _files.Count)
                {
                    index--;
                }
                SelectedFile = _files[index];
            }
        }

        /// <summary>
        /// Returns the text of the first description element, or null when the file has none,
        /// cannot be opened or is not well-formed before that element. Scanning stops at the first
        /// match.
        /// </summary>
        private string ReadDescription(string xmlFile)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            string description = null;
            readerSettings.IgnoreComments = true;
            readerSettings.IgnoreWhitespace = true;

            try
            {
                using (FileStream fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (XmlReader reader = XmlReader.Create(fs, readerSettings))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name == XML_DESCRIPTION_ELEMENT)
                                {
                                    // ReadElementContentAsString throws if the element has child
                                    // elements, and the catch below then leaves description null.
                                    description = reader.ReadElementContentAsString();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return description;
        }

        /// <summary>
        /// Starts the dialog with an empty path and appends a new entry for the chosen XML file,
        /// with its description read from that file. Nothing is added if the dialog is cancelled.
        /// </summary>
        private void SelectTemplateFile(FileNameDescription fileEntry)
        {
            string cadFile = string.Empty;
            string description = string.Empty;
            if (_dialog.ShowOpenFileDialog(this, "Select a file", ref cadFile, "XML Files (*.xml)|*.xml") == true)
            {
                description = ReadDescription(cadFile);
                _files.Add(new FileNameDescription { Name = cadFile, Description = description });
            }
        }

        /// <summary>
        /// Same rule as for plain list files: a usable path and no entry with Error text.
        /// </summary>
        private bool CanApply()
        {
            if (!IsValid)
            {
                return false;
            }
            foreach(var entry in _files)
            {
                if (!string.IsNullOrEmpty(entry.Error))
                {
                    return false;
                }
            }
            return true;
        }

        private void OnApply()
        {
            try
            {
                //To ease the changes required for now, we just read the template name now in the list... its kind of cheating but we already
                //have the processing there....
                using (FileStream fs =
                            new FileStream(_templateListFile, FileMode.Create,
                                            FileAccess.Write, FileShare.None))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        // Rows with an empty name are skipped, and FileMode.Create above replaces
                        // the whole file, so the saved list matches Files exactly.
                        foreach (var file in _files)
                        {
                            if (!string.IsNullOrEmpty(file.Name))
                            {
                                sw.WriteLine(file.Name);
                            }
                        }
                    }
                }

                _dialog.SetDialogResult(this, true);
            }
            catch
            {
                // Any failure while writing lands here, and no dialog result is set.
                MessageBox.Show("No write access for template file " + _templateListFile + "\n Please use a writeable location.",
                                "Write Access Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
            }
        }

    }
}
