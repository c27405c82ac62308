/*
 * Immutable display record for one archive entry; the constructor formats size and modification
 * time into strings once, and the properties only return them.
 */
using System;

namespace TDPManager.TDP
{
    /// <summary>
    /// A package managed 'file' or directory.
    /// </summary>
    internal class PackageEntry : IPackageEntry
    {
        public PackageEntry(string name, 
                            long size, 
                            DateTime modified, 
                            bool isDirectory)
        {
            _name = name;
            // Directories get an empty size; files show whole kilobytes rounded down, with
            // anything under 1024 bytes shown as 1, so 0 or 500 bytes give "1 KB" and 3000 bytes
            // give "2 KB".
            _size = isDirectory
                ? "" 
                : (size < 1024L ? 1L : (size / 1024L)).ToString() + " KB";
            _lastModified = modified.ToShortDateString() + " " + modified.ToShortTimeString();
            _isDirectory = isDirectory;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Size
        {
            get { return _size; }
        }

        public string LastModified
        {
            get { return _lastModified; }
        }

        public bool IsDirectory
        {
            get { return _isDirectory; }
        }

        private readonly string _name;
        private readonly string _size;
        private readonly string _lastModified;
        private readonly bool _isDirectory;
    }
}
