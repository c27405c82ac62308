/*
 * Models one node of a lazily loaded file-browser tree. Each item starts with a shared placeholder
 * child, and a subclass's LoadChildren fills the collection only when the item is expanded,
 * refreshed or searched. Icons, display names and type text arrive later through FileIconService
 * callbacks, which are marshalled onto ServiceLocator.Dispatcher before any property changes. A
 * changed display name makes the parent re-sort its children. Items are addressed by node paths
 * that join names from the root with semicolons, and GetNearestOffspring resolves such a path back
 * to the deepest matching node. Filter and visibility settings are static and shared by every
 * item, while size, date and attribute members return neutral values unless a subclass supplies
 * them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.ViewExtensions;

namespace UnifiedGUI.FileBrowser.Model
{
    /// <summary>
    /// Items compare by display name, which is what SortChildren uses to keep siblings in order.
    /// </summary>
    internal class BrowserItemBase : PropertyNotifyBase, ITreeItem, IComparable
    {
        /// <summary>
        /// Separates node names in the paths read by GetNearestOffspring; PathName writes the same
        /// character as a literal.
        /// </summary>
        private const char NODE_SEPARATOR = ';';

        /// <summary>
        /// Shared placeholder put into every new item's children, so an unloaded item can be told
        /// apart from one that loaded zero children. It has an empty file name and is not a
        /// SpecialFolderModel, so it requests no icons.
        /// </summary>
        private static BrowserItemBase Unvisited = new BrowserItemBase(null, "", "");

        private string _displayName;
        private string _type;
        /// <summary>
        /// Cached shell verbs for HasStartAction; null means they have not been read yet.
        /// </summary>
        private string[] _verbs;
        private ImageSource _icon;
        private ImageSource _largeIcon;

        private readonly string _fileName;
        private readonly string _name;
        private readonly BrowserItemBase _parent;

        private bool _isExpanded;
        private ObservableCollection<BrowserItemBase> _children = new ObservableCollection<BrowserItemBase>();
        /// <summary>
        /// The base class never assigns this, so IsHidden, IsReadOnly and IsCompressed stay false
        /// unless a subclass fills it.
        /// </summary>
        protected FileAttributes _attributes;

        /// <summary>
        /// Shared by every item. FileBrowserModel sets these and then calls ResetFiles on the root
        /// so that loaded items can rebuild their file lists.
        /// </summary>
        public static FileFilterModel Filter { get; set; }
        public static bool ShowHidden { get; set; }
        public static bool UseCADDSNames { get; set; }

        public BrowserItemBase(BrowserItemBase parent, string name, string fileName)
        {
            _parent = parent;
            _name = name;
            _fileName = fileName;
            // The placeholder marks the item as unloaded until CheckChildrenLoaded runs
            // LoadChildren on first need.
            _children.Add(Unvisited);

            _displayName = name;
            _type = "";

            // A non-empty file name asks FileIconService for the icon, display name and type,
            // which are delivered to InfoAvailable. An empty name gets only special-folder images,
            // and only when this is a SpecialFolderModel.
            if (fileName != "")
            {
                FileIconService.RequestInfo(_fileName, InfoAvailable);
            }
            else
            {
                if (this is SpecialFolderModel)
                {
                    FileIconService.RequestSpecialFolderImages(_name, IconsAvailable);
                }
            }
        }

        /// <summary>
        /// Orders by DisplayName using the current culture's string comparison. A null or non-item
        /// argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            BrowserItemBase item = obj as BrowserItemBase;
            if (item == null)
            {
                throw new ArgumentException(@"Object is not BrowserItemBase");
            }
            return DisplayName.CompareTo(item.DisplayName);
        }

        #region Delegates and Callbacks

        private delegate void UpdateInfoDelegate(IAsyncResult res);

        /// <summary>
        /// Runs when the icon service finishes. Invoke blocks until UpdateInfo has run on the
        /// dispatcher thread. A null result, or a missing dispatcher, drops the update.
        /// </summary>
        private void InfoAvailable(IAsyncResult res)
        {
            if (res != null)
            {
                UpdateInfoDelegate updateInfoDelegate = new UpdateInfoDelegate(UpdateInfo);
                if (ServiceLocator.Dispatcher != null)
                {
                    ServiceLocator.Dispatcher.Invoke(updateInfoDelegate, res);
                }
            }
        }

        private void LargeImageAvailable(IAsyncResult res)
        {
            if (res != null && ServiceLocator.Dispatcher != null)
            {
                ServiceLocator.Dispatcher.Invoke(()
                    => LargeImage = FileIconService.GetLargeImageFromResult(res));
            }
        }

        /// <summary>
        /// Applies the small and large special-folder images together; a null tuple leaves both
        /// unchanged.
        /// </summary>
        private void IconsAvailable(IAsyncResult res)
        {
            if (res != null && ServiceLocator.Dispatcher != null)
            {
                ServiceLocator.Dispatcher.Invoke(() =>
                {
                    var icons = FileIconService.GetFolderImagesFromResult(res);
                    if (icons != null)
                    {
                        Image = icons.Item1;
                        LargeImage = icons.Item2;
                    }
                });
            }
        }

        private void UpdateInfo(IAsyncResult res)
        {
            String displayName;
            String fileType;
            Image = FileIconService.GetInfoFromResult(res, out displayName, out fileType);
            // The Type setter raises PropertyChanged without its own equality check, so these
            // comparisons keep unchanged values from raising notifications.
            if (displayName != _displayName)
            {
                DisplayName = displayName;
            }
            if (fileType != _type)
            {
                Type = fileType;
            }
        }
        #endregion
        #region Public Properties

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public ImageSource Image
        {
            get
            {
                return _icon;
            }
            private set
            {
                _icon = value;
                OnPropertyChanged("Image");
            }
        }

        public bool IsHidden
        {
            get
            {
                return _attributes.HasFlag(FileAttributes.Hidden);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _attributes.HasFlag(FileAttributes.ReadOnly);
            }
        }

        public bool IsCompressed
        {
            get
            {
                return _attributes.HasFlag(FileAttributes.Compressed);
            }
        }

        public virtual String DisplayName
        {
            get
            {
                return _displayName;
            }
            // Only a real change notifies, and it also re-sorts the parent's children so the
            // renamed item moves to its place by name.
            private set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                    if (_parent != null)
                    {
                        _parent.SortChildren();
                    }
                }
            }
        }

        public virtual String Type
        {
            get
            {
                return _type;
            }
            private set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        public virtual Int64 Size
        {
            get
            {
                return 0;
            }
        }

        public virtual String SizeText
        {
            get
            {
                return "";
            }
        }

        public virtual String SizeKBText
        {
            get
            {
                return "";
            }
        }

        public virtual DateTime? Modified
        {
            get
            {
                return null;
            }
        }

        public virtual String ModifiedText
        {
            get
            {
                return "";
            }
        }

        public ImageSource LargeImage
        {
            get
            {
                // Loaded lazily on first read: the small icon is returned meanwhile, and
                // LargeImageAvailable later replaces it with a change notification. When nothing
                // exists at _fileName, including the empty name used by special folders, the cross
                // image is used until a setter call replaces it.
                if (_largeIcon == null)
                {
                    _largeIcon = _icon;
                    if (_fileName != null && (File.Exists(_fileName) || Directory.Exists(_fileName)))
                    {
                        FileIconService.RequestLargeImage(_fileName, LargeImageAvailable);
                    }
                    else
                    {
                        _largeIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Images/cross_32.png", System.UriKind.Relative));
                    }
                }
                return _largeIcon;

            }
            private set
            {
                // A null image from the icon service also falls back to the cross image, so
                // readers never get a null large icon.
                if (value == null)
                {
                    _largeIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Images/cross_32.png", System.UriKind.Relative));
                }
                else
                {
                    _largeIcon = value;
                }
                OnPropertyChanged("LargeImage");
            }
        }

        public ObservableCollection<BrowserItemBase> Children
        {
            get
            {
                return _children;
            }
            private set
            {
                _children = value;
                OnPropertyChanged("Children");
            }
        }

        public virtual ObservableCollection<BrowserItemBase> Files
        {
            get
            {
                return null;
            }
        }

        public BrowserItemBase Parent
        {
            get
            {
                return _parent;
            }
        }

        public Boolean IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            // Expanding loads the children on first use and walks upward, expanding every ancestor
            // up to the root. Collapsing leaves the ancestors and the loaded children as they are.
            // Setting true again still runs the load check, which does nothing once loaded.
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
                if (_isExpanded)
                {
                    CheckChildrenLoaded();
                    if (_parent != null)
                    {
                        _parent.IsExpanded = true;
                    }
                }
            }
        }

        public string PathName
        {
            get
            {
                // Joins names from the root down, so a node C under B under root A yields "A;B;C";
                // the root contributes only its own name.
                return (_parent == null ? "" : (_parent.PathName + ";")) + _name;
            }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Reloads into the same collection. The base LoadChildren does nothing, so only subclasses
        /// give this any effect.
        /// </summary>
        public virtual void Refresh()
        {
            LoadChildren(_children);
        }

        /// <summary>
        /// Only raises a change for Files so that bindings re-read it; the base Files getter
        /// returns null.
        /// </summary>
        public void ValidateFiles()
        {
            OnPropertyChanged("Files");
        }

        public virtual void ResetFiles()
        {
            // Recurses only through children that were actually loaded, so a reset never triggers
            // a load of unvisited branches.
            if (HasLoadedChildren())
            {
                foreach (BrowserItemBase item in _children)
                {
                    item.ResetFiles();
                }
            }
        }

        public Boolean IsAncestorOf(Object childItem)
        {
            // Walks up the parent chain from the argument, counting the item itself as its own
            // ancestor; a non-item argument gives false.
            for (BrowserItemBase i = childItem as BrowserItemBase; i != null; i = i._parent)
            {
                if (i == this)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches the first segment against this item's name, ignoring case, and returns null on a
        /// mismatch. Otherwise it loads the children if needed and recurses into the child named by
        /// the next segment. It falls back to this item when no child matches or the next segment
        /// is blank. For example, on item A, "A;B;X" returns B when B exists but has no child X,
        /// and "A;" returns A.
        /// </summary>
        public BrowserItemBase GetNearestOffspring(String path)
        {
            int pos = path.IndexOf(NODE_SEPARATOR);
            String pathNode = pos < 0 ? path : path.Substring(0, pos);
            BrowserItemBase item = null;
            if (String.Equals(_name, pathNode, StringComparison.InvariantCultureIgnoreCase))
            {
                String remainingPath = pos < 0 ? null : path.Substring(pos + 1);
                if (remainingPath != null)
                {
                    int pos1 = remainingPath.IndexOf(NODE_SEPARATOR);
                    String remainingPathNode = pos1 < 0 ? remainingPath : remainingPath.Substring(0, pos1);
                    if (!String.IsNullOrWhiteSpace(remainingPathNode))
                    {
                        CheckChildrenLoaded();
                        foreach (BrowserItemBase child in _children)
                        {
                            if (String.Equals(child.Name, remainingPathNode, StringComparison.InvariantCultureIgnoreCase))
                            {
                                item = child.GetNearestOffspring(remainingPath);
                                break;
                            }
                        }
                    }
                }
                if (item == null)
                {
                    item = this;
                }
            }
            return item;
        }

        public Boolean HasStartAction(String action)
        {
            // The verbs come from ProcessStartInfo.Verbs, the shell verbs registered for the
            // file's type, and are read once and cached. When neither a file nor a directory path
            // is found they stay null, so the lookup is tried again on the next call.
            if (this._verbs == null)
            {
                // First time this has been called
                String path = null;
                if (this is FileModel)
                {
                    path = (this as FileModel).Info.FullName;
                }
                if (this is DirectoryModel)
                {
                    path = (this as DirectoryModel).Info.FullName;
                }
                if (!String.IsNullOrWhiteSpace(path))
                {
                    ProcessStartInfo psi = new ProcessStartInfo(path);
                    this._verbs = psi.Verbs;
                }
            }
            if (this._verbs != null)
            {
                foreach (String verb in this._verbs)
                {
                    // Verb names are matched ignoring case, so "Edit" and "edit" both count.
                    if (String.Equals(verb, action, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Protected methods
        /// <summary>
        /// Subclasses fill the given collection, which is the one Children exposes. The base
        /// version leaves the placeholder in place, so such an item always reads as unloaded.
        /// </summary>
        protected virtual void LoadChildren(ObservableCollection<BrowserItemBase> children)
        {
        }

        /// <summary>
        /// Each step divides by 1024 and stops at the first unit whose value is below 1024, with
        /// anything larger ending in TB. For example 5,242,880 bytes is 5120 KB, then 5 MB, shown
        /// as "5.00 MB".
        /// </summary>
        protected String GetSizeText(Int64 bytes)
        {
            if (bytes == 0)
            {
                return @"0 bytes";
            }

            // For example 1536 bytes gives 1.50 KB. Any size below 1024 bytes is shown as 1 KB.
            double size = bytes / 1024.0;
            if (size < 1024)
            {
                return FormatSizeText(Math.Max(size, 1), @"KB");
            }

            size /= 1024;
            if (size < 1024)
            {
                return FormatSizeText(size, @"MB");
            }

            size /= 1024;
            if (size < 1024)
            {
                return FormatSizeText(size, @"GB");
            }

            size /= 1024;
            return FormatSizeText(size, @"TB");
        }

        /// <summary>
        /// Always reports whole kilobytes with group separators. For example 3,072,000 bytes gives
        /// "3,000 KB", sizes of at most one kilobyte show "1 KB", and zero shows "0 KB".
        /// </summary>
        protected string GetKBSizeText(Int64 bytes)
        {
            if (bytes == 0)
            {
                return @"0 KB";
            }

            double size = bytes / 1024;
            if (size <= 1)
            {
                return @"1 KB";
            }
            return String.Format(@"{0:N0} KB", size);
        }

        protected Boolean HasLoadedChildren()
        {
            // Unloaded means exactly one child, and that child is the placeholder. An item that
            // loaded no children has a count of zero and counts as loaded.
            return _children.Count != 1 || !_children[0].Equals(Unvisited);
        }

        protected void CheckChildrenLoaded()
        {
            if (!HasLoadedChildren())
            {
                LoadChildren(_children);
            }
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Restores order after one child's display name changes, in a single pass. At each
        /// adjacent pair that is out of order, it moves the left item forward when the following
        /// item is also smaller than it. Otherwise it moves the right item back to its insertion
        /// point.
        /// </summary>
        private void SortChildren()
        {
            if (this is SpecialFolderModel)
            {
                return; //The special folders should stay in their order
            }

            int n = _children.Count;
            for (int i = 1; i < n; i++)
            {
                if (_children[i].CompareTo(_children[i - 1]) == -1)
                {
                    if (i + 1 < n && _children[i + 1].CompareTo(_children[i - 1]) == -1)
                    {
                        int pos;
                        for (pos = i + 1; pos < n - 1 && _children[i - 1].CompareTo(_children[pos]) == 1; pos++) { }
                        _children.Move(i - 1, pos - 1);
                    }
                    else
                    {
                        int pos;
                        for (pos = i - 1; pos >= 0 && _children[i].CompareTo(_children[pos]) == -1; pos--) { }
                        _children.Move(i, pos + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Shows fewer decimals as the number grows: 4.5 gives "4.50", 45.6 gives "45.6", and 456.7
        /// is floored to "456". The N formats use the current culture's separators.
        /// </summary>
        private String FormatSizeText(double size, String type)
        {
            if (size < 10)
            {
                return String.Format(@"{0:N2} {1}", size, type);
            }
            if (size < 100)
            {
                return String.Format(@"{0:N1} {1}", size, type);
            }
            return String.Format(@"{0:N0} {1}", Math.Floor(size), type);
        }
        #endregion
    }
}
