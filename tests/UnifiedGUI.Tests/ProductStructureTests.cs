/*
 * Checks the product structure code without the WPF tree. A sample structure XML is written to a
 * fresh folder, loaded by StructureFile into a PSOObject root, edited, saved and reloaded, with
 * checks on shared objects, placements, attributes and the backup file. Further tests cover the
 * transform maths, attribute checks, the array dialog view model, name numbering, external files,
 * component processing, the CADverter read and export paths and the export view model. Loads and
 * workers finish through a completion callback that sets a ManualResetEvent, and the test waits on
 * it with a timeout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Security;
using UnifiedGUI.Services;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.TALLANEX.ViewModel;
using Xunit;

namespace UnifiedGUI.Tests
{
    /// <summary>
    /// The Product Structure panel's tree nodes hold a WPF event and can't load here, so these go
    /// through the structure file, the PSO objects and the helpers the tree model calls.
    /// </summary>
    public class ProductStructureTests
    {
        // A shared object (Bolt, placed twice), files attached to the root, attributes of several
        // types, one with its own delimiter and read-only.
        private const string SAMPLE = @"<?xml version=""1.0""?>
<psobject version=""1"" name=""Pump"" units=""1.0"">
  <pdn_design name=""Pump"" file=""C:\cad\pump.asm"">
    <children>
      <child id=""body"" name=""Body"" />
      <child id=""bolt_1"" name=""Bolt"" />
      <child id=""bolt_2"" name=""Bolt"" />
    </children>
    <files>
      <file name=""C:\docs\pump.pdf"" />
    </files>
    <attributes>
      <attribute type=""1"" name=""Maker"" value=""Acme"" />
    </attributes>
  </pdn_design>
  <pdn_instance name=""body"" child=""Body""></pdn_instance>
  <pdn_instance name=""bolt_1"" child=""Bolt"" transform=""0,1,0,-1,0,0,0,0,1"" position=""10,0,0"">
    <attributes>
      <attribute type=""12"" name=""Torques"" value=""5;10;15"" read_only=""True"" delim="";"" />
      <attribute type=""6"" name=""Length"" value=""2.5"" />
    </attributes>
  </pdn_instance>
  <pdn_instance name=""bolt_2"" child=""Bolt"" position=""20,0,0""></pdn_instance>
  <pdn_object name=""Body""></pdn_object>
  <pdn_object name=""Bolt"">
    <attributes>
      <attribute type=""3"" name=""Grade"" value=""A"" />
    </attributes>
  </pdn_object>
</psobject>";

        /// <summary>
        /// xUnit builds a new instance for each test, so the shared services are set up again
        /// before every test.
        /// </summary>
        public ProductStructureTests() { TestServices.SetUp(); }

        /// <summary>
        /// Builds a root named Pump and loads the file into it, waiting up to 10 seconds. The load
        /// must report the string "True" as its result, so a load that finishes with any other
        /// result fails here. Returns the filled root.
        /// </summary>
        private static PSOObject Load(string file, NameHelper instanceNames, NameHelper objectNames)
        {
            var root = new PSOObject("Pump");
            var done = new ManualResetEvent(false);
            object result = null;
            // The callback assigns result before calling Set, so the value is visible once WaitOne
            // returns on the test thread.
            new StructureFile(file, root, instanceNames, objectNames, (s, e) => { result = e.Result; done.Set(); }).Load();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(bool.TrueString, result);
            return root;
        }

        [Fact]
        public void AStopBeforeTheRootDesignIsReadReleasesTheLoad()
        {
            // Two million empty <x/> elements are put in front of the root design, so the reader
            // spends a long time before it reaches pdn_design. That gives Stop a window to land
            // before the root design is read.
            string file = Path.Combine(TestServices.NewFolder(), "structure.xml");
            File.WriteAllText(file, SAMPLE.Replace("  <pdn_design", string.Concat(Enumerable.Repeat("<x/>", 2000000)) + "<pdn_design"));
            var cancelled = new ManualResetEvent(false);
            var structure = new StructureFile(file, new PSOObject("Pump"), new NameHelper(), new NameHelper(), (s, e) => { if (e.Cancelled) cancelled.Set(); });

            // Load runs on a pool thread so the test thread stays free to call Stop.
            var load = System.Threading.Tasks.Task.Run(() => structure.Load());
            // Stop is repeated, up to 10000 times with 1 ms waits between calls, so at least one
            // call lands while the load is running, whatever the timing of the pool thread.
            for (int n = 0; n < 10000 && !cancelled.WaitOne(1); n++)
            {
                structure.Stop();
            }
            // Passes only if the callback reported Cancelled and Load itself returned within 5
            // seconds, so a stopped load must not leave Load blocked.
            Assert.True(cancelled.WaitOne(0) && load.Wait(5000));
        }

        private static PSOInstance Instance(PSOObject parent, string name)
        {
            // Single throws when no instance or more than one instance has the name, so a missing
            // or duplicated instance name fails the test here.
            return parent.Children.Single(i => i.Name == name);
        }

        [Fact]
        public void AStructureEditedAndSavedLoadsAgainWithItsBackup()
        {
            string file = Path.Combine(TestServices.NewFolder(), "structure.xml");
            File.WriteAllText(file, SAMPLE);
            var root = Load(file, new NameHelper(), new NameHelper());
            // Both bolt instances name the object Bolt, and the loader gives them one shared
            // PSOObject instead of two copies.
            Assert.Same(Instance(root, "bolt_1").Child, Instance(root, "bolt_2").Child);

            // The edits touch all three levels: a file and an attribute on the design, a new
            // position and an attribute on an instance, and an attribute on the shared Bolt
            // object. Each new attribute uses its own "|" delimiter.
            root.AttachFile(@"C:\docs\bolt.txt");
            Instance(root, "bolt_2").SetPosition("30,0,0");
            Instance(root, "bolt_2").Attributes.Add(new PSOAttribute("11", "Notes", "a|b", null, null, "|"));
            root.Attributes.Add(new PSOAttribute("16", "Loads", "1|2", null, "True", "|"));
            Instance(root, "bolt_1").Child.Attributes.Add(new PSOAttribute("15", "Sizes", "1.5|2.5", null, null, "|"));
            // Saving goes through the dialog service's progress dialog with the save worker, and
            // the dialog must report success.
            Assert.True(TestServices.Dialog.ShowProgressDialog(null, "Saving", new StructureFile(file, root).GetSaveWorker()));
            // Before writing, the previous content is kept beside the file as file + ".bak",
            // identical to the sample.
            Assert.Equal(SAMPLE, File.ReadAllText(file + ".bak"));

            // Body's instance and object are empty: written with full end elements, as the reader needs.
            var objectNames = new NameHelper();
            // A fresh object-name helper records the object names as they load, so the sharing
            // checks below see only this reload.
            var reloaded = Load(file, new NameHelper(), objectNames);
            Assert.Equal(new[] { "Body", "Bolt", "Bolt" }, reloaded.Children.Select(i => i.ObjectName));
            Assert.Same(Instance(reloaded, "bolt_1").Child, Instance(reloaded, "bolt_2").Child);
            // Bolt is used by two instances, so its name is shared. Body is used by one, so its
            // name is not.
            Assert.True(objectNames.IsNameShared("Bolt"));
            Assert.False(objectNames.IsNameShared("Body"));
            Assert.Equal(@"C:\cad\pump.asm", reloaded.File);
            // The file attached before the save follows the one already in the sample.
            Assert.Equal(new[] { @"C:\docs\pump.pdf", @"C:\docs\bolt.txt" }, reloaded.AttachedFiles);
            Assert.Equal("Acme", reloaded.Attributes.First().Value);
            // Type "3" comes back as Char.
            Assert.Equal(AttributeType.Char, Instance(reloaded, "bolt_1").Child.Attributes.First().DataType);
            // Transform holds 12 values: the nine rotation values in the order written, then the
            // three position values. Position "10,0,0" fills indices 9 to 11.
            Assert.Equal(new double[] { 0, 1, 0, -1, 0, 0, 0, 0, 1, 10, 0, 0 }, Instance(reloaded, "bolt_1").Transform);
            // Index 9 is the x position, which SetPosition changed from 20 to 30 before the save.
            Assert.Equal(30, Instance(reloaded, "bolt_2").Transform[9]);

            var torques = Instance(reloaded, "bolt_1").Attributes.First();
            // The ";" delimiter is read back as a char and read_only="True" as a bool, and the
            // value text is kept unsplit.
            Assert.Equal(new object[] { AttributeType.Ints, "5;10;15", ';', true }, new object[] { torques.DataType, torques.Value, torques.Delimiter, torques.IsReadOnly });
            var notes = Instance(reloaded, "bolt_2").Attributes.Single();
            Assert.Equal(new object[] { AttributeType.Strings, "a|b", '|' }, new object[] { notes.DataType, notes.Value, notes.Delimiter });
            // Design and object attributes keep theirs too.
            var loads = reloaded.Attributes.Last();
            var sizes = Instance(reloaded, "bolt_2").Child.Attributes.Last();
            // An empty Error after the reload shows that each array value still checks against its
            // type with its own "|" delimiter.
            Assert.Equal(new object[] { true, "", "" }, new object[] { loads.IsReadOnly, new NodeAttribute(loads).Error, new NodeAttribute(sizes).Error });
        }

        [Fact]
        public void PlacementsComposeIntoTheTransformSentToTheViewer()
        {
            var sub = new PSOInstance("sub");
            sub.SetTransform("0,1,0,-1,0,0,0,0,1");
            sub.SetPosition("10,0,0");
            var part = new PSOInstance("part");
            part.SetPosition("1,0,0");

            // A node's global transform is its parent's times its own, the root's being the identity.
            double[] global = MathsService.MultiplyTransforms(MathsService.MultiplyTransforms(PSOInstance.IdentityMatrix(), sub.Transform), part.Transform);
            Assert.Equal("10,1,0", global.ToPositionString());
            // Part sets no rotation, so the composed rotation is sub's own.
            Assert.Equal(sub.Transform.ToMatrixString(), global.ToMatrixString());

            // The writer leaves out an identity rotation; a move within the tolerance is no move.
            Assert.True(part.Transform.IsIdentityMatrix());
            // Setting only a position leaves the rotation at identity, while the position is off
            // the origin.
            Assert.False(part.Transform.IsPositionAtOrigin());
            double[] moved = (double[])part.Transform.Clone();
            // A shift of 0.00005 counts as equivalent, but after a further 0.001 (0.00105 in all)
            // it does not. The tolerance therefore lies between those two amounts.
            moved[9] += 0.00005;
            Assert.True(moved.IsEquivalent(part.Transform));
            moved[9] += 0.001;
            Assert.False(moved.IsEquivalent(part.Transform));

            // Placements are read and written with a decimal point whatever the culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so culture-dependent parsing or
            // formatting would mangle "1.5" and "0.25".
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var placed = new PSOInstance("placed");
                placed.SetTransform("1.5,0,0,0,1,0,0,0,1");
                placed.SetPosition("0.25,0,0");
                Assert.Equal("1.5,0,0,0,1,0,0,0,1", placed.Transform.ToMatrixString());
                Assert.Equal("0.25,0,0", placed.Transform.ToPositionString());
            }
            finally
            {
                // The culture is restored in finally so later tests on this thread are not
                // affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AttributeValuesAreCheckedAgainstTheirType()
        {
            // Type "4" accepts 120 but rejects 70000, so its range ends below 70000. Type "2"
            // rejects the fraction 1.5.
            Assert.Equal("", new NodeAttribute(new PSOAttribute("4", "Count", "120")).Error);
            Assert.NotEqual("", new NodeAttribute(new PSOAttribute("4", "Count", "70000")).Error);
            Assert.NotEqual("", new NodeAttribute(new PSOAttribute("2", "Count", "1.5")).Error);
            // Type "3", read as Char by the load test, rejects a two-character value.
            Assert.NotEqual("", new NodeAttribute(new PSOAttribute("3", "Grade", "AB")).Error);
            Assert.Equal("", new NodeAttribute(new PSOAttribute("11", "Notes", "a,,b")).Error);
            // An empty value is an error for a Double.
            Assert.NotEqual("", new NodeAttribute(AttributeType.Double) { Value = "" }.Error);

            // The read-only flag "True" makes the value read-only in the node. IsModified starts
            // false and turns true once the value differs from the loaded one.
            var torques = new NodeAttribute(new PSOAttribute("12", "Torques", "5;10;15", null, "True", ";"));
            Assert.Equal("", torques.Error);
            Assert.True(torques.IsValueReadOnly);
            Assert.False(torques.IsModified);
            // "x" is not an integer, so the Ints value "5;x" fails its check.
            torques.Value = "5;x";
            Assert.NotEqual("", torques.Error);
            Assert.True(torques.IsModified);

            // An object's attributes are shown, not edited.
            var grade = new NodeAttribute(new PSOAttribute("3", "Grade", "A"), false);
            Assert.True(grade.IsNameReadOnly && grade.IsValueReadOnly);

            // ArrayValue checks a single element of an array type. A scalar type such as Float is
            // refused by the constructor with ArgumentException.
            Assert.Equal("", new ArrayValue(AttributeType.Floats) { Value = "2.5" }.Error);
            Assert.NotEqual("", new ArrayValue(AttributeType.Floats) { Value = "x" }.Error);
            Assert.Throws<ArgumentException>(() => new ArrayValue(AttributeType.Float));
        }

        [Fact]
        public void TheArrayDialogSplitsAndJoinsOnItsDelimiter()
        {
            var torques = new AttributeArrayViewModel("Torques", AttributeType.Ints, ';', "5;10;15", false);
            // Traced: the third value, 15, is selected. Up moves it in front of 10, and Add
            // appends a 0, which gives "5;15;10;0".
            torques.SelectedValue = torques.Values[2];
            torques.UpCommand.Execute(null);
            torques.AddCommand.Execute(null);
            Assert.Equal("5;15;10;0", torques.GetValues());
            // Apply is disabled with "." as the delimiter for Ints and enabled again with "|".
            torques.Delimiter = ".";
            Assert.False(torques.ApplyCommand.CanExecute(null));
            torques.Delimiter = "|";
            Assert.True(torques.ApplyCommand.CanExecute(null));

            var notes = new AttributeArrayViewModel("Notes", AttributeType.Strings, ',', "a b,c", false);
            // A space already appears inside the item "a b", and with a space as the delimiter
            // Apply is refused.
            notes.Delimiter = " ";
            Assert.False(notes.ApplyCommand.CanExecute(null));
        }

        [Fact]
        public void ClashingNamesAreRenumbered()
        {
            var names = new NameHelper();
            // One name plus two references counts as shared.
            names.AddName("Box", false);
            names.AddReference("Box");
            names.AddReference("Box");
            Assert.True(names.IsNameShared("Box"));
            // For "Box", a clashing name gets "_1" appended.
            Assert.Equal("Box_1", names.GetUniqueName("Box"));
            // A name ending in a digit has that number raised instead: "Box2" gives "Box3". Each
            // result is taken, since the next call gives "Box4".
            names.AddName("Box2");
            Assert.Equal("Box3", names.GetUniqueName("Box2"));
            Assert.Equal("Box4", names.GetUniqueName("Box2"));

            // Dropping one of the two references leaves the name unshared. Dropping the other
            // makes it unique.
            names.RemoveReference("Box");
            Assert.False(names.IsNameShared("Box"));
            names.RemoveReference("Box");
            Assert.True(names.IsNameUnique("Box"));
        }

        [Fact]
        public void ExternalFilesAreLinkedOrCopiedIntoTheCache()
        {
            // This property key picks between linking to the original file and copying it into the
            // cache.
            const string IS_LINKED = "TALLANEX.ExternalFiles.IsLinked";
            string original = Path.Combine(TestServices.NewFolder(), "spec.pdf");
            File.WriteAllText(original, "pdf");

            // In linked mode the original path comes back unchanged, and RemoveFile leaves the
            // original file in place.
            Assert.Equal(original, ExternalFileHandler.ResolveFile(original, 41));
            ExternalFileHandler.RemoveFile(original);
            Assert.True(File.Exists(original));

            // Switches to copy mode. Finally sets linking back so other tests see linked mode.
            ServiceLocator.Property.Set(IS_LINKED, false);
            try
            {
                // In copy mode the resolved path is a cached copy with the same content, and
                // removing it deletes the copy.
                string copy = ExternalFileHandler.ResolveFile(original, 41);
                Assert.True(ServiceLocator.Cache.IsCached(copy));
                Assert.Equal("pdf", File.ReadAllText(copy));
                ExternalFileHandler.RemoveFile(copy);
                Assert.False(File.Exists(copy));
            }
            finally
            {
                ServiceLocator.Property.Set(IS_LINKED, true);
            }

            var part = new PSOObject("Part");
            part.AttachFile(original);
            // Attaching a path the object already holds throws ArgumentException.
            Assert.Throws<ArgumentException>(() => part.AttachFile(original));
        }

        [Fact]
        public void ComponentsCachedForAnActivityAreCountedAndHandedOnOneByOne()
        {
            var activity = new StructureActivityModel(Path.Combine(TestServices.NewFolder(), "pump.stp"), "STEP");
            // Two IV component files are written into the activity's cache folder before the
            // processor starts.
            File.WriteAllText(ServiceLocator.Cache.GetIVComponentFile(activity.ID, "Bolt"), "iv");
            File.WriteAllText(ServiceLocator.Cache.GetIVComponentFile(activity.ID, "Body"), "iv");
            int count = -1;
            var processed = new List<string>();
            var done = new ManualResetEvent(false);

            var processor = new ComponentProcessor(activity, new PSOObject("Pump"), (s, e) => done.Set());
            // ComponentCount reports the total, and ComponentProcessed reports each name. Names
            // may arrive in any order, so they are sorted before the comparison.
            processor.ComponentCount += (s, e) => count = e.Count;
            processor.ComponentProcessed += (s, e) => processed.Add(e.Name);
            processor.Start();

            Assert.True(done.WaitOne(10000));
            Assert.Equal(2, count);
            Assert.Equal(new[] { "Body", "Bolt" }, processed.OrderBy(n => n));
        }

        /// <summary>
        /// A CAD file viewed in the panel is read and its structure file written into the cache,
        /// where the panel loads it; viewing it again uses the finished read.
        /// </summary>
        [Fact]
        public void AViewedFileIsReadIntoAStructureThatLoads()
        {
            string folder = TestServices.NewFolder();
            // The CADverter test helpers give an activity list and a sample STEP file in the fresh
            // folder.
            IActivities activities = CADverterTests.NewActivities(folder);
            string step = Path.Combine(folder, "pump.step");
            File.WriteAllText(step, CADverterTests.STEP);
            ICADverter read = ServiceLocator.Translators.GetReadLegForFile(step);
            var done = new ManualResetEvent(false);

            // ReadStructure starts the read and returns its activity, and the callback marks the
            // end of the read.
            var activity = new CADverterTranslationModel(activities, read, null, step).ReadStructure((s, e) => done.Set());

            Assert.True(done.WaitOne(30000));
            Assert.Equal(CADverterResult.Success, ((IStructureActivity)activity).FullReadResult);
            // The structure file the read left in the cache must load through the same helper as
            // the sample.
            Load(ServiceLocator.Cache.GetStructureFile(activity.ID), new NameHelper(), new NameHelper());
            // A second request for the same file returns the same activity object, even with no
            // callback.
            Assert.Same(activity, new CADverterTranslationModel(activities, read, null, step).ReadStructure(null));
        }

        /// <summary>
        /// The export runs through CADverter: the structure is read by the PSO reader, then written
        /// by the chosen writer into the export file.
        /// </summary>
        [Fact]
        public void AStructureIsExportedThroughTheChosenWriter()
        {
            string folder = TestServices.NewFolder();
            IActivities activities = CADverterTests.NewActivities(folder);
            string structure = Path.Combine(folder, "pump.xml");
            File.WriteAllText(structure, SAMPLE);
            string export = Path.Combine(folder, "pump.stp");
            // Single throws unless exactly one write leg names STEP as its CAD system.
            ICADverter writer = ServiceLocator.Translators.WriteLegs.Single(w => w.ConfigDefinition.CADSystem == "STEP");

            // The PSO read leg reads the structure file, and the chosen writer produces the export
            // file.
            new CADverterTranslationModel(activities, ServiceLocator.Translators.GetPSORead(), writer, structure).ExportStructure(export, 1, ExportContentType.GeometryAndStructure, false);

            var activity = activities.Activities.Single();
            // The export runs as an activity; the test waits for it to be Ready before checking
            // its result.
            CADverterTests.WaitFor(() => activity.Status == ActivityStatus.Ready);
            Assert.Equal(CADverterResult.Success, activity.Result);
            // The export file's text equals the sample structure exactly.
            Assert.Equal(SAMPLE, File.ReadAllText(export));
        }

        /// <summary>
        /// The export choices of a full assembly (the real ExportModel takes a tree node, which can't
        /// load here), with the shipped writers.
        /// </summary>
        private class ExportChoices : global::DordeRio.MVVM.PropertyNotifyBase, IExportModel
        {
            /// <summary>
            /// Offers the registered write legs as the export targets.
            /// </summary>
            public IList<ICADverter> CADverters { get; } = ServiceLocator.Translators.WriteLegs;
            public string FileName { get; set; }
            /// <summary>
            /// Fixed answers describe a full assembly with geometry and structure that was started
            /// neither from a node nor from the viewer.
            /// </summary>
            public bool HasHighlightedNodes { get { return true; } }
            public bool HasViewedNodes { get { return true; } }
            public bool HasGeometry { get { return true; } }
            public bool HasStructure { get { return true; } }
            public bool IsFromNode { get { return false; } }
            public bool IsFromViewer { get { return false; } }
            public string NodeName { get { return null; } }
            public bool IsAllNodes { get; set; }
            public bool IsBatchMode { get; set; }
            public bool IsGeometryAndStructure { get; set; }
            public bool IsGeometryOnly { get; set; }
            public bool IsGlobalSpace { get; set; }
            public bool IsHighlightedNodes { get; set; }
            public bool IsStructureOnly { get; set; }
            public bool IsViewedNodes { get; set; }
            public ICADverter SelectedCADverter { get; set; }
            public IUserOptions ExportConfig { get; set; }
            public string GetFileNameError() { return ""; }
            public bool CanExport() { return true; }
        }

        [Fact]
        public void WithTheLicenceRefusedTheExportOffersNoTALLANEXExport()
        {
            // Initialised with null, the licence manager refuses the licence. Close in finally
            // ends it for the tests that follow.
            LicenseManager.Initialise(ServiceLocator.Log, null);
            try
            {
                var export = new ExportViewModel(new ExportChoices());
                Assert.False(export.IsFromViewer);
                // With the licence refused, the export view model offers no TALLANEX export.
                Assert.False(export.IsTALLANEXExport);
            }
            finally
            {
                LicenseManager.Close();
            }
        }

        [Fact]
        public void TheSpaceChoiceFollowsTheContentChoice()
        {
            var export = new ExportViewModel(new ExportChoices());
            var raised = new List<string>();
            export.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // Choosing geometry only turns IsExportingStructure off and raises its change
            // notification, so views bound to it update.
            export.IsGeometryOnly = true;
            Assert.False(export.IsExportingStructure);
            Assert.Contains("IsExportingStructure", raised);
        }
    }
}
