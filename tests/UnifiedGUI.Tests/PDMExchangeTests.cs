/*
 * Exercises the PDM-Exchange client against a local server that StandInServer starts on a free
 * port, over a data folder the constructor seeds with one user, two projects and a query project.
 * xUnit builds the class once per test, so each test gets its own folder, server and signed-out
 * client, and Dispose stops that server. Most tests first call SignIn, then resolve project ids by
 * name through Projects and ProjectId. The service's DataSet and XML replies are then fed into the
 * same model and view-model types the panel uses. SearchManagerDouble captures the options a
 * search page starts a search with.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ServiceStandIn;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Data;
using UnifiedGUI.PDMExchange.Model;
using UnifiedGUI.PDMExchange.ViewModel;
using UnifiedGUI.PDMExchangeService;
using UnifiedGUI.Services;
using UnifiedGUI.VEDriveCommon.Model;
using Xunit;

namespace UnifiedGUI.Tests
{
    /// <summary>
    /// PDM-Exchange through its client against the service stand-in. The panel's model and view
    /// models hold WPF types, so the tests read the replies the way the model does.
    /// </summary>
    public class PDMExchangeTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance: the server reads its users and projects from here, and
        /// later writes in one test can't reach another.
        /// </summary>
        private readonly string _data = TestServices.NewFolder();
        private readonly StandInServer _server;
        /// <summary>
        /// Built against both of the server's addresses; the sign-in test shows it keeps its
        /// signed-in state between calls until Logout.
        /// </summary>
        private readonly PDMExchangeClientService _client;

        public PDMExchangeTests()
        {
            TestServices.SetUp();
            // Sign-in succeeds only with this name and password pair, as the first test checks
            // with a wrong password.
            File.WriteAllText(Path.Combine(_data, "users.txt"), "alice:secret\n");
            // Every folder under pdmexchange becomes a project, so Alpha holds two files and Sub,
            // made only as a directory, is an empty child project of Alpha.
            Write("Alpha/bolt.vwr", "bolt");
            Write("Alpha/nut.vwr", "nut");
            Directory.CreateDirectory(Path.Combine(_data, "pdmexchange", "Alpha", "Sub"));
            // The Fasteners folder holds one file of each kind the query test expects as a node: a
            // psobject, a CSV table and a document.
            Write("QueryParts/Fasteners/pump.psobject", "<psobject/>");
            Write("QueryParts/Fasteners/sizes.csv", "Size,Pitch\nM6,1.0\n");
            Write("QueryParts/Fasteners/manual.pdf", "manual");
            // Port 0 lets the server take any free port; the tests read its real addresses back
            // from _server.
            _server = StandInServer.Start(0, _data);
            _client = new PDMExchangeClientService(_server.PDMExchangeUrl, _server.AuthenticationUrl);
        }

        public void Dispose()
        {
            // Stops this test's server so its port and folder are let go.
            _server.Dispose();
        }

        /// <summary>
        /// Paths are relative to the pdmexchange folder, and parent folders are made first, so
        /// nested paths such as "QueryParts/Fasteners/..." can be written in one call.
        /// </summary>
        private void Write(string path, string text)
        {
            string file = Path.Combine(_data, "pdmexchange", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        private bool SignIn(string password = "secret")
        {
            // The NetworkCredential only turns the plain password into the SecureString that Login
            // takes; its empty user name plays no part.
            return _client.Login("alice", new NetworkCredential("", password).SecurePassword);
        }

        private DataRow[] Projects()
        {
            // Callers must be signed in: signed out, GetProjectStructure returns null and reading
            // Tables would throw. Each row is one project, nested ones included.
            return _client.GetProjectStructure().Tables[0].Rows.Cast<DataRow>().ToArray();
        }

        private string ProjectId(string name)
        {
            // Single throws when no project or more than one carries the name, so seeded project
            // names must be unique.
            return Projects().Single(r => r["Project_Name"].ToString() == name)["Project_Id"].ToString();
        }

        [Fact]
        public void SignInNeedsTheRightPasswordAndKeepsItsCookieUntilLogOut()
        {
            // A failed sign-in leaves the client signed out, so the structure call answers null.
            Assert.False(SignIn("wrong"));
            Assert.Null(_client.GetProjectStructure());
            Assert.True(SignIn());
            Assert.NotNull(_client.GetProjectStructure());
            _client.Logout();
            // After Logout the same client is signed out again.
            Assert.Null(_client.GetProjectStructure());
            // The start leaves the panel out when the service can't be reached.
            Assert.Throws<ArgumentException>(() => new PDMExchangeClientService("http://127.0.0.1:1/p.asmx", "http://127.0.0.1:1/a.asmx"));
        }

        [Fact]
        public void ProjectTreeRowsNestAndTheTreeMirrorsItsNodes()
        {
            // The rows come back flat, one per project; nesting is carried only by the parent id
            // column.
            Assert.True(SignIn());
            DataRow alpha = Projects().Single(r => r["Project_Name"].ToString() == "Alpha");
            DataRow sub = Projects().Single(r => r["Project_Name"].ToString() == "Sub");
            // The model reads the parent "as string": a top project's parent must arrive as no string.
            Assert.Null(alpha["Parent_Project_id"] as string);
            // Sub's parent column holds Alpha's id, which is how the model rebuilds the tree.
            Assert.Equal(alpha["Project_Id"], sub["Parent_Project_id"]);
            // ShapeSearchEnabled is read through ToString and bool.Parse, so any form that prints
            // as True or False is accepted.
            Assert.True(bool.Parse(alpha["ShapeSearchEnabled"].ToString()));

            var alphaNode = new ProjectNode(alpha["Project_Id"].ToString(), "Alpha", "", true);
            // The view model is made before any child is added, so tree.Children can only pick up
            // the later changes from the node collection's change notifications.
            var tree = new ProjectNodeViewModel(alphaNode);
            alphaNode.Children.Add(new ProjectNode(sub["Project_Id"].ToString(), "Sub", "", true));
            // Insert puts Aardvark first, giving [Aardvark, Sub]; Move(0, 1) turns that into [Sub,
            // Aardvark]. The view model has to follow both the insert and the move.
            alphaNode.Children.Insert(0, new ProjectNode("1", "Aardvark", "", true));
            alphaNode.Children.Move(0, 1);
            Assert.Equal(new[] { "Sub", "Aardvark" }, tree.Children.Select(c => c.Name));
            // RemoveAt(1) drops Aardvark, leaving Sub as the only child.
            alphaNode.Children.RemoveAt(1);
            Assert.Equal("Sub", tree.Children.Single().Name);
            // IsAncestorOf holds only from parent to child, never the other way.
            Assert.True(tree.IsAncestorOf(tree.Children[0]));
            Assert.False(tree.Children[0].IsAncestorOf(tree));
            // The tree merge keeps a node only when it is shown the same way.
            Assert.Equal(0, alphaNode.CompareTo(new ProjectNode(alphaNode.Id, "Alpha", "", true)));
            Assert.NotEqual(0, alphaNode.CompareTo(new ProjectNode(alphaNode.Id, "Alpha", "changed", true)));
        }

        [Fact]
        public void ProjectsAreCreatedRenamedAndDeletedAndErrorsComeBackAsReplies()
        {
            Assert.True(SignIn());
            string alphaId = ProjectId("Alpha");
            // The date is taken before the create so that the change it causes can be seen.
            DateTime before = _client.GetProjectsModifiedDate();

            // CreateProject puts Gamma under Alpha and returns the new project's id.
            string id = _client.CreateProject(alphaId, "Gamma", "first");
            Assert.Equal(id, ProjectId("Gamma"));
            Assert.NotEqual(before, _client.GetProjectsModifiedDate());
            // A second project of the same name under the same parent comes back as a reply
            // starting with "Error", not as an exception.
            Assert.StartsWith("Error", _client.CreateProject(alphaId, "Gamma", "again"));

            // RenameProject also answers with the project's id on success.
            Assert.Equal(id, _client.RenameProject(id, "Delta", "second", false));
            DataRow renamed = Projects().Single(r => r["Project_Id"].ToString() == id);
            Assert.Equal("Delta", renamed["Project_Name"]);
            Assert.Equal("second", renamed["Project_Description"]);
            // A rename changes name and description but keeps the project under the same parent.
            Assert.Equal(alphaId, renamed["Parent_Project_id"]);

            // DeleteProject answers with the deleted id.
            Assert.Equal(id, _client.DeleteProject(id));
            Assert.DoesNotContain(Projects(), r => r["Project_Id"].ToString() == id);

            // The dialog renames when given a name, and OK waits for a name.
            var dialog = new CreateProjectViewModel("Delta", "second");
            Assert.Equal("Rename", dialog.ViewType);
            // A name of only white space keeps OK disabled.
            dialog.Name = " ";
            Assert.False(dialog.OKCommand.CanExecute(null));
            dialog.Name = "Epsilon";
            dialog.OKCommand.Execute(null);
            // OK closes the dialog through the dialog service, which the test service records
            // along with the result.
            Assert.Same(dialog, TestServices.Dialog.LastDialog);
            Assert.True(TestServices.Dialog.LastDialogResult);
        }

        [Fact]
        public void FilesAreUploadedListedAndDownloaded()
        {
            Assert.True(SignIn());
            string alphaId = ProjectId("Alpha");
            // Alpha's contents date is read before the upload so the change can be seen.
            DateTime before = _client.GetContentsModifiedDate(alphaId);
            byte[] bytes = Encoding.UTF8.GetBytes("washer data");

            // A successful send is any reply that doesn't start with "Error".
            Assert.DoesNotMatch("^Error", _client.SendContent(alphaId, "washer.txt", bytes));
            Assert.NotEqual(before, _client.GetContentsModifiedDate(alphaId));
            // Rows are mapped to ProjectFile as the model maps them, with the Viewable text parsed
            // as a bool.
            var files = _client.GetContent(alphaId, null, false).Tables[0].Rows.Cast<DataRow>()
                .Select(r => new ProjectFile(r["Name"].ToString(), r["Type"].ToString(), bool.Parse(r["Viewable"].ToString()))).ToList();
            // The listing is ordered by name, and the child project Sub does not appear among the
            // files.
            Assert.Equal(new[] { "bolt.vwr", "nut.vwr", "washer.txt" }, files.Select(f => f.Name));

            // A download is one table of one row holding the file as Base64.
            DataSet download = _client.GetContent(alphaId, "washer.txt", false);
            // The bytes sent come back unchanged once the Base64 text is decoded.
            Assert.Equal(bytes, Convert.FromBase64String(download.Tables.Cast<DataTable>().Single().Rows.Cast<DataRow>().Single()["Base64"].ToString()));

            // An assembly upload with an unknown first argument is refused with an "Error" reply.
            Assert.StartsWith("Error", _client.UploadAssembly("unknown", alphaId, "pump.psobject", bytes));
            var upload = new UploadAssemblyViewModel("Alpha", "Sub", "");
            // A fresh upload dialog can't be confirmed yet.
            Assert.False(upload.OKCommand.CanExecute(null));
        }

        [Fact]
        public void AQueryProjectReadsAsAVEDriveTree()
        {
            Assert.True(SignIn());
            string queryId = ProjectId("QueryParts");
            // The panel reads a project named Query<Name> from <Name>.xml.
            var root = new VEDriveQueryNode("VE Drive Query: Parts.xml", r => { });
            // ProcessQuery fills the root from the reply's XML; the callbacks are left empty
            // because only the resulting nodes are checked.
            VEDriveXML.ProcessQuery(_client.GetContent(queryId, "Parts.xml", false).GetXml(), root, p => { });
            // The Fasteners folder becomes the single data silo under the root.
            VEDriveDataSiloNode silo = root.Children.OfType<VEDriveDataSiloNode>().Single();
            // The silo's name begins with its folder name and its match count, which is 3 for the
            // three seeded files.
            Assert.StartsWith("Fasteners(3 matches", silo.Name);

            // Asking for the silo's own reference lists its files; each child's node type follows
            // from the kind of file.
            VEDriveXML.ProcessQueryList(_client.GetContent(queryId, silo.GetReference(), false).GetXml(), silo, p => { });
            Assert.IsType<VEDrivePSObjectNode>(silo.Children.Single(c => c.Name == "pump.psobject"));
            Assert.IsType<VEDriveDocumentNode>(silo.Children.Single(c => c.Name == "manual.pdf"));
            var table = silo.Children.OfType<VEDriveTableNode>().Single();

            // ProcessTable reads the CSV's header line as the columns and each further line as a
            // row: here "Size,Pitch" and one row "M6,1.0".
            QueryTableModel rows = VEDriveXML.ProcessTable(_client.GetContent(queryId, table.GetReference(), false).GetXml());
            Assert.Equal(new[] { "Size", "Pitch" }, rows.Columns);
            Assert.Equal(new[] { "M6", "1.0" }, rows.Rows.Single());
            string document = Path.Combine(TestServices.NewFolder(), "manual.pdf");
            // ProcessFile writes the document carried in the reply to the given path and returns
            // true when it has done so.
            Assert.True(VEDriveXML.ProcessFile(_client.GetContent(queryId, "manual.pdf", false).GetXml(), document));
            Assert.Equal("manual", File.ReadAllText(document));
        }

        [Fact]
        public void SearchOptionsRunASearchWhosePageFindsSimilarFiles()
        {
            Assert.True(SignIn());
            string alphaId = ProjectId("Alpha");
            // The options as the model reads them: every column cast to string.
            var manager = new SearchManagerDouble();
            var options = _client.GetShapeSpaceParameters("filter").Rows.Cast<DataRow>()
                .Select(r => (ISearchOptionEntry)new SearchOptionEntry(manager, (string)r["Name"], (string)r["Displayame"],
                    (string)r["Description"] + " (Example value: " + (string)r["ExampleValue"] + ")", ((string)r["IncompatableWith"]).Split(' '))).ToList();
            // None of the filter options in this reply excludes another.
            Assert.DoesNotContain(options, o => o.HasIncompatibilities);
            var optionsPage = new ShapeSpaceSearchViewModel(manager, options);
            // With no option selected the page can't search.
            Assert.False(optionsPage.SearchCommand.CanExecute(null));
            options.Single(o => o.Id == "name").IsSelected = true;
            options.Single(o => o.Id == "name").Value = "bolt";
            // Selecting the name option and giving it a value enables the search, and Execute
            // passes the chosen options to the manager.
            optionsPage.SearchCommand.Execute(null);

            // Each started option is an id at [0] and a value at [1], turned into the service's
            // key/value pairs.
            var filter = manager.Started.Select(o => new KeyValuePairObj { Key = o[0], Value = o[1] }).ToArray();
            // The name filter "bolt" matches exactly one file in Alpha.
            DataTable page = _client.PerformShapeSpaceSearch(alphaId, "filter", filter).Tables[0];
            DataRow hit = page.Rows.Cast<DataRow>().Single();
            Assert.Equal("bolt.vwr", (string)hit["FileName"]);
            // Each address column of a hit comes back as a string.
            Assert.All(new[] { "Uri", "Thumbnail", "IV" }, column => Assert.IsType<string>(hit[column]));

            // The first findsimilars parameter with fixed values lists the profiles as one
            // comma-separated string.
            string profiles = _client.GetShapeSpaceParameters("findsimilars").Rows.Cast<DataRow>().First(r => (bool)r["FixedValues"])["FixedValueChoices"].ToString();
            Assert.Equal("type, size", profiles);
            var similar = new[] { new KeyValuePairObj { Key = "uri", Value = (string)hit["Uri"] }, new KeyValuePairObj { Key = "profile", Value = "type" } };
            // Searching by the hit's Uri with profile "type" finds nut.vwr and leaves out bolt.vwr
            // itself.
            Assert.Equal(new[] { "nut.vwr" }, _client.PerformShapeSpaceSearch(alphaId, "findsimilars", similar).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["FileName"]));
            similar[0].Value = "pdmexchange:none/x";
            // A Uri naming no file yields a table named "Error" instead of an exception.
            Assert.Equal("Error", _client.PerformShapeSpaceSearch(alphaId, "findsimilars", similar).Tables[0].TableName);
        }

        [Fact]
        public void AHitsViewerAddressServesItsPageAndAPictureBesideItIsItsThumbnail()
        {
            Assert.True(SignIn());
            // The picture is written after the server has started and is still found, so the
            // folder is read at search time.
            Write("Alpha/bolt.vwr.png", "picture");
            // An empty filter returns every file in the project.
            DataRow[] hits = _client.PerformShapeSpaceSearch(ProjectId("Alpha"), "filter", new KeyValuePairObj[0]).Tables[0].Rows.Cast<DataRow>().ToArray();
            // The picture is bolt.vwr's thumbnail, not a hit of its own; nut.vwr has none.
            Assert.Equal(new[] { "bolt.vwr", "nut.vwr" }, hits.Select(r => (string)r["FileName"]));
            // A file with no picture beside it has an empty Thumbnail.
            Assert.Equal("", (string)hits[1]["Thumbnail"]);
            string iv = (string)hits[0]["IV"];
            // The viewer address is served by the same server as the service.
            Assert.StartsWith(_server.BaseUrl, iv);
            using (var web = new WebClient())
            {
                // SearchResultItem's image is read from the Thumbnail address.
                Assert.Equal("picture", Encoding.UTF8.GetString(web.DownloadData((string)hits[0]["Thumbnail"])));
                // The page gives name, project and size in bytes: "bolt" is 4 bytes.
                Assert.Contains("<h1>bolt.vwr</h1><p>Project: Alpha</p><p>Size: 4 bytes</p>", web.DownloadString(iv));
            }
            // ThumbnailCommand, enabled by a non-empty IV, opens this page. (No ISearchItem can be made
            // here: it names a WPF image.)
            Assert.Contains("src=\"" + iv + "\"", new UnifiedGUI.ViewModel.BrowserViewModel("bolt.vwr", iv).BrowserHtml);
        }

        [Fact]
        public void StructureActivityIsSavedRestoredAndFoundForItsProject()
        {
            // The batch store sits beside the activity store, and both are in a fresh folder.
            string store = Path.Combine(TestServices.NewFolder(), "Activities.txt");
            // The singleton is cleared first so CreateInstance builds a new instance over this
            // test's stores.
            CADverterActivities.ClearInstanceForUnitTesting();
            try
            {
                CADverterActivities.CreateInstance(new TextFileItemStore(store), new TextFileItemStore(store + ".batch"));
                // The activity is keyed by the structure file's name and the project id.
                var activity = new PDMExchangeStructureActivityModel("pump.psobject", "project-1");
                activity.SetComponentResult("bolt", CADverterResult.Success);
                CADverterActivities.Instance.Activities.Add(activity);
                // The structure file is written into the cache under the activity's ID.
                File.WriteAllText(ServiceLocator.Cache.GetStructureFile(activity.ID), "<psobject/>");

                // Clearing and recreating over the same stores makes the instance reload the
                // activity from the file.
                CADverterActivities.ClearInstanceForUnitTesting();
                CADverterActivities.CreateInstance(new TextFileItemStore(store), new TextFileItemStore(store + ".batch"));
                var found = CADverterActivities.Instance.FindCompleted(ActivityType.PDMExchange, "pump.psobject", "project-1") as PDMExchangeStructureActivityModel;
                Assert.NotNull(found);
                // The found activity is a new object, restored with the same ID and component
                // results.
                Assert.NotSame(activity, found);
                Assert.Equal(activity.ID, found.ID);
                Assert.Equal(CADverterResult.Success, found.GetComponentResult("bolt"));
                // FindCompleted matches on project too, so another project id finds nothing.
                Assert.Null(CADverterActivities.Instance.FindCompleted(ActivityType.PDMExchange, "pump.psobject", "project-2"));
            }
            finally
            {
                // Cleared even on failure so later tests don't see this test's stores.
                CADverterActivities.ClearInstanceForUnitTesting();
            }
        }

        /// <summary>
        /// Records the options handed to StartSearch; every other member does nothing or answers a
        /// fixed value.
        /// </summary>
        private class SearchManagerDouble : ISearchManager
        {
            /// <summary>
            /// Null until StartSearch has been called.
            /// </summary>
            public List<string[]> Started;
            public bool CanSearch { get { return true; } }
            public bool CanMoveBack { get { return false; } }
            public bool CanMoveNext { get { return false; } }
            public string[] SimilarProfiles { get { return null; } }
            public void Reset() { }
            public void DeselectOptions(string[] ids) { }
            public void SelectOptions(string[] ids) { }
            public void StartSearch(List<string[]> options) { Started = options; }
            public void SearchSimilar(ISearchItem item, string profile) { }
            public void SearchDuplicates(ISearchItem item) { }
        }
    }
}
