/*
 * Binds a TechnicalDataPackage to a .tdp file in one directory and manages that file's name on
 * disk, while passing manifest flags, extraction and additions through to the package. New
 * packages get a name that does not clash with an existing file. Renaming or re-pointing moves the
 * file and calls Rename so the archive follows it. Directories are added recursively under archive
 * paths ending in "/", and removing the last entry deletes the package file.
 */
using System.Collections.ObjectModel;
using System.IO;

namespace TDPManager.TDP
{
    /// <summary>
    /// Interface for TDP container files.
    /// </summary>
    internal class PackageModel
    {
        public const string TDP_EXT = ".tdp";

        private readonly string _packageDir;
        private string _tdpFileName;
        private string _name;

        private TechnicalDataPackage _tdp;

        /// <summary>
        /// Opens the file read-only, letting others read but not write, and extracts through the
        /// stream-based archive; the stream is closed once extraction ends.
        /// </summary>
        public static void ExtractTDPStream(string file, string path)
        {
            using (Stream tdpFile = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                TechnicalDataPackage tdp = new TechnicalDataPackage(tdpFile);
                tdp.ExtractFiles(path);
            }
        }

        public static void ExtractTDPFile(string file, string path)
        {
            TechnicalDataPackage tdp = new TechnicalDataPackage(file);
            tdp.ExtractFiles(path);
        }

        /// <summary>
        /// Create a new TDP or open an existing one.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="isNewPackage"></param>
        public PackageModel(string file, bool isNewPackage = false)
        {
            // Every later name is resolved in this directory; for a bare file name the directory
            // is empty, so paths stay relative to the working directory.
            _packageDir = Path.GetDirectoryName(file);
            if (isNewPackage)
            {
                SetUniqueName(Path.GetFileNameWithoutExtension(file));
            }
            else
            {
                _tdpFileName = file;
                _name = Path.GetFileNameWithoutExtension(file);
            }
            // ZipToFile does not touch the disk when constructed and reports no manifest for a
            // missing file, so a new package has no file until its first entry is added.
            Open();
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    // The old path is rebuilt from the current name. When the unique name leads to
                    // a different path, the file is moved if it exists, and any failure restores
                    // the old name and path. Example: renaming "Report" to "Spec" while Spec.tdp
                    // exists moves Report.tdp to Spec1.tdp.
                    string oldPath = Path.Combine(_packageDir, _name + TDP_EXT);
                    SetUniqueName(value);
                    if (_tdpFileName != oldPath)
                        try
                        {
                            if (File.Exists(oldPath))
                                File.Move(oldPath, _tdpFileName);
                            _tdp.Rename(_tdpFileName);
                        }
                        catch
                        {
                            _tdpFileName = oldPath;
                            _name = Path.GetFileNameWithoutExtension(_tdpFileName);
                        }
                }
            }
        }

        public string FileName
        {
            get { return _tdpFileName; }
            set
            {
                string newPath = value;
                // The comparison is case-sensitive, so both "plan" and "plan.TDP" become
                // "plan.tdp".
                if (Path.GetExtension(newPath) != TDP_EXT)
                    newPath = Path.ChangeExtension(newPath, "tdp");

                if (_tdpFileName != newPath)
                {
                    // A confirmed target is replaced: it is removed before the move. If the move
                    // fails, nothing else is changed and no error is reported.
                    try
                    {
                        File.Delete(newPath);
                        if (File.Exists(_tdpFileName))
                            File.Move(_tdpFileName, newPath);
                        _tdpFileName = newPath;
                        _name = Path.GetFileNameWithoutExtension(_tdpFileName);
                        _tdp.Rename(_tdpFileName);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public ObservableCollection<IPackageEntry> Contents
        {
            get { return _tdp.Contents; }
        }

        public bool Cancel
        {
            get { return _tdp.Cancel; }
            set { _tdp.Cancel = value; }
        }

        public bool IsRoot(string name)
        {
            return _tdp.IsRoot(name);
        }

        public bool IsAttached(string name)
        {
            return _tdp.IsAttached(name);
        }

        public void SetRoot(string name, bool isRoot)
        {
            _tdp.SetRoot(name, isRoot);
        }

        public void SetAttached(string name, bool isAttached)
        {
            _tdp.SetAttached(name, isAttached);
        }

        public string[] GetRootFiles()
        {
            return _tdp.GetRootFiles();
        }

        public bool Contains(string file)
        {
            // Only the file-name part is compared against entry names, so an entry nested under an
            // archive directory, such as "docs/a.txt", never matches.
            string fileName = Path.GetFileName(file);
            foreach (var entry in Contents)
            {
                if (entry.Name == fileName)
                    return true;
            }
            return false;
        }

        public bool AddFile(string file)
        {
            // Files added this way go to the archive root.
            return _tdp.AddToPackage(file, string.Empty);
        }

        public bool AddDirectory(string path, string parentName = "")
        {
            // Builds the archive path with a trailing "/": adding C:\data\docs gives "docs/", and
            // its subfolder img is then called with parent "docs" and gets "docs/img/".
            parentName = 
                (parentName.Length > 0 ? (parentName + "/") : "") 
                + Path.GetFileName(path) + "/";
            if (!_tdp.AddDirectory(parentName, Directory.GetCreationTime(path)))
                return false;

            // Files go in before subfolders; the first failure or cancellation returns false and
            // leaves whatever was already added in the archive.
            foreach (string file in Directory.EnumerateFiles(path))
            {
                if (!_tdp.AddToPackage(file, parentName))
                    return false;
            }

            foreach (string directory in Directory.EnumerateDirectories(path))
            {
                if (!AddDirectory(directory, parentName.TrimEnd('/')))
                    return false;
            }
            return true;
        }

        public void ExtractFiles(string path)
        {
            _tdp.ExtractFiles(path);
        }

        public void ExtractToStream(string name, Stream outputStream)
        {
            _tdp.ExtractFile(name, outputStream);
        }

        /// <summary>
        /// When the last entry is gone, the package file itself is deleted. FileName keeps its
        /// path, so the next add writes the file there again.
        /// </summary>
        public void Remove(string entryName)
        {
            // [1] Remove the entry:
            _tdp.Remove(entryName);

            if (Contents.Count == 0)
                RemoveFile();
        }

        /// <summary>
        /// Blank names become "_", invalid file-name characters become "_", and a clash appends the
        /// smallest free number: with Report.tdp and Report1.tdp present, "Report" becomes
        /// "Report2". A number is only tried when the plain name is already taken.
        /// </summary>
        private void SetUniqueName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = "_";
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                if (name.Contains(c.ToString()))
                {
                    name = name.Replace(c, '_');
                }
            }

            if (File.Exists(Path.Combine(_packageDir, name + TDP_EXT)))
            {
                int count = 1;
                while (File.Exists(Path.Combine(_packageDir, name + count.ToString() + TDP_EXT)))
                {
                    ++count;
                }
                name += count.ToString();
            }
            _name = name;
            _tdpFileName = Path.Combine(_packageDir, _name + TDP_EXT);
        }

        private void Open()
        {
            _tdp = new TechnicalDataPackage(_tdpFileName);
        }

        private void RemoveFile()
        {
            // File.Delete does not throw when the file is already gone.
            File.Delete(_tdpFileName);
        }
    }
}
