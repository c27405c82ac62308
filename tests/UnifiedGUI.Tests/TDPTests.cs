/*
 * Checks the Technical Data Package model on a fresh package folder and a fresh source folder. A
 * package is a .tdp zip archive holding the added files and folders plus a manifest entry. Tests
 * create, list, delete, rename, extract and copy packages, add and remove entries, and cancel a
 * running add. They then drive the audit trail's ZipTask through completion, a stop and a missing
 * file. EntryNames reads an archive's entries, sorted, for comparison.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using UnifiedGUI.Data;
using UnifiedGUI.TDP.Model;
using Xunit;

namespace UnifiedGUI.Tests
{
    /// <summary>
    /// The jobs of the Technical Data Package panel, followed through the model its view model calls,
    /// and the audit trail's zip task.
    /// </summary>
    public class TDPTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run for each test instance, so every test gets its own empty folders.
        /// </summary>
        private readonly string _packages = TestServices.NewFolder();
        private readonly string _sources = TestServices.NewFolder();

        public TDPTests() { TestServices.SetUp(); }

        /// <summary>
        /// Only the source folder is deleted when the test ends.
        /// </summary>
        public void Dispose() { Directory.Delete(_sources, true); }

        private string MakeFile(string relativePath, string text = "data")
        {
            // The relative path may name subfolders, and they are created first.
            string path = Path.Combine(_sources, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A file of random bytes, large enough for a zip operation to be caught while it runs.</summary>
        private string MakeBigFile(string name)
        {
            // A Random seeded with 1 gives the same 16 MiB each run. Random bytes hardly compress,
            // so zipping them takes long enough to observe.
            var data = new byte[16 * 1024 * 1024];
            new Random(1).NextBytes(data);
            string path = Path.Combine(_sources, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>A model over the package folder whose active package is a new package.</summary>
        private TDPModel NewModel()
        {
            var model = new TDPModel(_packages);
            // The active package is the one AddFileToContents and ActiveContents work on.
            model.ActivePackage = model.AddNewPackage();
            return model;
        }

        private static string[] EntryNames(string zipFile)
        {
            // Ordinal sorting makes the comparison independent of culture and of the order of
            // entries in the archive.
            using (var zip = ZipFile.Read(zipFile))
                return zip.Entries.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void NewPackagesTakeFreeNamesAndAreListedUntilDeleted()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            // The first package is "New Package". Since that name is taken, the second one gets a
            // "1" appended.
            var second = model.AddNewPackage();

            Assert.Equal(Path.Combine(_packages, "New Package1.tdp"), second.FileName);
            // A new model reads the folder, so both packages are listed from disk.
            Assert.Equal(new[] { "New Package", "New Package1" }, new TDPModel(_packages).Packages.Select(p => p.Name).OrderBy(n => n));

            string first = model.ActivePackage.FileName;
            // Deleting the active package removes its file, clears the active package and its
            // contents, and leaves the other package listed.
            Assert.True(model.DeletePackage(model.ActivePackage));
            Assert.False(File.Exists(first));
            Assert.Null(model.ActivePackage);
            Assert.Empty(model.ActiveContents);
            Assert.Equal(new[] { second }, model.Packages);
        }

        [Fact]
        public void FirstFileIsRootAndNestedFoldersKeepSingleSlashes()
        {
            var model = NewModel();
            // The first file added to a package is marked as root.
            Assert.True(model.AddFileToContents(MakeFile("a.txt")));
            MakeFile(Path.Combine("sub", "b.txt"));
            MakeFile(Path.Combine("sub", "deep", "c.txt"));
            // Adding a folder adds an entry for each subfolder with a trailing "/" and an entry
            // for each file under it. Paths use single forward slashes.
            Assert.True(model.AddFileToContents(Path.Combine(_sources, "sub")));

            Assert.Equal(new[] { "a.txt", "sub/", "sub/b.txt", "sub/deep/", "sub/deep/c.txt" }, model.ActiveContents.Select(e => e.Name));
            Assert.True(model.ActiveContents[0].IsRoot);
            Assert.False(model.ActiveContents[2].IsRoot);
            // Besides the listed entries, the archive holds the manifest entry.
            Assert.Equal(new[] { "a.txt", PackageManifest.NAME, "sub/", "sub/b.txt", "sub/deep/", "sub/deep/c.txt" }, EntryNames(model.ActivePackage.FileName));
            // A second file of the same name is refused.
            Assert.False(model.AddFileToContents(MakeFile(Path.Combine("other", "a.txt"))));
        }

        [Fact]
        public void FlagsAreKeptInTheManifestAfterReopening()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            model.AddFileToContents(MakeFile("b.txt"));
            // Flag changes are stored without a separate save, as the reopened model shows.
            model.ActiveContents[0].IsRoot = false;
            model.ActiveContents[1].IsRoot = true;
            model.ActiveContents[1].IsAttached = true;

            var reopened = new TDPModel(_packages);
            reopened.ActivePackage = reopened.Packages.Single();

            Assert.Equal(new[] { "a.txt", "b.txt" }, reopened.ActiveContents.Select(e => e.Name));
            Assert.False(reopened.ActiveContents[0].IsRoot || reopened.ActiveContents[0].IsAttached);
            Assert.True(reopened.ActiveContents[1].IsRoot && reopened.ActiveContents[1].IsAttached);

            // A file added before the contents were first read is listed once.
            var listed = new TDPModel(_packages).Packages.Single();
            Assert.True(listed.AddFile(MakeFile("c.txt")));
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, listed.Contents.Select(e => e.Name));
        }

        [Fact]
        public void RemovingAFolderTakesAllBelowItAndRemovingTheLastEntryDeletesTheFileUntilTheNextAdd()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            MakeFile(Path.Combine("sub", "README"));
            MakeFile(Path.Combine("sub", "deep", "c.txt"));
            model.AddFileToContents(Path.Combine(_sources, "sub"));
            string file = model.ActivePackage.FileName;

            // Deleting "sub/" also removes README, "sub/deep/" and c.txt below it, in the list and
            // in the archive.
            Assert.True(model.DeleteEntry(model.ActiveContents.Single(e => e.Name == "sub/")));
            Assert.Equal(new[] { "a.txt" }, model.ActiveContents.Select(e => e.Name));
            Assert.Equal(new[] { "a.txt", PackageManifest.NAME }, EntryNames(file));

            // Removing the last entry deletes the package file. The next add writes a new archive
            // with a manifest.
            Assert.True(model.DeleteEntry(model.ActiveContents[0]));
            Assert.Empty(model.ActiveContents);
            Assert.False(File.Exists(file));
            model.AddFileToContents(MakeFile("b.txt"));
            Assert.Equal(new[] { "b.txt", PackageManifest.NAME }, EntryNames(model.ActivePackage.FileName));
        }

        [Fact]
        public void RenamedPackageTakesLaterAdds()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            string oldFile = model.ActivePackage.FileName;

            // After the rename, the later add goes to Renamed.tdp, which holds both files, and the
            // old file is gone.
            Assert.True(model.ActivePackage.Rename("Renamed"));
            model.AddFileToContents(MakeFile("b.txt"));

            Assert.False(File.Exists(oldFile));
            Assert.Equal("Renamed", model.ActivePackage.Name);
            Assert.Equal(new[] { "a.txt", "b.txt", PackageManifest.NAME }, EntryNames(Path.Combine(_packages, "Renamed.tdp")));
        }

        [Fact]
        public void SaveExtractsWithoutManifestAndSaveAsCopiesThePackage()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            MakeFile(Path.Combine("sub", "b.txt"));
            model.AddFileToContents(Path.Combine(_sources, "sub"));
            string outDir = TestServices.NewFolder();
            // Save As over a file the save dialog has agreed to overwrite.
            string copy = Path.Combine(TestServices.NewFolder(), "Copy.tdp");
            // The copy target already exists with other content, and Copy replaces it.
            File.WriteAllText(copy, "old");

            Assert.True(model.CanSaveContents());
            // Extraction keeps the folder layout and leaves out the manifest.
            model.SavePackageContents(model.ActivePackage, outDir);
            model.Copy(model.ActivePackage, copy);

            Assert.Equal(new[] { "a.txt", Path.Combine("sub", "b.txt") },
                Directory.GetFiles(outDir, "*", SearchOption.AllDirectories).Select(f => f.Substring(outDir.Length + 1)).OrderBy(f => f));
            // The copy holds the same entries as the package.
            Assert.Equal(EntryNames(model.ActivePackage.FileName), EntryNames(copy));
        }

        [Fact]
        public async Task CancelStopsARunningAddAndLeavesThePackageAsItWas()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            string big = MakeBigFile("big.bin");

            // The archive is written to a temporary file beside the package while the add runs.
            var adding = Task.Run(() => model.AddFileToContents(big));
            // Waits until the temporary archive appears beside the package, or until the add has
            // ended, before asking it to cancel.
            SpinWait.SpinUntil(() => adding.IsCompleted || Directory.GetFiles(_packages).Length > 1);
            model.ActivePackage.Cancel = true;

            // The cancelled add returns false and resets Cancel. The list, the archive and the
            // package folder are left as they were before it, with no temporary file.
            Assert.False(await adding);
            Assert.False(model.ActivePackage.Cancel);
            Assert.Equal(new[] { "a.txt" }, model.ActiveContents.Select(e => e.Name));
            Assert.Equal(new[] { "a.txt", PackageManifest.NAME }, EntryNames(model.ActivePackage.FileName));
            Assert.Single(Directory.GetFiles(_packages));
        }

        [Fact]
        public void ZipTaskZipsEachGroupUnderItsFolderWithProgressAndStopLeavesNoArchive()
        {
            string output = TestServices.NewFolder();
            string zipFile = Path.Combine(output, "audit.zip");
            // Two groups of one file each. Both files are named cmd.txt, and the folder names keep
            // them apart in the archive.
            var files = new[] { new[] { MakeFile("cmd.txt", new string('x', 100000)) }, new[] { MakeFile(Path.Combine("p", "cmd.txt"), new string('y', 100000)) } };
            var done = new ManualResetEvent(false);
            // Group i goes under folder name i, so the entries become "Read/cmd.txt" and
            // "Parent/cmd.txt".
            var task = new ZipTask("Read: Audit Trail", files, new[] { "Read", "Parent" }, zipFile);
            task.Completed += t => done.Set();
            // Without a UI thread, progress reports arrive on pool threads in any order: keep the highest.
            double highest = 0;
            task.PropertyChanged += (s, e) => { if (e.PropertyName == "ProgressValue") highest = Math.Max(highest, task.ProgressValue); };

            task.Start();
            Assert.True(done.WaitOne(10000));
            Assert.True(task.HasCompleted);
            // Progress must reach 100. The spin wait covers reports that arrive after Completed.
            Assert.True(SpinWait.SpinUntil(() => highest == 100, 5000));
            Assert.Equal(new[] { "Parent/cmd.txt", "Read/cmd.txt" }, EntryNames(zipFile));

            // Stopped while it saves: no archive is left.
            File.Delete(zipFile);
            done.Reset();
            task = new ZipTask("Read: Audit Trail", new[] { new[] { MakeBigFile("big.bin") } }, new[] { "Read" }, zipFile);
            task.Completed += t => done.Set();
            task.Start();
            Assert.True(SpinWait.SpinUntil(() => task.ProgressValue > 0, 10000));
            // Stopped once progress has begun, the task still raises Completed and leaves no
            // archive in the output folder.
            task.Stop(false);
            Assert.True(done.WaitOne(10000));
            Assert.Empty(Directory.GetFiles(output));

            // A file gone before the zip starts: no archive, and the task ends unfinished.
            done.Reset();
            // The only file listed does not exist, so no archive is written and HasCompleted stays
            // false.
            task = new ZipTask("Read: Audit Trail", new[] { new[] { Path.Combine(output, "gone.txt") } }, new[] { "Read" }, zipFile);
            task.Completed += t => done.Set();
            task.Start();
            Assert.True(done.WaitOne(10000));
            Assert.False(task.HasCompleted);
            Assert.Empty(Directory.GetFiles(output));
        }
    }
}
