/*
 * Backs a dialog that edits a search path either as a list of folders or as a file holding one
 * path per line. The constructor picks the mode from the incoming string, and GetPaths returns a
 * string in the matching form. Choosing a file loads its lines into SearchPaths, and OK writes the
 * list back to that file before closing. IDataErrorInfo validates only the file name, and only in
 * file mode.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    internal class SearchPathsViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        private RelayCommand _fileCommand;
        private RelayCommand _addCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _okCommand;
        private string _selectedPath;
        /// <summary>
        /// Used in both modes; in file mode it holds the file's lines and is what OK saves.
        /// </summary>
        private readonly ObservableCollection<string> _searchPaths = new ObservableCollection<string>();

        private bool _useSearchFile;
        private string _searchFile;
        /// <summary>
        /// Start folder for the next Add browse, beginning at the working directory.
        /// </summary>
        private string _lastPath;

        public SearchPathsViewModel(string paths)
        {
            // Example: "C:\a;C:\b" contains the separator (';' on Windows) and becomes two
            // entries. An existing folder becomes one entry. Other text, such as "C:\paths.txt",
            // is taken as a search file name.
            if (string.IsNullOrWhiteSpace(paths))
            {
                _useSearchFile = false;
            }
            else if (paths.Contains(Path.PathSeparator.ToString()) || Directory.Exists(paths))
            {
                _useSearchFile = false;

                foreach (string path in paths.Split(Path.PathSeparator))
                {
                    _searchPaths.Add(path);
                }
            }
            else
            {
                // Going through the setter loads the file's lines when the file exists.
                SearchFile = paths;
                _useSearchFile = true;
            }

            _lastPath = Environment.CurrentDirectory;
        }

        public ObservableCollection<string> SearchPaths
        {
            get { return _searchPaths; }
        }

        public string SelectedPath
        {
            get { return _selectedPath; }

            set
            {
                _selectedPath = value;
                OnPropertyChanged("SelectedPath");
            }
        }

        public bool UseSearchFile
        {
            get { return _useSearchFile; }

            set
            {
                if (_useSearchFile != value)
                {
                    _useSearchFile = value;
                    OnPropertyChanged("UseSearchFile");
                }
            }
        }

        public string SearchFile
        {
            get { return _searchFile; }

            set
            {
                _searchFile = value;

                // A name for a file that does not exist yet is kept without touching the list, so
                // OK can create it from the list.
                if (File.Exists(_searchFile))
                {
                    LoadSearchFile();
                }
                OnPropertyChanged("SearchFile");
            }
        }

        public ICommand AddCommand
        {
            get
            {
                // Commands are built on first access and cached, so bindings get the same
                // instance.
                if (_addCommand == null)
                {
                    _addCommand = new RelayCommand(param => OnAdd());
                }
                return _addCommand;
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                {
                    // Remove is enabled only while a path is selected.
                    _removeCommand = new RelayCommand(
                        param => OnRemove(),
                        param => _selectedPath != null);
                }
                return _removeCommand;
            }
        }

        public ICommand FileCommand
        {
            get
            {
                if (_fileCommand == null)
                {
                    _fileCommand = new RelayCommand(param => OnFile());
                }
                return _fileCommand;
            }
        }

        public ICommand OKCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new RelayCommand(param => OnOK());
                }
                return _okCommand;
            }
        }

        public string GetPaths()
        {
            // In file mode the caller receives the file name, whose contents OK writes from the
            // list.
            if (_useSearchFile)
            {
                return _searchFile;
            }
            else
            {
                return string.Join(Path.PathSeparator.ToString(), _searchPaths);
            }
        }

        public string Error
        {
            get { return this["SearchFile"]; }
        }

        public string this[string propertyName]
        {
            get
            {
                string message = "";
                if ((propertyName == "SearchFile") && _useSearchFile)
                {
                    // A name passes when it is an existing file or a new file in an existing
                    // folder. For example, "C:\lists\new.txt" passes if C:\lists exists, while a
                    // folder name fails.
                    if (string.IsNullOrWhiteSpace(_searchFile))
                    {
                        message = "Specify the full name for the search path file.";
                    }
                    else if (Directory.Exists(_searchFile) ||
                        (!File.Exists(_searchFile) && !Directory.Exists(Path.GetDirectoryName(_searchFile))))
                    {
                        message = "The file name entered is not valid";
                    }
                }
                return message;
            }
        }

        private void OnAdd()
        {
            string itemPath = _lastPath;

            if (ServiceLocator.Dialog.ShowBrowsePathDialog(this, "Select Existing Path", ref itemPath) == true)
            {
                _searchPaths.Add(itemPath);
                // The next browse starts in the parent of the folder just added.
                _lastPath = Path.GetDirectoryName(itemPath);
            }
        }

        private void OnRemove()
        {
            int index = _searchPaths.IndexOf(_selectedPath);
            // Selection moves to the item that slid into the same index, or to the previous one
            // after removing the last item. Removing C from [A, B, C] makes index 2 equal Count 2,
            // so B is selected.
            _searchPaths.RemoveAt(index);

            if (_searchPaths.Count > 0)
            {
                if (index == _searchPaths.Count)
                {
                    --index;
                }
                SelectedPath = _searchPaths[index];
            }
        }

        private void OnFile()
        {
            string filePath = _searchFile;
            if (ServiceLocator.Dialog.ShowOpenFileDialog(this, "Select Search Path File", ref filePath, null) == true)
            {
                // Goes through the property so that an existing chosen file replaces the list with
                // its contents.
                SearchFile = filePath;
            }
        }

        private void OnOK()
        {
            // In list mode OK closes at once. In file mode a null name stops with an error, and
            // otherwise the list is saved first.
            if (_useSearchFile)
            {
                if (SearchFile != null)
                {
                    SaveSearchFile();
                }
                else
                {
                    ServiceLocator.Dialog.ShowErrorMessage(this, "CADDS Search Path", "CADDS Assembly Search Path cannot be empty");
                    return;
                }
            }
            ServiceLocator.Dialog.SetDialogResult(this, true);
        }

        private void LoadSearchFile()
        {
            if (File.Exists(_searchFile))
            {
                // Reloading replaces the list entirely, and blank lines are skipped.
                _searchPaths.Clear();

                using (var fs = new FileStream(_searchFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new StreamReader(fs))
                {
                    string path;
                    while ((path = reader.ReadLine()) != null)
                    {
                        if (!string.IsNullOrWhiteSpace(path))
                        {
                            _searchPaths.Add(path);
                        }
                    }

                }
            }
        }

        private void SaveSearchFile()
        {
            try
            {
                // FileMode.Create overwrites any existing file, so the file holds exactly the
                // current list. Write errors are shown as a message instead of thrown.
                using (var fs = new FileStream(_searchFile, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var writer = new StreamWriter(fs))
                {
                    foreach (string path in _searchPaths)
                    {
                        writer.WriteLine(path);
                    }
                }
            }
            catch (Exception)
            {
                ServiceLocator.Dialog.ShowErrorMessage(this, "CADDS Search Path", "Error Accessing CADDS search path");
            }
        }
    }
}
