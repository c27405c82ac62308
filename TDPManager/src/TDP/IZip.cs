/*
 * Contracts for editing a zip archive: listing, checking, adding, updating, removing and
 * extracting entries and directories, with a Cancel flag for long operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace TDPManager.TDP
{
    internal interface IZip
    {
        #region Public properties
        bool Cancel { get; set; }
        #endregion

        #region Methods
        IEnumerable<ZipEntry> ListContents();
        bool HasEntry(string name);
        void RemoveEntry(string name);
        void ExtractFiles(string outputPath);
        bool AddDirectory(string directoryName);
        void RemoveDirectory(string directoryName);
        string[] GetDirectoryEntries(string directoryName);
        bool AddEntry(string name, DateTime modified, Stream inputStream);
        bool UpdateEntry(string name, Stream inputStream);
        void ExtractFile(string name, Stream outputStream);
        #endregion
    }

    /// <summary>
    /// Extends the stream-based operations with variants that read from or write to file paths.
    /// </summary>
    internal interface IZipFile : IZip
    {
        #region Methods
        void ExtractFile(string name, string path);
        bool AddEntry(string name, string path);
        bool UpdateEntry(string name, string path);
        #endregion
    }
}
