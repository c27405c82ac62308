/*
 * Registers the program's services in the ServiceLocator once per test run, with every file they
 * write kept under a fresh temporary folder. SetUp is guarded by a flag, so each test class can
 * call it from its constructor or static constructor and only the first call registers anything.
 * Parallel test runs are turned off for the assembly, so tests that swap a locator entry don't
 * collide with one another. InlineDispatcher runs marshalled work at once on the calling thread.
 * DialogDouble records the last message or view model and returns the answers a test puts in its
 * public fields.
 */
using System;
using System.ComponentModel;
using System.IO;
using UnifiedGUI.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnifiedGUI.Tests
{
    /// <summary>
    /// Puts the program's own services into the ServiceLocator once, over a temporary folder, with
    /// an inline dispatcher and a dialog double in place of the WPF ones.
    /// </summary>
    internal static class TestServices
    {
        /// <summary>
        /// A new GUID for each run, so separate runs never share files under the temporary path.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "UnifiedGUI.Tests." + Guid.NewGuid().ToString("N"));
        public static readonly DialogDouble Dialog = new DialogDouble();
        private static bool _isSetUp;

        public static void SetUp()
        {
            // Later calls return without replacing anything, so stored properties and cache
            // contents carry over from one test class to the next.
            if (_isSetUp)
            {
                return;
            }
            _isSetUp = true;
            // Root must exist before the properties file below is written into it.
            Directory.CreateDirectory(Root);
            // The user's application data (Paths.AppDataPath) goes under the test folder too.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            // The cache directory is read back from this file, so the cache also sits under Root.
            File.WriteAllText(Path.Combine(Root, "Solrelia.properties"), "Solrelia.CacheDir=" + Path.Combine(Root, "Cache") + "\n");

            ServiceLocator.SetLogService(new FileLogService(Path.Combine(Root, "test.log"), "Tests"));
            ServiceLocator.SetSolreliaPropsService(new SolreliaPropsService(Path.Combine(Root, "Solrelia.properties")));
            ServiceLocator.SetPropertyService(new PropertyService(Path.Combine(Root, "user.properties")));
            ServiceLocator.SetDispatcherService(new InlineDispatcher());
            ServiceLocator.SetDialogService(Dialog);
            ServiceLocator.SetStatusService(StatusNotification.Instance);
            ServiceLocator.SetViewPanelService(ViewPanelEventBroker.Instance);
            ServiceLocator.SetGeneralService(GeneralService.Instance);
            ServiceLocator.SetProcessService(ProcessService.Instance);
            // This has to follow SetSolreliaPropsService, because it reads the cache directory
            // through ServiceLocator.SolreliaProps.
            ServiceLocator.SetCacheService(CacheService.CreateInstance(ServiceLocator.SolreliaProps.GetProperty("Solrelia.CacheDir")));
            // The translator definitions and the launcher stand-in are copied beside the tests (Paths.BinPath).
            ServiceLocator.SetTranslatorsService(UnifiedGUI.CADverter.Model.TranslatorsModel.CreateInstance());
        }

        /// <summary>A new empty folder under the test root.</summary>
        public static string NewFolder()
        {
            // Each call uses a new GUID name, so folders from different tests never collide.
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Says it is always on the UI thread and runs both Invoke and BeginInvoke synchronously, so
    /// marshalled work has finished before the caller goes on; DynamicInvoke wraps any exception in
    /// a TargetInvocationException.
    /// </summary>
    internal class InlineDispatcher : IDispatcher
    {
        public bool IsUIThread() { return true; }
        public void Invoke(Delegate method, params object[] args) { method.DynamicInvoke(args); }
        public void BeginInvoke(Delegate method, params object[] args) { method.DynamicInvoke(args); }
    }

    /// <summary>
    /// Records what the program asks and gives the answers a test sets.
    /// </summary>
    internal class DialogDouble : IDialogService
    {
        /// <summary>
        /// By default every modal dialog returns null; a test can replace this to answer per view
        /// model.
        /// </summary>
        public Func<object, bool?> DialogAnswer = vm => null;
        /// <summary>
        /// Null means every file and path dialog is cancelled: it returns false and leaves the
        /// caller's file name unchanged.
        /// </summary>
        public string FileAnswer;
        /// <summary>
        /// Also answers the yes/no/cancel message, so that call never returns null.
        /// </summary>
        public bool YesNoAnswer = true;
        public object LastDialog;
        public bool? LastDialogResult;
        public string LastMessage;

        public void ShowView(object ownerViewModel, object viewModel) { LastDialog = viewModel; }
        public void CloseView(object viewModel) { }
        public bool? ShowDialog(object ownerViewModel, object viewModel) { LastDialog = viewModel; return DialogAnswer(viewModel); }
        public void ShowMessage(object ownerViewModel, string title, string message) { LastMessage = message; }
        public bool ShowYesNoMessage(object ownerViewModel, string title, string message) { LastMessage = message; return YesNoAnswer; }
        public bool? ShowYesNoCancelMessage(object ownerViewModel, string title, string message) { LastMessage = message; return YesNoAnswer; }
        public void ShowErrorMessage(object ownerViewModel, string title, string message) { LastMessage = message; }
        public void ShowHelp(string keyword = null) { }
        /// <summary>
        /// Like the modal dialog, returns once the worker has finished: false when it was cancelled.
        /// </summary>
        public bool? ShowProgressDialog(object ownerViewModel, string message, BackgroundWorker worker)
        {
            var done = new System.Threading.ManualResetEvent(false);
            bool cancelled = false;
            // The handler is attached before the worker starts, so its completion can't be missed.
            worker.RunWorkerCompleted += (s, e) => { cancelled = e.Cancelled; done.Set(); };
            worker.RunWorkerAsync();
            // Blocks the test until the completion handler sets the event.
            done.WaitOne();
            // Returns true when the worker finished without being cancelled and false when it was
            // cancelled.
            return !cancelled;
        }
        public bool? ShowSaveFileDialog(object ownerViewModel, string title, ref string fileName, string filter = null) { return Answer(ref fileName); }
        public bool? ShowOpenFileDialog(object ownerViewModel, string title, ref string fileName, string filter = null) { return Answer(ref fileName); }
        public bool? ShowOpenFileDialog(object ownerViewModel, string title, ref string fileName, bool exists, string filter = null) { return Answer(ref fileName); }
        public bool? ShowBrowsePathDialog(object ownerViewModel, string title, ref string fileName) { return Answer(ref fileName); }
        public void SetDialogResult(object viewModel, bool? result) { LastDialog = viewModel; LastDialogResult = result; }

        /// <summary>
        /// Shared by every file and path dialog: with FileAnswer set, it writes FileAnswer through
        /// the ref argument and reports OK.
        /// </summary>
        private bool? Answer(ref string fileName)
        {
            if (FileAnswer == null)
            {
                return false;
            }
            fileName = FileAnswer;
            return true;
        }
    }
}
