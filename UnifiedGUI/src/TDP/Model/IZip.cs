/*
 * Zip archive contract built on DotNetZip ZipEntry. It lists, tests, adds, updates, removes and
 * extracts entries through streams and manages directories. It has a settable Cancel flag and
 * LastError text.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace UnifiedGUI.TDP.Model
{
  interface IZip
  {
    bool Cancel { get; set; }

    string LastError { get; }

    IEnumerable<ZipEntry> ListContents();

    bool HasEntry(string name);

    bool RemoveEntry(string name);

    void ExtractFiles(string outputPath);

    bool AddDirectory(string directoryName);

    bool RemoveDirectory(string directoryName);

    string[] GetDirectoryEntries(string directoryName);

    bool AddEntry(string name, DateTime modified, Stream inputStream);

    bool UpdateEntry(string name, Stream inputStream);

    void ExtractFile(string name, Stream outputStream);
  }
}
