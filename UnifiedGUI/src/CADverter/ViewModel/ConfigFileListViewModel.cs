/*
 * Dialog view model that edits a list file pairing each file path with an optional description
 * line. Setting ListFile checks whether the path can be used and, when the file exists, parses it
 * into Files. The commands then let the user pick another list file, add or remove entries, or
 * point an entry at another file. Apply is enabled only while the path is valid and no entry
 * reports an error. OnApply rewrites the list in the same name-then-description layout that
 * LoadListFile reads, then closes the dialog with a true result.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel 
{
    class ConfigFileListViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        private readonly IDialogService _dialog;
        private readonly string _description;
        private readonly ObservableCollection<FileNameDescription> _files = new ObservableCollection<FileNameDescription>();

        private RelayCommand _fileCommand;
        private RelayCommand _addCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _selectFileCommand;
        private RelayCommand _applyCommand;

        private string _listFile;
        private bool _isValid;
        private FileNameDescription _selectedFile;

        public ConfigFileListViewModel(IDialogService dialog, string command, string description, string fileName)
        {			
			_dialog = dialog;
            _description = description;

            // Without a given file name, a name derived by Paths.GetUniqueFileName from
            // filelist.txt in the application data folder is used.
            ListFile = !string.IsNullOrEmpty(fileName) ? fileName : Services.Paths.GetUniqueFileName(Path.Combine(Services.Paths.AppDataPath, "filelist.txt"));
        }

        #region IDataError implementation
        public string Error
        {
            get
            {
                // Error reports only the ListFile problem, so the dialog-level error is the same
                // text the path box shows.
                return this["ListFile"];
            }
        }

        public string this[string propertyName]
        {
            get
            {
                // Any property other than ListFile, or a valid ListFile, yields an empty string,
                // which IDataErrorInfo treats as no error.
                string retVal = "";

                // get the input validation error text
                if (propertyName == "ListFile" && !IsValid)
                {
                        retVal = "The path is not valid";
                }                    

                return retVal;
            }
        }
        #endregion

        public string ListFile
        {
            get
            {
                return _listFile;
            }
            set
            {
                _listFile = value;
                // A path is valid when the file exists or, for a file still to be created, when
                // its folder exists. Only an existing file is loaded, so pointing at a new file
                // keeps the entries already in Files.
                IsValid = File.Exists(_listFile) || Directory.Exists(Path.GetDirectoryName(_listFile));
                if (File.Exists(_listFile))
                {
                    LoadListFile();
                }
                OnPropertyChanged("ListFile");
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

        public RelayCommand FileCommand
        {
            get
            {
                return _fileCommand ?? (
                    _fileCommand = new RelayCommand(p => OpenListFile()));
            }
        }
        public RelayCommand AddCommand
        {
            get
            {
                return _addCommand ?? (
                    _addCommand = new RelayCommand(p => OnAdd()));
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
                    _selectFileCommand = new RelayCommand(p => SelectFile(p as FileNameDescription)));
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

        private void OpenListFile()
        {
            string listFile = _listFile;
            // The dialog starts at the current path. ListFile is replaced only when the user
            // confirms, and the setter then validates and reloads it.
            if (_dialog.ShowOpenFileDialog(this, _description, ref listFile, false, null) == true)
            {
                ListFile = listFile;
            }
        }

        /// <summary>
        /// Reads the list as name/description pairs where it can. A line is taken as a file name
        /// when the previous line was taken as a description, or when it names an existing file;
        /// any other line becomes the description of the pending file. For example, a.cad, Part A,
        /// b.cad gives (a.cad, Part A) and (b.cad, empty). An a.cad followed by an existing b.cad
        /// gives two entries with empty descriptions. A blank line in a file-name slot produces no
        /// entry.
        /// </summary>
        private void LoadListFile()
        {
            if (File.Exists(_listFile))
            {
                string fileName;
                string firstFile = string.Empty;
                string description = string.Empty;
                bool testingFirstFile = true;

                // Entries are cleared only once the file is known to exist, so a reload replaces
                // the list rather than adding to it.
                _files.Clear();
                using (FileStream fs = new FileStream(_listFile, FileMode.Open, FileAccess.Read, FileShare.Read))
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
                                description = string.Empty;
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

        private void OnAdd()
        {
            // New rows start empty. OnApply skips rows whose Name is still empty, so an untouched
            // row is not saved.
            _files.Add(new FileNameDescription());
        }

        private void OnRemove()
        {
            // After removal, the entry now at the same position is selected, or the previous one
            // when the last entry was removed. Removing index 2 of three leaves two items and
            // selects index 1.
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

        private void SelectFile(FileNameDescription fileEntry)
        {
            string cadFile = fileEntry.Name;
            // Name changes only when the user confirms the dialog.
            if (_dialog.ShowOpenFileDialog(this, "Select a file", ref cadFile, null) == true)
            {
                fileEntry.Name = cadFile;
            }
        }

        /// <summary>
        /// Apply needs a usable list path and an empty Error on every entry; an empty Files list
        /// passes.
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
                // FileMode.Create replaces any existing list file. The saved list holds exactly
                // the entries with a name, each written as a name line followed by a description
                // line, which may be blank.
                using (FileStream fs =
                            new FileStream(_listFile, FileMode.Create,
                                            FileAccess.Write, FileShare.None))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        foreach (var file in _files)
                        {
                            if (!string.IsNullOrEmpty(file.Name))
                            {
                                sw.WriteLine(file.Name);
                                sw.WriteLine(file.Description);
                            }
                        }
                    }
                }


                // The dialog result is set only after the file has been fully written and closed.
                _dialog.SetDialogResult(this, true);
            }
            catch
            {
                // Any exception while writing lands here, not only missing access. No dialog
                // result is set, so the user can choose another path.
                MessageBox.Show("No write access for list file " + _listFile + "\n Please use a writeable location.",
                                "Write Access Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
            }
        }

    }
}
