using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using UnifiedGUI.DordeRio.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.DordeRio.ViewModel
{
    /// <summary>
    /// View model of the Publish panel: the sign-in view until signed in, then the list of
    /// conversion processes, onto which files are dropped to be submitted. Each submitted file is
    /// followed as an activity; the service's calls are shown in the status bar.
    /// </summary>
    internal class DordeRioViewModel : PropertyNotifyBase, IViewManager
    {
        #region Constructors and Destructor

        public DordeRioViewModel(IWebService webService, IActivities activities, IFavouriteProcessesManager favouritesManager, LoginViewModel loginViewModel)
        {
            _webService = webService;
            _activities = activities;
            _favouritesManager = favouritesManager;
            _loginViewModel = loginViewModel;

            _loginViewModel.SetViewManager(this);

            _webService.ServerStart += (text) => ServiceLocator.Status.StatusMessage(text);
            _webService.ServerEnd += (text) => ServiceLocator.Status.StatusMessage("Ready");
        }

        #endregion // Constructors and Destructor

        #region IViewManager Members

        /// <summary>
        /// Lists the processes and takes up the jobs of an earlier session that had not completed.
        /// </summary>
        public void SignedIn()
        {
            _processes.Clear();
            try
            {
                foreach (var entry in _webService.GetProcesses())
                {
                    _processes.Add(new ProcessEntryViewModel(_favouritesManager, entry));
                }
            }
            catch (Exception x)
            {
                ServiceLocator.Log.Exception("Failed to read the conversion processes.", x);
                ServiceLocator.Dialog.ShowErrorMessage(this, "Publish 3D Automated", "Failed to read the conversion processes.\n" + x.Message);
            }

            IsSignedIn = true;

            foreach (var activity in _activities.Activities.OfType<DordeRioActivityModel>())
            {
                activity.Start();
            }
        }

        public void SignedOut()
        {
            _processes.Clear();
            IsSignedIn = false;
        }

        #endregion // IViewManager Members

        #region Methods

        /// <summary>
        /// Drag-over handler. A drop is valid on a process when every dropped item is a file.
        /// </summary>
        public void FileDragEvent(object dataContext, DragEventArgs e)
        {
            var process = dataContext as ProcessEntryViewModel;
            if (process != null)
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                process.IsDropValid = files != null && files.All(f => File.Exists(f));

                //Set Effects to None so that the drop is handled as an invalid one...
                if (!process.IsDropValid)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Clears the highlight set during drag-over when the pointer leaves the process.
        /// </summary>
        public void DragLeave(object dataContext)
        {
            var process = dataContext as ProcessEntryViewModel;
            if (process != null)
            {
                process.IsDropValid = false;
            }
        }

        public void FileDropEvent(object dataContext, DragEventArgs e)
        {
            var process = dataContext as ProcessEntryViewModel;
            if (process != null)
            {
                process.IsDropValid = false;

                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    SubmitFiles(process, files);
                }
                else
                {
                    ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", "The items dropped are of an unknown type");
                }
            }
        }

        /// <summary>
        /// Each file becomes an activity, which submits it and follows its conversion.
        /// </summary>
        public void SubmitFiles(ProcessEntryViewModel process, IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                var activity = new DordeRioActivityModel(_webService, file, process.Name);
                _activities.Add(activity);
                activity.Start();
            }
        }

        #endregion // Methods

        #region Properties

        /// <summary>
        /// The sign-in view's view model.
        /// </summary>
        public LoginViewModel Login
        {
            get
            {
                return _loginViewModel;
            }
        }

        public ObservableCollection<ProcessEntryViewModel> Processes
        {
            get
            {
                return _processes;
            }
        }

        public bool IsSignedIn
        {
            get
            {
                return _isSignedIn;
            }

            private set
            {
                _isSignedIn = value;
                OnPropertyChanged("IsSignedIn");
                OnPropertyChanged("IsSignedOut");
            }
        }

        public bool IsSignedOut
        {
            get
            {
                return !_isSignedIn;
            }
        }

        /// <summary>
        /// Not while a file is being sent.
        /// </summary>
        public RelayCommand LogOutCommand
        {
            get
            {
                return _logOutCommand ?? (
                    _logOutCommand = new RelayCommand(p =>
                    {
                        _webService.Logout();
                        SignedOut();
                    }, p => _isSignedIn && !_webService.IsSubmitting));
            }
        }

        #endregion // Properties

        #region Fields

        private readonly IWebService _webService;
        private readonly IActivities _activities;
        private readonly IFavouriteProcessesManager _favouritesManager;
        private readonly LoginViewModel _loginViewModel;

        private readonly ObservableCollection<ProcessEntryViewModel> _processes = new ObservableCollection<ProcessEntryViewModel>();
        private bool _isSignedIn;
        private RelayCommand _logOutCommand;

        #endregion // Fields
    }
}
