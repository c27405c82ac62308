using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using Ionic.Zip;

namespace UnifiedGUI.TDP.Model
{
    /// <summary>
    /// ZipToFile supports operations on a zip file saved to disk.
    /// </summary>
    public class ZipToFile : IZipFile, IZip
    {
        private readonly string _zipFile;
        /// <summary>
        /// Set through Cancel and cleared at the start of every operation, so a request made before
        /// an operation begins has no effect.
        /// </summary>
        private bool _isCancelling = false;     //Flags a cancellation request
        /// <summary>
        /// Set by a progress handler once it has cancelled; the operations read it to return false.
        /// </summary>
        private bool _hasCancelled = false;     //Indicats that a cancellation request has took place

        /// <summary>
        /// Construct a zip file that will read/write 
        /// on a zip file saved to disk.
        /// </summary>
        /// <param name="zipFile">A valid zip file path.</param>
        public ZipToFile(string zipFile)
        {
            // The path is kept even when the file is missing; an empty archive is then saved so
            // later Read calls find a valid zip.
            _zipFile = zipFile;

            // Only creates the file when absent, so an existing package is never truncated.
            if (!File.Exists(zipFile))
            {
                using (var zip = new ZipFile(_zipFile))
                {
                    zip.Save(_zipFile);
                }
            }
        }

        /// <summary>
        /// Setting this to true makes the next progress event of the running operation cancel it;
        /// the handler then resets it to false.
        /// </summary>
        public bool Cancel
        {
            set { _isCancelling = value; }
            get { return _isCancelling; }
        }

        /// <summary>
        /// Holds the message of the last caught exception or zip error; it is never cleared, so it
        /// can describe an earlier failure.
        /// </summary>
        public string LastError { private set; get; }

        /// <summary>
        /// Access the list of zip entries in the file.
        /// </summary>
        /// <returns>A list of entries in the zip file.</returns>
        public IEnumerable<ZipEntry> ListContents()
        {
            // A missing package yields an empty sequence rather than an exception.
            if (File.Exists(_zipFile))
            {
                using (var zip = ZipFile.Read(_zipFile))
                {
                    zip.ZipError += ZipErrorHandler;

                    // The archive stays open until enumeration ends or the enumerator is disposed;
                    // entries used after that refer to a closed file.
                    foreach (var entry in zip.Entries)
                    {
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if an entry with the specified name exists.
        /// Name comparisions are not case sensitive.
        /// </summary>
        /// <param name="name">Name of the entry.</param>
        /// <returns><b>true</b> if the entry exists.</returns>
        public bool HasEntry(string name)
        {
            // Returns false for a missing package instead of throwing.
            if (File.Exists(_zipFile))
            {
                using (var zip = ZipFile.Read(_zipFile))
                {
                    zip.ZipError += ZipErrorHandler;
                    
                    return zip.ContainsEntry(name);
                }
            }
            return false;
        }

        /// <summary>
        /// Extracts a single entry from the zip file.
        /// </summary>
        /// <param name="name">Name of entry to extract.</param>
        /// <param name="path">Directory to extract the entry to.</param>
        public void ExtractFile(string name, string path)
        {
            // Flags are reset before every operation so a stale request or result from a previous
            // call does not leak in.
            _hasCancelled = false;
            _isCancelling = false;
            using (var zip = ZipFile.Read(_zipFile))
            {
                zip.ZipError += ZipErrorHandler;
                zip.ReadProgress += ReadProgressHandler;

                // An unknown name gives null, and the null-conditional call makes the extract a
                // no-op.
                var entry = zip[name];
                entry?.Extract(path);
            }
        }

        /// <summary>
        /// extracts the contents of a single entry to a stream.
        /// </summary>
        /// <param name="name">Name of entry to extract.</param>
        /// <param name="outputStream">The stream to use to extract to</param>
        public void ExtractFile(string name, Stream outputStream)
        {
            _hasCancelled = false;
            _isCancelling = false;
            using (var zip = ZipFile.Read(_zipFile))
            {
                zip.ZipError += ZipErrorHandler;
                zip.ReadProgress += ReadProgressHandler;

                var entry = zip[name];
                entry?.Extract(outputStream);
            }
        }

        /// <summary>
        /// Extracts all files to the specified path.
        /// </summary>
        /// <param name="outputPath">Directory to place the extracted files in.</param>
        public void ExtractFiles(string outputPath)
        {
            _hasCancelled = false;
            _isCancelling = false;
            using (var zip = ZipFile.Read(_zipFile))
            {
                zip.ZipError += ZipErrorHandler;
                zip.ExtractProgress += ExtractProgressHandler;
                // Existing files in the output directory are overwritten without prompting.
                zip.ExtractAll(outputPath, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /// <summary>
        /// Adds a file to the package.
        /// </summary>
        /// <param name="file">The file path to add as an entry.</param>
        /// <param name="path">The path in the zip relative to the root.</param>
        public bool AddEntry(string file, string path)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                // Updating an existing archive saves in place; the else branch builds a new one at
                // the package path.
                if (File.Exists(_zipFile))
                {
                    using (var zip = ZipFile.Read(_zipFile))
                    {
                        zip.ZipError += ZipErrorHandler;
                        zip.AddProgress += AddProgressHandler;
                        zip.AddFile(file, path);
                        // The save handler is attached after the add, so cancelling during the add
                        // is seen by AddProgressHandler and during writing by this one.
                        zip.SaveProgress += SaveProgressHandler;
                        zip.Save();
                    }
                }
                else
                {
                    using (var zip = new ZipFile(_zipFile))
                    {
                        zip.ZipError += ZipErrorHandler;
                        zip.AddProgress += AddProgressHandler;
                        zip.AddFile(file, path);
                        zip.SaveProgress += SaveProgressHandler;
                        zip.Save(_zipFile);
                    }
                    // A package created by this call is deleted on cancel so no partial file is
                    // left; an existing package is left as written.
                    if (_hasCancelled)
                    {
                        File.Delete(_zipFile);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LastError = ex.Message;
                return false;
            }

            // Returns false when cancelled even though no exception was raised.
            return (_hasCancelled ? false : true);
        }

        /// <summary>
        /// Adds a stream as an entry to the package.
        /// </summary>
        /// <param name="name">Name of the stream.</param>
        /// <param name="modified">New modified date of the entry.</param>
        /// <param name="inputStream">Stream the get data from.</param>
        public bool AddEntry(string name, System.DateTime modified, Stream inputStream)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                if (File.Exists(_zipFile))
                {
                    using (var zip = ZipFile.Read(_zipFile))
                    {
                        zip.ZipError += ZipErrorHandler;
                        zip.AddProgress += AddProgressHandler;
                        // The modified time is set on the new entry before save so it is written
                        // to the archive.
                        zip.AddEntry(name, inputStream).ModifiedTime = modified;
                        zip.SaveProgress += SaveProgressHandler;
                        zip.Save();
                    }
                }
                else
                {
                    using (var zip = new ZipFile(_zipFile))
                    {
                        zip.ZipError += ZipErrorHandler;
                        zip.AddProgress += AddProgressHandler;
                        zip.AddEntry(name, inputStream).ModifiedTime = modified;
                        zip.SaveProgress += SaveProgressHandler;
                        zip.Save();
                    }
                    // Same rule as the file overload: a package newly created and then cancelled
                    // is removed.
                    if (_hasCancelled)
                    {
                        File.Delete(_zipFile);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
            return (_hasCancelled ? false : true);
        }

        /// <summary>
        /// remove the specified entry from the package.
        /// </summary>
        /// <param name="name">Entry to remove from the package.</param>
        /// <returns>true if no error occured.</returns>
        public bool RemoveEntry(string name)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                using (var zip = ZipFile.Read(_zipFile))
                {
                    zip.ZipError += ZipErrorHandler;
                    // Removal changes only the in-memory list; nothing reaches disk until Save.
                    zip.RemoveEntry(name);
                    zip.SaveProgress += SaveProgressHandler;
                    zip.Save();
                }
            }
            catch (System.Exception ex)
            {
                LastError = ex.Message;
                return false;
            }

            return (_hasCancelled ? false : true);
        }

        /// <summary>
        /// update a file entry in the package.
        /// </summary>
        /// <param name="file">File paath to item being updated.</param>
        /// <param name="path">Entry in the package to update.</param>
        /// <returns>true if no error occured.</returns>
        public bool UpdateEntry(string file, string path)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                using (var zip = ZipFile.Read(_zipFile))
                {
                    zip.ZipError += ZipErrorHandler;
                    // UpdateFile adds the entry when it is absent and replaces it when present.
                    zip.UpdateFile(file, path);
                    zip.SaveProgress += SaveProgressHandler;
                    zip.Save();
                }
            }
            catch (System.Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
            return (_hasCancelled ? false : true);
        }

        /// <summary>
        /// update a stream entry in the package.
        /// </summary>
        /// <param name="name">Entry in the package to update.</param>
        /// <param name="inputStream">New stream data for the item being updated.</param>
        /// <returns>true if no error occured.</returns>
        public bool UpdateEntry(string name, Stream inputStream)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                using (var zip = ZipFile.Read(_zipFile))
                {
                    zip.ZipError += ZipErrorHandler;
                    // Replaces the entry's data with the stream, adding it when no entry has that
                    // name.
                    zip.UpdateEntry(name, inputStream);
                    zip.SaveProgress += SaveProgressHandler;
                    zip.Save();
                }
            }
            catch (System.Exception ex)
            {
                LastError = ex.Message;
                return false;
            }

            return (_hasCancelled ? false : true);
        }
 
        /// <summary>
        /// add a directory  in the package.
        /// </summary>
        /// <param name="directoryName">New directory in the package.</param>
        /// <returns>true if no error occured.</returns>
        public bool AddDirectory(string directoryName)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                if (File.Exists(_zipFile))
                {
                    using (var zip = ZipFile.Read(_zipFile))
                    {
                        // The name is added as a directory entry only; no files are included.
                        zip.AddDirectoryByName(directoryName);
                        zip.SaveProgress += SaveProgressHandler;
                        zip.Save();
                    }
                }
                else
                {
                    // With no existing package, a new archive holding only the directory is
                    // written.
                    using (var zip = new ZipFile(_zipFile))
                    {
                        zip.AddDirectoryByName(directoryName);
                        zip.Save();
                    }
                }
            }
            catch (System.Exception ex)
            {
                LastError = ex.Message;
                return false;
            }

            return (_hasCancelled ? false : true);
        }

        /// <summary>
        /// GetDirectoryEntries gets all the entries that are contained in
        /// the specified directory.
        /// </summary>
        /// <param name="directoryName">The directory to extract entires from.</param>
        /// <returns>an array of strings containing the names of entries
        /// in that directory.</returns>
        public string[] GetDirectoryEntries(string directoryName)
        {
            string[] names;
            using(var zip = ZipFile.Read(_zipFile))
            {
                // Selects every entry below the given directory, sub-folders and their contents
                // included, but not the directory entry itself; an empty directory gives an empty
                // array.
                ICollection<ZipEntry> entries = zip.Entries.Where(e => e.FileName != directoryName && e.FileName.StartsWith(directoryName)).ToList();

                names = new string[entries.Count];
                int index = 0;
                foreach (ZipEntry entry in entries)
                {
                    names[index++] = entry.FileName;
                }
            }

            return names;
        }

        /// <summary>
        /// RemoveDirectory removes the specified directory and ALL the entries
        /// contained in that directory from teh zip package.
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public bool RemoveDirectory(string directoryName)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                using (var zip = ZipFile.Read(_zipFile))
                {
                    zip.ZipError += ZipErrorHandler;
                    // Entries below the directory (all of them) are removed first, then the
                    // directory entry itself.
                    zip.RemoveEntries(zip.Entries.Where(e => e.FileName != directoryName && e.FileName.StartsWith(directoryName)).ToList());
                    zip.RemoveEntry(directoryName);
                    zip.SaveProgress += SaveProgressHandler;
                    zip.Save();
                }
            }
            catch (System.Exception ex)
            {
                LastError = ex.Message;
                return false;
            }

            return (_hasCancelled ? false : true);
        }

        /// <summary>
        /// Update the progress during a save operation.
        /// See if we need to cancel it.
        /// </summary>
        /// <param name="sender">Not Used.</param>
        /// <param name="e">Progress information.</param>
        private void SaveProgressHandler(object sender, SaveProgressEventArgs e)
        {
            // Cancels at the first progress event after a request, then clears the request so it
            // is used once.
            if (_isCancelling)
            {
                _hasCancelled = true;
                _isCancelling = false;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Update the progress during a read operation.
        /// See if we need to cancel it.
        /// </summary>
        /// <param name="sender">Not Used.</param>
        /// <param name="e">Progress information.</param>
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

        /// <summary>
        /// Update the progress during a add operation.
        /// See if we need to cancel it.
        /// </summary>
        /// <param name="sender">Not Used.</param>
        /// <param name="e">Progress information.</param>
        private void AddProgressHandler(object sender, AddProgressEventArgs e)
        {
            if (_isCancelling)
            {
                _hasCancelled = true;
                _isCancelling = false;
                e.Cancel = true;
            }
        }

        private void ZipErrorHandler(object sender, ZipErrorEventArgs e)
        {
            // Records the message, preferring the exception, and cancels the operation on any
            // entry error.
            LastError = e.Exception == null ? e.ToString() : e.Exception.Message;
            e.Cancel = true;
        }
    }
}
