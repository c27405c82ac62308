using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// User settings kept as "key=value" lines in a file under the user's application data. Values
    /// are written and read through their type's TypeConverter, so any type with one (numbers,
    /// enums, colours, split-tab layouts) can be stored.
    /// </summary>
    internal class PropertyService : IPropertyService
    {
        #region Fields
        private const string FILE_NAME = "UnifiedGUI.properties";
        private static PropertyService _instance;
        private readonly string _fileName;
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        #endregion

        #region Constructors
        /// <summary>
        /// Loads the file when it exists; a missing file starts with no properties.
        /// </summary>
        internal PropertyService(string fileName)
        {
            _fileName = fileName;
            if (File.Exists(_fileName))
            {
                foreach (string line in File.ReadAllLines(_fileName))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        _properties[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
            }
        }

        public static IPropertyService Instance
        {
            get { return _instance ?? (_instance = new PropertyService(Path.Combine(Paths.AppDataPath, FILE_NAME))); }
        }
        #endregion

        #region IPropertyService
        public void Set<T>(string id, T value)
        {
            lock (_properties)
            {
                _properties[id] = TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
            }
        }

        public void Remove(string id)
        {
            lock (_properties)
            {
                _properties.Remove(id);
            }
        }

        /// <summary>
        /// A missing key, or a stored text that no longer converts to T, gives default_value.
        /// </summary>
        public T Get<T>(string id, T default_value)
        {
            string text;
            lock (_properties)
            {
                if (!_properties.TryGetValue(id, out text))
                {
                    return default_value;
                }
            }
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return default_value;
            }
        }

        public T Get<T>(string id)
        {
            return Get<T>(id, default(T));
        }

        public bool IsDefined(string id)
        {
            lock (_properties)
            {
                return _properties.ContainsKey(id);
            }
        }

        public void Save()
        {
            lock (_properties)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
                File.WriteAllLines(_fileName, _properties.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            }
        }
        #endregion
    }
}
