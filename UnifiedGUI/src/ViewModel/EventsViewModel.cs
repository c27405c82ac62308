/*
 * Exposes an event-log model to a view. The log text, the line-wrap flag and the icon path are
 * read from or written straight to an EventsModel, and the model's PropertyChanged events are
 * re-raised from this object so bindings refresh. The save command asks the dialog service for a
 * target file and passes the chosen path to the model.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.ViewModel
{
    internal class EventsViewModel : PropertyNotifyBase, ISplitPanel
    {
        private readonly EventsModel _model;

        private RelayCommand _saveAsCommand;

        public EventsViewModel()
        {
            _model = new EventsModel();

            // Property names are forwarded unchanged, so a binding here refreshes only when the
            // model raises the same name, such as ApplicationLog or LineWrap.
            _model.PropertyChanged += ModelPropertyChanged;
        }

        public string Name { get { return "Event Viewer"; } }
        public string Image
        {
            get
            {
                // Builds a WPF pack URI into the component's Images folder from the model's
                // IconName, so the icon must be an image resource under that folder.
                return @"pack://Application:,,,/UnifiedGUI;component/Images/" + _model.IconName;
            }
        }
        public object ProcessArgs(params object[] args) { throw new NotImplementedException(); }

        public string ApplicationLog
        {
            get
            {
                return _model.ApplicationLog;
            }
        }
        public bool LineWrap
        {
            get
            {
                return _model.LineWrap;
            }
            set
            {
                _model.LineWrap = value;
            }
        }

        public ICommand SaveAsCommand
        {
            get
            {
                // Created on first read and cached, so every binding shares one command instance.
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand(param =>
                      {
                          OnSaveAs();
                      }
                    );
                }
                return _saveAsCommand;
            }
        }

        private void OnSaveAs()
        {
            // The default file name offered in the dialog; through the ref argument the dialog can
            // replace it with the path the user picked.
            string fullPath = @"app_events.log";
            // Any result other than true counts as cancellation, and then nothing is saved.
            if (ServiceLocator.Dialog.ShowSaveFileDialog(this, "Save Application Events Log", ref fullPath, "Log Files|*.log|Text Files|*.txt|All Files|*.*") == true)
            {
                _model.SaveAs(fullPath);
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
        }
    }
}
