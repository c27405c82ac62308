/*
 * Performs archive work on a zip file named by path, using DotNetZip. Operations open the file
 * afresh with ZipFile.Read, or create a new ZipFile when adding to a missing file, then save and
 * dispose the archive at the end instead of keeping it between calls. Setting Cancel marks a
 * request; the next progress event turns it into a recorded cancellation and stops the library,
 * and the add, update and directory methods then return false. Every operation clears both flags
 * when it starts, so a request only reaches the operation already running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace TDPManager.TDP
{
    public class ZipToFile : IZipFile, IZip
    {
        /// <summary>
        /// Only stores the path; nothing is read or created until an operation runs.
        /// </summary>
        public ZipToFile(string zipFile)
        {
            _zipFile = zipFile;
        }

        /// <summary>
        /// Setting true asks the running operation to stop; a progress handler clears the request
        /// once it acts on it, and each operation clears it when it starts.
        /// </summary>
        public bool Cancel
        {
            get { return _isCancelling; }
            set { _isCancelling = value; }
        }

        /// <summary>
        /// Yields nothing for a missing file. The archive stays open while the caller enumerates
        /// and is disposed when enumeration ends or is abandoned.
        /// </summary>
        public IEnumerable<ZipEntry> ListContents()
        {
            if (File.Exists(_zipFile))
            {
                using (var archive = ZipFile.Read(_zipFile))
                {
                    archive.ZipError += ZipErrorHandler;
                    foreach (ZipEntry entry in archive.Entries)
                    {
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// False for a missing file, so a package without a file counts as having no manifest.
        /// </summary>
        public bool HasEntry(string name)
        {
            if (File.Exists(_zipFile))
            {
                using (var archive = ZipFile.Read(_zipFile))
                {
                    archive.ZipError += ZipErrorHandler;
                    return archive.ContainsEntry(name);
                }
            }
            // else == !File.Exists(_zipFile)
            return false;
        }

        /// <summary>
        /// Does nothing when the name is not found or when the entry's path would end up outside
        /// path.
        /// </summary>
        public void ExtractFile(string name, string path)
        {
            _hasCancelled = false;
            _isCancelling = false;

            using (var archive = ZipFile.Read(_zipFile))
            {
                archive.ZipError += ZipErrorHandler;
                archive.ReadProgress += ReadProgressHandler;
                ZipEntry zipEntry = archive[name];
                if (zipEntry != null && IsWithinFolder(path, zipEntry.FileName))
                    zipEntry.Extract(path);
            }
        }

        /// <summary>
        /// No folder check here, since the entry goes to a stream rather than the file system.
        /// </summary>
        public void ExtractFile(string name, Stream outputStream)
        {
            _hasCancelled = false;
            _isCancelling = false;

            using (var archive = ZipFile.Read(_zipFile))
            {
                archive.ZipError += ZipErrorHandler;
                archive.ReadProgress += ReadProgressHandler;
                ZipEntry zipEntry = archive[name];
                if (zipEntry != null)
                    zipEntry.Extract(outputStream);
            }
        }

        /// <summary>
        /// Stops between entries once a cancellation has been recorded, skips entries that would
        /// land outside outputPath, and overwrites existing files without asking.
        /// </summary>
        public void ExtractFiles(string outputPath)
        {
            _hasCancelled = false;
            _isCancelling = false;

            using (var archive = ZipFile.Read(_zipFile))
            {
                archive.ZipError += ZipErrorHandler;
                archive.ExtractProgress += ExtractProgressHandler;
                foreach (ZipEntry entry in archive.Entries)
                {
                    if (_hasCancelled)
                        break;
                    if (!IsWithinFolder(outputPath, entry.FileName))
                        continue;
                    entry.Extract(outputPath, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        /// <summary>
        /// Resolves both paths in full and requires the target to start with the base folder,
        /// ignoring case. With folder C:\out, "a/b.txt" resolves to C:\out\a\b.txt and passes,
        /// while "../x.txt" resolves to C:\x.txt and fails; an empty folder means the current
        /// directory.
        /// </summary>
        private static bool IsWithinFolder(string folder, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator keeps a sibling such as C:\outer\f from passing as inside
            // C:\out.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds the disk file under the archive folder path, creating the archive when it does not
        /// exist yet; any exception returns false.
        /// </summary>
        public bool AddEntry(string file, string path)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;

                if (File.Exists(_zipFile))
                {
                    using (var archive = ZipFile.Read(_zipFile))
                    {
                        archive.ZipError += ZipErrorHandler;
                        archive.AddProgress += AddProgressHandler;
                        archive.AddFile(file, path);
                        archive.SaveProgress += SaveProgressHandler;
                        archive.Save();
                    }
                }
                else
                {
                    using (var archive = new ZipFile(_zipFile))
                    {
                        archive.ZipError += ZipErrorHandler;
                        archive.AddProgress += AddProgressHandler;
                        archive.AddFile(file, path);
                        archive.SaveProgress += SaveProgressHandler;
                        archive.Save(_zipFile);
                    }
                    // A cancelled add to a newly created archive deletes the file again, so a
                    // cancelled first add leaves no package file.
                    if (_hasCancelled)
                        File.Delete(_zipFile);
                }
            }
            catch
            {
                return false;
            }
            // True only if no exception occurred and no cancellation was recorded during the add
            // or save.
            return !_hasCancelled;
        }

        /// <summary>
        /// Stream variant: the entry gets the given name and modification time; otherwise it
        /// behaves like the file variant, including the cleanup after a cancelled first add.
        /// </summary>
        public bool AddEntry(string name, DateTime modified, Stream inputStream)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;

                if (File.Exists(_zipFile))
                {
                    using (var archive = ZipFile.Read(_zipFile))
                    {
                        archive.ZipError += ZipErrorHandler;
                        archive.AddProgress += AddProgressHandler;
                        archive.AddEntry(name, inputStream).ModifiedTime = modified;
                        archive.SaveProgress += SaveProgressHandler;
                        archive.Save();
                    }
                }
                else
                {
                    using (var archive = new ZipFile(_zipFile))
                    {
                        archive.ZipError += ZipErrorHandler;
                        archive.AddProgress += AddProgressHandler;
                        archive.AddEntry(name, inputStream).ModifiedTime = modified;
                        archive.SaveProgress += SaveProgressHandler;
                        archive.Save();
                    }
                    if (_hasCancelled)
                        File.Delete(_zipFile);
                }
            }
            catch
            {
                return false;
            }
            return !_hasCancelled;
        }

        /// <summary>
        /// Unlike the add and update methods, exceptions here propagate to the caller and a
        /// cancellation is not reported.
        /// </summary>
        public void RemoveEntry(string name)
        {
            _hasCancelled = false;
            _isCancelling = false;

            using (var archive = ZipFile.Read(_zipFile))
            {
                archive.ZipError += ZipErrorHandler;
                archive.RemoveEntry(name);
                archive.SaveProgress += SaveProgressHandler;
                archive.Save();
            }
        }

        /// <summary>
        /// Adds or replaces the file under path in an archive that must already exist; exceptions
        /// and cancellation both return false.
        /// </summary>
        public bool UpdateEntry(string file, string path)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;

                using (var archive = ZipFile.Read(_zipFile))
                {
                    archive.ZipError += ZipErrorHandler;
                    archive.UpdateFile(file, path);
                    archive.SaveProgress += SaveProgressHandler;
                    archive.Save();
                }
            }
            catch
            {
                return false;
            }
            return !_hasCancelled;
        }

        /// <summary>
        /// Adds or replaces the named entry with the stream's data;
        /// TechnicalDataPackage.SaveManifest writes the manifest through this method.
        /// </summary>
        public bool UpdateEntry(string name, Stream inputStream)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;

                using (var archive = ZipFile.Read(_zipFile))
                {
                    archive.ZipError += ZipErrorHandler;
                    archive.UpdateEntry(name, inputStream);
                    archive.SaveProgress += SaveProgressHandler;
                    archive.Save();
                }
            }
            catch
            {
                return false;
            }
            return !_hasCancelled;
        }

        /// <summary>
        /// Adds a named directory entry without any files. Returns false on any exception or on
        /// cancellation; no error handler is attached.
        /// </summary>
        public bool AddDirectory(string directoryName)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                if (File.Exists(_zipFile))
                {
                    using (var archive = ZipFile.Read(_zipFile))
                    {
                        archive.AddDirectoryByName(directoryName);
                        archive.SaveProgress += SaveProgressHandler;
                        archive.Save();
                    }
                }
                else
                {
                    using (var archive = new ZipFile(_zipFile))
                    {
                        archive.AddDirectoryByName(directoryName);
                        archive.Save();
                    }
                }
            }
            catch
            {
                return false;
            }
            return !_hasCancelled;
        }

        /// <summary>
        /// Returns the names of all entries below directoryName, sub-folders and their contents
        /// included, but not the directory entry itself. The result is empty when nothing matches.
        /// </summary>
        public string[] GetDirectoryEntries(string directoryName)
        {
            using (var archive = ZipFile.Read(_zipFile))
            {
                // Prefix match on the stored name: for "docs/" it keeps "docs/a.txt" and
                // "docs/img/b.png" but not "docs/" itself. Names ending in "/", as PackageModel
                // builds them, keep a sibling such as "docs2/" out.
                ICollection<ZipEntry> entries = archive.Entries.Where(e => e.FileName != directoryName && e.FileName.StartsWith(directoryName)).ToList();

                string[] entryNames = new string[entries.Count];
                int index = 0;
                foreach (ZipEntry entry in entries)
                {
                    entryNames[index++] = entry.FileName;
                }
                return entryNames;
            }
        }

        /// <summary>
        /// Contained entries (all below directoryName) are removed first and the directory entry
        /// itself second, all saved in one pass.
        /// </summary>
        public void RemoveDirectory(string directoryName)
        {
            _hasCancelled = false;
            _isCancelling = false;

            using (var archive = ZipFile.Read(_zipFile))
            {
                archive.ZipError += ZipErrorHandler;
                // Uses the same filter as GetDirectoryEntries, so the names TechnicalDataPackage
                // removes from its contents and manifest match the entries removed here.
                archive.RemoveEntries(archive.Entries.Where(e => e.FileName != directoryName && e.FileName.StartsWith(directoryName)).ToList());
                archive.RemoveEntry(directoryName);
                archive.SaveProgress += SaveProgressHandler;
                archive.Save();
            }
        }

        /// <summary>
        /// All four progress handlers work alike: the first event after a request records the
        /// cancellation, clears the request and tells the library to stop.
        /// </summary>
        private void SaveProgressHandler(object sender, SaveProgressEventArgs e)
        {
            if (_isCancelling)
            {
                _hasCancelled = true;
                _isCancelling = false;
                e.Cancel = true;
            }
        }

        private void ReadProgressHandler(object sender, ReadProgressEventArgs e)
        {
            if (_isCancelling)
            {
                _hasCancelled = true;
                _isCancelling = false;
                e.Cancel = true;
            }
        }

        private void ExtractProgressHandler(object sender, ExtractProgressEventArgs e)
        {
            if (_isCancelling)
            {
                _hasCancelled = true;
                _isCancelling = false;
                e.Cancel = true;
            }
        }

        private void AddProgressHandler(object sender, AddProgressEventArgs e)
        {
            if (_isCancelling)
            {
                _hasCancelled = true;
                _isCancelling = false;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Any error the library reports through this event cancels the operation.
        /// </summary>
        private void ZipErrorHandler(object sender, ZipErrorEventArgs e)
        {
            e.Cancel = true;
        }

        private readonly string _zipFile;
        /// <summary>
        /// Pending request set through Cancel, cleared by the handler that acts on it.
        /// </summary>
        private bool _isCancelling;
        /// <summary>
        /// Whether the current operation was stopped by a request; read for the return values and
        /// by ExtractFiles between entries.
        /// </summary>
        private bool _hasCancelled;
    }
}
