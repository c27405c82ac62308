using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using UnifiedGUI.ViewModel;
using WinForms = System.Windows.Forms;

namespace UnifiedGUI.Services
{
    /// <summary>
    /// Single shared instance reached through Instance; view models get window behaviour through
    /// IDialogService without holding Window references.
    /// </summary>
    internal class DialogService : IDialogService
    {
        private DialogService()
        {
            viewMappings = new Dictionary<Type, Type>();
        }

        public static IDialogService Instance
        {
            get { return _instance; }
        }

        private static readonly DialogService _instance = new DialogService();

        /// <summary>
        /// Each view model type maps to exactly one view type; Dictionary.Add throws if the same
        /// view model type is registered twice.
        /// </summary>
        public void AddViewMapping(Type vmType, Type vType)
        {
            viewMappings.Add(vmType, vType);
        }

        // contains ViewModel type -> View type
        private IDictionary<Type, Type> viewMappings;

        private string _helpPageRoot;

        // list of opened dialogs
        private readonly List<Tuple<Window, object>> ActiveDialogList = new List<Tuple<Window, object>>();

        // list of opened windows
        private readonly List<Tuple<Window, object>> ActiveWindowList = new List<Tuple<Window, object>>();

        // show the non-modal dialog of the specified view model
        // ownerViewModel: view model of the owner window
        // viewModel: view model being shown
        public void ShowView(object ownerViewModel, object viewModel)
        {
            // An unregistered view model type shows nothing and gives no error.
            var viewType = GetView(viewModel.GetType());
            if (viewType == null)
                return;

            // look for an already opened dialog and show it
            for (int i = ActiveWindowList.Count - 1; i >= 0; i--)
            {
                // Prune pass: an entry whose view model is no longer the DataContext of any open
                // window was closed by the user, so it is removed here rather than through
                // CloseView.
                bool foundWindow = false;
                foreach (Window window in Application.Current.Windows)
                {
                    // Reference comparison on DataContext, while the match below uses Equals; a
                    // view model that overrides Equals can be found as open here by identity only.
                    if (window.DataContext == ActiveWindowList[i].Item2)
                    {
                        foundWindow = true;
                        break;
                    }
                }

                if (!foundWindow)
                {
                    ActiveWindowList.RemoveAt(i);
                    continue;
                }

                // ViewModel found in active dialogs
                if (ActiveWindowList[i].Item2.Equals(viewModel))
                {
                    ActiveWindowList[i].Item1.Activate();
                    return;
                }
            }

            // find owner window if possible
            var ownerWindow = FindOwnerWindow(ownerViewModel);

            // create new window
            var dlg = (Window)Activator.CreateInstance(viewType);
            // FindOwnerWindow falls back to the main window, so a new window always gets an owner
            // if one exists.
            dlg.Owner = ownerWindow;
            dlg.DataContext = viewModel;

            // show window
            ActiveWindowList.Add(Tuple.Create(dlg, viewModel));
            dlg.Show();
        }

        // close the non-modal dialog of the specified view model
        public void CloseView(object viewModel)
        {
            // Counts down so RemoveAt does not skip entries; every entry for this view model is
            // closed, not only the first.
            for (int i = ActiveWindowList.Count - 1; i >= 0; i--)
            {
                if (ActiveWindowList[i].Item2.Equals(viewModel))
                {
                    ActiveWindowList[i].Item1.Close();
                    ActiveWindowList.RemoveAt(i);
                }
            }
        }

        // show the progress modal dialog
        // ownerViewModel: view model of the owner window
        // message: message to show on the modal dialog box
        // worker: the progress worker
        public bool? ShowProgressDialog(object ownerViewModel, string message, BackgroundWorker worker)
        {
            var dialogViewModel = new ProgressDialogViewModel(message, worker);
            return ShowDialog(ownerViewModel, dialogViewModel);
        }

        // show the modal dialog of the specified view model
        // ownerViewModel: view model of the owner window
        // viewModel: view model being shown
        public bool? ShowDialog(object ownerViewModel, object viewModel)
        {
            // Returns null for an unregistered view model, the same value as a dialog closed
            // without a result.
            var viewType = GetView(viewModel.GetType());
            if (viewType == null)
                return null;

            // find owner window if possible
            var ownerWindow = FindOwnerWindow(ownerViewModel);

            // create new window
            var dlg = (Window)Activator.CreateInstance(viewType);
            dlg.Owner = ownerWindow;
            dlg.DataContext = viewModel;

            // show dialog
            var entry = Tuple.Create(dlg, viewModel);
            ActiveDialogList.Add(entry);
            // Blocks until the dialog closes and returns its DialogResult.
            var dialogResult = dlg.ShowDialog();
            ActiveDialogList.Remove(entry);
            return dialogResult;
        }

        // show message
        public void ShowMessage(object ownerViewModel, string title, string message)
        {
            // Queued on the dispatcher so it can be called from a worker thread; the caller
            // returns before the box is shown or dismissed.
            DispatcherService.Instance.BeginInvoke(new Action(delegate ()
                {
                    // find owner window if possible
                    Window ownerWindow;
                    if (ownerViewModel != null)
                        ownerWindow = FindOwnerWindow(ownerViewModel);
                    else
                        ownerWindow = Application.Current.MainWindow;

                    MessageBox.Show(ownerWindow, message, title);
                }
            ));
        }

        // show yes/no message
        public bool ShowYesNoMessage(object ownerViewModel, string title, string message)
        {
            // find owner window if possible
            Window ownerWindow;
            // Runs on the calling thread because the answer is returned; callers must already be
            // on the UI thread.
            if (ownerViewModel != null)
                ownerWindow = FindOwnerWindow(ownerViewModel);
            else
                ownerWindow = Application.Current.MainWindow;

            var result = MessageBox.Show(ownerWindow, message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }

        // show yes cancel no message
        public bool? ShowYesNoCancelMessage(object ownerViewModel, string title, string message)
        {
            // find owner window if possible
            Window ownerWindow;
            if (ownerViewModel != null)
                ownerWindow = FindOwnerWindow(ownerViewModel);
            else
                ownerWindow = Application.Current.MainWindow;

            var result = MessageBox.Show(ownerWindow, message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Cancel maps to null, Yes to true, No to false.
            if (result == MessageBoxResult.Cancel)
                return null;
            return result == MessageBoxResult.Yes;
        }
        
        public void ShowErrorMessage(object ownerViewModel, string title, string message)
        {
            DispatcherService.Instance.BeginInvoke(new Action(() =>
            {
                Window ownerWindow;
                if (ownerViewModel != null)
                    ownerWindow = FindOwnerWindow(ownerViewModel);
                else
                    ownerWindow = Application.Current.MainWindow;

                MessageBox.Show(ownerWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }));
        }
        
        public void ShowHelp(string keyword = null)
        {
            // Read once and cached; a null property value is read again on the next call.
            if (_helpPageRoot == null)
                _helpPageRoot = ServiceLocator.SolreliaProps.GetProperty("Solrelia.HelpBrowser");

            if (keyword == null)
                WinForms.Help.ShowHelp(null, _helpPageRoot);
            else
                WinForms.Help.ShowHelp(null, _helpPageRoot, keyword);
        }

        public bool? ShowSaveFileDialog(object ownerViewModel, string title, ref string fileName, string filter = null)
        {
            var dlg = new SaveFileDialog();
            dlg.Title = title;
            dlg.FileName = fileName;

            //try to set initial directory and filename separately (SaveFileDialog is pickier than OpenFileDialog about this)
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    string directory = Path.GetDirectoryName(fileName);
                    if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                        directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dlg.InitialDirectory = directory;
                    dlg.FileName = Path.GetFileName(fileName);
                }
                catch
                {
                    //can't set initial directory and/or filename separately, do it as a single string
                    dlg.FileName = fileName;
                }
            }

            if (filter != null)
                dlg.Filter = filter;
            var result = dlg.ShowDialog(FindOwnerWindow(ownerViewModel));
            // Written back even when the user cancels, so fileName then holds whatever the dialog
            // last held.
            fileName = dlg.FileName;
            return result;
        }

        public bool? ShowOpenFileDialog(object ownerViewModel, string title, ref string fileName, string filter = null)
        {
            // This overload always requires the chosen file to exist.
            return ShowOpenFileDialog(ownerViewModel, title, ref fileName, true, filter);
        }

        public bool? ShowOpenFileDialog(object ownerViewModel, string title, ref string fileName, bool exists, string filter = null)
        {
            var dlg = new OpenFileDialog();
            dlg.Title = title;
            // false lets the user type the name of a file that does not exist yet.
            dlg.CheckFileExists = exists;

            //try to set initial directory and filename separately (field may contain an invalid path)
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    string directory = Path.GetDirectoryName(fileName);
                    if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                        directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dlg.InitialDirectory = directory;
                    dlg.FileName = Path.GetFileName(fileName);
                }
                catch
                {
                    //filename may be invalid, try to set it
                    dlg.FileName = fileName;
                }
            }

            if (filter != null)
                dlg.Filter = filter;
            var result = dlg.ShowDialog(FindOwnerWindow(ownerViewModel));
            // Written back whether or not the user confirmed; check the returned value first.
            fileName = dlg.FileName;
            return result;
        }

        // A wrapper for the winform dialog, implementing the IWin32Window interface
        class WinFormsWrapper : WinForms.IWin32Window
        {
            /// <summary>
            /// The owner must already have a window handle; a window not yet shown gives
            /// IntPtr.Zero.
            /// </summary>
            public WinFormsWrapper(Window owner)
            {
                Handle = new WindowInteropHelper(owner).Handle;
            }

            public IntPtr Handle { get; private set; }
        }
        
        public bool? ShowBrowsePathDialog(object ownerViewModel, string title, ref string pathName)
        {
            var pathBrowser = new WinForms.FolderBrowserDialog()
            {
                Description = title,
                SelectedPath = pathName,
                ShowNewFolderButton = true
            };

            var result = pathBrowser.ShowDialog(new WinFormsWrapper(FindOwnerWindow(ownerViewModel)));

            // Also written back on cancel, so pathName then keeps its old or last selected value.
            pathName = pathBrowser.SelectedPath;
            // Only OK counts as true; every other result is false.
            return result == System.Windows.Forms.DialogResult.OK;
        }

        // close the active dialog with the specified DialogResult
        public void SetDialogResult(object viewModel, bool? result)
        {
            for (int i = ActiveDialogList.Count - 1; i >= 0; i--)
            {
                if (ActiveDialogList[i].Item2.Equals(viewModel))
                {
                    ActiveDialogList[i].Item1.DialogResult = result;
                    // Setting DialogResult closes this modal window; entries added after it belong
                    // to dialogs opened from inside it, which close with it, so the whole tail
                    // from i onward is dropped, not just this entry.
                    ActiveDialogList.RemoveRange(i, ActiveDialogList.Count - i);
                    break;
                }
            }
        }

        private Type GetView(Type vmType)
        {
            Type viewType;
            // Exact type match only; a subclass of a registered view model type is not found.
            return viewMappings.TryGetValue(vmType, out viewType) ? viewType : null;
        }

        // find owner window from the ownerViewModel
        private Window FindOwnerWindow(object ownerViewModel)
        {
            foreach (Window window in Application.Current.Windows)
                if (window.DataContext == ownerViewModel)
                    return window;
            // An unknown or null owner view model yields the main window.
            return Application.Current.MainWindow;
        }
    }
}
