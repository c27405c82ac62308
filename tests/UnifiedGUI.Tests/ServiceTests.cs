/*
 * Checks the shell's services one at a time against files in fresh folders. It covers the property
 * service across a save and a new instance, the Solrelia properties reader with the layout
 * converter, the shipped help setting, the per-activity cache and the file log. Each test builds
 * its own service on its own path, so only TestServices.SetUp, run by the constructor, is shared.
 */
using System;
using System.IO;
using System.Linq;
using UnifiedGUI.Model;
using UnifiedGUI.Services;
using Xunit;

namespace UnifiedGUI.Tests
{
    public class ServiceTests
    {
        public ServiceTests() { TestServices.SetUp(); }

        [Fact]
        public void PropertiesAreKeptAcrossSaveAndNewInstance()
        {
            string file = Path.Combine(TestServices.NewFolder(), "user.properties");
            // Two panels, with grid lengths 2 and 1.5; the reload below checks the second panel's
            // name, corner and length.
            var layout = new SplitTabLayout("Two", new[] { Tuple.Create("File Browser", SplitTabLayout.CornerPosition.NW), Tuple.Create("Viewer", SplitTabLayout.CornerPosition.NE) },
                false, false, false, true, new double[] { 2, 1.5 });
            var properties = new PropertyService(file);
            properties.Set("Flag", true);
            properties.Set("Count", 3);
            properties.Set("Length", 0.25);
            // The value holds "=", so it must survive the save with the text after it intact.
            properties.Set("Name", "a=b");
            properties.Set("Corner", SplitTabLayout.CornerPosition.SW);
            properties.Set("Layout", layout);
            properties.Save();

            // A new instance over the same file shows that Save wrote every value, the layout
            // included.
            var reloaded = new PropertyService(file);
            Assert.True(reloaded.Get("Flag", false));
            Assert.Equal(3, reloaded.Get("Count", 0));
            Assert.Equal(0.25, reloaded.Get("Length", 1.0));
            Assert.Equal("a=b", reloaded.Get<string>("Name"));
            Assert.Equal(SplitTabLayout.CornerPosition.SW, reloaded.Get("Corner", SplitTabLayout.CornerPosition.NW));
            var stored = reloaded.Get<SplitTabLayout>("Layout");
            Assert.Equal("Two", stored.Name);
            Assert.True(stored.IsHorizontal);
            Assert.Equal("Viewer", stored.PanelName(1));
            Assert.Equal(SplitTabLayout.CornerPosition.NE, stored.PanelLocation(1));
            Assert.Equal(1.5, stored.GridLengths(1));
            Assert.False(reloaded.IsDefined("Missing"));
            // Get with a default answers that default for a missing key, and the typed Get without
            // one answers null.
            Assert.Equal(7, reloaded.Get("Missing", 7));
            Assert.Null(reloaded.Get<SplitTabLayout>("Missing"));
        }

        [Fact]
        public void SolreliaPropertiesComeFromTheFileAndMissingKeysAreNull()
        {
            string file = Path.Combine(TestServices.NewFolder(), "Solrelia.properties");
            // A comment line, a key with spaces around "=", and a layout in its "|" form.
            File.WriteAllText(file, "# comment\nSolrelia.Plugin = C:\\plugins\\viewer.dll\nSolrelia.Layout1=One|True|False|False|True||Viewer:NW\n");
            var props = new SolreliaPropsService(file);

            Assert.Equal("C:\\plugins\\viewer.dll", props.GetProperty("Solrelia.Plugin"));
            Assert.Equal(1, props.GetIndex("Solrelia.Layout1"));
            Assert.Null(props.GetProperty("Solrelia.HelpBrowser"));
            // Comment lines never become keys.
            Assert.Null(props.GetProperty("# comment"));
            // The converter reads the "|" form back into a one-panel, single-view layout.
            var layout = (SplitTabLayout)new SplitTabLayoutConverter().ConvertFrom(null, null, props.GetProperty("Solrelia.Layout1"));
            Assert.True(layout.IsSingleView);
            Assert.Equal(1, layout.PanelCount);
            // Text that isn't a layout gives null instead of an exception.
            Assert.Null(new SplitTabLayoutConverter().ConvertFrom(null, null, "not a layout"));
        }

        /// <summary>
        /// Help.ShowHelp opens a relative url from the program's folder.
        /// </summary>
        [Fact]
        public void ShippedHelpSettingNamesAPageBesideTheProgram()
        {
            string help = SolreliaPropsService.CreateInstance().GetProperty("Solrelia.HelpBrowser");
            // The setting is a path relative to the program's folder, and the file it names must
            // exist there.
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, help)));
        }

        [Fact]
        public void CacheKeepsAFolderPerActivity()
        {
            // The cache is rooted in a fresh folder, so every id starts clean.
            ICacheService cache = CacheService.CreateInstance(TestServices.NewFolder());
            string source = Path.Combine(TestServices.NewFolder(), "part.txt");
            File.WriteAllText(source, "x");

            Assert.True(cache.IsIDClean(5));
            File.WriteAllText(cache.GetStructureFile(5), "<psobject/>");
            File.WriteAllText(cache.GetIVComponentFile(5, "bolt"), "iv");
            // CopyFile copies the source into id 5's folder and returns the copy's path.
            string copy = cache.CopyFile(source, 5);
            Assert.False(cache.IsIDClean(5));
            Assert.True(cache.HasStructureFile(5));
            Assert.False(cache.HasStructureFile(6));
            Assert.Equal(new[] { "bolt" }, cache.GetIVComponents(5));
            Assert.True(cache.IsCached(copy));
            Assert.False(cache.IsCached(source));
            // Three files are listed: the structure file, the IV component and the copy.
            Assert.Equal(3, cache.ListFiles(5).Length);

            // ClearFiles removes the id's files except the names given, leaving only the structure
            // file.
            cache.ClearFiles(5, new[] { "structure.xml" });
            Assert.Equal(new[] { cache.GetStructureFile(5) }, cache.ListFiles(5));
            // SynchroniseData keeps only the ids listed; id 5 isn't listed, so its files are
            // cleared.
            cache.SynchroniseData(new[] { 6 });
            Assert.True(cache.IsIDClean(5));
        }

        [Fact]
        public void LogWritesLinesRaisesThemAndCopiesTheFile()
        {
            string folder = TestServices.NewFolder();
            // "Tests" is the name the log's opening line starts with.
            var log = new FileLogService(Path.Combine(folder, "app.log"), "Tests");
            string raised = null;
            // The handler is raised once per line, so raised ends up with the last one.
            log.LogHandler += line => raised = line;

            log.Warning("disk nearly full");
            log.Exception("failed", new InvalidOperationException("bad state"));

            // An exception line carries the message, a colon and the exception's own message.
            Assert.Contains("[ERROR] failed: bad state", raised);
            string text = log.LogText();
            Assert.StartsWith("Tests started", text);
            Assert.Contains("[WARNING] disk nearly full", text);
            log.CopyFile(Path.Combine(folder, "copy.log"));
            // The copy matches the log text byte for byte.
            Assert.Equal(text, File.ReadAllText(Path.Combine(folder, "copy.log")));
        }
    }
}
