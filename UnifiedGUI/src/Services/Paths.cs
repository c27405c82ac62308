using System;
using System.IO;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// The folders the program works in, and file name helpers. Folders are created on first use.
    /// </summary>
    public static class Paths
    {
        #region Constants
        private const string APP_FOLDER = "UnifiedGUI";
        private const string BIN_PATH = "Solrelia.BinPath";
        #endregion

        #region Properties

        /// <summary>The user's application data folder for this program.</summary>
        public static string AppDataPath
        {
            get { return CreateFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_FOLDER)); }
        }

        /// <summary>The folder for temporary files of this program.</summary>
        public static string TempPath
        {
            get { return CreateFolder(Path.Combine(Path.GetTempPath(), APP_FOLDER)); }
        }

        /// <summary>The folder holding the user's translator option sets.</summary>
        public static string UserConfigPath
        {
            get { return CreateFolder(Path.Combine(AppDataPath, "configure")); }
        }

        /// <summary>
        /// The folder holding the translator launcher and its files: the Solrelia.BinPath property
        /// when set, otherwise the program's own folder.
        /// </summary>
        public static string BinPath
        {
            get
            {
                string binPath = ServiceLocator.SolreliaProps != null ? ServiceLocator.SolreliaProps.GetProperty(BIN_PATH) : null;
                return string.IsNullOrWhiteSpace(binPath)
                    ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)
                    : Environment.ExpandEnvironmentVariables(binPath);
            }
        }

        /// <summary>The folder of the translator icons.</summary>
        public static string IconPath
        {
            get { return Path.Combine(BinPath, "icons"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the path itself when no such file exists, otherwise the first free name with a
        /// number added before the extension: "batch.cmd" gives "batch_1.cmd", then "batch_2.cmd".
        /// </summary>
        public static string GetUniqueFileName(string path)
        {
            string result = path;
            string folder = Path.GetDirectoryName(path) ?? "";
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            for (int count = 1; File.Exists(result) || Directory.Exists(result); ++count)
            {
                result = Path.Combine(folder, name + "_" + count.ToString() + extension);
            }
            return result;
        }

        /// <summary>
        /// A valid name is not blank, holds no invalid characters and names a file in a folder
        /// that exists. errorMsg says what is wrong, or is empty.
        /// </summary>
        public static bool IsFileNameValid(string fileName, out string errorMsg)
        {
            errorMsg = string.Empty;

            if (string.IsNullOrWhiteSpace(fileName))
            {
                errorMsg = "A file name is required.";
            }
            else if (fileName.IndexOfAny(Path.GetInvalidPathChars()) >= 0
                     || Path.GetFileName(fileName).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                     || string.IsNullOrWhiteSpace(Path.GetFileName(fileName)))
            {
                errorMsg = "The file name is not valid.";
            }
            else
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
                if (!Directory.Exists(folder))
                {
                    errorMsg = "The folder does not exist: " + folder;
                }
            }
            return errorMsg.Length == 0;
        }

        private static string CreateFolder(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }

        #endregion
    }
}
