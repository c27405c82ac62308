using System;
using System.Collections.Generic;
using System.IO;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// The installation's read-only "Solrelia.*" settings, kept as "key=value" lines in
    /// Solrelia.properties beside the program. Lines starting with '#' are comments.
    /// </summary>
    internal class SolreliaPropsService : ISolreliaProps
    {
        #region Fields
        private const string FILE_NAME = "Solrelia.properties";
        private readonly List<KeyValuePair<string, string>> _properties = new List<KeyValuePair<string, string>>();
        #endregion

        #region Constructors
        internal SolreliaPropsService(string fileName)
        {
            if (File.Exists(fileName))
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0 && !line.TrimStart().StartsWith("#"))
                    {
                        _properties.Add(new KeyValuePair<string, string>(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()));
                    }
                }
            }
        }

        public static ISolreliaProps CreateInstance()
        {
            return new SolreliaPropsService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME));
        }
        #endregion

        #region ISolreliaProps
        /// <summary>
        /// The position of the key in the file, or -1 when it is not there.
        /// </summary>
        public int GetIndex(string key)
        {
            return _properties.FindIndex(p => p.Key == key);
        }

        /// <summary>
        /// Null when the key is not there.
        /// </summary>
        public string GetProperty(string key)
        {
            int index = GetIndex(key);
            return index < 0 ? null : _properties[index].Value;
        }
        #endregion
    }
}
