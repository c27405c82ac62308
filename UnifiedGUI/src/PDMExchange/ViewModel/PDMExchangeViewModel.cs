using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.PDMExchange.Model;
using UnifiedGUI.Services;
using UnifiedGUI.VEDriveCommon.Model;
using UnifiedGUI.VEDriveCommon.ViewModel;
using UnifiedGUI.ViewExtensions;

namespace UnifiedGUI.PDMExchange.ViewModel
{
    /// <summary>
    /// The view model representing the <seealso cref="PDMExchangeControl"/> control
    /// </summary>
    internal class PDMExchangeViewModel : PropertyNotifyBase, ISplitPanel, IDragSource
    {
        /// <summary>
        /// The model used for providing data to the <seealso cref="PDMExchangeControl"/> control
        /// </summary>
        private readonly PDMExchangeModel _model;

        /// <summary>
        /// The collection of available projects described in a tree structure
        /// </summary>
        private readonly ObservableCollection<ProjectNodeViewModel> _projectsTree = new ObservableCollection<ProjectNodeViewModel>();

        /// <summary>
        /// The collection of the selected project's files
        /// </summary>
        private readonly ObservableCollection<ProjectFileViewModel> _projectFiles = new ObservableCollection<ProjectFileViewModel>();

        /// <summary>
        /// The <seealso cref="ISearchManager"/> which manages searches on projects
        /// </summary>
        private readonly ISearchManager _searchManager;

        /// <summary>
        /// The project that is currently selected
        /// </summary>
        private ProjectNodeViewModel _selectedProject = null;

        /// <summary>
        /// The file that is currently selected
        /// </summary>
        private ProjectFileViewModel _selectedFile = null;

        /// <summary>
        /// A value indicating whether the disk search is available
        /// </summary>
        private bool _canSearchProject = false;

        /// <summary>
        /// The index of the currently selected tab
        /// </summary>
        private int _selectedTab = 0;

        #region Commands

        /// <summary>
        /// The backing command for the <seealso cref="SignInCommand"/>. 
        /// </summary>
        private RelayCommand _signInCommand;

        /// <summary>
        /// The backing command for the <seealso cref="LogOutCommand"/>. 
        /// </summary>
        private RelayCommand _logOutCommand;

        /// <summary>
        /// The backing command for the <seealso cref="CreateProjectCommand"/>. 
        /// </summary>
        private RelayCommand _createProjectCommand;

        /// <summary>
        /// The backing command for the <seealso cref="RenameProjectCommand"/>. 
        /// </summary>
        private RelayCommand _renameProjectCommand;

        /// <summary>
        /// The backing command for the <seealso cref="DeleteProjectCommand"/>. 
        /// </summary>
        private RelayCommand _deleteProjectCommand;

        /// <summary>
        /// The backing command for the <seealso cref="UploadCommand"/>. 
        /// </summary>
        private RelayCommand _uploadCommand;
        
        /// <summary>
        /// The backing command for the <seealso cref="UploadAssemblyCommand"/>. 
        /// </summary>
        private RelayCommand _uploadAssemblyCommand;

        /// <summary>
        /// The backing command for the <seealso cref="UploadTDPCommand"/>. 
        /// </summary>
        private RelayCommand _uploadTDPCommand;

        /// <summary>
        /// The backing command for the <seealso cref="DownloadCommand"/>. 
        /// </summary>
        private RelayCommand _downloadCommand;

        /// <summary>
        /// The backing command for the <seealso cref="OpenCommand"/>. 
        /// </summary>
        private RelayCommand _openCommand;

        /// <summary>
        /// The backing command for the <seealso cref="ViewCommand"/>. 
        /// </summary>
        private RelayCommand _viewCommand;

        /// <summary>
        /// The backing command for the <seealso cref="ViewAssemblyCommand"/>. 
        /// </summary>
        private RelayCommand _viewAssemblyCommand;

        /// <summary>
        /// The backing command for the <seealso cref="ViewTableCommand"/>. 
        /// </summary>
        private RelayCommand _viewTableCommand;

        /// <summary>
        /// The backing command for the <seealso cref="ViewModelCommand"/>. 
        /// </summary>
        private RelayCommand _viewModelCommand;

        /// <summary>
        /// The backing command for the <seealso cref="ViewDocumentCommand"/>. 
        /// </summary>
        private RelayCommand _viewDocumentCommand;

        /// <summary>
        /// The backing command for the <seealso cref="ViewURLCommand"/>. 
        /// </summary>
        private RelayCommand _viewURLCommand;

        #endregion
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PDMExchangeViewModel"/> class.
        /// </summary>
        /// <param name="model">The model used for providing data to the <seealso cref="PDMExchangeControl"/> control</param>
        public PDMExchangeViewModel(PDMExchangeModel model)
        {
            _model = model;
            _model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsCommunicating")
                {
                    // The model can raise IsCommunicating from a worker thread, so these
                    // notifications are posted to the UI dispatcher. Re-querying the commands
                    // there re-evaluates CanExecute for LogOutCommand, which depends on IsLoading
                    // and is not otherwise refreshed when communication starts or stops.
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsNotLoading");
                        CommandManager.InvalidateRequerySuggested();
                    }));
                }
                else if (e.PropertyName == "IsVEDriveData")
                {
                    // IsVEDriveData is not exposed under its own name; it drives two complementary
                    // properties, so both must be raised together or the view could show both or
                    // neither browsing mode.
                    OnPropertyChanged("IsViewingFiles");
                    OnPropertyChanged("IsViewingVEDrive");
                }
                else
                {
                    // Any other model property is forwarded under the same name, so every such
                    // model property must have a matching property on this class for bindings to
                    // refresh.
                    OnPropertyChanged(e.PropertyName);
                }
            };
            // Only the file list is watched here; the project tree is hooked up in Login, because
            // the tree root does not exist before sign-in.
            _model.ProjectFiles.CollectionChanged += OnFilesCollectionChanged;

            // The search manager is built over the same model, so a project selection pushed into
            // the model is also the project it searches.
            _searchManager = new SearchViewModel(model);
            (_searchManager as INotifyPropertyChanged).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CanSearch")
                {
                    // CanSearch on its own is not enough; the disk search tab is only offered when
                    // a project is selected and that project is searchable. The same rule is
                    // applied in SelectedProject.
                    CanSearchProject = _searchManager.CanSearch && _selectedProject != null && _selectedProject.IsSearchable;
                }
            };
        }

        #region ISplitPanel

        /// <summary>
        /// Gets the display name of the panel represented by this model
        /// </summary>
        public string Name
        {
            get { return "PDM-Exchange"; }
        }

        /// <summary>
        /// Gets the URL of the image that represents this panel in the UI
        /// </summary>
        public string Image
        {
            get { return "pack://Application:,,,/UnifiedGUI;component/Images/weblink_2_16.png"; }
        }

        /// <summary>
        /// Processes requests from other sub components within the application
        /// </summary>
        /// <param name="args">An array of parameters representing the data within the request</param>
        /// <returns>Data describing the process result if any, otherwise null</returns>
        public object ProcessArgs(params object[] args)
        {
            // Only a single string argument is recognised; any other shape of request falls
            // through and returns null.
            if (args.Length == 1 && args[0] is string)
            {
                string command = args[0].ToString();

                // Responds to the following arguments: GetLoadComponentAction
                if (command == "GetLoadComponentAction")
                {
                    if (!IsSignedIn)
                    {
                        // When not signed in the user is told so and null is returned, so callers
                        // must treat null as "no action available".
                        ServiceLocator.Dialog.ShowMessage(this, "Not Logged In", "Please sign in to PDM-Exchange.");
                    }
                    else
                    {
                        return _model.GetLoadComponentAction();
                    }
                }

                // Responds to the following arguments: CanVisualise
                else if (args[0].ToString() == "CanVisualise")
                {
                    // This reports on the file selected in the grid, not on a file named in the
                    // request.
                    return CanView(_selectedFile);
                }

                // Responds to the following arguments: DownloadFile
                else if (args[0].ToString() == "DownloadFile")
                {
                    if (_selectedFile == null)
                    {
                        return null;
                    }

                    // Get a unique temp filename
                    string filename = Paths.GetUniqueFileName(Path.Combine(Paths.TempPath, _selectedFile.Name));

                    // Download the file in the temp location
                    _model.DownloadFile(_selectedProject.Id, _selectedFile.Name, filename);

                    // Check that the file has downloaded
                    if (File.Exists(filename))
                    {
                        // The path is only returned when the download actually produced a file in
                        // the temp folder; otherwise null tells the caller nothing was obtained.
                        return filename;
                    }
                    return null;
                }
                else if (command == "ViewModel")
                {
                    // The visualisation runs in the background and its outcome is not returned;
                    // this request always yields null.
                    View(_selectedFile);
                }
            }

            return null;
        }

        #endregion

        #region IDragSource

        /// <summary>
        /// Called when drag data has been requested
        /// </summary>
        /// <param name="format">An indication of the format requested</param>
        /// <returns>The drag data</returns>
        public object GetDragData(string format = null)
        {
            if (_selectedFile != null)
            {
                return _model.GetDragData(format, _selectedFile.ProjectFile);
            }
            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the collection of available projects and files in the selected project described as a tree structure
        /// </summary>
        public ObservableCollection<ProjectNodeViewModel> ProjectsTree
        {
            get { return _projectsTree; }
        }

        /// <summary>
        /// Gets or sets the currently selected project available
        /// </summary>
        public ProjectNodeViewModel SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                // The same instance is ignored, so re-selecting a project does not reset the
                // search or push the selection back into the model.
                if (!ReferenceEquals(_selectedProject, value))
                {
                    _selectedProject = value;

                    // Ensure the selected project is also selected in the tree
                    if (_selectedProject != null && !_selectedProject.IsSelected)
                    {
                        // The tree selection is only set when it differs, which avoids raising a
                        // redundant selection change on the node.
                        _selectedProject.IsSelected = true;
                    }

                    // The model is updated before the search is reset, so the reset and the
                    // CanSearch re-check see the new project.
                    _model.SelectedProject = _selectedProject != null ? _selectedProject.Node : null;

                    // Reset the search configuration
                    _searchManager.Reset();

                    OnPropertyChanged("SelectedProject");

                    // Determine whether the disk search is possible 
                    CanSearchProject = _searchManager.CanSearch && _selectedProject != null && _selectedProject.IsSearchable;
                }
            }
        }

        /// <summary>
        /// Gets the collection of available files on the selected project
        /// </summary>
        public ObservableCollection<ProjectFileViewModel> ProjectFiles
        {
            get { return _projectFiles; }
        }

        /// <summary>
        /// Gets or sets the currently selected file available from the server
        /// </summary>
        public ProjectFileViewModel SelectedFile
        {
            get { return _selectedFile; }
            // No change notification is raised; the view sets this from the grid and the class
            // only reads it.
            set { _selectedFile = value; }
        }

        /// <summary>
        /// Gets or sets the currently selected path from the VEDrive metadata or null
        /// </summary>
        public IVEDriveTreeItem SelectedVEDrivePath
        {
            get { return _model.SelectedVEDrivePath; }
            set { _model.SelectedVEDrivePath = value; }
        }

        /// <summary>
        /// Gets or sets the user name to use for performing queries on the web service
        /// </summary>
        public string UserName
        {
            get { return _model.UserName; }
            set { _model.UserName = value; }
        }

        public ObservableCollection<IVEDriveTreeItem> VEDriveTree
        {
            get { return _model.VEDriveRoot; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is currently signed in
        /// </summary>
        public bool IsSignedIn
        {
            get { return _model.IsSignedIn; }
            private set
            {
                // The value is stored on the model and both IsSignedIn and its inverse IsSignedOut
                // are raised, since IsSignedOut has no setter of its own.
                _model.IsSignedIn = value;
                OnPropertyChanged("IsSignedIn");
                OnPropertyChanged("IsSignedOut");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user is currently signed out
        /// </summary>
        public bool IsSignedOut
        {
            get { return !_model.IsSignedIn; }
        }

        /// <summary>
        /// Gets a value indicating whether a service transaction is occurring
        /// </summary>
        public bool IsLoading
        {
            get { return _model.IsCommunicating; }
        }

        /// <summary>
        /// Gets a value indicating whether there is not a service transaction is occurring
        /// </summary>
        public bool IsNotLoading
        {
            get { return !IsLoading; }
        }

        /// <summary>
        /// Gets a value indicating whether the current browsing mode is set to browse data and files from PDM-Exchange
        /// </summary>
        public bool IsViewingFiles
        {
            get { return !_model.IsVEDriveData; }
        }

        /// <summary>
        /// Gets a value indicating whether the current browsing mode is set to browse data from the VEDrive metadata
        /// </summary>
        public bool IsViewingVEDrive
        {
            get { return _model.IsVEDriveData; }
        }

        /// <summary>
        /// Gets a value indicating whether the TDP Window is open
        /// </summary>
        public bool IsTDPActive
        {
            // This is evaluated on every read and raises no notification, so bindings see a new
            // value only when they re-read it.
            get { return ServiceLocator.ViewPanel.HasView("Technical Data Package"); }
        }

        /// <summary>
        /// Gets the current or last status message
        /// </summary>
        public string Status
        {
            get { return _model.Status; }
        }

        /// <summary>
        /// Gets or sets the grid length used for the project tree splitter
        /// </summary>
        public GridLength ProjectTreeSplitLength
        {
            get { return _model.ProjectTreeSplitLength; }
            set { _model.ProjectTreeSplitLength = value; }
        }

        /// <summary>
        /// Gets or sets the grid length used for the project content splitter
        /// </summary>
        public GridLength ProjectContentSplitLength
        {
            get { return _model.ProjectContentSplitLength; }
            set { _model.ProjectContentSplitLength = value; }
        }

        /// <summary>
        /// Gets or sets the name column width
        /// </summary>
        public DataGridLength NameColumnWidth
        {
            get { return _model.NameColumnWidth; }
            set { _model.NameColumnWidth = value; }
        }

        /// <summary>
        /// Gets or sets the type column width
        /// </summary>
        public DataGridLength TypeColumnWidth
        {
            get { return _model.TypeColumnWidth; }
            set { _model.TypeColumnWidth = value; }
        }

        /// <summary>
        /// Gets or sets the index of the currently selected tab
        /// </summary>
        public int SelectedTab
        {
            get { return _selectedTab; }
            set { _selectedTab = value; }
        }

        /// <summary>
        /// Gets the <seealso cref="ISearchManager"/> which manages searches on projects
        /// </summary>
        public ISearchManager SearchManager
        {
            get { return _searchManager; }
        }

        /// <summary>
        /// Gets a value indicating whether the disk search is available
        /// </summary>
        public bool CanSearchProject
        {
            get { return _canSearchProject; }
            private set
            {
                // An unchanged value returns early, so the tab is never reset without a change in
                // availability.
                if (_canSearchProject != value)
                {
                    _canSearchProject = value;

                    // Ensure that the disk search tab is not selected if it is no longer available
                    if (!_canSearchProject && _selectedTab == 1)
                    {
                        _selectedTab = 0;
                        OnPropertyChanged("SelectedTab");
                    }

                    OnPropertyChanged("CanSearchProject");
                }
            }
        }

        #endregion

        #region Commands

        public ICommand SignInCommand
        {
            get
            {
                if (_signInCommand == null)
                {
                    // Sign-in is enabled as soon as a non-blank user name is entered; the password
                    // is not checked here.
                    _signInCommand = new RelayCommand(
                        (param) => Login(param), 
                        (param) => !string.IsNullOrWhiteSpace(UserName));
                }
                return _signInCommand;
            }
        }
        public ICommand LogOutCommand
        {
            get
            {
                if (_logOutCommand == null)
                {
                    // Logging out is blocked while the model is communicating.
                    _logOutCommand = new RelayCommand(
                        (param) => LogOut(), 
                        (param) => !IsLoading);
                }
                return _logOutCommand;
            }
        }
        public ICommand CreateProjectCommand
        {
            get
            {
                if (_createProjectCommand == null)
                {
                    // This command and the other project and file commands without a CanExecute
                    // are always enabled; the action receives the command parameter cast with
                    // "as", so a parameter of another type arrives as null.
                    _createProjectCommand = new RelayCommand(
                        (param) => CreateProject(param as ProjectNodeViewModel));
                }
                return _createProjectCommand;
            }
        }
        public ICommand RenameProjectCommand
        {
            get
            {
                if (_renameProjectCommand == null)
                {
                    _renameProjectCommand = new RelayCommand(
                        (param) => RenameProject(param as ProjectNodeViewModel));
                }
                return _renameProjectCommand;
            }
        }
        public ICommand DeleteProjectCommand
        {
            get
            {
                if (_deleteProjectCommand == null)
                {
                    _deleteProjectCommand = new RelayCommand(
                        (param) => DeleteProject(param as ProjectNodeViewModel));
                }
                return _deleteProjectCommand;
            }
        }
        public ICommand UploadCommand
        {
            get
            {
                if (_uploadCommand == null)
                {
                    _uploadCommand = new RelayCommand(
                        (param) => Upload(param as ProjectNodeViewModel));
                }
                return _uploadCommand;
            }
        }
        public ICommand UploadAssemblyCommand
        {
            get
            {
                if (_uploadAssemblyCommand == null)
                {
                    // Whether an assembly can be uploaded is asked of the Product Structure view
                    // on each re-query.
                    _uploadAssemblyCommand = new RelayCommand(
                        (param) => UploadAssembly(param as ProjectNodeViewModel), 
                        (param) => CanUploadAssembly());
                }
                return _uploadAssemblyCommand;
            }
        }
        public ICommand UploadTDPCommand
        {
            get
            {
                if (_uploadTDPCommand == null)
                {
                    _uploadTDPCommand = new RelayCommand(
                        (param) => UploadTDP(param as ProjectNodeViewModel), 
                        (param) => CanUploadTDP());
                }
                return _uploadTDPCommand;
            }
        }
        public ICommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                {
                    _openCommand = new RelayCommand(
                        (param) => Open(param as ProjectFileViewModel));
                }
                return _openCommand;
            }
        }
        public ICommand DownloadCommand
        {
            get
            {
                if (_downloadCommand == null)
                {
                    _downloadCommand = new RelayCommand(
                        (param) => Download(param as ProjectFileViewModel));
                }
                return _downloadCommand;
            }
        }
        public ICommand ViewCommand
        {
            get
            {
                if (_viewCommand == null)
                {
                    _viewCommand = new RelayCommand(
                        (param) => View(param as ProjectFileViewModel), 
                        (param) => CanView(param));
                }
                return _viewCommand;
            }
        }
        public ICommand ViewAssemblyCommand
        {
            get
            {
                if (_viewAssemblyCommand == null)
                {
                    _viewAssemblyCommand = new RelayCommand(
                        (param) =>
                        {
                            // The tree item is passed to the model as is; a parameter that is not
                            // an IVEDriveTreeItem arrives as null.
                            _model.ViewVEDriveAssembly(param as IVEDriveTreeItem);
                        });
                }
                return _viewAssemblyCommand;
            }
        }
        public ICommand ViewModelCommand
        {
            get
            {
                if (_viewModelCommand == null)
                {
                    _viewModelCommand = new RelayCommand(
                        (param) => ViewModel(param as IVEDriveTreeItem));
                }
                return _viewModelCommand;
            }
        }
        public ICommand ViewDocumentCommand
        {
            get
            {
                if (_viewDocumentCommand == null)
                {
                    _viewDocumentCommand = new RelayCommand(
                        (param) => ViewDocument(param as IVEDriveTreeItem));
                }
                return _viewDocumentCommand;
            }
        }
        public ICommand ViewURLCommand
        {
            get
            {
                if (_viewURLCommand == null)
                {
                    _viewURLCommand = new RelayCommand(
                        (param) => ViewURL(param as IVEDriveTreeItem));
                }
                return _viewURLCommand;
            }
        }
        public ICommand ViewTableCommand
        {
            get
            {
                if (_viewTableCommand == null)
                {
                    _viewTableCommand = new RelayCommand(
                        (param) => ViewTable(param as IVEDriveTreeItem));
                }
                return _viewTableCommand;
            }
        }

        #region Command Actions

        /// <summary>
        /// Called when drag and drop is entering a project
        /// </summary>
        /// <param name="e">Provides access to the event data</param>
        /// <param name="node">The node that the event has occurred over</param>
        /// <returns>A value indicating whether a drop is allowed on the specified node</returns>
        public bool CanDropInNode(DragEventArgs e, ProjectNodeViewModel node)
        {
            // A drop is accepted only for a file drop carrying an array of paths; the node under
            // the cursor is not consulted.
            object value = e.Data.GetData(DataFormats.FileDrop);
            return value != null && value is string[];
        }

        /// <summary>
        /// Called when drag and drop is being performed on a project
        /// </summary>
        /// <param name="e">Provides access to the event data</param>
        /// <param name="project">The project that the event has occurred over</param>
        public void TreeDropEvent(DragEventArgs e, ProjectNodeViewModel project)
        {
            object value = e.Data.GetData(DataFormats.FileDrop);
            // The message stays empty unless the dropped data is invalid, and only a non-empty
            // message is shown.
            string message = "";
            
            if (value != null && value is string[])
            {
                // Upload all files in the array
                if (project != null)
                {
                    // Each file gets its own thread pool work item, so the uploads run
                    // concurrently and may finish in any order.
                    foreach (string file in value as string[])
                    {
                        ThreadPool.QueueUserWorkItem((a) => 
                        { 
                            _model.UploadFile(project.Id, file, Path.GetFileName(file)); 
                        });
                    }
                }
                else 
                {
                    // A drop that is not over a node uploads to the selected project;
                    // _selectedProject is read when each work item runs, not when the drop
                    // happens.
                    foreach (string file in value as string[])
                    {
                        ThreadPool.QueueUserWorkItem((a) =>
                        {
                            _model.UploadFile(_selectedProject.Id, file, Path.GetFileName(file));
                        });
                    }
                }
                // The drop is marked handled whether it succeeded or not, so it does not also
                // reach parent elements.
                e.Handled = true;
            }
            else
            {
                message = "The items dropped are of an invalid type.";
                e.Handled = true;
            }

            // Show any error messages that have been thrown
            if (!string.IsNullOrEmpty(message))
            {
                ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", message);
            }
        }
        
        /// <summary>
        /// Logs in to the service
        /// </summary>
        /// <param name="param">Gets the parameters contained in the <seealso cref="ICommand"/> object</param>
        private void Login(object param)
        {
            // Authentication runs on a background worker shown under a progress dialog, so the UI
            // stays responsive during the service call.
            BackgroundWorker work = new BackgroundWorker();
            // The command parameter is expected to be the PasswordBox itself, so the password is
            // read as a SecureString rather than as plain text, on the UI thread before the worker
            // starts.
            var password = (param as PasswordBox).SecurePassword;
            work.DoWork += (s, a) =>
            {
                a.Result = _model.Login(UserName, password);
            };
            work.RunWorkerCompleted += (s, a) =>
            {
                // Only an explicit true result counts as success; an exception, a false result or
                // a non-boolean result all show the failure message.
                if (a.Error == null && a.Result is bool && (bool)a.Result)
                {
                    (param as PasswordBox).Clear();
                    // The password is cleared from the box before the signed-in state is raised.
                    IsSignedIn = true;
                    // The tree is rebuilt from scratch on each successful login, wrapping only the
                    // root's direct children.
                    _projectsTree.Clear();
                    if (_model.ProjectsTreeRoot != null)
                    {
                        foreach (ProjectNode child in _model.ProjectsTreeRoot.Children)
                        {
                            _projectsTree.Add(new ProjectNodeViewModel(child));
                        }

                        // Register for collection changed events for this node
                        _model.ProjectsTreeRoot.Children.CollectionChanged += OnChildrenCollectionChanged;
                    }
                    
                    // After login the first project is selected, which also pushes it into the
                    // model and resets the search.
                    if (_projectsTree.Count > 0)
                    {
                        SelectedProject = _projectsTree[0];
                    }
                }
                else
                {
                    ServiceLocator.Dialog.ShowErrorMessage(this, "PDM-Exchange Connection", "Failed to login to the PDM-Exchange web service.\nPlease check the user name and password and try again.");
                }
            };
            if (work != null)
            {
                ServiceLocator.Dialog.ShowProgressDialog(this, "Authenticating user...", work);
            }
        }

        /// <summary>
        /// Logs the user out of the service
        /// </summary>
        private void LogOut()
        {
            // The model is logged out before the signed-in state changes, and both lists are
            // emptied so no data from the session remains on screen.
            _model.LogOut();
            IsSignedIn = false;
            _projectFiles.Clear();
            _projectsTree.Clear();
        }

        /// <summary>
        /// Creates a new project
        /// </summary>
        /// <param name="project">The parent project for the new project</param>
        private void CreateProject(ProjectNodeViewModel project)
        {
            // A blank dialog model is used here; RenameProject reuses the same dialog pre-filled
            // with the existing values.
            CreateProjectViewModel model = new CreateProjectViewModel();

            // Prompt the user for information as to the new project
            if (ServiceLocator.Dialog.ShowDialog(this, model) == true)
            {
                // Initiate the connection on a new thread because it will use web service take some time
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    // Create a new project and return the new project id
                    string message = _model.CreateProject(project.Id, model.Name, model.Description);

                    // Refresh the projects to display the new project
                    if (string.IsNullOrEmpty(message))
                    {
                        _model.RefreshProjects();
                    }
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Failed to create project", message);
                    }
                });
            }
        }

        /// <summary>
        /// Renames a project
        /// </summary>
        /// <param name="project">The parent project for the new project</param>
        private void RenameProject(ProjectNodeViewModel project)
        {
            // The dialog is pre-filled with the project's current name and description.
            CreateProjectViewModel model = new CreateProjectViewModel(project.Name, project.Description);

            // Prompt the user for information as to the new project
            if (ServiceLocator.Dialog.ShowDialog(this, model) == true)
            {
                // Initiate the connection on a new thread because it will use web service take some time
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    // Rename the project
                    string message = _model.RenameProject(project.Id, model.Name, model.Description, model.IsRenamingURL);

                    // Refresh the projects to display the new project
                    if (string.IsNullOrEmpty(message))
                    {
                        _model.RefreshProjects();
                    }
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Failed to rename project", message);
                    }
                });
            }
        }

        /// <summary>
        /// Deletes a project and any files or sub projects contained within that project
        /// </summary>
        /// <param name="project">The project to delete</param>
        private void DeleteProject(ProjectNodeViewModel project)
        {
            // The project name is appended so the user can confirm which project will be removed.
            string message = "Removing this project will remove all files and projects in this project and below."
                + "\n\n" + "Are you sure that you want to remove this project?"
                + "\n\nProject: " + project.Name;

            if (ServiceLocator.Dialog.ShowYesNoMessage(
                this, 
                "Delete PDM-Exchange Project", 
                message))
            {
                // This is a lengthy process and will lock the UI until it has finished so run it on the thread pool
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    // Delete and refresh run one after the other on the same work item, so the
                    // refresh is only issued once the delete call has returned.
                    _model.DeleteProject(project.Id);
                    _model.RefreshProjects();
                });
                // The first top-level project other than the one being deleted is selected at
                // once, without waiting for the background delete and refresh to finish.
                if (ReferenceEquals(_projectsTree[0], project))
                {
                    SelectedProject = _projectsTree.Count > 1 ? _projectsTree[1] : null;
                }
                else
                {
                    SelectedProject = _projectsTree[0];
                }
            }
        }

        /// <summary>
        /// Opens a <seealso cref="OpenFileDialog"/> to prompt the user to select a file to upload and then uploads the selected file
        /// </summary>
        /// <param name="project">The project to upload the file to</param>
        private void Upload(ProjectNodeViewModel project)
        {
            string fileName = "";
            // GetValueOrDefault treats a null dialog result the same as a cancel.
            if (ServiceLocator.Dialog.ShowOpenFileDialog(this, "Select File to Upload to PDM-Exchange", ref fileName).GetValueOrDefault())
            {
                // This is a lengthy process and will lock the UI until it has finished so run it on the thread pool
                ThreadPool.QueueUserWorkItem((a) => _model.UploadFile(project.Id, fileName, Path.GetFileName(fileName)));
            }
        }

        /// <summary>
        /// Determines whether the user can upload an assembly
        /// </summary>
        /// <returns>A value indicating whether the user can upload an assembly</returns>
        private bool CanUploadAssembly()
        {
            // Obtain the active activity view and ensure it is valid
            object activity = ServiceLocator.ViewPanel.ShowView("Product Structure", false, "GetActivity");
            // Only a PDMExchangeStructureActivityModel activity can supply the project id and
            // model name that the upload needs.
            return activity is PDMExchangeStructureActivityModel;
        }

        /// <summary>
        /// Determines whether the user can upload a TDP
        /// </summary>
        /// <returns>A value indicating whether the user can upload a TDP</returns>
        private bool CanUploadTDP()
        {
            // Obtain the active TDP and ensure it is valid
            return ServiceLocator.ViewPanel.ShowView("Technical Data Package", false, "GetActiveTDP") != null;
        }

        /// <summary>
        /// Uploads the currently loaded product structure to PDM-Exchange
        /// </summary>
        /// <param name="project">The project to upload the structure to</param>
        private void UploadAssembly(ProjectNodeViewModel project)
        {
            // Obtain the active activity view and ensure it is valid
            object activity = ServiceLocator.ViewPanel.ShowView("Product Structure", false, "GetActivity");
            if (activity is PDMExchangeStructureActivityModel)
            {
                // Display a dialog to the user to choose the project and assembly name
                PDMExchangeStructureActivityModel model = activity as PDMExchangeStructureActivityModel;
                // The dialog shows the source project of the structure, the target project and the
                // current model name.
                UploadAssemblyViewModel uploadModel = new UploadAssemblyViewModel(_model.GetProjectName(model.ProjectId), project.Name, model.ModelName);
                if (ServiceLocator.Dialog.ShowDialog(this, uploadModel) == true)
                {
                    // Save the structure to XML and upload that file
                    string assemblyName = uploadModel.Name;
                    // The structure is saved to a unique XML file in the temp folder, e.g. an
                    // assembly name of "Pump" gives "Pump.xml" there, or a distinct name if that
                    // file already exists.
                    string filename = Paths.GetUniqueFileName(Path.Combine(Paths.TempPath, assemblyName + ".xml"));
                    
                    // Obtain a saveas worker for the activity
                    BackgroundWorker saveAsWorker = ServiceLocator.ViewPanel.ShowView("Product Structure", false, "GetSaveAsWorker", filename) as BackgroundWorker;
                    if (saveAsWorker != null)
                    {
                        // Run the upload routine once the save has been complete
                        saveAsWorker.RunWorkerCompleted += (s, e) =>
                        {
                            try
                            {
                                // Ensure the file has been created
                                if (!e.Cancelled && File.Exists(filename))
                                {
                                    // The upload is skipped when the save was cancelled or
                                    // produced no file.
                                    _model.UploadAssembly(model.ProjectId, project.Id, assemblyName, filename);
                                }
                            }
                            finally
                            {
                                // Ensure the structure XML file is removed as soon as possible
                                if (File.Exists(filename))
                                {
                                    // The temp XML is removed whether or not the upload ran or
                                    // threw.
                                    File.Delete(filename);
                                }
                            }
                        };

                        // Save the assembly structure
                        ServiceLocator.Dialog.ShowProgressDialog(this, "Saving Assembly: " + assemblyName, saveAsWorker);
                    }
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Upload Failed", "Failed to save assembly structure");
                    }
                }
            }
            else
            {
                ServiceLocator.Dialog.ShowErrorMessage(this, "Upload Failed", "The currently active activity is not valid for uploading");
            }
        }

        /// <summary>
        /// Uploads the currently loaded TDP to PDM-Exchange
        /// </summary>
        /// <param name="project">The project to upload the TDP to</param>
        private void UploadTDP(ProjectNodeViewModel project)
        {
            // Obtain the active TDP and ensure the file exists
            string file = ServiceLocator.ViewPanel.ShowView("Technical Data Package", false, "GetActiveTDP") as string;
            // File.Exists returns false for a null path, so a non-string result from the view also
            // takes the error branch.
            if (File.Exists(file))
            {
                // Start an upload process on a new thread
                ThreadPool.QueueUserWorkItem((a) => _model.UploadFile(project.Id, file, Path.GetFileName(file)));
            }
            else
            {
                ServiceLocator.Dialog.ShowErrorMessage(this, "Upload Failed", "The currently active TDP is not valid for uploading");
            }
        }

        /// <summary>
        /// Downloads the selected file from PDM-Exchange and opens it in the default application
        /// </summary>
        /// <param name="projectFile">The file to open</param>
        private void Open(ProjectFileViewModel projectFile)
        {
            // Get a unique temp filename
            string filename = Paths.GetUniqueFileName(Path.Combine(Paths.TempPath, projectFile.Name));

            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += (s, a) =>
            {
                // _selectedProject is read on the worker thread, so the project used is the one
                // selected when the download runs.
                _model.DownloadFile(_selectedProject.Id, projectFile.Name, filename);
            };
            work.RunWorkerCompleted += (s, a) =>
            {
                // Ensure that the operation has not been cancelled
                if (!a.Cancelled)
                {
                    if (a.Error == null)
                    {
                        try
                        {
                            // Open the file
                            ServiceLocator.Process.StartProcess(filename, "open");
                        }
                        catch
                        {
                            ServiceLocator.Dialog.ShowErrorMessage(
                                this,
                                "Failed to open file",
                                "The file could not be opened." + "\n" +
                                "Please make sure that an application has been associated with this type of file (" + Path.GetExtension(filename) + ")");
                        }
                    }
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Failed to download file", "An error occurred while downloading the file data.");
                    }
                }
            };
            ServiceLocator.Dialog.ShowProgressDialog(this, "Obtaining file from web service...", work);
        }

        /// <summary>
        /// Downloads the selected file from PDM-Exchange and prompts the user for the file location
        /// </summary>
        /// <param name="projectFile">The file to download</param>
        private void Download(ProjectFileViewModel projectFile)
        {
            string filename = projectFile.Name;
            // The dialog starts with the server file name and returns the chosen path through the
            // ref argument; the server name is still used to identify the file to download.
            if (ServiceLocator.Dialog.ShowSaveFileDialog(this, "Choose file name and location to Download from PDM-Exchange", ref filename, "All Files|*.*").GetValueOrDefault())
            {
                // This is a lengthy process and will lock the UI until it has finished so run it on the thread pool
                ThreadPool.QueueUserWorkItem((a) => _model.DownloadFile(_selectedProject.Id, projectFile.Name, filename));
            }   
        }

        /// <summary>
        /// Determines whether a file can be visualised by PDM-Exchange
        /// </summary>
        /// <param name="param">The file to visualise</param>
        /// <returns>A value indicating whether the file can be visualised</returns>
        private bool CanView(object param)
        {
            // False for null or any parameter that is not a ProjectFileViewModel.
            return param is ProjectFileViewModel && ((ProjectFileViewModel)param).IsViewable;
        }

        /// <summary>
        /// Visualises the selected model file from PDM-Exchange
        /// </summary>
        /// <param name="projectFile">The file to visualise</param>
        private void View(ProjectFileViewModel projectFile)
        {
            // Only the work is supplied; there is no completion handler, so the outcome is not
            // inspected here.
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += (s, a) =>
            {
                _model.Visualise(_selectedProject.Id, projectFile.Name);
            };
            ServiceLocator.Dialog.ShowProgressDialog(this, "Obtaining model data...", work);
        }

        /// <summary>
        /// Views the table represented by the specified item in a window.
        /// </summary>
        /// <param name="item">A VEDrive table node that packages the data for a table</param>
        private void ViewTable(IVEDriveTreeItem item)
        {
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += (s, a) =>
            {
                // An item that is not a VEDriveTableNode is passed to the model as null.
                a.Result = _model.GetTableData(item as VEDriveTableNode);
            };
            work.RunWorkerCompleted += (s, a) =>
            {
                // Ensure that the operation has not been cancelled
                if (!a.Cancelled)
                {
                    // Only a QueryTableModel result is shown; any other result, including null, is
                    // reported as a load failure.
                    if (a.Error == null && a.Result is QueryTableModel)
                    {
                        ServiceLocator.Dialog.ShowDialog(this, new QueryTableViewModel(a.Result as QueryTableModel));
                    }
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Failed to load Table data", "An error occurred while loading table data.");
                    }
                }
            };
            ServiceLocator.Dialog.ShowProgressDialog(this, "Obtaining table data...", work);
        }

        /// <summary>
        /// Views the model represented by the specified item in the visualisation tool
        /// </summary>
        /// <param name="item">A VEDrive node that packages the data for a model</param>
        private void ViewModel(IVEDriveTreeItem item)
        {
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += (s, a) =>
            {
                _model.ViewVEDriveModel(item);
            };
            ServiceLocator.Dialog.ShowProgressDialog(this, "Obtaining model data...", work);
        }

        /// <summary>
        /// Downloads the document behind the item and opens the returned path with its associated
        /// application.
        /// </summary>
        private void ViewDocument(IVEDriveTreeItem item)
        {
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += (s, a) =>
            {
                a.Result = _model.ViewDocument(item);
            };
            work.RunWorkerCompleted += (s, a) =>
            {
                // Ensure that the operation has not been cancelled
                if (!a.Cancelled)
                {
                    // A null result is treated the same as an error.
                    if (a.Error == null && a.Result != null)
                    {
                        try
                        {
                            // Open the file
                            ServiceLocator.Process.StartProcess(a.Result.ToString(), "open");
                        }
                        catch
                        {
                            ServiceLocator.Dialog.ShowErrorMessage(
                                this,
                                "Failed to open file",
                                "The file could not be opened." + "\n" +
                                "Please make sure that an application has been associated with this type of file (" + Path.GetExtension(a.Result.ToString()) + ")");
                        }
                    }
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "Failed to download file", "An error occurred while downloading the file data.");
                    }
                }
            };
            ServiceLocator.Dialog.ShowProgressDialog(this, "Obtaining file data...", work);
        }

        /// <summary>
        /// Views the data in a URL represented by the specified item in the web browser
        /// </summary>
        /// <param name="item">A VEDrive node that packages the data for a URL</param>
        private void ViewURL(IVEDriveTreeItem item)
        {
            try
            {
                // The item's name is handed to the shell as the target to open.
                ServiceLocator.Process.StartProcess(item.Name, "open");
            }
            catch
            {
                ServiceLocator.Dialog.ShowErrorMessage(
                    this,
                    "Failed to open file",
                    "The file could not be opened." + "\n" +
                    "Please make sure that an application has been associated with this type of file (" + Path.GetExtension(item.Name) + ")");
            }
        }

        #endregion

        /// <summary>
        /// Called when collection change notifications occur on the project's files
        /// </summary>
        /// <param name="sender">Ths object that sent the notification</param>
        /// <param name="e">Provides information about the collection change notification</param>
        private void OnFilesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every change is applied on the UI dispatcher because the model's collection may
            // change on a worker thread; the event arguments are captured by the queued actions.
            switch (e.Action)
            {
                // New files have been added
                case NotifyCollectionChangedAction.Add:
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Insert the new files
                        if (e.NewStartingIndex >= _projectFiles.Count)
                        {
                            foreach (object newItem in e.NewItems)
                            {
                                _projectFiles.Add(new ProjectFileViewModel(newItem as ProjectFile));
                            }
                        }
                        else
                        {
                            int index = e.NewStartingIndex;

                            foreach (object newItem in e.NewItems)
                            {
                                _projectFiles.Insert(index++, new ProjectFileViewModel(newItem as ProjectFile));
                            }
                        }
                    }));
                    break;
                case NotifyCollectionChangedAction.Move:
                    // The order of the files has changed
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _projectFiles.Move(e.OldStartingIndex, e.NewStartingIndex);
                    }));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Some files have been removed
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Items are removed from the last to the first so earlier indices stay
                        // valid, e.g. two items from index 3 remove position 4 and then 3.
                        for (int index = e.OldItems.Count - 1; index >= 0; index--)
                        {
                            // Ensure that the removed file and that in the child node are the same
                            if (_projectFiles[e.OldStartingIndex + index].IsProjectFile(e.OldItems[index]))
                            {
                                _projectFiles.RemoveAt(e.OldStartingIndex + index);
                            }
                        }
                    }));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Some files have been replaced at a certain index
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Ensure that the removed file and that in the child node are the same
                        if (_projectFiles[e.OldStartingIndex].IsProjectFile(e.OldItems[0]))
                        {
                            _projectFiles.RemoveAt(e.OldStartingIndex);
                        }

                        // Insert the new files
                        if (e.NewStartingIndex >= _projectFiles.Count)
                        {
                            foreach (object newItem in e.NewItems)
                            {
                                _projectFiles.Add(new ProjectFileViewModel(newItem as ProjectFile));
                            }
                        }
                        else
                        {
                            int index = e.NewStartingIndex;

                            foreach (object newItem in e.NewItems)
                            {
                                _projectFiles.Insert(index++, new ProjectFileViewModel(newItem as ProjectFile));
                            }
                        }
                    }));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The whole list has been refreshed
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A reset only empties the list; it is not repopulated from the model
                        // here.
                        _projectFiles.Clear();
                    }));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when collection change notifications occur on a node's children
        /// </summary>
        /// <param name="sender">Ths object that sent the notification</param>
        /// <param name="e">Provides information about the collection change notification</param>
        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors the model's top-level project nodes into the tree using the same rules as
            // the file list, matching entries by node reference.
            switch (e.Action)
            {
                // New child nodes have been added
                case NotifyCollectionChangedAction.Add:
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Insert the new nodes
                        if (e.NewStartingIndex >= _projectsTree.Count)
                        {
                            foreach (object newItem in e.NewItems)
                            {
                                _projectsTree.Add(new ProjectNodeViewModel(newItem as ProjectNode));
                            }
                        }
                        else
                        {
                            int index = e.NewStartingIndex;

                            foreach (object newItem in e.NewItems)
                            {
                                _projectsTree.Insert(index++, new ProjectNodeViewModel(newItem as ProjectNode));
                            }
                        }
                    }));
                    break;
                case NotifyCollectionChangedAction.Move:
                    // The order of the child nodes has changed
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _projectsTree.Move(e.OldStartingIndex, e.NewStartingIndex);
                    }));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Some child nodes have been removed
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        for (int index = e.OldItems.Count - 1; index >= 0; index--)
                        {
                            // Ensure that the removed node and that in the child node are the same
                            if (ReferenceEquals(_projectsTree[e.OldStartingIndex + index].Node, e.OldItems[index]))
                            {
                                _projectsTree.RemoveAt(e.OldStartingIndex + index);
                            }
                        }
                    }));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Some child nodes have been replaced at a certain index
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Ensure that the removed node and that in the child node are the same
                        if (ReferenceEquals(_projectsTree[e.OldStartingIndex].Node, e.OldItems[0]))
                        {
                            _projectsTree.RemoveAt(e.OldStartingIndex);
                        }

                        // Insert the new nodes
                        if (e.NewStartingIndex >= _projectsTree.Count)
                        {
                            foreach (object newItem in e.NewItems)
                            {
                                _projectsTree.Add(new ProjectNodeViewModel(newItem as ProjectNode));
                            }
                        }
                        else
                        {
                            int index = e.NewStartingIndex;

                            foreach (object newItem in e.NewItems)
                            {
                                _projectsTree.Insert(index++, new ProjectNodeViewModel(newItem as ProjectNode));
                            }
                        }
                    }));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The whole list has been refreshed
                    ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The tree is emptied but not rebuilt; later Add notifications fill it
                        // again.
                        _projectsTree.Clear();
                    }));
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
