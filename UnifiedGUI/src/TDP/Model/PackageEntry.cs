/*
 * Holds a read-only snapshot of one zip package item: its name, byte size, modification time and
 * directory flag. The constructor also builds the size and time display strings once, so every
 * getter just returns a stored field.
 */
using System;

namespace UnifiedGUI.TDP.Model
{
    /// <summary>
    /// PackageEntry defines an item in the zip package that
    /// has some state information like it's size, filetype, etc.
    /// </summary>
    internal class PackageEntry : IPackageEntry
    {
        private readonly string _name;
        private readonly long _size;
        private readonly string _sizeText;
        private readonly DateTime _lastModified;
        private readonly string _lastModifiedText;
        private readonly bool _isDirectory;

        public PackageEntry(
            string name,
            long size,
            DateTime modified,
            bool isDirectory)
        {
            _name = name;
            _size = size;
            _lastModified = modified;
            _isDirectory = isDirectory;
            // Directories get an empty text. Files under 1024 bytes show 1 KB, and larger ones
            // round down, so 2560 bytes gives 2 KB.
            _sizeText = isDirectory ? "" : ((size < 1024 ? 1 : size / 1024)).ToString() + " KB";
            // Uses the current culture's short date and time patterns, joined by a space.
            _lastModifiedText = modified.ToShortDateString() + " " + modified.ToShortTimeString();
        }

        public string Name
        {
            get { return _name; }
        }

        public long Size
        {
            get { return _size; }
        }

        public string SizeText
        {
            get { return _sizeText; }
        }

        public DateTime LastModified
        {
            get { return _lastModified; }
        }

        public string LastModifiedText
        {
            get { return _lastModifiedText; }
        }

        public bool IsDirectory
        {
            get { return _isDirectory; }
        }
    }
}
