using System.IO;
using System.Linq;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.FileBrowser.ViewModel;
using UnifiedGUI.Services;
using Xunit;

namespace UnifiedGUI.Tests
{
    /// <summary>
    /// The File Browser's folder nodes and view model hold WPF types and don't load under Mono:
    /// these go through the filters, the process service and the application manager they use.
    /// </summary>
    public class FileBrowserTests
    {
        public FileBrowserTests()
        {
            TestServices.SetUp();
        }

        [Fact]
        public void TranslatorFiltersSelectTheirFilesInTheBrowser()
        {
            string folder = TestServices.NewFolder();
            foreach (string name in new[] { "a.step", "b.stp", "c.txt" })
            {
                File.WriteAllText(Path.Combine(folder, name), "");
            }

            // Read as FileBrowserModel reads the start's filters: "name,patterns".
            string step = ServiceLocator.Translators.GetFilters().Single(f => f.StartsWith("STEP"));
            string[] fs = step.Split(',');
            var filter = new FileFilterModel(fs[0], fs[1]);

            // DirectoryModel lists the files of each pattern of the filter.
            var listed = filter.FilterList.SelectMany(p => new DirectoryInfo(folder).GetFiles(p)).Select(f => f.Name).OrderBy(n => n);
            Assert.Equal(new[] { "a.step", "b.stp" }, listed);
        }

        [Fact]
        public void ExternalApplicationRunsInItsFolderWithItsCommandLineAndTheFiles()
        {
            string folder = TestServices.NewFolder();
            string script = Path.Combine(folder, "app.sh");
            File.WriteAllText(script, "pwd > out.txt\nprintf '%s\\n' \"$@\" >> out.txt\n");
            var app = new ExtAppItem { Name = "Shell", FullPath = "/bin/sh", WorkingDirectory = folder, CommandLine = script, AllowsMultipleFiles = true };

            // As ProcessExtApp runs an application that takes all files in one call, each name quoted.
            ServiceLocator.Process.RunProcess(app.FullPath, app.WorkingDirectory, app.CommandLine, string.Join(" ", new[] { "\"a b.step\"", "\"c.stp\"" })).WaitForExit();

            Assert.Equal(new[] { folder, "a b.step", "c.stp" }, File.ReadAllLines(Path.Combine(folder, "out.txt")));
        }

        [Fact]
        public void ManagedApplicationsAreSavedOnOK()
        {
            string file = Path.Combine(Paths.AppDataPath, "ExternalApps.xml");
            var manager = new ExternalAppViewModel();
            manager.AddCommand.Execute(null);
            Assert.False(manager.OKCommand.CanExecute(null));

            manager.SelectedItem.Name = "Viewer";
            TestServices.Dialog.FileAnswer = typeof(FileBrowserTests).Assembly.Location;
            manager.BrowseFilesCommand.Execute(null);
            TestServices.Dialog.FileAnswer = null;
            Assert.True(manager.OKCommand.CanExecute(null));
            manager.OKCommand.Execute(null);

            Assert.True(TestServices.Dialog.LastDialogResult);
            Assert.Equal(typeof(FileBrowserTests).Assembly.Location, new ExternalAppModel(file).GetAppFromName("Viewer").FullPath);

            // An edit is left out of the stored entry while the dialog is open, so Cancel drops it;
            // OK writes it into that same entry.
            var viewer = ExternalAppModel.Instance.GetAppFromName("Viewer");
            manager = new ExternalAppViewModel();
            manager.ExternalApps.Single(a => a.Name == "Viewer").CommandLine = "-edited";
            Assert.Equal("", viewer.CommandLine);
            manager.OKCommand.Execute(null);
            Assert.Same(viewer, ExternalAppModel.Instance.GetAppFromName("Viewer"));
            Assert.Equal("-edited", viewer.CommandLine);

            manager = new ExternalAppViewModel();
            manager.SelectedItem = manager.ExternalApps.Single(a => a.Name == "Viewer");
            manager.RemoveCommand.Execute(null);
            manager.OKCommand.Execute(null);
            Assert.Null(new ExternalAppModel(file).GetAppFromName("Viewer"));
        }
    }
}
