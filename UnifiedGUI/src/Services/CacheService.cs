/*
 * Maps an integer activity ID to a folder under one cache root and builds the paths of the files
 * kept for it, creating folders on demand. Most path getters create the ID folder as they go;
 * IsIDClean, ListFiles, ClearFiles and the two progress checks pass createDir false, so asking
 * them leaves no empty folder behind. Clearing deletes matching files, keeps any preserved by full
 * path or file name, then removes the folders left empty from the deepest up. SynchroniseData
 * applies that clearing to every integer-named folder whose ID is not in the given list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// The translation cache: a folder per activity ID under the cache folder, holding the run's
    /// progress, screen, structure and viewer files, its components and copies of linked files.
    /// XR files of a model sit in the XR folder under the model's name.
    /// </summary>
    internal class CacheService : ICacheService
    {
        #region Fields
        private const string COMPONENTS = "components";
        private const string FILES = "files";
        private const string XR = "XR";
        private const string IV_PREFIX = "comp_";
        private const string IV_EXT = ".iv";
        private const string COMPONENT_EXT = ".dev3d";
        private readonly string _cacheDir;
        #endregion

        #region Constructors
        private CacheService(string cacheDir)
        {
            // A full path so IsCached compares like with like; creating the root here lets
            // SynchroniseData list it without a check.
            _cacheDir = Path.GetFullPath(cacheDir);
            Directory.CreateDirectory(_cacheDir);
        }

        /// <summary>
        /// Environment variables in the folder are expanded; with no folder, the cache goes under
        /// the user's application data.
        /// </summary>
        public static ICacheService CreateInstance(string cacheDir)
        {
            return new CacheService(string.IsNullOrWhiteSpace(cacheDir)
                ? Path.Combine(Paths.AppDataPath, "Cache")
                : Environment.ExpandEnvironmentVariables(cacheDir));
        }
        #endregion

        #region ICacheService
        public bool IsIDClean(int ID)
        {
            string folder = GetFolder(ID, false);
            // An ID whose folder is missing or empty counts as clean.
            return !Directory.Exists(folder) || !Directory.EnumerateFileSystemEntries(folder).Any();
        }

        public bool IsCached(string fileName)
        {
            // The separator is appended so a sibling such as Cache2 beside Cache is not taken as
            // inside the cache; the root itself also gives false.
            return !string.IsNullOrEmpty(fileName)
                && Path.GetFullPath(fileName).StartsWith(_cacheDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        public void ClearFiles(int ID, ICollection<string> preserveFiles = null)
        {
            ClearFolder(GetFolder(ID, false), "*", preserveFiles);
        }

        public void ClearXRFiles(string modelName, ICollection<string> preserveFiles = null)
        {
            // The XR folder is shared by all models, so the pattern limits clearing to files named
            // after the model with any extension: model A matches A.iv but not AB.iv. The XR
            // folder is removed if nothing is left.
            ClearFolder(Path.Combine(_cacheDir, XR), modelName + ".*", preserveFiles);
        }

        public string CopyFile(string FileName, int ID)
        {
            // Copies into the ID's files subfolder under the source's file name, overwriting an
            // earlier copy of that name, and returns the cached path.
            string target = Path.Combine(CreateFolder(Path.Combine(GetFolder(ID), FILES)), Path.GetFileName(FileName));
            File.Copy(FileName, target, true);
            return target;
        }

        public string[] ListFiles(int ID)
        {
            string folder = GetFolder(ID, false);
            // Recursive, so components and copied files are included; a missing folder gives an
            // empty array.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : new string[0];
        }

        /// <summary>
        /// Each check goes through the matching getter, so, unlike the two progress checks, these
        /// create the ID folder (the component check its components folder too) even when the file
        /// is absent.
        /// </summary>
        public bool HasViewerFile(int ID) { return File.Exists(GetViewerFile(ID)); }
        public bool HasScreenFile(int ID) { return File.Exists(GetScreenFile(ID)); }
        public bool HasProgressFile(int ID) { return File.Exists(GetProgressFile(ID, false)); }
        public bool HasProgressXMLFile(int ID) { return File.Exists(GetProgressXMLFile(ID, false)); }
        public bool HasStructureFile(int ID) { return File.Exists(GetStructureFile(ID)); }
        public bool HasStructureScreenFile(int ID) { return File.Exists(GetStructureScreenFile(ID)); }
        public bool HasStructureProgressFile(int ID) { return File.Exists(GetStructureProgressFile(ID)); }
        public bool HasComponentFile(int ID, string name) { return File.Exists(GetComponentFile(ID, name)); }

        public string GetViewerFile(int ID) { return Path.Combine(GetFolder(ID), "viewer" + COMPONENT_EXT); }
        public string GetProgressFile(int ID, bool createDir = true) { return Path.Combine(GetFolder(ID, createDir), "progress.txt"); }
        public string GetProgressXMLFile(int ID, bool createDir = true) { return Path.Combine(GetFolder(ID, createDir), "progress.xml"); }
        public string GetScreenFile(int ID) { return Path.Combine(GetFolder(ID), "screen.txt"); }
        public string GetStructureFile(int ID) { return Path.Combine(GetFolder(ID), "structure.xml"); }
        public string GetStructureScreenFile(int ID) { return Path.Combine(GetFolder(ID), "structure_screen.txt"); }
        public string GetStructureProgressFile(int ID) { return Path.Combine(GetFolder(ID), "structure_progress.txt"); }
        public string GetStructureProgressXMLFile(int ID) { return Path.Combine(GetFolder(ID), "structure_progress.xml"); }
        /// <summary>
        /// Creates the components folder, so GetComponents and GetIVComponents never meet a missing
        /// folder.
        /// </summary>
        public string GetComponentPath(int ID) { return CreateFolder(Path.Combine(GetFolder(ID), COMPONENTS)); }
        public string GetComponentFile(int ID, string name) { return Path.Combine(GetComponentPath(ID), name + COMPONENT_EXT); }
        public string GetIVComponentFile(int ID, string name) { return Path.Combine(GetComponentPath(ID), IV_PREFIX + name + IV_EXT); }
        public string GetComponentProgressFile(int ID) { return Path.Combine(GetComponentPath(ID), "progress.txt"); }

        /// <summary>
        /// The names of the components held for the ID, as GetComponentFile takes them.
        /// </summary>
        public string[] GetComponents(int ID)
        {
            return Directory.GetFiles(GetComponentPath(ID), "*" + COMPONENT_EXT)
                .Select(f => Path.GetFileNameWithoutExtension(f)).ToArray();
        }

        public string[] GetIVComponents(int ID)
        {
            return Directory.GetFiles(GetComponentPath(ID), IV_PREFIX + "*" + IV_EXT)
                .Select(f => Path.GetFileNameWithoutExtension(f).Substring(IV_PREFIX.Length)).ToArray();
        }

        /// <summary>
        /// Removes the folders of IDs no longer in use.
        /// </summary>
        public void SynchroniseData(int[] ids)
        {
            foreach (string folder in Directory.GetDirectories(_cacheDir))
            {
                int id;
                // Only integer-named folders are considered, so the XR folder and other names
                // survive; a folder of an ID not in ids is cleared of everything.
                if (int.TryParse(Path.GetFileName(folder), out id) && !ids.Contains(id))
                {
                    ClearFolder(folder, "*", null);
                }
            }
        }
        #endregion

        #region Helpers
        private string GetFolder(int ID, bool createDir = true)
        {
            // ID 42 gives <cache>\42; a negative ID gives a name such as -3, which TryParse in
            // SynchroniseData reads back.
            string folder = Path.Combine(_cacheDir, ID.ToString());
            return createDir ? CreateFolder(folder) : folder;
        }

        private static string CreateFolder(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Deletes the matching files, except those whose full path or file name is preserved,
        /// and then the folders left empty.
        /// </summary>
        private static void ClearFolder(string folder, string pattern, ICollection<string> preserveFiles)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, pattern, SearchOption.AllDirectories))
            {
                // Preserved entries are either full paths, matched against the enumerated path as
                // Contains compares them, or bare file names, which keep that name in any
                // subfolder.
                if (preserveFiles == null || !(preserveFiles.Contains(file) || preserveFiles.Contains(Path.GetFileName(file))))
                {
                    File.Delete(file);
                }
            }
            // A child's path is longer than its parent's, so the longest-first order empties
            // children before parents; the root comes last and is removed too when empty, so a
            // fully cleared ID is clean again.
            foreach (string directory in Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length).Concat(new[] { folder }))
            {
                if (!Directory.EnumerateFileSystemEntries(directory).Any())
                {
                    Directory.Delete(directory);
                }
            }
        }
        #endregion
    }
}
