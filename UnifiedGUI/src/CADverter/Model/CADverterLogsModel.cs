using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    /// <summary>
    /// The logs of the translator runs: an activity has one translation per step it ran, and each
    /// translation has its logs, the screen output ("Summary"), the text progress file
    /// ("Progress") or, for an XML progress file, one log per XML log filter (an XSL file in the
    /// logfilters folder of Paths.BinPath), shown through that filter.
    /// </summary>
    internal class CADverterLogsModel : PropertyNotifyBase
    {
        #region Fields

        public const string SUMMARY = "Summary";
        public const string PROGRESS = "Progress";
        private const string STRUCTURE = "Structure";
        private const string TRANSLATOR_READ = "Translator read";
        private const string FILTER_FOLDER = "logfilters";
        private const string FILTER_EXTENSION = ".xsl";

        private readonly IActivities _activities;
        private readonly ObservableCollection<string> _translations = new ObservableCollection<string>();
        private readonly ObservableCollection<string> _logs = new ObservableCollection<string>();
        private IActivityModel _selectedActivity;
        private string _selectedTranslation;
        private string _selectedLog;
        private bool _wordWrap;

        #endregion Fields

        #region Constructors

        public CADverterLogsModel(IActivities activities)
        {
            _activities = activities;
            _activities.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "HasActivities" || e.PropertyName == "HasBatchActivities")
                {
                    OnPropertyChanged("HasActivities");
                }
            };
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Translators are asked for XML progress files only when there is a filter to show them.
        /// </summary>
        public static bool HasXMLFilters
        {
            get { return GetFilters().Length > 0; }
        }

        public bool HasActivities
        {
            get { return _activities.HasActivities || _activities.HasBatchActivities; }
        }

        public ObservableCollection<IActivityModel> Activities
        {
            get { return _activities.Activities; }
        }

        public ObservableCollection<IActivityModel> BatchActivities
        {
            get { return _activities.BatchActivities; }
        }

        public IActivityModel SelectedActivity
        {
            get { return _selectedActivity; }
            set
            {
                _selectedActivity = value;
                OnPropertyChanged("SelectedActivity");

                _translations.Clear();
                if (_selectedActivity != null)
                {
                    if (_selectedActivity.IsExport)
                    {
                        _translations.Add(STRUCTURE);
                        _translations.Add(_selectedActivity.Action);
                    }
                    else if (_selectedActivity is IComponentActivity)
                    {
                        if (_selectedActivity.IsStructure && _selectedActivity.ReadID == -1)
                        {
                            _translations.Add(TRANSLATOR_READ);
                        }
                        _translations.Add(STRUCTURE);
                    }
                    else
                    {
                        _translations.Add(_selectedActivity.Action);
                    }
                }
                OnPropertyChanged("HasTranslations");
                SelectedTranslation = _translations.Count > 0 ? _translations[0] : null;
            }
        }

        public bool HasTranslations
        {
            get { return _translations.Count > 0; }
        }

        public ObservableCollection<string> Translations
        {
            get { return _translations; }
        }

        public string SelectedTranslation
        {
            get { return _selectedTranslation; }
            set
            {
                _selectedTranslation = value;
                OnPropertyChanged("SelectedTranslation");
                UpdateLogs();
            }
        }

        /// <summary>
        /// The logs of the selected translation.
        /// </summary>
        public IEnumerable<string> XMLLogFilters
        {
            get { return _logs; }
        }

        public string SelectedLog
        {
            get { return _selectedLog; }
            set
            {
                _selectedLog = value;
                OnPropertyChanged("SelectedLog");
                OnPropertyChanged("HasXMLLog");
                OnPropertyChanged("LogText");
                OnPropertyChanged("XMLLogFile");
            }
        }

        /// <summary>
        /// Whether the selected log is an XML progress file shown through a filter.
        /// </summary>
        public bool HasXMLLog
        {
            get { return _selectedLog != null && _selectedLog != SUMMARY && _selectedLog != PROGRESS; }
        }

        /// <summary>
        /// The text log file to show, or a message when there is none.
        /// </summary>
        public string LogText
        {
            get
            {
                if (_selectedLog == null || HasXMLLog)
                {
                    return "No log is available.";
                }
                return GetLogFile();
            }
        }

        /// <summary>
        /// A copy of the XML progress file that names the selected filter as its style sheet, so a
        /// browser shows it through the filter; null for text logs.
        /// </summary>
        public string XMLLogFile
        {
            get
            {
                if (!HasXMLLog)
                {
                    return null;
                }

                string styledFile = Path.Combine(Paths.TempPath, "log_" + _selectedActivity.ID.ToString() + ".xml");
                try
                {
                    var document = new XmlDocument();
                    using (var fs = new FileStream(GetLogFile(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        document.Load(fs);
                    }
                    string filter = Path.Combine(Paths.BinPath, FILTER_FOLDER, _selectedLog + FILTER_EXTENSION);
                    document.InsertBefore(document.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + new Uri(filter).AbsoluteUri + "\""), document.DocumentElement);
                    document.Save(styledFile);
                }
                catch (Exception e)
                {
                    ServiceLocator.Log.Exception("Failed to prepare the XML log: " + GetLogFile(), e);
                    return null;
                }
                return styledFile;
            }
        }

        public bool WordWrap
        {
            get { return _wordWrap; }
            set { _wordWrap = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Lists and reads the logs again, as a running translation adds to them; the selected log
        /// stays selected while it is there.
        /// </summary>
        public void Refresh()
        {
            string log = _selectedLog;
            UpdateLogs();
            if (log != null && _logs.Contains(log))
            {
                SelectedLog = log;
            }
        }

        /// <summary>
        /// A file name for saving the selected log: the model, translation and log, in the user's
        /// documents folder.
        /// </summary>
        public string GenerateSaveFileName()
        {
            string name = (_selectedActivity != null ? _selectedActivity.ModelName : "translator") + "_" + _selectedTranslation + "_" + _selectedLog;
            string extension = Path.GetExtension(GetLogFile() ?? ".txt");
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name.Replace(' ', '_') + extension);
        }

        /// <summary>
        /// Copies the selected log to the file; false, after logging why, when it cannot.
        /// </summary>
        public bool SaveAs(string fileName)
        {
            try
            {
                File.Copy(GetLogFile(), fileName, true);
                return true;
            }
            catch (Exception e)
            {
                ServiceLocator.Log.Exception("Failed to save log file: " + fileName, e);
                return false;
            }
        }

        private static string[] GetFilters()
        {
            string folder = Path.Combine(Paths.BinPath, FILTER_FOLDER);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*" + FILTER_EXTENSION) : new string[0];
        }

        private void UpdateLogs()
        {
            _logs.Clear();
            if (_selectedTranslation != null)
            {
                if (File.Exists(GetScreenFile()))
                {
                    _logs.Add(SUMMARY);
                }
                if (File.Exists(GetProgressFile(false)))
                {
                    _logs.Add(PROGRESS);
                }
                if (File.Exists(GetProgressFile(true)))
                {
                    foreach (string filter in GetFilters())
                    {
                        _logs.Add(Path.GetFileNameWithoutExtension(filter));
                    }
                }
            }
            OnPropertyChanged("XMLLogFilters");
            SelectedLog = _logs.Count > 0 ? _logs[0] : null;
        }

        private string GetLogFile()
        {
            if (_selectedLog == null)
            {
                return null;
            }
            return _selectedLog == SUMMARY ? GetScreenFile() : GetProgressFile(HasXMLLog);
        }

        private string GetScreenFile()
        {
            return _selectedTranslation == STRUCTURE
                ? ServiceLocator.Cache.GetStructureScreenFile(_selectedActivity.ID)
                : ServiceLocator.Cache.GetScreenFile(_selectedActivity.ID);
        }

        private string GetProgressFile(bool isXML)
        {
            if (_selectedTranslation == STRUCTURE)
            {
                return isXML ? ServiceLocator.Cache.GetStructureProgressXMLFile(_selectedActivity.ID) : ServiceLocator.Cache.GetStructureProgressFile(_selectedActivity.ID);
            }
            return isXML ? ServiceLocator.Cache.GetProgressXMLFile(_selectedActivity.ID, false) : ServiceLocator.Cache.GetProgressFile(_selectedActivity.ID, false);
        }

        #endregion Methods
    }
}
