/*
 * Lets a WPF window edit a package of files through a view model. The window passes its drag and
 * drop events to its DataContext through IDropHandler. The view model exposes RelayCommands, each
 * built on first access and cached, that create, open, save, add to, delete from, extract and
 * publish the package held by TDPModel. Loading, dropping, deleting and extracting run on thread
 * pool threads, and their error dialogs are posted back through the dispatcher service. The add,
 * delete, extract and publish commands are disabled while IsBusy is set. When the application
 * exits, the main window's DataContext is disposed if it implements IDisposable, and
 * DialogResultSetter lets XAML set a window's DialogResult.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;

using DordeRio.MVVM;

using TDPManager.MVVM;
using TDPManager.Model;
using TDPManager.Services;
using TDPManager.TDP;

namespace TDPManager
{
    public partial class App : Application
    {
        /// <summary>
        /// If there is no main window, or its DataContext does not implement IDisposable, the
        /// null-conditional operators make this handler do nothing.
        /// </summary>
        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            var disposable = MainWindow?.DataContext as IDisposable;

            disposable?.Dispose();
        }
    }
}

namespace TDPManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            // The parameterless view model constructor is used, so it pulls in the shared service
            // instances. The two drag handlers below cast this DataContext to IDropHandler and
            // rely on it implementing that interface.
            DataContext = new ViewModel.MainWindowViewModel();
        }

        /// <summary>
        /// Passes drag-over to the view model, which decides whether the drop is allowed and marks
        /// the event handled.
        /// </summary>
        private void DragOverHandler(object sender, DragEventArgs e)
        {
            (DataContext as IDropHandler).DragOverEvent(sender, e);
        }

        private void DropHandler(object sender, DragEventArgs e)
        {
            (DataContext as IDropHandler).DropEvent(sender, e);
        }
    }
}

namespace DordeRio.MVVM
{
    /// <summary>
    /// Attached property that lets a binding set Window.DialogResult. Assigning DialogResult to a
    /// window shown with ShowDialog closes that window.
    /// </summary>
    internal static class DialogResultSetter
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogResultSetter),
                new PropertyMetadata(DialogResultChanged));

        /// <summary>
        /// Runs only when the property's effective value changes. Setting true twice in a row runs
        /// it once, so the window's DialogResult is assigned only on a real change.
        /// </summary>
        private static void DialogResultChanged(
           DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            // The property on any object that is not a Window is ignored. A null value is passed
            // through as a null DialogResult.
            var window = d as Window;
            if (window != null)
                window.DialogResult = e.NewValue as bool?;
        }

        public static void SetDialogResult(Window target, bool? value)
        {
            // The value goes through the dependency property rather than straight to the window,
            // so the change callback above does the assignment.
            target.SetValue(DialogResultProperty, value);
        }
    }
}

namespace TDPManager.ViewModel
{
    using DordeRio.MVVM;

    /// <summary>
    /// Holds the package state the main window shows. It is also the window's drop target.
    /// </summary>
    internal class MainWindowViewModel : PropertyNotifyBase, IDropHandler
    {
        private readonly IDialogService _dialogService;
        private readonly IDispatcherService _dispatcherService;
        private readonly TDPModel _model;

        /// <summary>
        /// True while background work runs. The canExecute checks of most commands read it.
        /// </summary>
        private bool _isBusy;
        private string _status;

        private RelayCommand _aboutCommand;
        private RelayCommand _exitCommand;

        private RelayCommand _newCommand;
        private RelayCommand _openCommand;
        private RelayCommand _saveAsCommand;

        private RelayCommand _addEntryCommand;
        private RelayCommand _deleteEntryCommand;

        private RelayCommand _extractCommand;

        private RelayCommand _publishCommand;
        private RelayCommand _cancelCommand;

        /// <summary>
        /// Uses the singleton services. The same dispatcher instance is handed to the model, so the
        /// model and this view model post to one dispatcher.
        /// </summary>
        public MainWindowViewModel()
            :
                this(
                    DialogService.Instance,
                    DispatcherService.Instance,
                    new TDPModel(DispatcherService.Instance))
        {
        }

        /// <summary>
        /// Lets other dialog and dispatcher services and another model be supplied.
        /// </summary>
        public MainWindowViewModel(
            IDialogService dialogService,
            IDispatcherService dispatcherService,
            TDPModel model)
        {
            this._dialogService = dialogService;
            this._dispatcherService = dispatcherService;
            this._model = model;
        }

        /// <summary>
        /// Read straight from the model each time, with no change notification raised here.
        /// </summary>
        public bool IsPublishMode { get { return _model.IsPublishMode; } }

        public bool IsBusy
        {
            get { return _isBusy; }
            // Raises the notification on every assignment, even when the value is unchanged.
            private set { _isBusy = value; OnPropertyChanged("IsBusy"); }
        }

        public string Status
        {
            get { return _status; }
            private set { _status = value; OnPropertyChanged("Status"); }
        }

        public ObservableCollection<PackageEntryVM> PackageContents
        {
            // Returns the model's own collection, so changes the model makes to it reach the bound
            // grid without a notification from here.
            get { return _model.ActiveContents; }
        }

        /// <summary>
        /// Plain auto-property with no notification. The view sets it, and the delete command reads
        /// it both to run and to decide whether it can run.
        /// </summary>
        public PackageEntryVM SelectedEntry { set; get; }

        /// <summary>
        /// Read from the active package on every get. Raising "FileName" after a package is swapped
        /// or renamed makes bindings read it again.
        /// </summary>
        public string FileName { get { return _model.ActivePackage.FileName; } }

        #region Menu Commands

        public RelayCommand AboutCommand
        {
            get
            {
                // The canExecute always returns false, so this command is always disabled and its
                // empty action never runs.
                return _aboutCommand
                    ?? (_aboutCommand = new RelayCommand(
                        p =>
                        {
                        },
                        p => false));
            }
        }

        public RelayCommand ExitCommand
        {
            get
            {
                return _exitCommand
                    ?? (_exitCommand = new RelayCommand(
                        p =>
                        {
                            Application.Current.Shutdown();
                        }));
            }
        }

        public RelayCommand NewCommand
        {
            get
            {
                return _newCommand
                    ?? (_newCommand = new RelayCommand(
                        p =>
                        {
                            NewPackage();
                        }));
            }
        }

        public RelayCommand OpenCommand
        {
            get
            {
                return _openCommand
                    ?? (_openCommand = new RelayCommand(
                        p =>
                        {
                            OpenPackage();
                        }));
            }
        }

        public RelayCommand SaveAsCommand
        {
            get
            {
                return _saveAsCommand
                    ?? (_saveAsCommand = new RelayCommand(
                        p =>
                        {
                            SavePackageAs();
                        }));
            }
        }

        #endregion

        #region Left Panel Commands

        public RelayCommand AddEntryCommand
        {
            get
            {
                return _addEntryCommand
                    ?? (_addEntryCommand = new RelayCommand(
                        p =>
                        {
                            AddEntry();
                        },
                        p => !IsBusy));
            }
        }

        public RelayCommand DeleteEntryCommand
        {
            get
            {
                return _deleteEntryCommand
                    ?? (_deleteEntryCommand = new RelayCommand(
                        p =>
                        {
                            RemoveEntry(SelectedEntry);
                        },
                        p => !IsBusy && SelectedEntry != null));
            }
        }

        public RelayCommand ExtractCommand
        {
            get
            {
                return _extractCommand
                    ?? (_extractCommand = new RelayCommand(
                        p =>
                        {
                            ExtractContents();
                        },
                        p => !IsBusy
                            && _model.CanSaveContents()));
            }
        }

        public RelayCommand PublishCommand
        {
            get
            {
                return _publishCommand
                    ?? (_publishCommand = new RelayCommand(
                        p =>
                        {
                            PublishContents();
                        },
                        p => !IsBusy
                            && _model.CanSaveContents()));
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(
                        p =>
                        {
                            // Only sets a flag on the active package. Any work that reads the flag
                            // is what stops. Once the flag is set, this command's canExecute turns
                            // false.
                            _model.ActivePackage.Cancel = true;
                        },
                        p => _model.ActivePackage != null
                            && !_model.ActivePackage.Cancel));
            }
        }

        #endregion

        public void DragOverEvent(
            object sender,
            DragEventArgs e)
        {
            // Only file-drop data is accepted. Other data gets no drop effect, while a file list
            // keeps the effect WPF proposed. Marking the event handled stops further routing.
            string[] fileArray = e.Data.GetData(DataFormats.FileDrop) as string[];

            if (fileArray == null)
                e.Effects = DragDropEffects.None;

            e.Handled = true;
        }

        public void DropEvent(
            object sender,
            DragEventArgs e)
        {
            var data = e.Data.GetData(DataFormats.FileDrop);

            // Anything other than a string array, including null, is ignored and no busy state is
            // set.
            string[] files = data as string[];

            if (files != null)
            {
                Status = "Adding files to package...";
                IsBusy = true;

                // Files are added one at a time on a thread pool thread. Each has its own try
                // block, so a failing file does not stop the rest.
                ThreadPool.QueueUserWorkItem(
                    o =>
                    {
                        try
                        {
                            foreach (var file in files)
                            {
                                try
                                {
                                    // A false return means the model declined the file. Only the
                                    // file's name, not its full path, is reported.
                                    if (!_model.AddFileToContents(file))
                                    {
                                        // The dialog is posted to the UI thread without waiting.
                                        // Messages may therefore appear after the loop has moved
                                        // on or finished.
                                        _dispatcherService.BeginInvoke(() =>
                                            {
                                                _dialogService.ShowErrorMessage("The following file was not added to the package: " + System.IO.Path.GetFileName(file), "Technical Data Package");
                                            });
                                    }
                                }
                                catch (Exception exception)
                                {
                                    _dispatcherService.BeginInvoke(() =>
                                        {
                                            _dialogService.ShowErrorMessage("Failed to add file: " + file + "\n" + exception.Message, "Technical Data Package");
                                        });
                                }
                            }
                        }
                        finally
                        {
                            // Runs even if the loop itself throws, so the busy state is always
                            // cleared.
                            IsBusy = false;
                        }
                    });
            }
        }

        private void NewPackage()
        {
            // The model replaces its package. "FileName" is raised so bindings pick up the new
            // package's name.
            _model.NewPackage();

            OnPropertyChanged("FileName");
        }

        private void OpenPackage()
        {
            // Starts the dialog in the current package's folder. For example, "dir\a.tdp" gives
            // "dir" plus a separator, "dir\".
            string initPath = System.IO.Path.GetDirectoryName(_model.ActivePackage.FileName) + System.IO.Path.DirectorySeparatorChar;

            // initPath is passed by ref, and the dialog service writes the chosen file path back
            // into it.
            var bResult = _dialogService.ShowOpenFileDialog(
                "Selected TDP",
                "TDP Files|*.tdp|All File|*.*",
                ref initPath);

            // Comparing the bool? to true makes both false and null mean the dialog was cancelled.
            if (bResult == true)
            {
                Status = "Loading package...";
                IsBusy = true;

                ThreadPool.QueueUserWorkItem(
                    o =>
                    {
                        try
                        {
                            // Replaces the active package with one loaded from the chosen path. If
                            // loading throws, the previous package stays active.
                            _model.ActivePackage = new PackageModel(initPath, false);

                            // Raised only after a successful load, because the error path skips
                            // it.
                            OnPropertyChanged("FileName");
                        }
                        catch (Exception exception)
                        {
                            _dispatcherService.BeginInvoke(() =>
                                {
                                    _dialogService.ShowErrorMessage("Failed to open package: " + initPath + "\n" + exception.Message, "Technical Data Package");
                                });
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
            }
        }

        private void SavePackageAs()
        {
            // Pre-fills the dialog with the current name. The dialog writes the chosen name back
            // through the ref argument.
            string fileName = _model.ActivePackage.FileName;

            bool? bResult = _dialogService.ShowSaveFileDialog(
                "Save TDP",
                ref fileName,
                "TDP Files|*.tdp|All File|*.*");

            if (bResult == true)
            {
                // The package file is moved and the package follows it. The notification keeps
                // bindings on FileName in step.
                _model.ActivePackage.FileName = fileName;

                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Unlike a drop, this runs on the calling thread and sets no busy state. Each file the
        /// model rejects gets its own error message.
        /// </summary>
        private void AddEntry()
        {
            string[] fileArray = new string[0];
            // The empty array is only a placeholder, which the dialog service replaces with the
            // selected files.
            var bResult = _dialogService.ShowOpenFilesDialog(
                "Select files to add to the package",
                "All Files|*.*",
                ref fileArray);

            if (bResult == true)
            {
                foreach (var fileName in fileArray)
                {
                    if (!_model.AddFileToContents(fileName))
                    {
                        _dialogService.ShowErrorMessage("Could not add file to package: " + System.IO.Path.GetFileName(fileName), "Technical Data Package");
                    }
                }
            }
        }

        private void RemoveEntry(PackageEntryVM entry)
        {
            // Deletion and any root reassignment run on a thread pool thread. Errors are posted
            // back through the dispatcher.
            Status = "Removing entry from package...";
            IsBusy = true;

            ThreadPool.QueueUserWorkItem(
                o =>
                {
                    try
                    {
                        // Hold on to root status of entry
                        bool bIsRootEntry = IsPublishMode && entry.IsRoot;

                        _model.DeleteEntry(entry);

                        // If the root was deleted, set the first remaining entry as root
                        if (bIsRootEntry == true
                            && _model.ActivePackage.Contents.Count > 0)
                        {
                            // Example: if the root at index 2 of [A, B, Root] is deleted, A at
                            // index 0 becomes the root. If nothing remains, no root is set.
                            // The package's own Contents are read, not the rows whose removal is
                            // still queued; setting the package again rebuilds the rows from the
                            // manifest, so the grid shows the new root.
                            _model.ActivePackage.SetRoot(_model.ActivePackage.Contents[0].Name, true);
                            _model.ActivePackage = _model.ActivePackage;
                        }
                    }
                    catch (Exception exception)
                    {
                        _dispatcherService.BeginInvoke(() =>
                            {
                                // Reads the entry's name after the failed delete to name it in the
                                // message.
                                _dialogService.ShowErrorMessage("Failed to delete entry: " + entry.Name + "\n" + exception.Message, "Technical Data Package");
                            });
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            );
        }

        private void ExtractContents()
        {
            // Empty start value. The browse dialog writes the chosen directory back through the
            // ref argument.
            string pathName = "";

            var bResult = _dialogService.ShowBrowsePathDialog(
                "Choose a directory to extract into",
                ref pathName);

            if (bResult == true)
            {
                Status = "Extracting contents of package...";
                IsBusy = true;

                ThreadPool.QueueUserWorkItem(
                    o =>
                    {
                        try
                        {
                            // Extraction runs off the UI thread. Any exception becomes an error
                            // dialog showing the target directory.
                            _model.ExtractActiveContents(pathName);
                        }
                        catch (Exception exception)
                        {
                            _dispatcherService.BeginInvoke(() =>
                                {
                                    _dialogService.ShowErrorMessage("Failed to extract the package into: " + pathName + "\n" + exception.Message, "Technical Data Package");
                                });
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    }
                );
            }
        }

        private void PublishContents()
        {
            // Runs on the calling thread. The returned text is an error description, and a null or
            // empty value means the submission succeeded.
            var error = _model.PublishContents();

            if (string.IsNullOrEmpty(error))
            {
                _dialogService.ShowMessage(
                    "Package submitted to the Publish 3D Automated service.",
                    "Submit to Publish 3D");
            }
            else
            {
                _dialogService.ShowErrorMessage(
                    "Failed to submit package:\n\n" + error,
                    "Submit to Publish 3D");
            }
        }
    }
}
