/*
 * Drives the VE Drive side panel: it presents the model's tree, cached queries, status and split
 * sizes, runs searches and sign-in, and opens tree items in several viewers. Model notifications
 * are re-raised by name, except IsCommunicating, which the view sees as IsLoading and
 * IsNotLoading. Sign-in state and the search keyword live here rather than in the model, and the
 * keyword is validated through IDataErrorInfo with the same model check that enables
 * SearchCommand. Slow operations run on a BackgroundWorker handed to the dialog service's progress
 * dialog, and their completion handlers show the result or an error message.
 */
using System;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;
using System.ComponentModel;
using UnifiedGUI.Properties;
using UnifiedGUI.VEDrive.Model;
using System.Collections.ObjectModel;
using UnifiedGUI.VEDriveCommon.Model;
using System.Windows.Controls;
using System.Windows;
using UnifiedGUI.ViewExtensions;
using UnifiedGUI.VEDriveCommon.ViewModel;

namespace UnifiedGUI.VEDrive.ViewModel
{
    class VEDriveViewModel : PropertyNotifyBase, ISplitPanel, IDataErrorInfo, IDragSource
    {
        private readonly VEDriveModel _model;

        #region Construction

        public VEDriveViewModel(VEDriveModel model)
        {
            _model = model;
            _model.PropertyChanged += (s, e) =>
                {
                    // The view binds to IsLoading and IsNotLoading rather than IsCommunicating, so
                    // this one change is translated into both names.
                    if (e.PropertyName == "IsCommunicating")
                    {
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsNotLoading");
                    }
                    else OnPropertyChanged(e.PropertyName);
                };
            // Starts empty rather than null, so the CanSearch check and the validation indexer
            // receive a string before anything is typed.
            _keyWord = String.Empty;
        }

        #endregion Construction

        public string Name
        {
            get { return "VE Drive"; }
        }

        public string Image
        {
            get { return "pack://Application:,,,/UnifiedGUI;component/Images/weblink_2_16.png"; }
        }

        /// <summary>
        /// Handles a single string verb from the host. "GetLoadComponentAction" returns a value
        /// only when signed in, "CanVisualise" always returns a bool; every other case returns null.
        /// </summary>
        public object ProcessArgs(params object[] args)
        {
            // Only a single string argument is recognised; any other argument list falls through
            // to return null.
            if (args.Length == 1 && args[0] is string)
            {
                if (args[0].ToString() == "GetLoadComponentAction")
                {
                    if (!this.IsSignedIn)
                    {
                        // When signed out, the user is told to sign in and the call then falls
                        // through to return null.
                        ServiceLocator.Dialog.ShowMessage(this, "Not Logged In", "Please sign in to VE Drive.");
                    }
                    else return _model.GetLoadComponentAction();
                }
                else if (args[0].ToString() == "CanVisualise")
                {
                    // Answers for the node being dragged: only the nodes GetDragData offers can be
                    // viewed.
                    return this.SelectedPath is VEDriveModelNode || this.SelectedPath is VEDrivePSObjectNode;
                }
                else if (args[0].ToString() == "ViewModel")
                {
                    // Takes the same background path as ViewModelCommand, but acts on the
                    // currently selected tree item.
                    this.ViewModel(this.SelectedPath);
                }
                else if (args[0].ToString() == "ViewPSObject")
                {
                    _model.ViewAssembly(this.SelectedPath);
                }
            }

            return null;
        }

        public string Error
        {
            // Only KeyWord is validated, so the object-level error is simply the keyword's error.
            get { return this["KeyWord"]; }
        }

        public string this[string propertyName]
        {
            get
            {
                // An empty string means no error. A blank keyword is not reported; only a
                // non-blank keyword that the model cannot search with gets the message.
                var output = "";
            
                if (propertyName == "KeyWord" && !String.IsNullOrWhiteSpace(this.KeyWord))
                {
                    if (!_model.CanSearch(this.KeyWord)) output = "The search phrase contains invalid characters";
                }
                
                return output;
            }
        }

        public object GetDragData(string format = null)
        {
            return _model.GetDragData(format);
        }

        public ObservableCollection<ICachedQuery> CachedQueries
        {
            get { return _model.CachedQueries;  }
        }

        private object _selectedQuery;

        public object SelectedQuery
        {
            get { return _selectedQuery; }
            set
            {
                _selectedQuery = value;
                // Selecting a completed cached query loads its results from its Id, RefFile and
                // QueryString. An incomplete query, or anything that is not an ICachedQuery
                // (including null), clears the shown results.
                var query = _selectedQuery as ICachedQuery;
                if (query != null)
                {
                    if (query.IsCompleted)
                    {
                        _model.LoadQuery(query.Id, query.RefFile, query.QueryString);
                    }
                    else _model.ClearQuery();
                }
                else _model.ClearQuery();
            }
        }

        private string _keyWord;

        public string KeyWord
        {
            get { return _keyWord; }
            set
            {
                _keyWord = value;
            }
        }

        public string UserName
        {
            get
            {
                return _model.UserName;
            }
            set
            {
                _model.UserName = value;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<IVEDriveTreeItem> VEDriveTree
        {
            get { return _model.VEDriveRoot; }
        }

        bool _isSignedIn;

        public bool IsSignedIn
        {
            get { return _isSignedIn; }
            // Private so that only Login and LogOutCommand change it; both names are raised
            // because IsSignedOut is derived from the same field.
            private set
            {
                _isSignedIn = value;
                OnPropertyChanged("IsSignedIn");
                OnPropertyChanged("IsSignedOut");
            }
        }

        public bool IsSignedOut
        {
            get { return !_isSignedIn; }
        }

        public bool IsLoading
        {
            get { return _model.IsCommunicating; }
        }

        public bool IsNotLoading
        {
            get { return !this.IsLoading; }
        }

        public string Status
        {
            get { return _model.Status; }
        }

        /// <summary>
        /// This is the node that the ProcessArgs verbs act on.
        /// </summary>
        public IVEDriveTreeItem SelectedPath
        {
            get { return _model.SelectedPath; }
            set { _model.SelectedPath = value; }
        }

        public System.Windows.GridLength QuerySplitLength
        {
            get { return _model.QuerySplitLength; }
            set { _model.QuerySplitLength = value; }
        }

        public System.Windows.GridLength TreeSplitLength
        {
            get { return _model.TreeSplitLength;}
            set { _model.TreeSplitLength = value; }
        }

        RelayCommand _searchCommand;

        public ICommand SearchCommand
        {
            get
            {
                // Enabled by the same CanSearch test the indexer uses, so a keyword shown as
                // invalid also cannot be searched.
                if (_searchCommand == null)
                    _searchCommand = new RelayCommand(param => _model.Search(this.KeyWord),
                        param => _model.CanSearch(this.KeyWord));

                return _searchCommand;
            }
        }

        RelayCommand _signInCommand;

        public ICommand SignInCommand
        {
            get
            {
                // Enabled once a non-blank user name is entered. The command parameter goes to
                // Login, which reads the password from it as a PasswordBox.
                if (_signInCommand == null)
                    _signInCommand = new RelayCommand(param => Login(param), param => !String.IsNullOrWhiteSpace(this.UserName));

                return _signInCommand;
            }
        }

        RelayCommand _advancedQueryCommand;

        public ICommand AdvancedQueryCommand
        {
            get
            {
                if (_advancedQueryCommand == null)
                    _advancedQueryCommand = new RelayCommand(param => ShowAdvancedQuery());

                return _advancedQueryCommand;
            }
        }

        RelayCommand _logOutCommand;

        public ICommand LogOutCommand
        {
            get
            {
                // Enabled only while signed in and with no model communication in progress. The
                // model is logged out first, and then the local sign-in state and keyword are
                // reset.
                if (_logOutCommand == null)
                    _logOutCommand = new RelayCommand(param =>
                        {
                            _model.LogOut();
                            IsSignedIn = false;
                            KeyWord = "";
                        }, param => !IsLoading && _isSignedIn);

                return _logOutCommand;
            }
        }

        #region Treeview Item Commands

        RelayCommand _viewAssemblyCommand;

        public ICommand ViewAssemblyCommand
        {
            get
            {
                // Every tree command takes the item as its parameter, and anything that is not an
                // IVEDriveTreeItem arrives as null. Unlike the other tree commands, this one calls
                // the model directly on the calling thread, with no progress dialog.
                if (_viewAssemblyCommand == null)
                    _viewAssemblyCommand = new RelayCommand(param => _model.ViewAssembly(param as IVEDriveTreeItem));
                
                return _viewAssemblyCommand;
            }
        }

        RelayCommand _viewTableCommand;

        public ICommand ViewTableCommand
        {
            get
            {
                if (_viewTableCommand == null)
                    _viewTableCommand = new RelayCommand(param => ViewTable(param as IVEDriveTreeItem));

                return _viewTableCommand;
            }
        }

        RelayCommand _viewModelCommand;

        public ICommand ViewModelCommand
        {
            get
            {
                if (_viewModelCommand == null)
                    _viewModelCommand = new RelayCommand(param => ViewModel(param as IVEDriveTreeItem));

                return _viewModelCommand;
            }
        }

        RelayCommand _viewDocumentCommand;

        public ICommand ViewDocumentCommand
        {
            get
            {
                if (_viewDocumentCommand == null)
                    _viewDocumentCommand = new RelayCommand(param => ViewDocument(param as IVEDriveTreeItem));

                return _viewDocumentCommand;
            }
        }

        RelayCommand _viewURLCommand;

        public ICommand ViewURLCommand
        {
            get
            {
                if (_viewURLCommand == null)
                    _viewURLCommand = new RelayCommand(param => ViewURL(param as IVEDriveTreeItem));

                return _viewURLCommand;
            }
        }

        #endregion Treeview Item Commands

        #region Cached Query Commands

        RelayCommand _removeQueryCommand;

        public ICommand RemoveQueryCommand
        {
            get
            {
                if (_removeQueryCommand == null)
                    _removeQueryCommand = new RelayCommand(param => RemoveQuery(param as ICachedQuery));

                return _removeQueryCommand;
            }
        }




        #endregion Cached Query Commands


        #region Methods

        private void Login(object param)
        {
            // The worker is not started here; it is passed, with its handlers, to the progress
            // dialog service.
            var worker = new BackgroundWorker();
            // Runs off the UI thread; the PasswordBox is read on the UI thread before the worker
            // starts, and a non-PasswordBox parameter raises an error reported as a failed login.
            var passwordBox = param as PasswordBox;
            var password = passwordBox != null ? passwordBox.Password : null;
            worker.DoWork += (s, a) => a.Result = _model.Login(UserName, password ?? (param as PasswordBox).Password);
            worker.RunWorkerCompleted += (s, a) =>
                {
                    // Success requires no error and a result that is the bool true; an exception
                    // or a false result gives the same failure message. On success the password
                    // box is cleared before the signed-in state flips.
                    if (a.Error == null && a.Result is bool && (bool)a.Result)
                    {
                        (param as PasswordBox).Clear();
                        this.IsSignedIn = true;
                    }
                    else
                    {
                        ServiceLocator.Dialog.ShowErrorMessage(this, "VE Drive Connection",
                            "Failed to login to the VE Drive service.\nPlease check the user name and password and try again.");
                    }
                };
            ServiceLocator.Dialog.ShowProgressDialog(this, "Authenticating user...", worker);
        }

        private void ViewTable(IVEDriveTreeItem item)
        {
            var worker = new BackgroundWorker();
            // Items that are not a VEDriveTableNode reach GetTableData as null.
            worker.DoWork += (s, a) => a.Result = _model.GetTableData(item as VEDriveTableNode);
            worker.RunWorkerCompleted += (s, a) =>
                {
                    // A cancelled fetch shows nothing. An error, or a result that is not a
                    // QueryTableModel, shows the failure message; otherwise the table opens in its
                    // own dialog.
                    if (!a.Cancelled)
                    {
                        if (a.Error == null && a.Result is QueryTableModel)
                        {
                            ServiceLocator.Dialog.ShowDialog(this, new QueryTableViewModel(a.Result as QueryTableModel));
                        }
                        else ServiceLocator.Dialog.ShowErrorMessage(this, "Failed to load Table data", "An error occurred while loading table data.");
                    }
                };
            ServiceLocator.Dialog.ShowProgressDialog(this, "Obtaining table data...", worker);
        }

        private void ViewModel(IVEDriveTreeItem item)
        {
            var worker = new BackgroundWorker();
            // Only DoWork is attached, so this method shows nothing when the worker finishes; any
            // display is left to the model's ViewModel call.
            worker.DoWork += (s, a) => _model.ViewModel(item);
            ServiceLocator.Dialog.ShowProgressDialog(this, "Obtaining model data...", worker);
        }

        private void ViewDocument(IVEDriveTreeItem item)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, a) => a.Result = _model.ViewDocument(item);
            worker.RunWorkerCompleted += (s, a) =>
                {
                    if (!a.Cancelled)
                    {
                        // The result's string form is opened with the "open" verb; a null result
                        // counts as a failure, just like an error.
                        if (a.Error == null && a.Result != null)
                        {
                            ServiceLocator.Process.StartProcess(a.Result.ToString(), "open");
                        }
                        else ServiceLocator.Dialog.ShowErrorMessage(this, "Failed to download file", "An error occurred while downloading the file data.");
                    }
                };
            ServiceLocator.Dialog.ShowProgressDialog(this, "Obtaining file data...", worker);
        }

        private void ViewURL(IVEDriveTreeItem item)
        {
            // The item's Name itself is passed as the target to open, with no background work.
            ServiceLocator.Process.StartProcess(item.Name, "open");
        }


        private void ShowAdvancedQuery()
        {
            // A fresh model is used each time, so the dialog starts empty. The search runs only
            // when the dialog returns true, which its Apply command sets.
            var model = new AdvancedQueryModel();
            if (ServiceLocator.Dialog.ShowDialog(this, new AdvancedQueryViewModel(model)) == true)
            {
                _model.Search(model.GetAdvancedQuery());
            }
        }

        private void RemoveQuery(ICachedQuery query)
        {
            // If the removed query is the selected one, the selection is cleared first, which also
            // clears the shown results. The change is then announced before the model drops the
            // query.
            if (_selectedQuery == query)
            {
                this.SelectedQuery = null;
                OnPropertyChanged("SelectedQuery");
            }
            _model.RemoveQuery(query);
        }

        #endregion Methods
    }
}
