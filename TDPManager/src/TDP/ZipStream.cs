/*
 * Edits a zip archive held in a caller-supplied Stream, using the DotNetZip library. Every
 * operation rewinds the stream and parses the archive afresh. Changes to a non-empty archive are
 * saved into a MemoryStream and then copied back over the original, so a cancelled save leaves the
 * original bytes untouched. Cancellation is cooperative: setting Cancel during an operation makes
 * the next progress event stop the library and mark the operation cancelled. Operations that
 * support this clear both flags when they start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace TDPManager.TDP
{
    public class ZipStream : IZip
    {
        #region Data members
        /// <summary>
        /// Not owned here: it is never disposed, only rewound, rewritten and truncated.
        /// </summary>
        private readonly Stream _zipStream;
        /// <summary>
        /// _isCancelling is the pending request; _hasCancelled records that a handler acted on it
        /// during the current operation.
        /// </summary>
        private bool _isCancelling;
        private bool _hasCancelled;
        #endregion

        #region Constructors
        public ZipStream(Stream zipStream) { _zipStream = zipStream; }
        #endregion


        #region Public properties
        /// <summary>
        /// Operations reset this flag when they start, so it only takes effect when set while an
        /// operation is running.
        /// </summary>
        public bool Cancel
        {
            get { return _isCancelling; }
            set { _isCancelling = value; }
        }
        #endregion

        #region Zip util methods
        /// <summary>
        /// An iterator: nothing is read until enumeration starts, and the archive stays open until
        /// enumeration finishes or the enumerator is disposed. An empty stream yields no entries.
        /// </summary>
        public IEnumerable<ZipEntry> ListContents()
        {
            if (_zipStream.Length > 0)
            {
                _zipStream.Position = 0;
                using (var zipFile = ZipFile.Read(_zipStream))
                {
                    zipFile.ZipError += ZipErrorHandler;
                    foreach (var entry in zipFile.Entries)
                    {
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// An empty stream is treated as an archive with no entries.
        /// </summary>
        public bool HasEntry(string name)
        {
            if (_zipStream.Length > 0)
            {
                _zipStream.Position = 0;
                using (var zipFile = ZipFile.Read(_zipStream))
                {
                    zipFile.ZipError += ZipErrorHandler;
                    return zipFile.ContainsEntry(name);
                }
            }

            return false;
        }

        public void ExtractFile(string name, Stream outputStream)
        {
            _hasCancelled = false;
            _isCancelling = false;
            _zipStream.Position = 0;
            using (var zipFile = ZipFile.Read(_zipStream))
            {
                zipFile.ZipError += ZipErrorHandler;
                zipFile.ReadProgress += ReadProgressHandler;
                // A name not in the archive leaves the output stream untouched.
                var zipEntry = zipFile[name];
                if (zipEntry != null)
                {
                    zipEntry.Extract(outputStream);
                }
            }
        }

        public void ExtractFiles(string outputPath)
        {
            _hasCancelled = false;
            _isCancelling = false;
            _zipStream.Position = 0;
            using (var zipFile = ZipFile.Read(_zipStream))
            {
                zipFile.ZipError += ZipErrorHandler;
                zipFile.ExtractProgress += ExtractProgressHandler;
                // Existing files in the output folder are overwritten without asking.
                zipFile.ExtractAll(outputPath, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public bool AddEntry(string name, DateTime modified, Stream inputStream)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                // Zero length means there is no archive yet. A new one is then written straight
                // into the stream, so a cancelled save is undone by truncating the stream to zero.
                if (_zipStream.Length > 0)
                {
                    using (var tempStream = new MemoryStream())
                    {
                        _zipStream.Position = 0;
                        using (var zipFile = ZipFile.Read(_zipStream))
                        {
                            zipFile.ZipError += ZipErrorHandler;
                            zipFile.AddProgress += AddProgressHandler;
                            // The entry's timestamp is set to the given time rather than the time
                            // of adding.
                            zipFile.AddEntry(name, inputStream).ModifiedTime = modified;
                            zipFile.SaveProgress += SaveProgressHandler;
                            zipFile.Save(tempStream);
                        }

                        CopyToZipStream(tempStream);
                    }
                }
                else
                {
                    using (var zipFile = new ZipFile())
                    {
                        zipFile.ZipError += ZipErrorHandler;
                        zipFile.AddProgress += AddProgressHandler;
                        zipFile.AddEntry(name, inputStream).ModifiedTime = modified;
                        zipFile.SaveProgress += SaveProgressHandler;
                        zipFile.Save(_zipStream);
                    }

                    if (_hasCancelled)
                    {
                        _zipStream.SetLength(0);
                    }
                }
            }
            catch
            {
                return false;
            }

            // False on any exception or when a progress handler cancelled the operation.
            return !_hasCancelled;
        }

        /// <summary>
        /// Unlike the add and update methods, this method lets exceptions reach the caller.
        /// </summary>
        public void RemoveEntry(string name)
        {
            _hasCancelled = false;
            _isCancelling = false;
            using (var tempStream = new MemoryStream())
            {
                _zipStream.Position = 0;
                using (var zipFile = ZipFile.Read(_zipStream))
                {
                    zipFile.ZipError += ZipErrorHandler;
                    zipFile.RemoveEntry(name);
                    zipFile.SaveProgress += SaveProgressHandler;
                    zipFile.Save(tempStream);
                }

                CopyToZipStream(tempStream);
            }
        }

        public bool UpdateEntry(string name, Stream inputStream)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                // The temporary buffer is presized to the current archive length.
                using (var tempStream = new MemoryStream((int)_zipStream.Length))
                {
                    _zipStream.Position = 0;
                    using (var zipFile = ZipFile.Read(_zipStream))
                    {
                        zipFile.ZipError += ZipErrorHandler;
                        zipFile.UpdateEntry(name, inputStream);
                        zipFile.SaveProgress += SaveProgressHandler;
                        zipFile.Save(tempStream);
                    }

                    CopyToZipStream(tempStream);
                }
            }
            catch
            {
                return false;
            }

            return !_hasCancelled;
        }

        /// <summary>
        /// Returns false on any exception or on cancellation. The empty-stream path attaches no
        /// handlers, so it cannot be cancelled.
        /// </summary>
        public bool AddDirectory(string directoryName)
        {
            try
            {
                _hasCancelled = false;
                _isCancelling = false;
                if (_zipStream.Length > 0)
                {
                    using (var tempStream = new MemoryStream())
                    {
                        _zipStream.Position = 0;
                        using (var zipFile = ZipFile.Read(_zipStream))
                        {
                            // Adds a directory entry by name only; nothing is read from disk.
                            zipFile.AddDirectoryByName(directoryName);
                            zipFile.SaveProgress += SaveProgressHandler;
                            zipFile.Save(tempStream);
                        }

                        CopyToZipStream(tempStream);
                    }
                }
                else
                {
                    using (var zipFile = new ZipFile())
                    {
                        zipFile.AddDirectoryByName(directoryName);
                        zipFile.Save(_zipStream);
                    }
                }
            }
            catch
            {
                return false;
            }
            return !_hasCancelled;
        }

        public string[] GetDirectoryEntries(string directoryName)
        {
            _zipStream.Position = 0;
            string[] retVal;
            using (var zipFile = ZipFile.Read(_zipStream))
            {
                // Collects the archive-internal names of every entry that the "*.*" pattern
                // selects within the given directory.
                var entries = zipFile.SelectEntries("*.*", directoryName);
                retVal = new string[entries.Count];
                var i = 0;
                foreach (var entry in entries)
                {
                    retVal[i++] = entry.FileName;
                }
            }

            return retVal;
        }

        public void RemoveDirectory(string directoryName)
        {
            _hasCancelled = false;
            _isCancelling = false;
            using (var tempStream = new MemoryStream())
            {
                _zipStream.Position = 0;
                using (var zipFile = ZipFile.Read(_zipStream))
                {
                    zipFile.ZipError += ZipErrorHandler;
                    // Entries under the directory are removed first, then the directory's own
                    // entry.
                    zipFile.RemoveSelectedEntries("*.*", directoryName);
                    zipFile.RemoveEntry(directoryName);
                    zipFile.SaveProgress += SaveProgressHandler;
                    zipFile.Save(tempStream);
                }

                CopyToZipStream(tempStream);
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Does nothing after a cancellation. Otherwise it overwrites the archive from position 0
        /// and then trims it to the new length: writing an 8,000-byte archive over a 10,000-byte
        /// one would leave 2,000 stale bytes without SetLength.
        /// </summary>
        private void CopyToZipStream(Stream fromStream)
        {
            if (!_hasCancelled)
            {
                fromStream.Flush();
                fromStream.Position = 0;
                _zipStream.Position = 0;
                fromStream.CopyTo(_zipStream);
                _zipStream.Flush();
                _zipStream.SetLength(fromStream.Length);
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Turns a pending request into one cancellation: the request is cleared, the operation is
        /// marked cancelled and the library is told to stop.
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

        /// <summary>
        /// The read, extract and add handlers follow the same pattern for their phases.
        /// </summary>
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
        /// Every error event is answered by setting Cancel, without looking at the error.
        /// </summary>
        private void ZipErrorHandler(object sender, ZipErrorEventArgs e)
        {
            e.Cancel = true;
        }
        #endregion
    }
}
