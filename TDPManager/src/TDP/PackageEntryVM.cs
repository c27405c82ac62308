using System;

namespace TDPManager.TDP
{
    /// <summary>
    /// Row model for one entry. Flag changes are written back through the callbacks.
    /// </summary>
    internal class PackageEntryVM
    {
        /// <summary>
        /// Create an entry view model.
        /// </summary>
        /// <param name="packageEntry">The package entry to represent.</param>
        /// <param name="isRoot">Whether this entry is the root component of the package.</param>
        /// <param name="isAttached">Whether this entry is attached to the package.</param>
        /// <param name="setRoot">Function to set the entry as root component of the package.</param>
        /// <param name="setAttached">Function to set the entry as attachment to the package.</param>
        public PackageEntryVM(IPackageEntry packageEntry, 
                              bool isRoot, 
                              bool isAttached,
                              Action<string, bool> setRoot,
                              Action<string, bool> setAttached)
        {
            _packageEntry = packageEntry;
            _isRoot = isRoot;
            _isAttached = isAttached;
            _setRoot = setRoot;
            _setAttached = setAttached;
        }

        public string Name
        {
            get { return _packageEntry.Name; }
        }

        public string Size
        {
            get { return _packageEntry.Size; }
        }

        public string LastModified
        {
            get { return _packageEntry.LastModified; }
        }

        public bool IsRoot
        {
            get { return _isRoot; }
            set
            {
                // The local value is set before the callback runs. A callback that fails leaves
                // the row showing the new value anyway.
                _isRoot = value;
                _setRoot(Name, _isRoot);
            } 
        }

        public bool IsAttached
        {
            get { return _isAttached; }
            set
            {
                // The same ordering applies here: the row is updated first, then the change is
                // written through the callback.
                _isAttached = value;
                _setAttached(Name, _isAttached);
            }
        }
        
        private readonly IPackageEntry _packageEntry;
        private Action<string, bool> _setRoot;
        private Action<string, bool> _setAttached;

        private bool _isRoot;
        private bool _isAttached;
    }
}
