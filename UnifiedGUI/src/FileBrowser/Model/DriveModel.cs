/*
 * Presents a drive as a browser node. Its children are the sorted root directories, and its file
 * listing is those visible children followed by the root's files matching each filter pattern.
 * Size figures are computed once, on a separate thread started by the constructor. The listing
 * collection lasts as long as the object and is cleared or refilled in place, with an empty
 * collection taken to mean not loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using UnifiedGUI.Services;

namespace UnifiedGUI.FileBrowser.Model
{
    class DriveModel : BrowserItemBase
    {
        private delegate void GetDriveInfoDelegate();

        readonly DriveInfo _drive;
        readonly ObservableCollection<BrowserItemBase> _files = new ObservableCollection<BrowserItemBase>();

        public DriveModel(BrowserItemBase parent, DriveInfo drive)
            : base(parent, drive.Name, drive.RootDirectory.FullName)
        {
            _drive = drive;
            // Runs GetDriveInfo on its own thread. UsedSpace, FreeSpace and Capacity stay null
            // until it finishes, and stay null for good if the drive is not ready or a query
            // throws.
            Thread t = new Thread(new ThreadStart(GetDriveInfo));
            t.Start();
        }

        public DriveInfo Info { get { return _drive; } }

        public bool IsReady { get { return _drive.IsReady; } }

        public string UsedSpace { get; private set; }

        public string FreeSpace { get; private set; }

        public string Capacity { get; private set; }

        public string Format
        {
            get
            {
                // DriveFormat can throw, for example when the drive is not ready; any failure
                // returns Unknown.
                try { return _drive.DriveFormat; }
                catch { return "Unknown"; }
            }
        }

        public override ObservableCollection<BrowserItemBase> Files
        {
            get
            {
                // An empty collection counts as not loaded, so a root with no visible entries is
                // read again on every access.
                if (_files.Count == 0)
                    LoadFiles();
                return _files;
            }
        }

        public override string ToString()
        {
            return _drive.Name;
        }

        public override void ResetFiles()
        {
            _files.Clear();
            OnPropertyChanged("Files");
            base.ResetFiles();
        }

        public override void Refresh()
        {
            base.Refresh();
            if (_files.Count > 0)
            {
                LoadFiles();
                OnPropertyChanged("Files");
            }
        }

        protected override void LoadChildren(ObservableCollection<BrowserItemBase> children)
        {
            children.Clear();
            // Errors from GetDirectories are not caught here. A drive that is not ready gets no
            // children and a "Drive not ready!" status.
            if (_drive.IsReady)
            {
                StatusNotification.Instance.StatusMessage("Reading directories...");
                List<DirectoryInfo> list = new List<DirectoryInfo>(_drive.RootDirectory.GetDirectories());
                list.Sort(delegate(DirectoryInfo a, DirectoryInfo b)
                {
                    return string.Compare(a.Name, b.Name);
                });
                foreach (DirectoryInfo dir in list)
                    children.Add(new DirectoryModel(this, dir));

                StatusNotification.Instance.StatusMessage("Ready");
            }
            else
                StatusNotification.Instance.StatusMessage("Drive not ready!");
        }

        private void LoadFiles()
        {
            CheckChildrenLoaded();
            _files.Clear();
            foreach (BrowserItemBase item in Children)
            {
                if (ShowHidden || !item.IsHidden)
                    _files.Add(item);
            }
            // An exception leaves the listing with what was added so far. Files are added once by
            // name across filter patterns, and Ready is set only on the path where the drive was
            // ready.
            try
            {
                if (_drive.IsReady && _drive.RootDirectory.Exists)
                {
                    StatusNotification.Instance.StatusMessage("Reading files...");

                    List<string> keys = new List<string>();
                    foreach (string filter in Filter.FilterList)
                    {
                        foreach (FileInfo file in _drive.RootDirectory.GetFiles(filter))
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

                    StatusNotification.Instance.StatusMessage("Ready");
                }
            }
            catch { }
        }

        private void GetDriveInfo()
        {
            if (_drive.IsReady)
            {
                try
                {
                    long nFree = _drive.TotalFreeSpace;
                    long nTotal = _drive.TotalSize;
                    // Used space is total minus free: a TotalSize of 500 with a TotalFreeSpace of
                    // 120 gives 380 used, and GetSizeText then formats each of the three values.
                    long nUsed = nTotal - nFree;
                    FreeSpace = GetSizeText(nFree);
                    UsedSpace = GetSizeText(nUsed);
                    Capacity = GetSizeText(nTotal);
                }
                catch { }
            }
        }
    }
}
