/*
 * Shows message boxes and file, multi-file, folder and save dialogs owned by the application's
 * main window, behind an interface with one shared instance. The file dialogs share a pattern: a
 * suggested name seeds the initial folder and file name, the filter is applied if given, and the
 * chosen name is written back through the ref parameter. The dialog's result is returned. The
 * folder dialog comes from Windows Forms and needs a handle wrapper for its owner window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace TDPManager.Services
{
    internal interface IDialogService
    {
        void ShowErrorMessage(string message, string title);
        void ShowMessage(string message, string title);
        bool? ShowOpenFileDialog(string title, string filter, ref string fileName);
        bool? ShowOpenFilesDialog(string title, string filter, ref string[] fileNames);
        bool? ShowBrowsePathDialog(string title, ref string pathName);
        bool? ShowSaveFileDialog(string title, ref string fileName, string filter = null);
    }

    internal class DialogService : IDialogService
    {
        #region Instance holder
        /// <summary>
        /// Created once when the class is first used; the private constructor leaves Instance as
        /// the only way to reach it.
        /// </summary>
        private static DialogService _instance = new DialogService();
        private DialogService() { }
        public static IDialogService Instance { get { return _instance; } }
        #endregion

        #region IDialogService Members
        public void ShowErrorMessage(string message, string title)
        {
            // Passing the main window as owner ties each message box to that window.
            MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowMessage(string message, string title)
        {
            MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public bool? ShowOpenFileDialog(string title, string filter, ref string fileName)
        {
            var ofd = new OpenFileDialog { Title = title, CheckFileExists = true };
            // A suggested path in an existing folder opens the dialog in that folder with just the
            // file name filled in; a bare name or a missing folder falls back to the user's
            // documents folder.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    var initialDir = Path.GetDirectoryName(fileName);
                    if (string.IsNullOrWhiteSpace(initialDir) || !Directory.Exists(initialDir))
                    {
                        initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }

                    ofd.InitialDirectory = initialDir;
                    ofd.FileName = Path.GetFileName(fileName);
                }
                catch
                {
                    ofd.FileName = fileName;
                }
            }
            if (filter != null)
            {
                ofd.Filter = filter;
            }
            var res = ofd.ShowDialog(Application.Current.MainWindow);
            // Written back whatever the result, so callers must check the returned value before
            // using the name.
            fileName = ofd.FileName;
            return res;
        }

        public bool? ShowOpenFilesDialog(string title, string filter, ref string[] fileNames)
        {
            var ofd = new OpenFileDialog { Title = title, Multiselect = true, CheckFileExists = true };
            // Only the first suggested name seeds the dialog.
            if (fileNames != null && fileNames.Length > 0 && !string.IsNullOrWhiteSpace(fileNames[0]))
            {
                try
                {
                    var initialDir = Path.GetDirectoryName(fileNames[0]);
                    if (string.IsNullOrWhiteSpace(initialDir) || !Directory.Exists(initialDir))
                    {
                        initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }

                    ofd.InitialDirectory = initialDir;
                    ofd.FileName = Path.GetFileName(fileNames[0]);
                }
                catch
                {
                    ofd.FileName = fileNames[0];
                }
            }
            if (filter != null)
            {
                ofd.Filter = filter;
            }
            var res = ofd.ShowDialog(Application.Current.MainWindow);
            fileNames = ofd.FileNames;
            return res;
        }

        public bool? ShowBrowsePathDialog(string title, ref string pathName)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog
                          {
                              Description = title,
                              SelectedPath = pathName,
                              ShowNewFolderButton = true
                          };

            var res = fbd.ShowDialog(new WinFormsWrapper(Application.Current.MainWindow));
            pathName = fbd.SelectedPath;

            // The folder result is true only for OK and false otherwise, never null.
            return res == System.Windows.Forms.DialogResult.OK;
        }

        public bool? ShowSaveFileDialog(string title, ref string fileName, string filter = null)
        {
            // The suggestion is set up front, so even a whitespace-only value reaches the dialog
            // unchanged.
            var sfd = new SaveFileDialog { Title = title, FileName = fileName };
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    var initialDir = Path.GetDirectoryName(fileName);
                    if (string.IsNullOrWhiteSpace(initialDir) || !Directory.Exists(initialDir))
                    {
                        initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }

                    sfd.InitialDirectory = initialDir;
                    sfd.FileName = Path.GetFileName(fileName);
                }
                catch
                {
                    sfd.FileName = fileName;
                }
            }
            if (filter != null)
            {
                sfd.Filter = filter;
            }
            var res = sfd.ShowDialog(Application.Current.MainWindow);
            fileName = sfd.FileName;
            return res;
        }
        #endregion

        #region Internals
        /// <summary>
        /// Adapts a WPF window to the Windows Forms owner interface by exposing its native window
        /// handle.
        /// </summary>
        private class WinFormsWrapper : System.Windows.Forms.IWin32Window
        {
            public WinFormsWrapper(Window owner) { Handle = new WindowInteropHelper(owner).Handle; }

            public IntPtr Handle { get; private set; }
        }
        #endregion
    }
}
