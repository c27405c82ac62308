using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using UnifiedGUI.Framework;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.FileBrowser.Model
{
    #region Inner Types

    /// <summary>
    /// The ways files can be displayed
    /// </summary>
    public enum FileViewEnum
    {
        Icon,
        List,
        Details
    }

    /// <summary>
    /// An interface to the model that defines the external application manager
    /// </summary>
    public interface IExternalAppModel
    {
        /// <summary>Gets the collection of external apps</summary>
        ObservableCollection<ExtAppItem> ExternalApps { get; }

        ExtAppItem GetAppFromName(string name);
    }

    #endregion Inner Types

    /// <summary>
    /// The user's external applications, kept in ExternalApps.xml under the user's application data.
    /// </summary>
    public class ExternalAppModel : IExternalAppModel
    {
        #region Fields
        private const string FILE_NAME = "ExternalApps.xml";
        private static ExternalAppModel _instance;
        private readonly string _fileName;
        private readonly ObservableCollection<ExtAppItem> _externalApps = new ObservableCollection<ExtAppItem>();
        #endregion

        #region Constructors
        /// <summary>
        /// Loads the stored list; a missing or unreadable file gives an empty list.
        /// </summary>
        internal ExternalAppModel(string fileName)
        {
            _fileName = fileName;
            // A missing file gives an empty list without logging anything.
            if (File.Exists(_fileName))
            {
                try
                {
                    using (var stream = File.OpenRead(_fileName))
                    {
                        // Deserialize returns the whole array or throws, so an unreadable file
                        // leaves the list empty rather than partly filled. The failure is only
                        // logged.
                        foreach (var item in (ExtAppItem[])new XmlSerializer(typeof(ExtAppItem[])).Deserialize(stream))
                        {
                            _externalApps.Add(item);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ServiceLocator.Log.Exception("Failed to read the external applications", ex);
                }
            }
        }

        public static ExternalAppModel Instance
        {
            // Created on first access and then kept, so ExternalApps.xml under Paths.AppDataPath
            // is read once.
            get { return _instance ?? (_instance = new ExternalAppModel(Path.Combine(Paths.AppDataPath, FILE_NAME))); }
        }
        #endregion

        #region IExternalAppModel
        public ObservableCollection<ExtAppItem> ExternalApps { get { return _externalApps; } }

        /// <summary>
        /// Null when no application has the name.
        /// </summary>
        public ExtAppItem GetAppFromName(string name)
        {
            // Exact, case-sensitive match; when names repeat, the first in list order wins.
            return _externalApps.FirstOrDefault(app => app.Name == name);
        }
        #endregion

        public void Save()
        {
            // Rewrites the whole file from a snapshot array of the same type the constructor
            // reads. File.Create truncates any existing file.
            using (var stream = File.Create(_fileName))
            {
                new XmlSerializer(typeof(ExtAppItem[])).Serialize(stream, _externalApps.ToArray());
            }
        }
    }
}
