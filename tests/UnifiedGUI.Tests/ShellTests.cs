/*
 * Drives the shell's view models and shared services with no window: custom layout storage, layout
 * naming, the view-panel broker, the status bar, options, licensing, external applications, the
 * event viewer and the info list. Dialog results are read from TestServices.Dialog. Tests that
 * hook a workspace handler to ShowViewEvent unhook it in a finally block, since the broker is a
 * static instance that outlives the test. Shared statics such as SharedData.CustomLayouts and
 * UIPropertyData are changed in place, and the tests set or restore what they rely on.
 */
using System;
using System.IO;
using System.Linq;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.Model;
using UnifiedGUI.Security;
using UnifiedGUI.Services;
using UnifiedGUI.ViewModel;
using UnifiedGUI.ViewModel.Shared;
using Xunit;

namespace UnifiedGUI.Tests
{
    public class ShellTests
    {
        public ShellTests() { TestServices.SetUp(); }

        private static SplitTabLayout Layout(string name)
        {
            // A one-panel layout under the given name; the tests here only care about its name.
            return new SplitTabLayout(name, new[] { Tuple.Create("Viewer", SplitTabLayout.CornerPosition.NW) }, true, false, false, true, null);
        }

        [Fact]
        public void RemovingACustomLayoutRenumbersTheStoredKeys()
        {
            // The list is static and shared, so it is emptied before numbering starts.
            SharedData.CustomLayouts.Clear();
            foreach (var name in new[] { "A", "B", "C" })
            {
                var layout = Layout(name);
                SharedData.CustomLayouts.Add(layout);
                // Keys are numbered by the list count after each add: A gets 1, B gets 2, C gets
                // 3.
                ServiceLocator.Property.Set(SplitTabModel.CUSTOM_LAYOUT + SharedData.CustomLayouts.Count, layout);
            }

            // Removes B, the second layout.
            new LayoutOptionsViewModel().RemoveLayout(SharedData.CustomLayouts[1]);

            // The load loop stops at the first missing number.
            var loaded = Enumerable.Range(1, 3).Select(i => ServiceLocator.Property.Get<SplitTabLayout>(SplitTabModel.CUSTOM_LAYOUT + i))
                                   .TakeWhile(l => l != null).Select(l => l.Name);
            // If key 3 still held C the loop would read A, C, C, so the removal must both move C
            // to key 2 and clear key 3.
            Assert.Equal(new[] { "A", "C" }, loaded);
        }

        [Fact]
        public void LayoutNameMustBeNewAndNotBlank()
        {
            var vm = new LayoutNameViewModel(new[] { "Mine" }.ToList());
            // An empty name can't be confirmed, and neither can a name already in the list.
            Assert.False(vm.OKCommand.CanExecute(null));
            vm.Name = "Mine";
            Assert.False(vm.OKCommand.CanExecute(null));
            vm.Name = "Other";
            vm.OKCommand.Execute(null);
            Assert.Same(vm, TestServices.Dialog.LastDialog);
            Assert.True(TestServices.Dialog.LastDialogResult);
        }

        [Fact]
        public void ViewPanelCallsReachTheWorkspaceAndReturnItsAnswer()
        {
            IViewPanelService broker = ViewPanelEventBroker.Instance;
            // The handler echoes its arguments, so the reply shows what reached it.
            Func<string, bool, object[], object> workspace = (name, show, args) => name + ":" + show + ":" + args[0];
            broker.ShowViewEvent += workspace;
            try
            {
                // ShowView returns the handler's answer, with the third argument passed on as
                // args[0].
                Assert.Equal("TDP:False:GetActiveTDP", broker.ShowView("TDP", false, "GetActiveTDP"));
            }
            finally
            {
                broker.ShowViewEvent -= workspace;
            }
            // With no handler hooked, ShowView answers null.
            Assert.Null(broker.ShowView("TDP", false, "GetActiveTDP"));
            Assert.False(broker.HasView("TDP"));
        }

        [Fact]
        public void StatusBarShowsMessagesNotificationsAndTasks()
        {
            var status = new StatusPanelViewModel();
            string shown = null;
            Func<string, bool, object[], object> workspace = (name, show, args) => shown = name;
            ServiceLocator.ViewPanel.ShowViewEvent += workspace;
            try
            {
                // These go through ServiceLocator.Status, yet reach the view model made before
                // them.
                ServiceLocator.Status.StatusMessage("Ready");
                ServiceLocator.Status.AddNotification("Done", "Translation finished", "Translator Activity", 3);
                ServiceLocator.Status.AddNotification("Failed", "Translation failed", "Translator Logs", 4);
                Assert.Equal("Ready", status.StatusMessage);
                // The count text follows the number: "2 Messages" here, "1 Message" after one is
                // taken away.
                Assert.Equal("2 Messages", status.MessageText);
                Assert.True(status.HasNewNotification);

                // Activating a notification shows the view named by its third argument and removes
                // it, taking the count from 2 to 1.
                status.ActivateNotificationCommand.Execute(status.Notifications[0]);
                Assert.Equal("Translator Activity", shown);
                Assert.Equal("1 Message", status.MessageText);
                status.RemoveAllNotificationsCommand.Execute(null);
                Assert.False(status.HasNotifications);

                var task = new TaskDouble();
                // Adding a task starts it and lists it as cancellable.
                ServiceLocator.Status.AddBackgroundTask(task);
                Assert.True(task.Started);
                Assert.Contains(task, status.Tasks);
                Assert.True(status.CancelCommand.CanExecute(task));
                // Finish raises Completed, after which the task leaves the list.
                task.Finish();
                Assert.Empty(status.Tasks);
            }
            finally
            {
                ServiceLocator.ViewPanel.ShowViewEvent -= workspace;
            }
        }

        [Fact]
        public void OptionsAreStoredOnlyOnOK()
        {
            // The stored value is read first and flipped, so the test holds whatever it was
            // before.
            bool before = UIPropertyData.IsNotifyingBatchResults;
            var options = new OptionsViewModel();
            // OK stays disabled until an option changes.
            Assert.False(options.OKCommand.CanExecute(null));
            options.IsNotifyingBatch = !before;
            Assert.Equal(before, UIPropertyData.IsNotifyingBatchResults);
            options.OKCommand.Execute(null);
            // Only after OK does the stored value change.
            Assert.Equal(!before, UIPropertyData.IsNotifyingBatchResults);
        }

        [Fact]
        public void LicenceIsRefusedSoTheProgramRunsInStandardMode()
        {
            // With a null second argument the licence is refused and the log records standard
            // mode.
            LicenseManager.Initialise(ServiceLocator.Log, null);
            Assert.False(LicenseManager.HasTALLANEXLicense);
            Assert.Contains("Running in standard mode.", ServiceLocator.Log.LogText());
            LicenseManager.Close();
        }

        [Fact]
        public void ExternalApplicationsAreSavedAndReloaded()
        {
            string file = Path.Combine(TestServices.NewFolder(), "ExternalApps.xml");
            var model = new ExternalAppModel(file);
            // FullPath is the test assembly, a file that surely exists, so the reloaded entry
            // shows no error.
            model.ExternalApps.Add(new ExtAppItem { Name = "Editor", FullPath = typeof(ShellTests).Assembly.Location, CommandLine = "-r", AllowsMultipleFiles = true });
            model.Save();

            var app = new ExternalAppModel(file).GetAppFromName("Editor");
            Assert.Equal("-r", app.CommandLine);
            Assert.True(app.AllowsMultipleFiles);
            Assert.Equal("", app.Error);
            // Pointing at a file that doesn't exist makes Error non-empty.
            app.FullPath = "missing.exe";
            Assert.NotEqual("", app.Error);
        }

        [Fact]
        public void EventViewerShowsNewLogLinesAndKeepsLineWrap()
        {
            // Made before the line is logged, so it must pick up new lines as they come.
            var events = new EventsModel();
            ServiceLocator.Log.Information("a new line");
            Assert.Contains("[INFO] a new line", events.ApplicationLog);

            events.LineWrap = false;
            // LineWrap is stored, as a new EventsModel reads it back as false; it is then set back
            // to true for later tests.
            Assert.False(new EventsModel().LineWrap);
            events.LineWrap = true;
        }

        [Fact]
        public void InfoListsEachKindOfDetail()
        {
            var types = new InfoViewModel().Items.Select(i => i.Type).Distinct();
            // The info list holds items of four distinct kinds.
            Assert.Equal(4, types.Count());
        }

        /// <summary>
        /// Finish marks the task done and raises Completed, which the status panel hooks when the
        /// task is added.
        /// </summary>
        private class TaskDouble : ITask
        {
            public bool Started;
            public string Name { get { return "Zip"; } }
            public bool IsIndeterminate { get { return true; } }
            public double ProgressValue { get { return 0; } }
            public bool HasCompleted { get; private set; }
            public bool CanStop { get { return true; } }
            public void Start() { Started = true; }
            public void Stop(bool isWaiting = false) { }
            public event Action<ITask> Completed;
            public void Finish() { HasCompleted = true; Completed(this); }
        }
    }
}
