/*
 * Drives the file browser. It builds a tree rooted at the desktop special folder, lists file
 * filters, and restores saved layout, view, filter and selection settings through
 * ServiceLocator.Property, writing each back when it changes. The selected folder can be set from
 * the tree, from a saved semicolon node path, or from text typed into PathName, which is mapped
 * onto tree nodes by comparing normalised file-system paths. Changes to the selected files
 * recompute whether open, edit and print are available, and the process actions start the selected
 * or given files through ServiceLocator.Process. Filter, hidden-file and name-style settings are
 * pushed into static BrowserItemBase properties, followed by a reset of the loaded file lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.FileBrowser.Model
{
    internal class FileBrowserModel : PropertyNotifyBase
    {
        public const string NAME = "File Browser";
        public const string ICON_NAME = "server_3_2_16\u002Epng";

        private const string FILE_BROWSER = "FileBrowser\u002E";
        /// <summary>
        /// Keys under which each setting is stored in the property service.
        /// </summary>
        private const string SELECTED_PATH = "FileBrowser\u002EPath";
        private const string PATH_SPLIT = "FileBrowser\u002EPathSplit";
        private const string FILE_SPLIT = "FileBrowser\u002EFileSplit";
        private const string FILE_VIEW = "FileBrowser\u002EFileView";
        private const string GROUP_FOLDERS = "FileBrowser\u002EGroupFolders";
        private const string SHOW_HIDDEN = "FileBrowser\u002EShowHidden";
        private const string CADDS_NAMES = "FileBrowser\u002EUseCADDSNames";
        private const string FILE_FILTER = "FileBrowser\u002EFileFilter";

        private readonly SpecialFolderModel _rootItem;
        private readonly ReadOnlyCollection<SpecialFolderModel> _rootItems;
        private readonly ReadOnlyCollection<FileFilterModel> _filters;

        /// <summary>
        /// Cleared whenever SelectedPath changes; its CollectionChanged handler keeps the Can flags
        /// and SelectedItem current.
        /// </summary>
        private ObservableCollection<BrowserItemBase> _selectedFiles = new ObservableCollection<BrowserItemBase>();
        private BrowserItemBase _selectedPath;

        /// <summary>
        /// Starts at -1 so that the constructor's first assignment always counts as a change and
        /// applies the filter.
        /// </summary>
        private int _filterIndex = -1;
        private GridLength _pathSplitLength;
        private GridLength _fileSplitLength;
        private FileViewEnum _viewType;
        private string _pathName;
        private bool _groupFolders;
        private bool _showHidden;
        private bool _useCADDSNames;
        private bool _canOpen;
        private bool _canEdit;
        private bool _canPrint;

        public FileBrowserModel(string[] filters)
        {
            _rootItem = new SpecialFolderModel(Environment.SpecialFolder.Desktop);
            _rootItems = new ReadOnlyCollection<SpecialFolderModel>(new SpecialFolderModel[] { _rootItem });
            // Expanding the root loads the desktop's children. Each child is then expanded to load
            // its own children. Its special-folder children are expanded and collapsed again, so
            // their contents load while they stay closed. Each child is finally collapsed, leaving
            // only the root open.
            _rootItem.IsExpanded = true;

            foreach (BrowserItemBase item1 in _rootItem.Children)
            {
                item1.IsExpanded = true;
                foreach (BrowserItemBase item2 in item1.Children)
                {
                    if (item2 is SpecialFolderModel)
                    {
                        item2.IsExpanded = true;
                        item2.IsExpanded = false;
                    }
                }
                item1.IsExpanded = false;
            }

            // The first filter is always All Files. Each extra string is split at commas, taking
            // the first part as the label and the second as the pattern, as in "Text,*.txt".
            List<FileFilterModel> flist = new List<FileFilterModel>();
            flist.Add(new FileFilterModel("All Files", "*\u002E*"));
            if (filters != null)
            {
                foreach (string s in filters)
                {
                    String[] fs = s.Split(',');
                    flist.Add(new FileFilterModel(fs[0], fs[1]));
                }
            }
            _filters = new ReadOnlyCollection<FileFilterModel>(flist);

            IPropertyService ips = ServiceLocator.Property;
            // The saved filter is matched by its string form, which is the same form the
            // FilterIndex setter stores. No match, or nothing saved, falls back to index 0.
            string savedFilter = ips.Get<string>(FILE_FILTER);
            if (!String.IsNullOrWhiteSpace(savedFilter))
            {
                for (int i = 0; i < flist.Count; i++)
                {
                    if (flist[i].ToString() == savedFilter)
                    {
                        FilterIndex = i;
                        break;
                    }
                }
            }
            if (_filterIndex == -1)
            {
                FilterIndex = 0;
            }

            // Splitter sizes are stored as plain numbers and rebuilt as star lengths, defaulting
            // to a 1:2 ratio.
            _pathSplitLength = new GridLength(ips.Get<double>(PATH_SPLIT, 1), GridUnitType.Star);
            _fileSplitLength = new GridLength(ips.Get<double>(FILE_SPLIT, 2), GridUnitType.Star);
            // View and grouping are assigned to their fields directly. ShowHidden and
            // UseCADDSNames go through their setters, so the static BrowserItemBase settings are
            // applied and the loaded values are written back.
            _viewType = ips.Get<FileViewEnum>(FILE_VIEW, FileViewEnum.Details);
            _groupFolders = ips.Get<bool>(GROUP_FOLDERS, true);
            ShowHidden = ips.Get<bool>(SHOW_HIDDEN, false);
            UseCADDSNames = ips.Get<bool>(CADDS_NAMES, false);

            // The saved selection is a semicolon node path. A partial match selects the deepest
            // existing node, and when nothing is selected the root is used below.
            string selectedPath = ServiceLocator.Property.Get<string>(SELECTED_PATH);
            if (!String.IsNullOrWhiteSpace(selectedPath))
            {
                SetSelectedPathFromNodePath(selectedPath);
            }

            if (_selectedPath == null)
            {
                SelectedPath = _rootItem;
            }

            // Subscribed after the selection is restored, so the Clear done by the SelectedPath
            // setter during construction triggers no update.
            _selectedFiles.CollectionChanged += (sender, e) =>
            {
                SelectedFilesChanged();
            };
        }

        #region Public Methods

        /// <summary>
        /// Meant to be gated by CanMoveUp, which is false at the root, whose Parent is null.
        /// </summary>
        public void MoveUp()
        {
            SelectedPath = _selectedPath.Parent;
        }

        public bool CanMoveUp()
        {
            return ((_selectedPath != null) && (_selectedPath != _rootItem));
        }

        /// <summary>
        /// Accepts three shapes: an array of file names, a single tree item, or null for the
        /// current selection; any other type does nothing. Items that are neither files nor
        /// directories have no full name and are skipped, as are blank names.
        /// </summary>
        public void ProcessAction(object param, string action)
        {
            // Start the files with the process
            if (param is string[])
            {
                foreach (string fn in param as string[])
                {
                    if (!String.IsNullOrWhiteSpace(fn))
                    {
                        ServiceLocator.Process.StartProcess(fn, action);
                    }
                }
            }
            else if (param is BrowserItemBase)
            {
                string fn = GetFullName(param);
                if (!String.IsNullOrWhiteSpace(fn))
                {
                    ServiceLocator.Process.StartProcess(fn, action);
                }
            }
            else if (param == null)
            {
                foreach (BrowserItemBase item in _selectedFiles)
                {
                    string fn = GetFullName(item);
                    if (!String.IsNullOrWhiteSpace(fn))
                    {
                        ServiceLocator.Process.StartProcess(fn, action);
                    }
                }
            }
        }

        /// <summary>
        /// Explicit file names take priority over the selection. With neither names nor a
        /// selection, the application starts with an empty argument string.
        /// </summary>
        public void ProcessExtApp(ExtAppItem app, string[] files)
        {
            string[] fns;

            // take current selection or open just the external app when no file is selected
            if (files == null && _selectedFiles.Count > 0)
            {
                fns = new string[_selectedFiles.Count];
                for (int i = 0; i < _selectedFiles.Count; i++)
                {
                    fns[i] = GetFullName(_selectedFiles[i]);
                }
            }
            else
            {
                fns = files;
            }

            if (fns != null)
            {
                if (app.AllowsMultipleFiles)
                {
                    // Concatenate the quoted file names into a single set separated with spaces
                    string quotedFileNames = String.Join(" ", fns.Where(f => !String.IsNullOrWhiteSpace(f)).Select(f => "\"" + f + "\""));
                    // Two names become one argument string, with each name in double quotes and a
                    // space between them. If every name is blank, nothing is started.
                    if (!String.IsNullOrWhiteSpace(quotedFileNames))
                    {
                        ServiceLocator.Process.RunProcess(app.FullPath, app.WorkingDirectory, app.CommandLine, quotedFileNames);
                    }
                }
                else
                {
                    // Call the application once for each quoted file name
                    foreach (string fn in fns)
                    {
                        if (!String.IsNullOrWhiteSpace(fn))
                        {
                            ServiceLocator.Process.RunProcess(app.FullPath, app.WorkingDirectory, app.CommandLine, "\"" + fn + "\"");
                        }
                    }
                }
            }
            else
            {
                // Start the application with no files
                ServiceLocator.Process.RunProcess(app.FullPath, app.WorkingDirectory, app.CommandLine, "");
            }
        }

        /// <summary>
        /// Returns null rather than an empty array when nothing is selected. Entries for items that
        /// are not files or directories are null.
        /// </summary>
        public string[] GetSelectedFileNames()
        {
            int n = _selectedFiles.Count;
            if (n == 0)
            {
                return null;
            }
            string[] fns = new string[n];
            for (int i = 0; i < n; i++)
            {
                fns[i] = GetFullName(_selectedFiles[i]);
            }
            return fns;
        }

        /// <summary>
        /// With grouping on, a directory sorts before a file whatever the property is. Otherwise
        /// the named property decides, and unknown names compare equal.
        /// </summary>
        public int CompareProperty(string name, BrowserItemBase item1, BrowserItemBase item2)
        {
            int returnValue;
            if (_groupFolders)
            {
                if (item1 is DirectoryModel && item2 is FileModel)
                {
                    return -1;
                }
                else if (item1 is FileModel && item2 is DirectoryModel)
                {
                    return 1;
                }
            }

            switch (name)
            {
                case "DisplayName":
                    {
                        returnValue = item1.DisplayName.CompareTo(item2.DisplayName);
                        break;
                    }
                case "Size":
                    // Size keeps directories before files even when grouping is off.
                    if (item1 is FileModel && item2 is DirectoryModel)
                    {
                        returnValue = 1;
                    }
                    else if (item1 is DirectoryModel && item2 is FileModel)
                    {
                        returnValue = -1;
                    }
                    else
                    {
                        returnValue = item1.Size.CompareTo(item2.Size);
                    }
                    break;
                case "Modified":
                    // A missing date sorts before any present date, and two missing dates are
                    // equal.
                    if (item1.Modified == null)
                    {
                        if (item2.Modified == null)
                        {
                            returnValue = 0;
                        }
                        else
                        {
                            returnValue = -1;
                        }
                    }
                    else
                    {
                        if (item2.Modified == null)
                        {
                            returnValue = 1;
                        }
                        else
                        {
                            returnValue = item1.Modified.Value.CompareTo(item2.Modified);
                        }
                    }
                    break;
                case "Type":
                    // Type text is compared with the current culture's string comparison.
                    returnValue = item1.Type.CompareTo(item2.Type);
                    break;
                default:
                    returnValue = 0;
                    break;
            }
            return returnValue;
        }
        #endregion

        #region Public Properties
        public string PathName
        {
            get
            {
                return _pathName;
            }
            // The text only navigates when it names an existing directory that differs from the
            // current selection. When the SelectedPath setter writes the selection's own path
            // here, that equality test stops it from navigating again.
            set
            {
                if (_pathName != value)
                {
                    _pathName = value;
                    OnPropertyChanged("PathName");

                    if (System.IO.Directory.Exists(_pathName) && !ArePathsEqual(_pathName, _selectedPath.ToString()))
                    {
                        SetSelectedPathFromName(_pathName);
                    }
                }
            }
        }

        public int FilterIndex
        {
            get
            {
                return _filterIndex;
            }
            // The value must be a valid index into Filters. A change stores the filter's string
            // form, makes it the shared filter for every item and resets the loaded file lists.
            set
            {
                if (_filterIndex != value)
                {
                    _filterIndex = value;
                    ServiceLocator.Property.Set(FILE_FILTER, _filters[_filterIndex].ToString());
                    BrowserItemBase.Filter = _filters[_filterIndex];
                    _rootItem.ResetFiles();
                }
            }
        }

        public FileViewEnum ViewType
        {
            get
            {
                return _viewType;
            }
            // Persists the value without raising PropertyChanged; GroupFolders behaves the same
            // way.
            set
            {
                _viewType = value;
                ServiceLocator.Property.Set(FILE_VIEW, _viewType);
            }
        }

        public bool GroupFolders
        {
            get
            {
                return _groupFolders;
            }
            set
            {
                _groupFolders = value;
                ServiceLocator.Property.Set(GROUP_FOLDERS, _groupFolders);
            }
        }

        public bool ShowHidden
        {
            get
            {
                return _showHidden;
            }
            // There is no equality check: every assignment persists the value, updates the shared
            // setting and resets the file lists. UseCADDSNames works the same way.
            set
            {
                _showHidden = value;
                ServiceLocator.Property.Set(SHOW_HIDDEN, _showHidden);
                BrowserItemBase.ShowHidden = value;
                _rootItem.ResetFiles();
            }
        }

        public bool UseCADDSNames
        {
            get
            {
                return _useCADDSNames;
            }
            set
            {
                _useCADDSNames = value;
                ServiceLocator.Property.Set(CADDS_NAMES, _useCADDSNames);
                BrowserItemBase.UseCADDSNames = value;
                _rootItem.ResetFiles();
            }
        }

        public GridLength PathSplitLength
        {
            get
            {
                return _pathSplitLength;
            }
            set
            {
                if (value != _pathSplitLength)
                {
                    _pathSplitLength = value;
                    // Only the numeric Value is stored; the unit is rebuilt as Star when loading.
                    ServiceLocator.Property.Set(PATH_SPLIT, _pathSplitLength.Value);
                    OnPropertyChanged("PathSplitLength");
                }
            }
        }

        public GridLength FileSplitLength
        {
            get
            {
                return _fileSplitLength;
            }
            set
            {
                if (value != _fileSplitLength)
                {
                    _fileSplitLength = value;
                    ServiceLocator.Property.Set(FILE_SPLIT, _fileSplitLength.Value);
                    OnPropertyChanged("FileSplitLength");
                }
            }
        }

        public ReadOnlyCollection<SpecialFolderModel> Desktop
        {
            get
            {
                return _rootItems;
            }
        }

        public ReadOnlyCollection<FileFilterModel> Filters
        {
            get
            {
                return _filters;
            }
        }

        public ObservableCollection<BrowserItemBase> SelectedFiles
        {
            get
            {
                return _selectedFiles;
            }
        }

        public BrowserItemBase SelectedPath
        {
            get
            {
                return _selectedPath;
            }
            // Moves the PropertyChanged subscription to the new item, so its notifications are
            // re-raised by this model. The value must not be null, because its string form becomes
            // PathName. Clearing the files runs SelectedFilesChanged, which disables the commands
            // and raises SelectedItem; SelectedItem is then raised once more.
            set
            {
                if (_selectedPath != value)
                {
                    if (_selectedPath != null)
                    {
                        _selectedPath.PropertyChanged -= ItemPropertyChanged;
                    }
                    _selectedPath = value;
                    if (_selectedPath != null)
                    {
                        _selectedPath.PropertyChanged += ItemPropertyChanged;
                    }

                    PathName = _selectedPath.ToString();
                    // The node path, not the file-system path, is saved so that the constructor
                    // can restore it with GetNearestOffspring.
                    ServiceLocator.Property.Set(SELECTED_PATH, _selectedPath.PathName);
                    OnPropertyChanged("SelectedPath");
                    _selectedFiles.Clear();
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// One selected file gives that item, several give the whole collection, and none gives the
        /// selected folder.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                if (_selectedFiles.Count > 0)
                {
                    if (_selectedFiles.Count == 1)
                    {
                        return _selectedFiles[0];
                    }
                    else
                    {
                        return _selectedFiles;
                    }
                }
                else
                {
                    return _selectedPath;
                }
            }
        }

        public bool CanOpen
        {
            get
            {
                return _canOpen;
            }
            private set
            {
                _canOpen = value;
                OnPropertyChanged("CanOpen");
            }
        }

        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            private set
            {
                _canEdit = value;
                OnPropertyChanged("CanEdit");
            }
        }

        public bool CanPrint
        {
            get
            {
                return _canPrint;
            }
            private set
            {
                _canPrint = value;
                OnPropertyChanged("CanPrint");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Open needs any selection, while edit and print need exactly one item whose registered
        /// verbs include them.
        /// </summary>
        private void SelectedFilesChanged()
        {
            if (_selectedFiles.Count > 0)
            {
                bool canEdit = false;
                bool canPrint = false;
                if (_selectedFiles.Count == 1)
                {
                    if (_selectedFiles[0].HasStartAction("edit"))
                    {
                        canEdit = true;
                    }
                    if (_selectedFiles[0].HasStartAction("print"))
                    {
                        canPrint = true;
                    }
                }
                CanOpen = true;
                CanEdit = canEdit;
                CanPrint = canPrint;
            }
            else
            {
                CanOpen = false;
                CanEdit = false;
                CanPrint = false;
            }
            OnPropertyChanged("SelectedItem");
        }

        /// <summary>
        /// Only files and directories have a full name; anything else gives null.
        /// </summary>
        private string GetFullName(object param)
        {
            string fullName = null;
            if (param is FileModel)
            {
                fullName = (param as FileModel).Info.FullName;
            }
            else if (param is DirectoryModel)
            {
                fullName = (param as DirectoryModel).Info.FullName;
            }
            return fullName;
        }

        /// <summary>
        /// Forwards the selected folder's events unchanged, so its property names appear as this
        /// model's, for example Files after ValidateFiles.
        /// </summary>
        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
        }

        /// <summary>
        /// Resolves from the desktop root. Null comes back only when the first segment does not
        /// match the root's name, and the selection then stays as it was.
        /// </summary>
        private void SetSelectedPathFromNodePath(string path)
        {
            BrowserItemBase item = Desktop[0].GetNearestOffspring(path);
            if (item != null)
            {
                SelectedPath = item;
            }
        }

        /// <summary>
        /// First looks for a tree item whose path contains the typed path. That is the current
        /// selection when the text lies inside it, or an ancestor with exactly that path when the
        /// selection lies inside the text. Otherwise it scans the children of the desktop's special
        /// folders and the direct desktop children.
        /// </summary>
        private void SetSelectedPathFromName(string path)
        {
            BrowserItemBase item = null;
            // Trailing backslashes are removed so that the later length arithmetic measures only
            // folder names.
            path = path.TrimEnd('\u005C');
            if (IsChildPath(path, _selectedPath.ToString()))
            {
                item = _selectedPath;
            }
            else if (IsChildPath(_selectedPath.ToString(), path))
            {
                item = _selectedPath.Parent;
                while (item != null && !ArePathsEqual(item.ToString(), path))
                {
                    item = item.Parent;
                }
            }
            if (item == null)
            {
                foreach (BrowserItemBase bitem in Desktop[0].Children)
                {
                    if (bitem is SpecialFolderModel)
                    {
                        foreach (BrowserItemBase citem in bitem.Children)
                        {
                            if (ArePathsEqual(path, citem.ToString()) || IsChildPath(path, citem.ToString()))
                            {
                                item = citem;
                                break;
                            }
                        }
                    }
                    // A direct desktop child is taken when there is no match yet, and replaces a
                    // match only when its path is longer, so the deepest root is kept.
                    if (IsChildPath(path, bitem.ToString()))
                    {
                        if (item == null || item.ToString().Length < bitem.ToString().Length)
                        {
                            item = bitem;
                        }
                    }
                }
            }

            // The folders after the item's own path become node names. With an item path C:\Work
            // and node path R;W, the text C:\Work\Src\Lib gives R;W;Src;Lib, which resolves as
            // deep as the children's names match.
            if (item != null)
            {
                string name = item.PathName;
                path = path.TrimEnd('\u005C');
                int rootLen = item.ToString().Length;
                if (path.Length > rootLen)
                {
                    name += @";" + path.Substring(rootLen).TrimStart('\u005C').Replace('\u005C', ';');
                }

                SetSelectedPathFromNodePath(name);
            }
        }

        /// <summary>
        /// Blank paths never compare equal to anything, not even to each other.
        /// </summary>
        private bool ArePathsEqual(string path1, string path2)
        {
            if (String.IsNullOrWhiteSpace(path1) || String.IsNullOrWhiteSpace(path2))
            {
                return false;
            }
            else
            {
                return String.Compare(NormalisePath(path1), NormalisePath(path2)) == 0;
            }
        }

        /// <summary>
        /// Both sides end in a backslash before the prefix test, so C:\WORKSHOP is not inside
        /// C:\WORK, while C:\Work counts as inside itself.
        /// </summary>
        private bool IsChildPath(string child, string parent)
        {
            return NormalisePath(child).StartsWith(NormalisePath(parent));
        }

        /// <summary>
        /// Adds one trailing backslash when missing and upper-cases the result, so C:\work and
        /// C:\WORK\ normalise to the same text.
        /// </summary>
        private string NormalisePath(string path)
        {
            if (!path.EndsWith(@"\"))
            {
                path += @"\";
            }
            return path.ToUpper();
        }

        #endregion
    }
}
