/*
 * Tests for the TDP package model. They drive TDPModel, PackageModel and TechnicalDataPackage
 * against real zip files in a temp folder made for each test, then read the written .tdp back with
 * Ionic.Zip to check its entry names and manifest flags. The constructor creates the folder and
 * Dispose deletes it with everything under it. InlineDispatcher runs dispatched work at once, and
 * ReadHookStream lets a test set Cancel while a zip write is under way. EntryNames and
 * ReadManifest reopen the package file on each call, so they check what is on disk rather than
 * what the model holds.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using TDPManager.Model;
using TDPManager.Services;
using TDPManager.TDP;
using Xunit;

namespace TDPManager.Tests
{
    /// <summary>
    /// The jobs of the main window, followed through the model classes its view model calls.
    /// </summary>
    public class PackageJobsTests : IDisposable
    {
        /// <summary>
        /// Runs the action at once on the calling thread and ignores args, so any model update sent
        /// through the dispatcher is done before the next assertion runs.
        /// </summary>
        private class InlineDispatcher : IDispatcherService
        {
            public void BeginInvoke(Action method, params object[] args) { method(); }
        }

        /// <summary>Calls back on the first read, so a test can act while a zip operation runs.</summary>
        private class ReadHookStream : MemoryStream
        {
            /// <summary>
            /// Cleared after it fires once, so the later reads of the same zip write run without
            /// the hook.
            /// </summary>
            private Action _onFirstRead;
            public ReadHookStream(byte[] data, Action onFirstRead) : base(data) { _onFirstRead = onFirstRead; }
            public override int Read(byte[] buffer, int offset, int count)
            {
                // Fires before any bytes are returned, so the cancel is set while the zip library
                // is still in the middle of writing the entry.
                _onFirstRead?.Invoke();
                _onFirstRead = null;
                return base.Read(buffer, offset, count);
            }
        }

        /// <summary>
        /// Each test class instance gets its own folder name. xUnit creates a new instance for
        /// every test, so tests never share package or source files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tdp-tests-" + Guid.NewGuid().ToString("N"));

        public PackageJobsTests() { Directory.CreateDirectory(_dir); }

        /// <summary>
        /// The recursive delete removes the packages, source files and extract folders a test
        /// leaves behind.
        /// </summary>
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Creates any missing parent folders, then writes the text and returns the full path. The
        /// default text "data" gives each file a nonzero size.
        /// </summary>
        private string MakeFile(string relativePath, string text = "data")
        {
            string path = Path.Combine(_dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A model whose active package is a new package in the temp folder.</summary>
        private TDPModel NewModel(string name = "p.tdp")
        {
            var model = new TDPModel(new InlineDispatcher());
            // The true argument makes a new package. The first test shows that such a package has
            // no file on disk until the first add.
            model.ActivePackage = new PackageModel(Path.Combine(_dir, name), true);
            return model;
        }

        /// <summary>
        /// Sorted, so assertions do not depend on the order of entries inside the zip. Folder
        /// entries keep their trailing slash.
        /// </summary>
        private static string[] EntryNames(string tdpFile)
        {
            using (var zip = ZipFile.Read(tdpFile))
                return zip.Entries.Select(e => e.FileName).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Extracts the manifest entry into memory and rewinds the stream before parsing, because
        /// Extract leaves the position at the end.
        /// </summary>
        private static PackageManifest ReadManifest(string tdpFile)
        {
            using (var zip = ZipFile.Read(tdpFile))
            {
                var stream = new MemoryStream();
                zip[PackageManifest.NAME].Extract(stream);
                stream.Position = 0;
                return new PackageManifest(stream);
            }
        }

        [Fact]
        public void NewPackage_TakesFreeNameInDocumentsAndIsWrittenOnFirstAdd()
        {
            var model = new TDPModel(new InlineDispatcher());
            model.NewPackage();
            // A package made by NewPackage lives in the user's Personal folder, with a name
            // starting with NewPackage.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetDirectoryName(model.ActivePackage.FileName));
            Assert.StartsWith("NewPackage", Path.GetFileName(model.ActivePackage.FileName));

            // A file already named NewPackage.tdp forces the next free name, NewPackage1.tdp. That
            // package stays off disk until AddFile writes it.
            MakeFile("NewPackage.tdp");
            var package = new PackageModel(Path.Combine(_dir, "NewPackage.tdp"), true);
            Assert.Equal(Path.Combine(_dir, "NewPackage1.tdp"), package.FileName);
            Assert.False(File.Exists(package.FileName));
            Assert.True(package.AddFile(MakeFile("a.txt")));
            Assert.True(File.Exists(package.FileName));
        }

        [Fact]
        public void Open_ListsEntriesWithFlagsFromManifest()
        {
            string tdpFile = Path.Combine(_dir, "made.tdp");
            using (var zip = new ZipFile())
            {
                // The manifest below marks a as attached only and b as root only, so the flag
                // checks can tell the two fields apart.
                zip.AddEntry("a.txt", new string('x', 3000));
                zip.AddEntry("b.txt", "b");
                zip.AddEntry(PackageManifest.NAME,
                    "<TDP_Contents><FileEntry Name=\"a.txt\" RootFlag=\"false\" AttachFlag=\"true\" />" +
                    "<FileEntry Name=\"b.txt\" RootFlag=\"true\" AttachFlag=\"false\" /></TDP_Contents>");
                zip.Save(tdpFile);
            }

            var model = new TDPModel(new InlineDispatcher());
            model.ActivePackage = new PackageModel(tdpFile, false);

            Assert.Equal(new[] { "a.txt", "b.txt" }, model.ActiveContents.Select(e => e.Name).OrderBy(n => n));
            var a = model.ActiveContents.Single(e => e.Name == "a.txt");
            var b = model.ActiveContents.Single(e => e.Name == "b.txt");
            Assert.Equal("2 KB", a.Size);
            Assert.NotEmpty(a.LastModified);
            Assert.True(!a.IsRoot && a.IsAttached && b.IsRoot && !b.IsAttached);

            // A file added before the contents were first read is listed once, and is no root.
            var tdp = new TechnicalDataPackage(tdpFile);
            Assert.True(tdp.AddToPackage(MakeFile("c.txt"), ""));
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, tdp.Contents.Select(e => e.Name).OrderBy(n => n));
            Assert.False(tdp.IsRoot("c.txt"));
        }

        [Fact]
        public void Add_FirstFileIsRootAndManifestIsUpdatedInsideZip()
        {
            // The first file added becomes the root. Adding a folder path stores the folder entry
            // under the folder's own name, "sub/", not under its parent "src".
            var model = NewModel();
            Assert.True(model.AddFileToContents(MakeFile("a.txt")));
            MakeFile(Path.Combine("src", "sub", "b.txt"));
            Assert.True(model.AddFileToContents(Path.Combine(_dir, "src", "sub")));

            Assert.Equal(new[] { "a.txt", "sub/", "sub/b.txt" }, model.ActiveContents.Select(e => e.Name));
            Assert.True(model.ActiveContents[0].IsRoot);
            // The manifest is stored as an entry of the zip itself, beside the content entries.
            Assert.Equal(new[] { "a.txt", PackageManifest.NAME, "sub/", "sub/b.txt" }, EntryNames(model.ActivePackage.FileName));
            var manifest = ReadManifest(model.ActivePackage.FileName);
            Assert.True(manifest.IsRoot("a.txt"));
            Assert.False(manifest.IsRoot("sub/b.txt"));
        }

        [Fact]
        public void AddDirectory_NamesNestedEntriesWithSingleSlashes()
        {
            var model = NewModel();
            MakeFile(Path.Combine("sub", "deep", "c.txt"));
            Assert.True(model.AddFileToContents(Path.Combine(_dir, "sub")));

            // Each nesting level gets its own folder entry, and the nested names are joined with
            // forward slashes.
            Assert.Equal(new[] { PackageManifest.NAME, "sub/", "sub/deep/", "sub/deep/c.txt" }, EntryNames(model.ActivePackage.FileName));
        }

        [Fact]
        public void Delete_RemovesFolderAndFileAndEmptyPackageLosesItsFile()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            MakeFile(Path.Combine("sub", "b.txt"));
            model.AddFileToContents(Path.Combine(_dir, "sub"));
            string tdpFile = model.ActivePackage.FileName;

            // Deleting a folder entry also removes the files beneath it, while the manifest entry
            // stays in the zip.
            model.DeleteEntry(model.ActiveContents.Single(e => e.Name == "sub/"));
            Assert.Equal(new[] { "a.txt" }, model.ActiveContents.Select(e => e.Name));
            Assert.Equal(new[] { "a.txt", PackageManifest.NAME }, EntryNames(tdpFile));

            // Removing the last entry deletes the package file itself rather than leaving a zip
            // that holds only a manifest.
            model.DeleteEntry(model.ActiveContents[0]);
            Assert.Empty(model.ActiveContents);
            Assert.False(File.Exists(tdpFile));
        }

        [Fact]
        public void DeleteFolder_RemovesFilesWithoutExtensionAndSubFolders()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            // README has no extension and deep is a subfolder. Both must go when sub/ is deleted.
            MakeFile(Path.Combine("sub", "README"));
            MakeFile(Path.Combine("sub", "deep", "c.txt"));
            model.AddFileToContents(Path.Combine(_dir, "sub"));

            model.DeleteEntry(model.ActiveContents.Single(e => e.Name == "sub/"));

            Assert.Equal(new[] { "a.txt" }, model.ActiveContents.Select(e => e.Name));
            Assert.Equal(new[] { "a.txt", PackageManifest.NAME }, EntryNames(model.ActivePackage.FileName));
        }

        [Fact]
        public void SetRootAndAttached_RewritesManifest()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            model.AddFileToContents(MakeFile("b.txt"));

            // Each flag setter rewrites the manifest straight away, so the test reads it back with
            // no explicit save.
            model.ActiveContents[0].IsRoot = false;
            model.ActiveContents[1].IsRoot = true;
            model.ActiveContents[1].IsAttached = true;

            var manifest = ReadManifest(model.ActivePackage.FileName);
            Assert.True(!manifest.IsRoot("a.txt") && manifest.IsRoot("b.txt") && manifest.IsAttached("b.txt"));
        }

        [Fact]
        public void Extract_WritesEntriesInsideFolderOnly()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            MakeFile(Path.Combine("sub", "b.txt"));
            model.AddFileToContents(Path.Combine(_dir, "sub"));
            using (var zip = ZipFile.Read(model.ActivePackage.FileName))
            {
                // Renames the new entry so its path climbs one folder up, outside any extraction
                // folder.
                zip.AddEntry("x", "evil").FileName = "../evil.txt";
                zip.Save();
            }
            string outDir = Path.Combine(_dir, "out");

            model.ExtractActiveContents(outDir);

            // Only the two real files appear, given relative to outDir, and nothing is written
            // into its parent folder.
            Assert.Equal(new[] { "a.txt", Path.Combine("sub", "b.txt") },
                Directory.GetFiles(outDir, "*", SearchOption.AllDirectories).Select(f => f.Substring(outDir.Length + 1)).OrderBy(f => f));
            Assert.False(File.Exists(Path.Combine(_dir, "evil.txt")));
        }

        [Fact]
        public void SaveAs_LaterAddsAndExtractsUseTheNewFile()
        {
            var model = NewModel();
            model.AddFileToContents(MakeFile("a.txt"));
            string oldFile = model.ActivePackage.FileName;
            string newFile = Path.Combine(_dir, "other", "q.tdp");
            Directory.CreateDirectory(Path.GetDirectoryName(newFile));

            // Setting FileName moves the package: the old file is gone, and later adds and
            // extracts use the new file.
            model.ActivePackage.FileName = newFile;
            model.AddFileToContents(MakeFile("b.txt"));
            model.ExtractActiveContents(Path.Combine(_dir, "out"));

            Assert.False(File.Exists(oldFile));
            Assert.Equal(new[] { "a.txt", "b.txt", PackageManifest.NAME }, EntryNames(newFile));
            Assert.True(File.Exists(Path.Combine(_dir, "out", "b.txt")));

            // Renaming through Name moves the file in the same way.
            model = NewModel("n.tdp");
            model.AddFileToContents(MakeFile("a.txt"));
            model.ActivePackage.Name = "r";
            model.AddFileToContents(MakeFile("b.txt"));
            Assert.Equal(new[] { "a.txt", "b.txt", PackageManifest.NAME }, EntryNames(Path.Combine(_dir, "r.tdp")));

            // Save As onto a file that exists replaces it.
            string taken = MakeFile("taken.tdp", "old");
            model.ActivePackage.FileName = taken;
            Assert.Equal(new[] { "a.txt", "b.txt", PackageManifest.NAME }, EntryNames(taken));
        }

        [Fact]
        public void Publish_CopiesPackageIntoPublishFolderAlsoAfterItWasEmptiedAndFilledAgain()
        {
            string publishDir = Directory.CreateDirectory(Path.Combine(_dir, "publish")).FullName;
            // The environment variable puts the model into publish mode. It is cleared in finally
            // so that other tests in the same process do not see it.
            Environment.SetEnvironmentVariable("TDP_PUBLISH_PATH", publishDir);
            try
            {
                var model = NewModel();
                model.AddFileToContents(MakeFile("a.txt"));
                // Emptying the package deletes its file, so publishing is checked on the file that
                // the next add writes again.
                model.DeleteEntry(model.ActiveContents[0]);
                model.AddFileToContents(MakeFile("b.txt"));

                Assert.True(model.IsPublishMode);
                // PublishContents is expected to return an empty string on success, and the
                // published copy must match the package byte for byte.
                Assert.Equal("", model.PublishContents());
                Assert.Equal(File.ReadAllBytes(model.ActivePackage.FileName), File.ReadAllBytes(Path.Combine(publishDir, "p.tdp")));
                // Save As moves it as well.
                model.ActivePackage.FileName = Path.Combine(_dir, "s.tdp");
                Assert.Equal(new[] { "b.txt", PackageManifest.NAME }, EntryNames(Path.Combine(_dir, "s.tdp")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TDP_PUBLISH_PATH", null);
            }
        }

        [Fact]
        public void Cancel_AbortsRunningZipOperationAndClearsFlag()
        {
            string tdpFile = Path.Combine(_dir, "c.tdp");
            var tdp = new TechnicalDataPackage(tdpFile);
            Assert.True(tdp.AddToPackage(MakeFile("a.txt"), ""));

            // The hook sets Cancel on the first read of the input, while the write of big.bin is
            // under way, so AddToPackage returns false.
            var input = new ReadHookStream(new byte[100000], () => tdp.Cancel = true);
            Assert.False(tdp.AddToPackage("big.bin", input, DateTime.Now));

            // A cancelled add clears the flag and leaves big.bin out of both the contents and the
            // file.
            Assert.False(tdp.Cancel);
            Assert.Equal(new[] { "a.txt" }, tdp.Contents.Select(e => e.Name));
            Assert.Equal(new[] { "a.txt", PackageManifest.NAME }, EntryNames(tdpFile));

            // A folder added after a cancel is written: a cancel asked for as the last operation ended,
            // or one that ended the last operation of a package held in a stream.
            tdp.Cancel = true;
            Assert.True(tdp.AddDirectory("d/", DateTime.Now));
            Assert.Contains("d/", EntryNames(tdpFile));
            var stream = new MemoryStream();
            var held = new TechnicalDataPackage(stream);
            Assert.True(held.AddToPackage("a.txt", new MemoryStream(new byte[10]), DateTime.Now));
            // The same mid-write cancel, this time on a package held in a memory stream rather
            // than a file.
            Assert.False(held.AddToPackage("big.bin", new ReadHookStream(new byte[100000], () => held.Cancel = true), DateTime.Now));
            Assert.True(held.AddDirectory("d/", DateTime.Now));
            // Rewinds the stream so Ionic.Zip can read the zip the package wrote into it.
            stream.Position = 0;
            using (var zip = ZipFile.Read(stream))
                Assert.True(zip.ContainsEntry("d/"));
        }
    }
}
