/*
 * Manages one package file in a folder. The constructor either adopts an existing file path or,
 * for a new package, derives a sanitized unique name in the same folder, and then opens a
 * TechnicalDataPackage on that path. Entry queries, root and attached flags, extraction, cancel
 * and error state are passed through to that package object, while Rename, AddDirectory and Remove
 * add disk work around it. SetUniqueName sets Name and FileName together and needs the package
 * folder to be known first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using UnifiedGUI.Framework;

namespace UnifiedGUI.TDP.Model
{
    /// <summary>
    /// Wraps one package file on disk; the file is deleted after the last entry is removed, and
    /// FileName keeps its path for the next add.
    /// </summary>
    internal class PackageModel : PropertyNotifyBase
    {
        public const string TDP_EXT = ".tdp";

        /// <summary>
        /// Folder used for unique-name checks and for rebuilding the old path during Rename.
        /// </summary>
        private readonly string _packageDir;
        /// <summary>
        /// Created once in the constructor; after a file move, Rename passes it the new path
        /// instead of replacing it.
        /// </summary>
        private readonly TechnicalDataPackage _tdp;

        private string _tdpFileName;
        private string _name;


        /// <summary>
        /// Opens the package at file and extracts its contents into path without creating a
        /// PackageModel.
        /// </summary>
        public static void ExtractTDPFile(string file, string path)
        {
            TechnicalDataPackage tdp = new TechnicalDataPackage(file);
            tdp.ExtractFiles(path);
        }

        public PackageModel(string file, bool isNewPackage = false) 
        {
            // Must be set before SetUniqueName, which builds its candidate paths in this folder.
            _packageDir = Path.GetDirectoryName(file);
            if (isNewPackage)
            {
                // A new package drops the given extension and avoids name collisions: "New
                // Package.tdp" becomes "New Package1" when the first file already exists.
                SetUniqueName(Path.GetFileNameWithoutExtension(file));
            }
            else
            {
                _tdpFileName = file;
                _name = Path.GetFileNameWithoutExtension(file);
            }
            _tdp = new TechnicalDataPackage(_tdpFileName);
        }

        public string Name => _name;

        public string FileName => _tdpFileName;

        public ObservableCollection<IPackageEntry> Contents => _tdp.Contents;

        public bool Cancel
        {
            get => _tdp.Cancel;
            set => _tdp.Cancel = value;
        }

        public string LastError => _tdp.LastError;

        public bool IsRoot(string name)
        {
            return _tdp.IsRoot(name);
        }

        public bool IsAttached(string name)
        {
            return _tdp.IsAttached(name);
        }

        public bool SetRoot(string name, bool isRoot)
        {
            return _tdp.SetRoot(name, isRoot);
        }

        public bool SetAttached(string name, bool isAttached)
        {
            return _tdp.SetAttached(name, isAttached);
        }

        public bool Rename(string name)
        {
            bool success = false;
            Exception renameEx = null;

            if (_name != name)
            {
                // Rebuilt from the folder and the current name, which matches FileName when the
                // package follows the folder/name.tdp layout.
                string oldFileName = Path.Combine(_packageDir, $"{_name}{TDP_EXT}");
                // Sanitizes the requested name and adds a counter on collision, updating _name and
                // _tdpFileName before any file is moved.
                SetUniqueName(name);
                // Equal paths mean the resolved name maps back to the current file, so nothing is
                // moved.
                if (_tdpFileName != oldFileName)
                {
                    try
                    {
                        // Only rename if the new file doesn't exist
                        if (File.Exists(oldFileName) && !File.Exists(_tdpFileName))
                        {
                            // When the old file is missing or the target already exists, the move
                            // is skipped but the name still changes and success is reported.
                            File.Move(oldFileName, _tdpFileName);
                            _tdp.Rename(_tdpFileName);
                        }
                        success = true;
                    }
                    catch(Exception ex)
                    {
                        // The previous name and path are restored, the notification below still
                        // fires, and the exception is then rethrown.
                        renameEx = ex;
                        _tdpFileName = oldFileName;
                        _name = Path.GetFileNameWithoutExtension(_tdpFileName);
                    }
                }
                OnPropertyChanged(nameof(Name));
            } 
            else
            {
                success = true;
            }
            if (renameEx != null)
            {
                throw renameEx;
            }
            return success;
        }

        public bool Contains(string file)
        {
            // Only the last path segment is compared, so "C:\in\report.pdf" matches an entry named
            // "report.pdf".
            string name = Path.GetFileName(file);
            foreach(var entry in Contents)
            {
                if (entry.Name == name)
                {
                    return true;
                }
            }

            return false;
        }
        
        public bool AddFile(string file)
        {
            // An empty parent name places the file at the package's top level.
            return _tdp.AddToPackage(file, string.Empty);
        }

        /// <summary>
        /// Adds a folder's files before its subfolders. The first failed add returns false, and
        /// entries added before it stay in the package.
        /// </summary>
        public bool AddDirectory(string path, string parentName="")
        {
            // Entry names use "/" separators and end in "/" for folders, e.g. parent "docs" plus
            // folder "img" gives "docs/img/".
            parentName = (parentName.Length > 0 ? parentName + "/" : "") + Path.GetFileName(path) + "/";

            // Add directory entry
            if (!_tdp.AddDirectory(parentName, Directory.GetCreationTime(path)))
            {
                return false;
            }

            // Add files in directory
            foreach (string file in Directory.EnumerateFiles(path))
            {
                if (!_tdp.AddToPackage(file, parentName))
                {
                    return false;
                }
            }

            // Add sub-directories
            foreach(string subDir in Directory.EnumerateDirectories(path))
            {
                // Recursion passes the full prefix without its trailing "/", so nested folders keep
                // their complete path.
                if(!AddDirectory(subDir, parentName.TrimEnd('/')))
                {
                    return false;
                }
            }

            return true;
        }

        public void ExtractFiles(string path)
        {
            _tdp.ExtractFiles(path);
        }

        public bool Remove(string entryName)
        {
            // The emptiness check also runs when nothing was removed.
            var removed = _tdp.Remove(entryName);
            if (Contents.Count == 0)
            {
                RemoveFile();
            }

            return removed;
        }

        /// <summary>
        /// Blank names become "_", and each invalid file-name character is replaced with "_".
        /// </summary>
        private void SetUniqueName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "_";
            }

            // First remove invalid characters
            var invalidChars = Path.GetInvalidFileNameChars();
            foreach(var invalidChar in invalidChars)
            {
                if (name.Contains(invalidChar.ToString()))
                {
                    name = name.Replace(invalidChar, '_');
                }
            }

            // Check if a package with the same name exists
            if (File.Exists(Path.Combine(_packageDir, $"{name}{TDP_EXT}")))
            {
                // Counts up from 1 to the first unused suffix: when "Spec.tdp" and "Spec1.tdp"
                // exist, the name becomes "Spec2".
                int i = 1;
                while (File.Exists(Path.Combine(_packageDir, $"{name}{i}{TDP_EXT}")))
                {
                    i++;
                }

                name += i;
            }

            _name = name;
            _tdpFileName = Path.Combine(_packageDir, $"{_name}{TDP_EXT}");
           
        }

        private void RemoveFile()
        {
            File.Delete(_tdpFileName);
        }
    }
}
