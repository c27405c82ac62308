/*
 * Presents a file-system directory as a browser node. Its sorted subdirectories become
 * DirectoryModel children, and its file listing is built lazily the first time Files is read. In
 * normal mode the listing is the visible children followed by the files matching each filter
 * pattern. In CADDS mode a BackgroundWorker walks the subdirectory tree and adds one
 * CADDSFileModel for each directory that holds a recognized marker file. The worker is static, so
 * a load in any directory cancels a scan still running for another, and a scan's results are added
 * only while its worker is still the current one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using UnifiedGUI.Services;

namespace UnifiedGUI.FileBrowser.Model
{
    class DirectoryModel : BrowserItemBase
    {
        /// <summary>
        /// Shared by every DirectoryModel. LoadFiles cancels it when busy and BuildCADDSFiles
        /// replaces it, so only the most recently started scan is current.
        /// </summary>
        static BackgroundWorker _fileThread = null;

        /// <summary>
        /// Null means not loaded yet. The Files getter loads it on first read, and ResetFiles sets
        /// it back to null.
        /// </summary>
        ObservableCollection<BrowserItemBase> _files = null;

        public DirectoryModel(BrowserItemBase parent, DirectoryInfo dir)
            : base(parent, dir.Name, dir.FullName)
        {
            Info = dir;
            // Reading attributes can throw; the error is ignored and _attributes keeps its prior
            // value.
            try { _attributes = Info.Attributes; } catch { }
        }

        public DirectoryInfo Info { get; private set; }

        public override DateTime? Modified { get { return Info.LastWriteTime; } }

        public override string ModifiedText { get { return Info.LastWriteTime.ToString("g"); } }

        public override ObservableCollection<BrowserItemBase> Files
        {
            get
            {
                if (_files == null)
                    LoadFiles();
                return _files;
            }
        }

        public override string ToString()
        {
            return Info.FullName;
        }

        public override void ResetFiles()
        {
            // Dropping the list makes the next read of Files rebuild it, and the notification
            // prompts bindings to read it again.
            _files = null;
            OnPropertyChanged("Files");
            base.ResetFiles();
        }

        public override void Refresh()
        {
            base.Refresh();
            // Only a listing that has already been built is reloaded, so a directory never viewed
            // stays unloaded.
            if (_files != null)
            {
                LoadFiles();
                OnPropertyChanged("Files");
            }
        }

        protected override void LoadChildren(ObservableCollection<BrowserItemBase> children)
        {
            StatusNotification.Instance.StatusMessage("Reading directories...");

            children.Clear();
            try
            {
                if (Info.Exists)
                {
                    // Subdirectories are sorted by a culture-sensitive name comparison. An
                    // exception ends the listing with the children already added, and the status
                    // still returns to Ready.
                    List<DirectoryInfo> list = new List<DirectoryInfo>(Info.GetDirectories());
                    list.Sort(delegate(DirectoryInfo a, DirectoryInfo b)
                    {
                        return string.Compare(a.Name, b.Name);
                    });
                    foreach (DirectoryInfo subDir in list)
                        children.Add(new DirectoryModel(this, subDir));
                }
            }
            catch { }

            StatusNotification.Instance.StatusMessage("Ready");
        }

        private void LoadFiles()
        {
            // Asks the shared worker to stop. The worker checks CancellationPending between files
            // and between directories, and its additions are skipped once _fileThread points to a
            // newer worker.
            if (_fileThread != null && _fileThread.IsBusy)
                _fileThread.CancelAsync();

            // Children must be loaded first because BuildFiles copies them into the listing.
            CheckChildrenLoaded();
            _files = new ObservableCollection<BrowserItemBase>();
            StatusNotification.Instance.StatusMessage("Reading files...");

            // In CADDS mode the listing starts empty and fills in as the scan finds entries, and
            // the status turns to Ready only when the worker completes.
            if (UseCADDSNames)
                BuildCADDSFiles();
            else
            {
                BuildFiles();
                StatusNotification.Instance.StatusMessage("Ready");
            }
        }

        private void BuildFiles()
        {
            foreach (BrowserItemBase item in Children)
            {
                if (ShowHidden || !item.IsHidden)
                    _files.Add(item);
            }

            try
            {
                if (Info.Exists)
                {
                    List<string> keys = new List<string>();
                    // A file matching several patterns is added once, because keys records the
                    // names already added. For example, with the patterns *.prt and *.*, a.prt is
                    // returned twice but added once. An exception ends the listing with what was
                    // added so far.
                    foreach (string filter in Filter.FilterList)
                    {
                        foreach (FileInfo file in Info.GetFiles(filter))
                        {
                            if (ShowHidden || !file.Attributes.HasFlag(FileAttributes.Hidden))
                            {
                                if (!keys.Contains(file.Name))
                                {
                                    _files.Add(new FileModel(this, file));
                                    keys.Add(file.Name);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        private void BuildCADDSFiles()
        {
            _fileThread = new BackgroundWorker();
            _fileThread.WorkerSupportsCancellation = true;
            _fileThread.DoWork += ReadCADDSFiles;
            _fileThread.RunWorkerCompleted += (a, b) =>
            {
                // Reads _files when the worker completes, so the status shows "No files found."
                // when the listing is null or empty at that point.
                if (_files == null || _files.Count == 0)
                    StatusNotification.Instance.StatusMessage("No files found.");
                else
                    StatusNotification.Instance.StatusMessage("Ready");
            };
            _fileThread.RunWorkerAsync();
        }

        private void ReadCADDSFiles(object sender, DoWorkEventArgs e)
        {
            AddCaddsFiles(Info, null, sender as BackgroundWorker, e);
        }

        private void AddCaddsFiles(DirectoryInfo dirInfo, string name, BackgroundWorker w, DoWorkEventArgs a)
        {
            // The first call passes name as null for this directory, which is only recursed into
            // and never tested for markers. Each subdirectory gets a dotted upper-case path from
            // the start, so parts/assy becomes PARTS.ASSY.
            string childNamePrefix = name == null ? "" : name + ".";
            string type = null;
            // A priority of 5 means no marker was found, and a lower number is stronger: _db (1)
            // and _ps (2) give C5 Assembly, _fd (3) gives CADDS 5, and _pd (4) gives CADDS 4X. A
            // directory holding both _pd and _fd ends at 3, CADDS 5. Once _db is seen, no further
            // file names are compared.
            int priority = 5;
            FileInfo caddsFile = null;
            // Captures the collection that is current on entry, so additions at this level go to
            // it even if _files is replaced meanwhile. If the listing is null, no entry is made
            // here, but subdirectories are still walked.
            var collection = _files;
            if (collection != null && name != null)
            {
                try
                {
                    foreach (FileInfo file in dirInfo.GetFiles())
                    {
                        try
                        {
                            if (w.CancellationPending)
                            {
                                // Setting Cancel makes the worker report the run as cancelled.
                                a.Cancel = true;
                                return;
                            }
                            if (ShowHidden || !file.Attributes.HasFlag(FileAttributes.Hidden))
                            {
                                if (priority > 1)
                                {
                                    string fileName = file.Name;
                                    if (fileName == "_db")
                                    {
                                        priority = 1;
                                        type = "C5 Assembly";
                                        caddsFile = file;
                                    }
                                    else if (priority > 2)
                                    {
                                        if (fileName == "_ps")
                                        {
                                            priority = 2;
                                            type = "C5 Assembly";
                                            caddsFile = file;
                                        }
                                        else if (priority > 3)
                                        {
                                            if (fileName == "_fd")
                                            {
                                                priority = 3;
                                                type = "CADDS 5";
                                                caddsFile = file;
                                            }
                                            else if (priority > 4 && fileName == "_pd")
                                            {
                                                priority = 4;
                                                type = "CADDS 4X";
                                                caddsFile = file;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                    if (w.CancellationPending)
                    {
                        a.Cancel = true;
                        return;
                    }
                    if (priority < 5)
                    {
                        // The entry is added through the dispatcher so the bound collection
                        // changes on the dispatcher's thread. The check against _fileThread drops
                        // results from a worker that a newer load has replaced.
                        ServiceLocator.Dispatcher.Invoke((Action)delegate()
                        {
                            if (w == _fileThread)
                                collection.Add(new CADDSFileModel(this, caddsFile, name, type));
                        });
                    }
                }
                catch { }
            }

            try
            {
                // Recursion continues into every visible subdirectory whether or not this one had
                // a marker. A subdirectory that fails is skipped, and the remaining ones are still
                // visited.
                foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
                {
                    try
                    {
                        if (w.CancellationPending)
                        {
                            a.Cancel = true;
                            break;
                        }
                        if (ShowHidden || !subDir.Attributes.HasFlag(FileAttributes.Hidden))
                            AddCaddsFiles(subDir, childNamePrefix + subDir.Name.ToUpper(), w, a);
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
