using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;

namespace UnifiedGUI.TDP.Model
{
    /// <summary>
    /// Model for the package manifest a.k.a the xml file
    /// in the zip that will maintain the index.
    /// </summary>
    internal class PackageManifest : IPackageManifest
    {
        public const string NAME = "manifest.xml";

        private TDP_Contents _contents;

        /// <summary>
        /// Handlers return false to reject a change; SetRoot and SetAttached then undo it.
        /// </summary>
        public event Func<bool> ModifiedHandler;

        /// <summary>
        /// Construct an empty manifest.
        /// </summary>
        public PackageManifest()
        {
            _contents = new TDP_Contents { FileEntries = new List<FileEntry>() };
        }

        public PackageManifest(Stream readStream)
        {
            // A stream that cannot be deserialized makes construction fail rather than leave an
            // empty manifest.
            if (!(Load(readStream)))
            {
                throw new ArgumentException("The read stream could not be processed.");
            }
        }

        public bool IsRoot(string name)
        {
            // Any exception during lookup is swallowed, so unknown names and lookup errors both
            // read as not root.
            try
            {
                var entry = GetEntry(name);
                if (entry != null)
                {
                    return entry.IsRoot;
                }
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
                var entry = GetEntry(name);
                if (entry != null)
                {
                    return entry.isAttached;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Serialize the manifest object to the specified write stream.
        /// </summary>
        /// <param name="writeStream">Write stream to serialize the xml to.</param>
        public void Save(Stream writeStream)
        {
            // The writer is neither flushed nor disposed here, so buffered XML may not reach the
            // stream unless it is flushed later.
            var writer = new System.IO.StreamWriter(writeStream);
            var serializer = new XmlSerializer(typeof(TDP_Contents));
            serializer.Serialize(writer, _contents);
        }

        /// <summary>
        /// Remove the specified entry from the manifest.
        /// </summary>
        /// <param name="name">Entry name to remove.</param>
        public void Remove(string name)
        {
            var entry = GetEntry(name);
            if (entry != null)
            {
                _contents.FileEntries.Remove(entry);
                ModifiedHandler?.Invoke();
            }
        }

        /// <summary>
        /// Add the specified entry to the manifest.
        /// </summary>
        /// <param name="name">Name of the entry to add.</param>
        /// <param name="isRoot">Is it a root file?</param>
        public void AddEntry(string name, bool isRoot)
        {
            // No check for an existing name is made, so repeated calls can add duplicates; lookups
            // then return only the first.
            _contents.FileEntries.Add(
                new FileEntry {Name = name, IsRoot = isRoot });
            ModifiedHandler?.Invoke();
        }

        public bool SetRoot(string name, bool isRoot)
        {
            var result = false;
            var entry = GetEntry(name);
            if (entry == null)
            {
                // A missing entry is added with the requested flag and counts as success without
                // consulting the handler's result.
                AddEntry(name, isRoot);
                result = true;
            }
            else if (entry.IsRoot != isRoot)
            {
                entry.IsRoot = isRoot;
                if (ModifiedHandler != null)
                {
                    if (ModifiedHandler())
                    {
                        result = true;
                    }
                    else
                    {
                        // A rejected change restores the previous value so the manifest matches
                        // what was saved.
                        entry.IsRoot = !isRoot;
                    }
                }
                else result = true;
            }
            else result = true;
            return result;
        }

        public bool SetAttached(string name, bool isAttached)
        {
            var result = false;
            var entry = GetEntry(name);
            if (entry == null)
            {
                // A missing entry is first created as non-root so the flag can be set on it below.
                AddEntry(name, false);
                entry = GetEntry(name);
            }
            // When no handler is registered and the flag changes, result stays false even though
            // the change is kept.
            if (entry.isAttached != isAttached)
            {
                entry.isAttached = isAttached;
                if (ModifiedHandler != null)
                {
                    if (ModifiedHandler())
                    {
                        result = true;
                    }
                    else
                    {
                        // A rejected change restores the previous attached flag.
                        entry.isAttached = !isAttached;
                    }
                }
            }
            else result = true;
            return result;
        }


        /// <summary>
        /// Search for an entry by name in the current list.
        /// </summary>
        /// <param name="name">Exact, case-sensitive, name to look for.</param>
        /// <returns>The found entry or null.</returns>
        private FileEntry GetEntry(string name)
        {
            FileEntry found = null;
            // Returns the first match by exact, case-sensitive name, unlike HasEntry on the zip,
            // which ignores case.
            for (int index = 0; index < _contents.FileEntries.Count; ++index)
            {
                if (_contents.FileEntries[index].Name == name)
                {
                    found = _contents.FileEntries[index];
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Load the specified xml stream into the manifest.
        /// </summary>
        /// <param name="readStream">Stream to load from.</param>
        /// <returns>true if successful.</returns>
        private bool Load(Stream readStream)
        {
            try
            {
                // Disposing the reader also closes the supplied stream.
                using (var reader = new System.IO.StreamReader(readStream))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TDP_Contents));
                    _contents = (TDP_Contents)(serializer.Deserialize(reader));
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
