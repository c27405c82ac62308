/*
 * Builds the virtual roots of the browser from special-folder paths and named nodes, rather than
 * from a single directory. Desktop holds My Computer, Libraries and the user profile, and My
 * Computer holds one DriveModel per drive. Children are chosen by the folder value first and
 * otherwise by Name. Files is a copy of the loaded children, taken on first read and dropped by
 * Refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace UnifiedGUI.FileBrowser.Model
{
    class SpecialFolderModel : BrowserItemBase
    {
        ObservableCollection<BrowserItemBase> _files = null;

        /// <summary>
        /// Null for nodes created from a name. Those nodes get an empty path, and their children
        /// are chosen by Name.
        /// </summary>
        readonly Environment.SpecialFolder? _folder = null;

        public SpecialFolderModel(Environment.SpecialFolder folder)
            : this(null, folder)
        {
        }

        public SpecialFolderModel(SpecialFolderModel parent, Environment.SpecialFolder folder)
            : base(parent, folder.ToString(), Environment.GetFolderPath(folder))
        {
            _folder = folder;
        }

        public SpecialFolderModel(SpecialFolderModel parent, string name)
            : base(parent, name, "")
        {
            _folder = null;
        }

        public override ObservableCollection<BrowserItemBase> Files
        {
            get
            {
                if (_files == null)
                {
                    CheckChildrenLoaded();
                    // A snapshot: later changes to Children do not appear until Refresh clears it.
                    _files = new ObservableCollection<BrowserItemBase>(Children);
                }
                return _files;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override void Refresh()
        {
            base.Refresh();
            _files = null;
            OnPropertyChanged("Files");
        }

        protected override void LoadChildren(ObservableCollection<BrowserItemBase> children)
        {
            try
            {
                if(_folder != null)
                {
                    // Desktop's children are built only once. My Computer is rebuilt from
                    // DriveInfo.GetDrives on every load, and each DriveModel starts its own size
                    // thread. Any other folder value falls through to the name checks below.
                    switch (_folder.Value)
                    {
                        case Environment.SpecialFolder.Desktop:
                            if (!HasLoadedChildren())
                            {
                                children.Clear();
                                children.Add(new SpecialFolderModel(this, Environment.SpecialFolder.MyComputer));
                                children.Add(new SpecialFolderModel(this, "Libraries"));
                                children.Add(new DirectoryModel(this, new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))));
                            }
                            return;
                        case Environment.SpecialFolder.MyComputer:
                            children.Clear();
                            DriveInfo[] drives = DriveInfo.GetDrives();
                            foreach (DriveInfo info in drives)
                                children.Add(new DriveModel(this, info));
                            return;
                    }
                }
                // Only the names Libraries and Network give children; any other name, including
                // that of a folder value matching neither, stays empty. Errors are swallowed,
                // leaving whatever was already added.
                if (!HasLoadedChildren())
                {
                    children.Clear();
                    if (Name == "Libraries")
                    {
                        children.Add(new DirectoryModel(this, new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal))));
                        children.Add(new DirectoryModel(this, new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))));
                        children.Add(new DirectoryModel(this, new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))));
                        children.Add(new DirectoryModel(this, new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos))));
                    }
                    else if (Name == "Network")
                    {
                        children.Add(new SpecialFolderModel(this, "My Network Places"));
                        children.Add(new SpecialFolderModel(this, "Entire Network"));
                        children.Add(new SpecialFolderModel(this, "Network Node"));
                    }
                }
            }
            catch { }
        }
    }
}
