using System;
using System.Collections.ObjectModel;
using System.IO;

namespace TDPManager.TDP
{
    /// <summary>
    /// Interface for TDP container files.
    /// </summary>
    internal class TechnicalDataPackage
    {
        /// <summary>
        /// The manifest is read or rebuilt straight away. Contents load lazily.
        /// </summary>
        public TechnicalDataPackage(Stream packageStream)
        {
            _tdpArchive = new ZipStream(packageStream);
            InitialiseManifest();
        }

        public TechnicalDataPackage(string packageFile)
        {
            _tdpArchive = new ZipToFile(packageFile);
            InitialiseManifest();
        }

        /// <summary>
        /// Content of the package.
        /// </summary>
        public ObservableCollection<IPackageEntry> Contents
        {
            get
            {
                if (!_isContentsInitialised)
                {
                    // Lazy load contents on request only:
                    _isContentsInitialised = true;
                    // The manifest entry is hidden from the listed contents.
                    foreach (var entry in _tdpArchive.ListContents())
                    {
                        if (entry.FileName != PackageManifest.NAME)
                        {
                            _contents.Add(new PackageEntry(entry.FileName, entry.UncompressedSize, entry.LastModified, entry.IsDirectory));
                        }
                    }
                }
                return _contents;
            }
        }

        /// <summary>
        /// True if the ongoing operation should be cancelled.
        /// </summary>
        public bool Cancel
        {
            get { return _tdpArchive.Cancel; }
            set { _tdpArchive.Cancel = value; }
        }

        /// <summary>
        /// Replaces the archive and drops the cached contents and the manifest, so both are rebuilt
        /// from the new stream.
        /// </summary>
        public void UpdateStream(Stream packageStream)
        {
            _tdpArchive = new ZipStream(packageStream);

            _contents.Clear();
            _isContentsInitialised = false;
            _manifest = null;

            InitialiseManifest();
        }

        /// <summary>
        /// Points the archive at a package file that has been moved to newPath. Contents and the
        /// manifest are kept.
        /// </summary>
        public void Rename(string newPath)
        {
            _tdpArchive = new ZipToFile(newPath);
        }

        public bool IsRoot(string name)
        {
            return _manifest.IsRoot(name);
        }

        public bool IsAttached(string name)
        {
            return _manifest.IsAttached(name);
        }

        public void SetRoot(string name, bool isRoot)
        {
            _manifest.SetRoot(name, isRoot);
        }

        public void SetAttached(string name, bool isAttached)
        {
            _manifest.SetAttached(name, isAttached);
        }

        public string[] GetRootFiles()
        {
            return _manifest.GetRootFiles();
        }

        public void ExtractFile(string name, Stream outputStream)
        {
            _tdpArchive.ExtractFile(name, outputStream);
        }

        public void ExtractFile(string name, string path)
        {
            (_tdpArchive as IZipFile).ExtractFile(name, path);
        }

        public bool AddToPackage(string name, Stream inputStream, DateTime modified)
        {
            var entry = new PackageEntry(name, inputStream.Length, modified, false);
            // The first entry added to an empty package becomes the root. Contents are read before
            // the archive changes, so their first read does not list the new entry as well.
            bool isRoot = Contents.Count == 0;
            if (!_tdpArchive.AddEntry(name, modified, inputStream))
                return false;

            _manifest.AddEntry(name, isRoot);
            Contents.Add(entry);
            return true;
        }

        public bool AddToPackage(string file, string path)
        {
            bool isRoot = Contents.Count == 0;
            if (!(_tdpArchive as IZipFile).AddEntry(file, path))
                return false;

            var info = new FileInfo(file);
            // The name must match the archive entry name, so the manifest and the contents agree.
            string name = Path.Combine(path, Path.GetFileName(file));

            _manifest.AddEntry(name, isRoot);
            Contents.Add(
                new PackageEntry(name, info.Length, info.LastWriteTime, false));
            return true;
        }
        
        public bool AddDirectory(string directoryName, DateTime modified)
        {
            // Read before the archive changes, as in AddToPackage.
            var contents = Contents;
            if (!_tdpArchive.AddDirectory(directoryName))
                return false;

            // Directories go into Contents but get no manifest record.
            var entry = new PackageEntry(directoryName, 0, modified, true);
            contents.Add(entry);
            return true;
        }

        /// <summary>
        /// Extract file to given path.
        /// </summary>
        public void ExtractFiles(string path)
        {
            _tdpArchive.ExtractFiles(path);

            // The manifest is extracted with everything else. It is deleted afterwards so only
            // package documents remain.
            File.Delete(Path.Combine(path, PackageManifest.NAME));
        }

        /// <param name="entry">An IPackageEntry obtained from the Contents of this TDP.</param>
        public void Remove(IPackageEntry entry)
        {
            // Removing from the manifest triggers SaveManifest before the entry itself leaves the
            // archive.
            Contents.Remove(entry);
            _manifest.Remove(entry.Name);
            _tdpArchive.RemoveEntry(entry.Name);
        }

        /// <param name="entryName">Name of an entry in this TDP.</param>
        public void Remove(string entryName)
        {
            // [1] If a directory is being removed, remove contents too:
            IPackageEntry entry = GetEntryForName(entryName);
            // A name not in Contents makes entry null, and this line then throws.
            if (entry.IsDirectory)
            {
                // Names are read before removal, because afterwards the archive no longer holds
                // them.
                string[] directoryNames = _tdpArchive.GetDirectoryEntries(entryName);
                _tdpArchive.RemoveDirectory(entryName);

                // Remove subdirectories and files:
                foreach (string name in directoryNames)
                {
                    // Update gui:
                    Contents.Remove(GetEntryForName(name));

                    // Update manifest:
                    _manifest.Remove(name);
                }

                Contents.Remove(GetEntryForName(entryName));
            }
            else
            {
                // [2] Update gui:
                Contents.Remove(entry);

                // [3] Update manifest:
                _manifest.Remove(entryName);

                // [4] Remove entry from TDP:
                _tdpArchive.RemoveEntry(entryName);
            }
        }

        /// <summary>
        /// Writes the manifest back into the archive as manifest.xml. It runs on every manifest
        /// change.
        /// </summary>
        public void SaveManifest()
        {
            using (var memStream = new MemoryStream())
            {
                _manifest.Save(memStream);
                memStream.Position = 0;
                _tdpArchive.UpdateEntry(PackageManifest.NAME, memStream);
            }
        }

        private void InitialiseManifest()
        {
            // IF manifest exists:
            if (_tdpArchive.HasEntry(PackageManifest.NAME))
            {
                // Attempt extracting it to memory:
                try
                {
                    // Extract manifest to memory stream:
                    using (var memStream = new MemoryStream())
                    {
                        _tdpArchive.ExtractFile(PackageManifest.NAME, memStream);
                        // Rewound so deserialisation reads from the start.
                        memStream.Position = 0;

                        // Process manifest:
                        _manifest = new PackageManifest(memStream);
                    }
                }
                catch
                {
                    // A manifest that cannot be read is treated as missing and rebuilt.
                    _manifest = null;
                }
            }

            // IF manifest destroyed or didn't exist:
            if (_manifest == null)
            {
                // Create new manifest:
                _manifest = new PackageManifest();

                // Add Contents to fresh manifest
                // (only valid as package is initialised):
                foreach (var entry in Contents)
                {
                    // A rebuilt manifest marks every existing entry as root, directories included.
                    _manifest.AddEntry(entry.Name, true);
                }
            }

            // Subscribed last, so building a new manifest does not write it back.
            _manifest.ModifiedHandler += SaveManifest;
        }

        private IPackageEntry GetEntryForName(string entryName)
        {
            foreach (var entry in Contents)
            {
                if (entry.Name == entryName)
                {
                    return entry;
                }
            }
            return null;
        }

        private IZip _tdpArchive;
        private IPackageManifest _manifest;

        private bool _isContentsInitialised;
        private ObservableCollection<IPackageEntry> _contents = new ObservableCollection<IPackageEntry>();
    }
}
