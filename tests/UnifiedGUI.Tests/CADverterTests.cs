/*
 * Tests for the translator module, driven through its models and view models against the shared
 * services that TestServices.SetUp installs. Files are written into fresh folders and classified
 * by extension, header or name. Translations are then run through direct translators or read legs,
 * and the tests poll until the activity reports completion. Each test that touches activities
 * first calls NewActivities, which rebuilds the CADverterActivities singleton over two text stores
 * in the test's folder. Global switches such as the CAD_RUN_STEP_MS variable, batch mode, the
 * properties service and dialog answers are set where needed and restored afterwards, so each test
 * sees the state the constructor leaves.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ionic.Zip;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.CADverter.ViewModel;
using UnifiedGUI.Data;
using UnifiedGUI.Model;
using UnifiedGUI.Services;
using Xunit;

namespace UnifiedGUI.Tests
{
    /// <summary>
    /// The translator module through its models, with the translator launcher stand-in beside the
    /// tests and the translator definitions shipped with the program.
    /// </summary>
    public class CADverterTests
    {
        /// <summary>
        /// A minimal STEP file whose header names the AP214 schema, which is why it is expected to
        /// be classified as "STEP AP214". The direct STEP to JT translation is expected to produce
        /// output equal to this text.
        /// </summary>
        internal const string STEP = "ISO-10303-21;\nHEADER;\nFILE_SCHEMA(('AUTOMOTIVE_DESIGN { 1 0 10303 214 1 1 1 1 }'));\nENDSEC;\nDATA;\nENDSEC;\nEND-ISO-10303-21;\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. Setting
        /// CAD_RUN_STEP_MS back to 10 each time undoes the 400 that the stop-and-rerun test sets,
        /// even when that test failed before restoring it.
        /// </summary>
        public CADverterTests()
        {
            TestServices.SetUp();
            Environment.SetEnvironmentVariable("CAD_RUN_STEP_MS", "10");
        }

        #region Classification

        /// <summary>
        /// Checks each way a file is recognised: a JT file by its extension, a STEP file by its
        /// header, a CADDS part by its folder, a PSO XML file by its root element, and a versioned
        /// part name by its name alone.
        /// </summary>
        [Fact]
        public void FilesAreClassifiedByExtensionHeaderAndName()
        {
            string folder = TestServices.NewFolder();
            string jt = Write(folder, "wheel.jt", "any");
            string step = Write(folder, "gear.step", STEP);
            // A CADDS part is a file named "_pd" inside a folder named after the model.
            // GetCADModelName therefore returns the folder name "hub", and GetCADDSFile maps the
            // folder back to that file.
            string cadds = Write(Path.Combine(folder, "hub"), "_pd", "cadds");
            string pso = Write(folder, "tree.xml", "<?xml version=\"1.0\"?>\n<psobject version=\"1\" name=\"tree\">\n</psobject>\n");
            string xml = Write(folder, "other.xml", "<?xml version=\"1.0\"?>\n<other/>\n");

            Assert.Equal(new[] { "JT" }, CADverterService.GetFileCADFamily(jt));
            Assert.Equal("STEP AP214", CADverterService.GetFileTypeName(step));
            Assert.Equal("STEP", ServiceLocator.Translators.GetReadLegForFile(step).ConfigDefinition.CADSystem);
            // A JT file has no read leg among the shipped definitions, so the lookup gives null
            // rather than a leg.
            Assert.Null(ServiceLocator.Translators.GetReadLegForFile(jt));
            Assert.Equal(new[] { "CADDS" }, CADverterService.GetFileCADFamily(cadds));
            Assert.Equal("hub", CADverterService.GetCADModelName(cadds));
            Assert.Equal(cadds, CADverterService.GetCADDSFile(Path.Combine(folder, "hub")));
            // This file is never written, so the model name comes from the path alone:
            // "bracket.prt.3" loses its version number and its extension to give "bracket".
            Assert.Equal("bracket", CADverterService.GetCADModelName(Path.Combine(folder, "bracket.prt.3")));
            // IsPSOXML is checked under the installation settings. Both files are well-formed XML;
            // only the one whose root element is psobject passes.
            WithTransViewer(() =>
            {
                Assert.True(CADverterService.IsPSOXML(pso));
                Assert.False(CADverterService.IsPSOXML(xml));
            });
        }

        /// <summary>
        /// The GCO header is 12 characters; read short, no file was ever found to be GCO.
        /// </summary>
        [Fact]
        public void GCOFileIsFoundByItsHeader()
        {
            // The ".dat" extension says nothing about the format, so only the header can make this
            // file GCO.
            string gco = Write(TestServices.NewFolder(), "scene.dat", "solvofen gco 2.0\nbody\n");

            Assert.Equal("GCO", CADverterService.GetFileTypeName(gco));
            WithTransViewer(() => Assert.True(CADverterService.IsGCO(gco)));
        }

        /// <summary>
        /// The extension before a version number is compared in lower case, as any other extension.
        /// </summary>
        [Fact]
        public void VersionedPartFileIsRecognisedWhateverTheCaseOfItsExtension()
        {
            // The extension "PRT" sits before the version number "3" and is upper case. It must
            // still map to the CREO family.
            string part = Write(TestServices.NewFolder(), "x.PRT.3", "#UGC:2 PART 1234 Creo\n");

            Assert.Equal(new[] { "CREO" }, CADverterService.GetFileCADFamily(part));
        }

        #endregion

        #region Translations

        /// <summary>
        /// A file given to a translator group of the tile (or the File Browser's menu) runs through
        /// the group's direct translator.
        /// </summary>
        [Fact]
        public void FileIsTranslatedByTheDirectTranslatorOfItsGroup()
        {
            // The JT group's direct translator reads STEP. The menu accepts the STEP file and
            // refuses a JT file, and its callback runs each translation it is handed.
            string folder = TestServices.NewFolder();
            IActivities activities = NewActivities(folder);
            string step = Write(folder, "gear.step", STEP);
            var group = new FavouriteGroupsManager(ServiceLocator.Translators).DirectGroups.Single(g => g.Name == "JT");
            // The callback passed here is what the menu calls for each translation; this test just
            // runs it.
            var menu = new ExternalMenuClass(activities, ServiceLocator.Translators, translation => translation.RunTranslation(), group);

            Assert.False(menu.CanExecute(new[] { Write(folder, "wheel.jt", "jt") }));
            Assert.True(menu.CanExecute(new[] { step }));
            menu.Execute(new[] { step });

            var activity = (DirectActivityModel)activities.Activities.Single();
            // RunTranslation returns before the work is done, so the test polls HasCompleted
            // before it reads the result.
            WaitFor(() => activity.HasCompleted);
            Assert.Equal(ActivityStatus.Ready, activity.Status);
            Assert.Equal(CADverterResult.Success, activity.Result);
            // The output is written beside the input, under the same base name with the JT
            // extension.
            Assert.Equal(Path.Combine(folder, "gear.jt"), activity.OutputFileName);
            Assert.Equal(STEP, File.ReadAllText(activity.OutputFileName));
        }

        /// <summary>
        /// Files given together through the File Browser's menu give one batch notice, as a drop does.
        /// </summary>
        [Fact]
        public void MenuShowsTheBatchNoticeOnceForAllItsFiles()
        {
            string folder = TestServices.NewFolder();
            int notices = 0;
            var group = new FavouriteGroupsManager(ServiceLocator.Translators).DirectGroups.Single(g => g.Name == "JT");
            // The callback counts the translations handed to it while IsShowingBatchMessage is
            // set. Three files must give a count of one, and the flag must stay set afterwards.
            var menu = new ExternalMenuClass(NewActivities(folder), ServiceLocator.Translators, translation => notices += UIPropertyData.IsShowingBatchMessage ? 1 : 0, group);

            menu.Execute(new[] { "a", "b", "c" }.Select(name => Write(folder, name + ".step", STEP)).ToArray());

            Assert.Equal(1, notices);
            Assert.True(UIPropertyData.IsShowingBatchMessage);
        }

        [Fact]
        public void FailedTranslationKeepsTheResultOfTheTranslator()
        {
            // Asks for a direct translation with no read leg, of a file that does not exist.
            string folder = TestServices.NewFolder();
            IActivities activities = NewActivities(folder);
            var direct = ServiceLocator.Translators.GetDirectTranslator("STEP", "JT");

            new CADverterTranslationModel(activities, null, direct, Path.Combine(folder, "missing.step")).RunTranslation();

            var activity = activities.Activities.Single();
            WaitFor(() => activity.HasCompleted);
            // The translator's own failure result and its status text are kept on the activity,
            // and no output file appears.
            Assert.Equal(CADverterResult.FailedToOpenFile, activity.Result);
            Assert.Equal("Failed to open file", activity.StatusText);
            Assert.False(File.Exists(Path.Combine(folder, "missing.jt")));
        }

        /// <summary>
        /// The Translator Activity panel's jobs: stop a running translation, run it again, keep
        /// its audit trail and remove it with its cached files.
        /// </summary>
        [Fact]
        public void RunningTranslationIsStoppedRunAgainAuditedAndRemoved()
        {
            // Checks the Translator Activity panel's actions in order on one activity: stop,
            // rerun, audit, then remove.
            string folder = TestServices.NewFolder();
            IActivities activities = NewActivities(folder);
            string step = Write(folder, "shaft.step", STEP);
            var panel = new CADverterActivityModel(activities, ServiceLocator.Translators);

            // Raising the pace to 400 ms keeps the read still running when the panel checks for
            // running activities and stops it.
            Environment.SetEnvironmentVariable("CAD_RUN_STEP_MS", "400");
            new CADverterTranslationModel(activities, ServiceLocator.Translators.GetReadLegForFile(step), null, step).RunTranslation();
            var activity = activities.Activities.Single();
            panel.SelectedActivities.Add(activity);
            Assert.True(panel.AreAnyActivitiesRunning());
            panel.StopActivities();

            // The activity reports Interrupted as soon as StopActivities returns. The progress
            // file in the cache is written later, so the test waits for its result element.
            Assert.Equal(CADverterResult.Interrupted, activity.Result);
            string progress = ServiceLocator.Cache.GetProgressXMLFile(activity.ID, false);
            WaitFor(() => File.Exists(progress) && File.ReadAllText(progress).Contains("<result>Interrupted</result>"));
            // The pause is longer than one 400 ms step, so the stopped run has had that time
            // before the rerun starts.
            Thread.Sleep(500);

            // Back to 10 ms so that the rerun finishes well inside WaitFor's 30 second limit.
            Environment.SetEnvironmentVariable("CAD_RUN_STEP_MS", "10");
            Assert.True(panel.CanReRunAnyActivity());
            panel.ReRunActivities();
            WaitFor(() => activity.HasCompleted);
            Assert.Equal(CADverterResult.Success, activity.Result);
            // A successful read leaves a viewer file in the cache under the activity's ID.
            Assert.True(ServiceLocator.Cache.HasViewerFile(activity.ID));

            // An empty error string for AuditFile means the chosen zip path passes the model's
            // validation.
            var audit = new AuditTrailModel(activity, null) { AuditFile = Path.Combine(folder, "audit.zip") };
            Assert.Equal("", audit.GetError("AuditFile"));
            // The status bar starts the background tasks; a test may have made one already.
            Action<ITask> start = task => task.Start();
            // Reflection reads the private TaskAddedHandler on the status notification. When it is
            // null, nothing starts background tasks, so the audit save would never run. The test
            // then adds its own starter and removes it in the finally block, so no later test
            // inherits it.
            bool hasStatusBar = typeof(StatusNotification).GetField("TaskAddedHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(StatusNotification.Instance) != null;
            if (!hasStatusBar)
            {
                ServiceLocator.Status.TaskAddedHandler += start;
            }
            try
            {
                audit.Save();
            }
            finally
            {
                ServiceLocator.Status.TaskAddedHandler -= start;
            }
            // Save runs as a background task, so the test polls until the file reads as a zip with
            // entries. IsZip also treats a half-written file as not yet ready.
            WaitFor(() => IsZip(audit.AuditFile));
            using (var zip = ZipFile.Read(audit.AuditFile))
            {
                // The audit trail must hold both the input file and the activity's progress file.
                Assert.Contains(zip.Entries, e => e.FileName.EndsWith("shaft.step"));
                Assert.Contains(zip.Entries, e => e.FileName.EndsWith(Path.GetFileName(progress)));
            }

            // Removal empties the list and also clears every cached file under the activity's ID.
            panel.RemoveActivities();
            Assert.Empty(activities.Activities);
            Assert.True(ServiceLocator.Cache.IsIDClean(activity.ID));
        }

        /// <summary>
        /// In batch mode a translation waits in the batch; the exported script runs it and the
        /// results are read back from its progress file.
        /// </summary>
        [Fact]
        public void BatchTranslationIsExportedRunAndUpdated()
        {
            string folder = TestServices.NewFolder();
            IActivities activities = NewActivities(folder);
            string step = Write(folder, "plate.step", STEP);
            // IsBatchMode is a static switch. It is reset in the finally block so that later tests
            // do not queue their translations into the batch.
            PropertyData.IsBatchMode = true;
            try
            {
                new CADverterTranslationModel(activities, null, ServiceLocator.Translators.GetDirectTranslator("STEP", "JT"), step).RunTranslation();
            }
            finally
            {
                PropertyData.IsBatchMode = false;
            }
            // In batch mode the translation is only recorded in the batch list, with status
            // Batched, and is not run.
            var activity = activities.BatchActivities.Single();
            Assert.Equal(ActivityStatus.Batched, activity.Status);

            var batch = new BatchActivityModel(activities, ServiceLocator.Translators);
            string script = Path.Combine(folder, "batch.cmd");
            batch.Export(script);
            // The exported script is expected to hold exactly one line starting with "call ". That
            // line redirects the translator's screen output into the activity's screen file in the
            // cache.
            string call = File.ReadAllLines(script).Single(line => line.StartsWith("call "));
            Assert.EndsWith("> \"" + ServiceLocator.Cache.GetScreenFile(activity.ID) + "\"", call);
            // Only the command after "call " is run, through the system shell, which writes the JT
            // file and the progress file.
            RunScriptLine(folder, call.Substring("call ".Length));

            // Refreshing reads the progress file back. The same activity object moves from the
            // batch list to the main list, carrying the translator's result.
            batch.RefreshActivities(activities.BatchActivities);
            Assert.Empty(activities.BatchActivities);
            Assert.Same(activity, activities.Activities.Single());
            Assert.Equal(CADverterResult.Success, activity.Result);
            Assert.True(File.Exists(Path.Combine(folder, "plate.jt")));
        }

        /// <summary>
        /// The batch panel regroups its list when the batch fills or empties.
        /// </summary>
        [Fact]
        public void BatchGroupingIsRefreshedWhenTheBatchChanges()
        {
            // Checks that adding to the batch regroups the batch panel's list exactly once.
            string folder = TestServices.NewFolder();
            IActivities activities = NewActivities(folder);
            var viewModel = new BatchActivityViewModel(new BatchActivityModel(activities, ServiceLocator.Translators));
            var view = new CountingView();
            // Reflection swaps the view model's private _groupView for a CountingView, so
            // refreshes can be counted without a WPF view.
            typeof(BatchActivityViewModel).GetField("_groupView", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, view);

            activities.AddBatch(ActivityFactory.CreateDirectActivity(Write(folder, "a.step", STEP), Path.Combine(folder, "a.jt"), "STEP", "JT", null, null));

            Assert.Equal(1, view.Refreshed);
        }

        [Fact]
        public void LogsOfATranslationAreListedAndSaved()
        {
            // Runs a read-only translation of a STEP file and waits for it, so there is a log to
            // list and save.
            string folder = TestServices.NewFolder();
            IActivities activities = NewActivities(folder);
            string step = Write(folder, "rib.step", STEP);
            new CADverterTranslationModel(activities, ServiceLocator.Translators.GetReadLegForFile(step), null, step).RunTranslation();
            var activity = activities.Activities.Single();
            WaitFor(() => activity.HasCompleted);

            var logs = new CADverterLogsModel(activities) { SelectedActivity = activity };

            // A read-only activity has a single translation step, "Read". Its XML log offers only
            // the "Messages" filter, and the log file refers to the Messages.xsl stylesheet.
            Assert.Equal(new[] { "Read" }, logs.Translations);
            Assert.Equal(new[] { "Messages" }, logs.XMLLogFilters);
            Assert.True(logs.HasXMLLog);
            Assert.Contains("Messages.xsl", File.ReadAllText(logs.XMLLogFile));
            string saved = Path.Combine(folder, "log.xml");
            // SaveAs returns true on success, and the saved copy holds the translator's result
            // element.
            Assert.True(logs.SaveAs(saved));
            Assert.Contains("<result>Success</result>", File.ReadAllText(saved));
        }

        #endregion

        #region Activities

        [Fact]
        public void ActivitiesAreSavedAndReloadedAndFinishedReadsFound()
        {
            // Stores a finished read and a held batch translation, then reloads both from the text
            // stores alone.
            string folder = TestServices.NewFolder();
            IActivities activities = NewActivities(folder);
            string step = Write(folder, "axle.step", STEP);
            var read = ActivityFactory.CreateReadActivity(step, "STEP", null, null);
            read.Status = ActivityStatus.Ready;
            read.Result = CADverterResult.Success;
            // A viewer file is written into the cache for the read, as a finished read has one.
            File.WriteAllText(ServiceLocator.Cache.GetViewerFile(read.ID), "viewer");
            activities.Add(read);
            var held = ActivityFactory.CreateDirectActivity(step, Path.Combine(folder, "axle.jt"), "STEP", "JT", "Fine", null);
            held.Status = ActivityStatus.BatchHold;
            activities.AddBatch(held);

            // NewActivities clears the singleton and reads the same two text files again, so
            // everything asserted below comes from the stores.
            IActivities reloaded = NewActivities(folder);

            var again = reloaded.Activities.Single();
            Assert.Equal(read.ID, again.ID);
            Assert.Equal(CADverterResult.Success, again.Result);
            Assert.Same(again, reloaded.FindCompleted(ActivityType.Read, step, read.CADverterName));
            // FindCompleted matches the read both with and without the extra arguments when no
            // configuration is named. Asking for configuration "Fine" finds nothing, since the
            // read was stored with none.
            Assert.Same(again, reloaded.FindCompleted(ActivityType.Read, step, read.CADverterName, null, null, -1));
            Assert.Null(reloaded.FindCompleted(ActivityType.Read, step, read.CADverterName, "Fine", null, -1));
            // The held translation comes back in the batch list with its BatchHold status and its
            // "Fine" configuration intact.
            var batched = (DirectActivityModel)reloaded.BatchActivities.Single();
            Assert.Equal(ActivityStatus.BatchHold, batched.Status);
            Assert.Equal("Fine", batched.Config);
        }

        #endregion

        #region Configuration

        /// <summary>
        /// The Configuration Manager panel's option set jobs, on the shipped definitions; a renamed
        /// active set is still active at the next start.
        /// </summary>
        [Fact]
        public void OptionSetsAreCreatedActivatedCopiedGeneratedAndDeleted()
        {
            // Walks the Configuration Manager's commands over one new option set of the STEP to JT
            // translator, on the shipped definitions.
            ITranslators translators = ServiceLocator.Translators;
            var manager = new ConfigManagerViewModel(new ConfigManagerModel(translators), new FavouriteGroupsManager(translators));
            var direct = translators.GetDirectTranslator("STEP", "JT");

            Assert.Same(direct, manager.ConfigurableCADverters[0]);
            // The list holds the direct translator first, then one entry for every read leg and
            // every write leg. So exactly one direct translator is configurable here.
            Assert.Equal(translators.ReadLegs.Count + translators.WriteLegs.Count + 1, manager.ConfigurableCADverters.Count);
            manager.SelectedCADverter = direct;
            manager.NewCommand.Execute(null);
            var created = manager.SelectedConfiguration;
            Assert.True(manager.CanEditOptions);
            // A new option set is written at once to the user configuration folder, as a file
            // named after the set.
            Assert.True(File.Exists(Path.Combine(Paths.UserConfigPath, created.Name + ".xml")));
            manager.ActivateCommand.Execute(null);
            Assert.Same(created, direct.ActiveConfig);
            created.Name += " renamed";
            // The set is renamed after it was activated. A fresh TranslatorsModel read from disk
            // must still report it, under its new name, as the active set.
            Assert.Equal(created.Name, TranslatorsModel.CreateInstance().GetDirectTranslator("STEP", "JT").ActiveConfig.Name);

            manager.CopyCommand.Execute(null);
            // Copying selects the copy, which is named after the original with " - Copy" added.
            Assert.Equal(created.Name + " - Copy", manager.SelectedConfiguration.Name);
            manager.SelectedConfiguration = created;
            manager.GenerateCommand.Execute(null);
            // Generating adds a " Visualise" set to the STEP read leg. The message shown names
            // "<no write translator>", which the test checks.
            Assert.Contains(translators.GetReadLegForName("STEP").ConfigOptions, o => o.Name == created.Name + " Visualise");
            Assert.Contains("<no write translator>", TestServices.Dialog.LastMessage);

            // Deletion asks for confirmation, so the dialog is told to answer yes.
            TestServices.Dialog.YesNoAnswer = true;
            manager.DeleteCommand.Execute(null);
            Assert.DoesNotContain(created, manager.OptionDefinitions);
            Assert.DoesNotContain(created, direct.ConfigOptions);
            Assert.False(File.Exists(Path.Combine(Paths.UserConfigPath, created.Name + ".xml")));
        }

        /// <summary>
        /// An option set edited in the options dialog is stored, and read back with the
        /// definitions it belongs to.
        /// </summary>
        [Fact]
        public void EditedOptionsAreStoredAndReadBack()
        {
            // The shipped definitions folder under the program's bin path, read again below
            // together with the user configuration folder.
            string definitions = Paths.BinPath + "\\" + TranslatorsModel.DEFINITIONS_FOLDER;
            ITranslators translators = ServiceLocator.Translators;
            var manager = new ConfigManagerViewModel(new ConfigManagerModel(translators), new FavouriteGroupsManager(translators));
            manager.SelectedCADverter = translators.GetDirectTranslator("STEP", "JT");
            manager.NewCommand.Execute(null);
            string name = manager.SelectedConfiguration.Name;
            // The options dialog is answered by setting the first option of the first page to
            // "0.5" and accepting. The finally block restores an answer of null so that later
            // dialogs are not changed.
            TestServices.Dialog.DialogAnswer = dialog =>
            {
                ((ConfigWizardViewModel)dialog).OptionsTableViewModel.ConfigPages[0].Options[0].Value = "0.5";
                return true;
            };
            try
            {
                manager.EditCommand.Execute(null);
            }
            finally
            {
                TestServices.Dialog.DialogAnswer = dialog => null;
            }

            // An options file that fails to read is left out, not listed with what was read before the fault.
            string file = Directory.GetFiles(Paths.UserConfigPath, name + ".xml").Single();
            // Broken.xml is a copy of the stored set with an unknown element added before the
            // closing options tag. Reading the definitions must drop it whole.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), "Broken.xml"), File.ReadAllText(file).Replace("</options>", "<unknown /></options>"));
            var stored = new TranslatorsModel(definitions, Paths.UserConfigPath).GetDirectTranslator("STEP", "JT");
            Assert.DoesNotContain(stored.ConfigOptions, o => o.Name == "Broken");
            var options = stored.ConfigOptions.Single(o => o.Name == name);
            // The stored set gives one command for the changed option: its name "tolerance", a
            // tab, then "0.5".
            Assert.Equal(new[] { "tolerance\t0.5" }, options.GetCommands());
            // A wizard built over the definition and given the stored set shows "0.5" again in the
            // same place. The using block disposes the wizard.
            using (var wizard = new ConfigWizardViewModel(stored.ConfigDefinition))
            {
                wizard.SetUserConfig(options);
                Assert.Equal("0.5", wizard.OptionsTableViewModel.ConfigPages[0].Options[0].Value);
            }
        }

        /// <summary>
        /// The entity mask is kept as entity codes in the mask file, so the chosen entities come
        /// back when it is read again.
        /// </summary>
        [Fact]
        public void EntityMaskIsKeptInTheMaskFile()
        {
            string maskFile = Path.Combine(TestServices.NewFolder(), "part.msk");
            // The mask option reads its file when its Value is set to the file's path. So the
            // reloaded copy below shows what SaveMaskFile wrote.
            var mask = MaskOption();
            mask.Value = maskFile;
            mask.Children[0].Value = "Edge lines,Vertex points";
            mask.SaveMaskFile();

            var reloaded = MaskOption();
            reloaded.Value = maskFile;

            // The entities were chosen as "Edge lines,Vertex points" but come back as "Vertex
            // points,Edge lines", the order of the menu's items. This is because only the codes
            // LIN and POI are stored.
            Assert.Equal("Vertex points,Edge lines", reloaded.Children[0].Value);
        }

        /// <summary>
        /// Layers turned on and layers turned off both stay in the mask file, and drawings turned
        /// off are written off.
        /// </summary>
        [Fact]
        public void LayerAndDrawingMasksAreKeptInTheMaskFile()
        {
            string maskFile = Path.Combine(TestServices.NewFolder(), "part.msk");
            var mask = MaskOption();
            mask.Value = maskFile;
            mask.Children[1].Value = "ON LAY 1;OFF LAY 3";
            // Turning drawings off must write an "OFF DRA" line into the mask file.
            mask.Children[2].Value = bool.FalseString;
            mask.SaveMaskFile();

            Assert.Contains("OFF DRA", File.ReadAllLines(maskFile));
            var reloaded = MaskOption();
            reloaded.Value = maskFile;
            // Both the ON and the OFF layer entries survive the round trip unchanged.
            Assert.Equal("ON LAY 1;OFF LAY 3", reloaded.Children[1].Value);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds a mask file option named "mask" with three children that the tests reach by
        /// index. Child 0 is an entity menu whose items map labels to the codes POI, LIN and ARC.
        /// Child 1 is a free-text layer list. Child 2 is a drawings switch that defaults to true.
        /// </summary>
        private static ConfigPageDataModel MaskOption()
        {
            var mask = new ConfigPageDataModel("Mask file", "Mask file", OptionType.MFile, null, "mask", null, null, null, null);
            var entities = new ConfigPageDataModel("Entity Types Translated", "Entities", OptionType.Menu, null, null, null, null, null, null);
            entities.AddItem(new ConfigDataItemModel("Vertex points", "POI"));
            entities.AddItem(new ConfigDataItemModel("Edge lines", "LIN"));
            entities.AddItem(new ConfigDataItemModel("Arcs", "ARC"));
            mask.AddOption(entities);
            mask.AddOption(new ConfigPageDataModel("Layers Translated", "Layers", OptionType.Text, null, null, null, null, null, null));
            mask.AddOption(new ConfigPageDataModel("Convert ALL Drawings", "Drawings", OptionType.Bool, null, null, null, null, null, bool.TrueString));
            return mask;
        }

        /// <summary>
        /// A new activity list over its two stores in the folder.
        /// </summary>
        internal static IActivities NewActivities(string folder)
        {
            // The singleton is cleared first so that CreateInstance builds a new list over this
            // folder's stores instead of keeping an earlier test's.
            CADverterActivities.ClearInstanceForUnitTesting();
            CADverterActivities.CreateInstance(new TextFileItemStore(Path.Combine(folder, "Activities.txt")), new TextFileItemStore(Path.Combine(folder, "BatchActivities.txt")));
            return CADverterActivities.Instance;
        }

        /// <summary>
        /// Creates the folder, including any missing parents, so callers can write into a subfolder
        /// such as the CADDS model folder.
        /// </summary>
        private static string Write(string folder, string name, string text)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Runs the action with the shipped installation settings (Solrelia.properties beside the
        /// tests), which let GCO and PSOXML files be viewed.
        /// </summary>
        private static void WithTransViewer(Action action)
        {
            // The current properties service is kept and put back in the finally block, so only
            // the action runs with the installation settings.
            ISolreliaProps props = ServiceLocator.SolreliaProps;
            ServiceLocator.SetSolreliaPropsService(SolreliaPropsService.CreateInstance());
            try
            {
                action();
            }
            finally
            {
                ServiceLocator.SetSolreliaPropsService(props);
            }
        }

        /// <summary>
        /// Polls every 20 ms for up to 30 seconds, then checks the condition once more and asserts
        /// it, so a timeout fails the test. The condition runs repeatedly and must have no side
        /// effects.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Returns false for a missing file, a zip with no entries, or a file that cannot be read
        /// yet.
        /// </summary>
        private static bool IsZip(string file)
        {
            try
            {
                return File.Exists(file) && ZipFile.Read(file).Count > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs one command of the batch script with the system's shell.
        /// </summary>
        private static void RunScriptLine(string folder, string command)
        {
            // The directory separator decides the shell: on Windows the command goes into step.cmd
            // and runs with "cmd.exe /c", elsewhere into step.sh and runs with /bin/sh. The method
            // waits for the process to exit before returning.
            bool isWindows = Path.DirectorySeparatorChar == '\\';
            string script = Write(folder, isWindows ? "step.cmd" : "step.sh", command + "\n");
            using (var process = Process.Start(new ProcessStartInfo(isWindows ? "cmd.exe" : "/bin/sh", (isWindows ? "/c " : "") + script) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// An inert collection view that only counts calls to Refresh. Every other member reports
        /// an empty, unsorted, ungrouped view, and its events ignore their handlers.
        /// </summary>
        private class CountingView : ICollectionView
        {
            public int Refreshed;
            public void Refresh() { Refreshed++; }
            public IDisposable DeferRefresh() { return null; }
            public System.Globalization.CultureInfo Culture { get; set; }
            public System.Collections.IEnumerable SourceCollection { get { return null; } }
            public Predicate<object> Filter { get; set; }
            public bool CanFilter { get { return false; } }
            public SortDescriptionCollection SortDescriptions { get { return null; } }
            public bool CanSort { get { return false; } }
            public bool CanGroup { get { return false; } }
            public System.Collections.ObjectModel.ObservableCollection<GroupDescription> GroupDescriptions { get { return null; } }
            public System.Collections.ObjectModel.ReadOnlyObservableCollection<object> Groups { get { return null; } }
            public bool IsEmpty { get { return true; } }
            public object CurrentItem { get { return null; } }
            public int CurrentPosition { get { return -1; } }
            public bool IsCurrentAfterLast { get { return false; } }
            public bool IsCurrentBeforeFirst { get { return true; } }
            public bool Contains(object item) { return false; }
            public bool MoveCurrentTo(object item) { return false; }
            public bool MoveCurrentToFirst() { return false; }
            public bool MoveCurrentToLast() { return false; }
            public bool MoveCurrentToNext() { return false; }
            public bool MoveCurrentToPrevious() { return false; }
            public bool MoveCurrentToPosition(int position) { return false; }
            public System.Collections.IEnumerator GetEnumerator() { return Enumerable.Empty<object>().GetEnumerator(); }
            public event NotifyCollectionChangedEventHandler CollectionChanged { add { } remove { } }
            public event CurrentChangingEventHandler CurrentChanging { add { } remove { } }
            public event EventHandler CurrentChanged { add { } remove { } }
        }

        #endregion
    }
}
