/*
 * Keeps the application log as a text property that views can bind to. The constructor loads the
 * current log text and the stored line-wrap setting, then subscribes so that each new log message
 * is appended with a newline. Line-wrap changes are saved to the property store. Saving the log is
 * handed to the log service's file copy.
 */
using System;

using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.Model
{
    public class EventsModel : PropertyNotifyBase
    {
        public const string NAME = "Event Viewer";
        private const string LINE_WRAP = "Events.LineWrap";

        private string _applicationLog;
        private bool _lineWrap;

        public EventsModel ( )
        {
            ApplicationLog = ServiceLocator.Log.LogText();
            LineWrap = ServiceLocator.Property.Get<bool>(LINE_WRAP, true);
            ServiceLocator.Log.LogHandler += msg => OnAddEvent(msg);
        }

        public string IconName
        {
            get { return "document_2_16.png"; }
        }
        public string ApplicationLog
        {
            get { return _applicationLog; }
            set
            {
                if (value != _applicationLog)
                {
                    _applicationLog = value;
                    OnPropertyChanged("ApplicationLog");
                }
            }
        }
        public bool LineWrap
        {
            get { return _lineWrap; }
            set
            {
                if (value != _lineWrap)
                {
                    _lineWrap = value;
                    // The value is stored before the change notification, so listeners that read
                    // the store see the new value.
                    ServiceLocator.Property.Set<bool>(LINE_WRAP, _lineWrap);
                    OnPropertyChanged("LineWrap");
                }
            }
        }

        public void SaveAs (string fileName)
        {
            ServiceLocator.Log.CopyFile(fileName);
        }

        private void OnAddEvent (string message)
        {
            // Each message rebuilds the whole string, and the setter then raises a change
            // notification for ApplicationLog.
            ApplicationLog += message + Environment.NewLine;
        }
    }
}
