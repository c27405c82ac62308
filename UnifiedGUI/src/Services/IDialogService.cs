/*
 * Lets view models open views, modal dialogs, message boxes, help, a progress dialog driven by a
 * BackgroundWorker, and file or folder pickers. Each call is tied to an owner view model rather
 * than to a window.
 */
using System.ComponentModel;

namespace UnifiedGUI.Services
{
    public interface IDialogService
    {
        void ShowView(object ownerViewModel, object viewModel);
        void CloseView(object viewModel);
        /// <summary>
        /// Returns a nullable bool; SetDialogResult sets the result for a view model given its
        /// object.
        /// </summary>
        bool? ShowDialog(object ownerViewModel, object viewModel);
        void ShowMessage(object ownerViewModel, string title, string message);
        bool ShowYesNoMessage(object ownerViewModel, string title, string message);
        bool? ShowYesNoCancelMessage(object ownerViewModel, string title, string message);
        void ShowErrorMessage(object ownerViewModel, string title, string message);
        void ShowHelp(string keyword = null);
        bool? ShowProgressDialog(object ownerViewModel, string message, BackgroundWorker worker);
        /// <summary>
        /// fileName is passed by ref, so the callee can both read it and replace it with the chosen
        /// path; filter is optional.
        /// </summary>
        bool? ShowSaveFileDialog(object ownerViewModel, string title, ref string fileName, string filter = null);
        bool? ShowOpenFileDialog(object ownerViewModel, string title, ref string fileName, string filter = null);
        /// <summary>
        /// Adds an exists flag to the overload above; filter stays optional and last.
        /// </summary>
        bool? ShowOpenFileDialog(object ownerViewModel, string title, ref string fileName, bool exists, string filter = null);
        bool? ShowBrowsePathDialog(object ownerViewModel, string title, ref string fileName);

        void SetDialogResult(object viewModel, bool? result);
    }
}
