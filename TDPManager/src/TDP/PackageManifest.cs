/*
 * Keeps the package's per-entry flags as a list of FileEntry records inside a TDP_Contents object,
 * which XmlSerializer reads from and writes to XML. Lookups match names exactly and take the first
 * record found. Methods that change a record raise ModifiedHandler only when something actually
 * changed, and TechnicalDataPackage subscribes its SaveManifest to that event so each change is
 * written back into the archive. The two loading constructors throw ArgumentException when
 * deserialisation fails, while the parameterless one starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TDPManager.TDP
{
    internal class PackageManifest : IPackageManifest
    {
        /// <summary>
        /// Entry name of the manifest inside the archive; TechnicalDataPackage hides this entry
        /// from its contents and deletes the extracted copy after ExtractFiles.
        /// </summary>
        public const string NAME = "manifest.xml";

        private TDP_Contents _contents;

        /// <summary>
        /// Starts with an empty list so AddEntry and the lookups work before anything is loaded.
        /// </summary>
        public PackageManifest()
        {
            _contents = new TDP_Contents();
            _contents.FileEntries = new List<FileEntry>();
        }
        /// <exception cref="ArgumentException">The read stream could not be processed during initialisation.</exception>
        public PackageManifest(Stream readStream)
        {
            // Load disposes its StreamReader, which also closes readStream, so the caller cannot
            // use that stream afterwards.
            if (!Load(readStream))
                throw new ArgumentException("The read stream could not be processed.");         
        }
        /// <exception cref="ArgumentException">The manifest file could not be processed during initialisation.</exception>
        public PackageManifest(string file)
        {
            if (!Load(file))
                throw new ArgumentException("The manifest file could not be processed.");
        }

        public event Action ModifiedHandler;

        /// <summary>
        /// Unknown names and any exception during the lookup both yield false, so callers cannot
        /// tell a missing record from one whose flag is unset.
        /// </summary>
        public bool IsRoot(string name)
        {
            try
            {
                FileEntry entry = GetEntry(name);
                if (entry != null)
                    return entry.IsRoot;
            }
            catch
            {
            }
            return false;
        }

        public bool IsAttached(string name)
        {
            try
            {
                FileEntry entry = GetEntry(name);
                if (entry != null)
                    return entry.isAttached;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Clear write stream and save.
        /// </summary>
        public void Save(Stream writeStream)
        {
            TextWriter tdpWriter = new StreamWriter(writeStream);

            XmlSerializer tdpSerializer = new XmlSerializer(typeof(TDP_Contents));
            tdpSerializer.Serialize(tdpWriter, _contents);
        }

        /// <summary>
        /// Create file.
        /// </summary>
        public void Save(string file)
        {
            // FileMode.Create replaces any existing file at that path with the freshly serialised
            // manifest.
            using (Stream fileWriter = new FileStream(file, FileMode.Create))
            {
                XmlSerializer tdpSerializer = new XmlSerializer(typeof(TDP_Contents));
                tdpSerializer.Serialize(fileWriter, _contents);
            }
        }


        public void Remove(string name)
        {
            FileEntry entry = GetEntry(name);
            if (entry != null)
            {
                _contents.FileEntries.Remove(entry);

                if (ModifiedHandler != null)
                    ModifiedHandler();
            }
        }

        /// <summary>
        /// Appends without checking for an existing record of the same name; because GetEntry
        /// returns the first match, a later duplicate is never read, changed or removed by name.
        /// </summary>
        public void AddEntry(string name, bool isRoot)
        {
            _contents.FileEntries.Add(
                    new FileEntry
                    {
                        Name = name,
                        IsRoot = isRoot,
                        isAttached = false
                    });

            if (ModifiedHandler != null)
                ModifiedHandler();
        }

        /// <summary>
        /// An unknown name gets a new record with the requested root flag and no attachment; for a
        /// known name the event fires only when the flag actually flips.
        /// </summary>
        public void SetRoot(string name, bool isRoot)
        {
            FileEntry entry = GetEntry(name);
            if (entry == null)
            {
                AddEntry(name, isRoot);
                return;
            }

            if (entry.IsRoot != isRoot)
            {
                entry.IsRoot = isRoot;

                if (ModifiedHandler != null)
                    ModifiedHandler();
            }
        }

        /// <summary>
        /// An unknown name is first added as a non-root record, so ModifiedHandler can fire twice:
        /// SetAttached("a.pdf", true) on an empty manifest fires once from AddEntry and again when
        /// the flag goes from false to true.
        /// </summary>
        public void SetAttached(string name, bool isAttached)
        {
            FileEntry entry = GetEntry(name);
            if (entry == null)
            {
                AddEntry(name, false);
                entry = GetEntry(name);
            }

            if (entry.isAttached != isAttached)
            {
                entry.isAttached = isAttached;

                if (ModifiedHandler != null)
                    ModifiedHandler();
            }
        }

        /// <summary>
        /// Names come back in list order, which is the order in which records were added or loaded.
        /// </summary>
        public string[] GetRootFiles()
        {
            var rootEntries = new List<string>();
            foreach (FileEntry entry in _contents.FileEntries)
            {
                if (entry.IsRoot)
                {
                    rootEntries.Add(entry.Name);
                }
            }
            return rootEntries.ToArray();
        }

        /// <summary>
        /// Linear scan using ordinal string equality; returns null when nothing matches.
        /// </summary>
        private FileEntry GetEntry(string name)
        {
            for (int i = 0; i < _contents.FileEntries.Count; i++)
            {
                if (_contents.FileEntries[i].Name == name)
                {
                    return _contents.FileEntries[i];
                }
            }
            return null;
        }

        /// <summary>
        /// True if the read stream could be deserialised, otherwise false.
        /// </summary>
        private bool Load(Stream readStream)
        {
            try
            {
                // File is opened already, don't get clever:
                using (TextReader manifestReader = new StreamReader(readStream))
                {
                    XmlSerializer manifestDeserializer = new XmlSerializer(typeof(TDP_Contents));
                    _contents = (TDP_Contents)manifestDeserializer.Deserialize(manifestReader);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True if the file could be opened and deserialised, otherwise false.
        /// </summary>
        private bool Load(string file)
        {
            try
            {
                // Open manifest for reading, allow write operations by others (clever):
                using (Stream manifestReader = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlSerializer manifestDeserializer = new XmlSerializer(typeof(TDP_Contents));
                    _contents = (TDP_Contents)manifestDeserializer.Deserialize(manifestReader);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
