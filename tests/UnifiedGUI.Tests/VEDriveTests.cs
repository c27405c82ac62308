/*
 * Runs the VE Drive client code against a StandInServer that serves a temporary data folder
 * holding one user and files under Parts, Docs and Other. The static constructor sets up the
 * services and starts the server once for the whole class. The helpers sign in, run a keyword
 * search and wait for it to complete, then build a VEDriveQueryNode whose expansion loads silos,
 * lists and files through VEDriveXML and the client's GetContent. Branches load in the background
 * and report IsProcessing, so the helpers poll with bounded sleeps. Other tests cover table
 * parsing, cache writes, saving and restoring an activity, advanced query strings and a queueing
 * dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ServiceStandIn;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Services;
using UnifiedGUI.VEDrive.Model;
using UnifiedGUI.VEDriveCommon.Model;
using Xunit;

namespace UnifiedGUI.Tests
{
    /// <summary>
    /// VE Drive against the web-service stand-in: the client service, the XML readers, the tree
    /// nodes and the structure activity, joined as VEDriveModel joins them (the model and the
    /// view models hold WPF types and don't load here).
    /// </summary>
    public class VEDriveTests
    {
        /// <summary>
        /// One server, shared by every test in the class and started in the static constructor.
        /// </summary>
        private static readonly StandInServer Server;

        static VEDriveTests()
        {
            TestServices.SetUp();
            NegotiateClientStandIn.Register();
            string data = TestServices.NewFolder();
            // The single user:password pair that SignIn and the login tests depend on.
            File.WriteAllText(Path.Combine(data, "users.txt"), "alice:secret\n");
            // The match counts and child lists asserted below depend on these files, so adding or
            // renaming one changes those expectations.
            Write(data, "vedrive/Parts/widget.stp", "solid widget");
            Write(data, "vedrive/Parts/widget.csv", "Name,Size\nwidget,10\nbolt,2\n");
            Write(data, "vedrive/Parts/Assemblies/frame.psobject", "<psobject name=\"widget frame\"><pdn_object name=\"widget.stp\" /></psobject>");
            Write(data, "vedrive/Docs/widget.txt", "widget manual");
            Write(data, "vedrive/Docs/widget.url", "[InternetShortcut]\nURL=http://127.0.0.1/widget\n");
            Write(data, "vedrive/Other/bolt.txt", "bolt");
            Server = StandInServer.Start(0, data);
        }

        private static void Write(string folder, string name, string text)
        {
            string file = Path.Combine(folder, name);
            // Creates nested folders such as Parts/Assemblies before writing the file.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        private static VEDriveClientService SignIn()
        {
            var client = new VEDriveClientService(Server.VEDriveUrl);
            // Asserting here makes a failed sign-in fail the test at once instead of in a later
            // call.
            Assert.True(client.Login("alice", "secret"));
            return client;
        }

        /// <summary>A keyword search as VEDriveModel.Search makes it.</summary>
        private static CachedQuery Search(IVEDriveClientService client, string keyWord)
        {
            // ProcessQueryInfo returns a three-item tuple that is passed to CachedQuery in the
            // same order.
            var info = VEDriveXML.ProcessQueryInfo(client.Query(keyWord));
            return new CachedQuery(info.Item1, info.Item2, info.Item3);
        }

        /// <summary>Expands a branch and waits until its children have been loaded.</summary>
        private static T Expand<T>(T branch) where T : IVEDriveTreeBranch
        {
            branch.IsExpanded = true;
            // Waits at most 500 × 20 ms, about 10 s; the assert that follows fails the test if
            // loading is still running, instead of letting it read partial children.
            for (int i = 0; i < 500 && branch.IsProcessing; i++)
            {
                Thread.Sleep(20);
            }
            Assert.False(branch.IsProcessing);
            return branch;
        }

        /// <summary>
        /// A finished query's result tree, loaded as VEDriveModel.LoadQuery and GetQueryList load it.
        /// </summary>
        private static VEDriveQueryNode Browse(IVEDriveClientService client, string keyWord)
        {
            var query = Search(client, keyWord);
            // Polls for up to 250 × 20 ms, about 5 s, until the completion percentage reaches 100,
            // then goes on either way.
            for (int i = 0; i < 250 && client.GetCompletionStatus(query.Id).Item1 < 100; i++)
            {
                Thread.Sleep(20);
            }
            // Declared before it is assigned so the lambda can refer to itself: every list node
            // that ProcessQueryList creates loads with the same delegate, so nested lists expand
            // in turn.
            Action<IVEDriveTreeBranch> loadList = null;
            loadList = p => VEDriveXML.ProcessQueryList(client.GetContent(p.GetQueryID(), p.GetReference()), p, loadList);
            // The root's loader fetches the query's reference file, and ProcessQuery turns it into
            // silo nodes.
            return Expand(new VEDriveQueryNode(keyWord, r => VEDriveXML.ProcessQuery(client.GetContent(query.Id, query.RefFile), (VEDriveQueryNode)r, loadList)));
        }

        private static T Child<T>(IVEDriveTreeBranch branch, string name) where T : IVEDriveTreeItem
        {
            // Matches by prefix because silo names carry a suffix such as "(3 matches)"; Single
            // throws when no child or more than one child matches.
            return branch.Children.OfType<T>().Single(c => c.Name.StartsWith(name));
        }

        [Fact]
        public void ClientIsNotMadeWhenTheServiceIsNotThere()
        {
            // Binds to port 0 to get a free port, then stops, so nothing is listening on that port
            // when the client is built.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The start leaves the VE Drive panel out when this throws.
            Assert.Throws<ArgumentException>(() => new VEDriveClientService("http://127.0.0.1:" + port + "/_layouts/sharepointtestservice.asmx"));
        }

        [Fact]
        public void SignInIsRefusedForAWrongPasswordAndTakenForTheRightOne()
        {
            var client = new VEDriveClientService(Server.VEDriveUrl);

            // Both calls use the same client, showing that a refused login doesn't prevent a later
            // correct one.
            Assert.False(client.Login("alice", "wrong"));
            Assert.True(client.Login("alice", "secret"));
        }

        [Fact]
        public void KeywordSearchIsPolledToReady()
        {
            var client = SignIn();
            var query = Search(client, "widget");
            var completed = new ManualResetEventSlim();
            // Subscribes before polling starts, so the IsCompleted change can't be missed.
            query.PropertyChanged += (s, e) => { if (e.PropertyName == "IsCompleted") completed.Set(); };
            Assert.Equal("0% (Initialising...)", query.StatusText);

            // Hands the query a status function to poll; the wait below allows 8 s for it to reach
            // Ready.
            query.AddStatusUpdateFunc(id => client.GetCompletionStatus(id));

            Assert.True(completed.Wait(8000));
            Assert.Equal("Ready", query.StatusText);
            Assert.Equal("widget", query.QueryString);
        }

        [Fact]
        public void CachedQueriesAreListedAtSignInAndRemoved()
        {
            var client = SignIn();
            int id = Search(client, "bolt").Id;

            // A second signed-in client lists the query the first one made, with RefFile built
            // from the query id plus ".xml".
            var listed = VEDriveXMLUtil.ProcessCachedQueries(SignIn().GetCachedQueries()).Single(q => q.Id == id);
            Assert.Equal("bolt", listed.QueryString);
            Assert.Equal(id + ".xml", listed.RefFile);

            // After removal, the same client no longer lists the query.
            client.RemoveQuery(id);
            Assert.DoesNotContain(VEDriveXMLUtil.ProcessCachedQueries(client.GetCachedQueries()), q => q.Id == id);
        }

        [Fact]
        public void FinishedQueryIsBrowsedAsSilosListsAndFiles()
        {
            var root = Browse(SignIn(), "widget");

            Assert.Equal("Result for Query " + root.GetQueryID() + " (widget)", root.Name);
            // Silos come out in name order, and each name gives its match count.
            Assert.Equal(new[] { "Docs(2 matches)", "Other(0 matches)", "Parts(3 matches)" }, root.Children.Select(c => c.Name));
            // A silo without matches has nothing to expand.
            Assert.Empty(Child<VEDriveDataSiloNode>(root, "Other").Children);
            // The child type follows the entry: a folder becomes a list node, .csv a table node
            // and .stp a model node.
            var parts = Expand(Child<VEDriveDataSiloNode>(root, "Parts"));
            Assert.Equal(new[] { "VEDriveListNode Assemblies", "VEDriveTableNode widget.csv", "VEDriveModelNode widget.stp" },
                         parts.Children.Select(c => c.GetType().Name + " " + c.Name));
            // The .psobject file in Assemblies becomes the single PSObject node whose name begins
            // with "frame".
            Assert.IsType<VEDrivePSObjectNode>(Expand(Child<VEDriveListNode>(parts, "Assemblies")).Children.Single());
            var docs = Expand(Child<VEDriveDataSiloNode>(root, "Docs"));
            // A .url file's node is named by the URL inside it, not by its file name.
            Assert.Equal(new[] { "VEDriveDocumentNode widget.txt", "VEDriveURLNode http://127.0.0.1/widget" },
                         docs.Children.Select(c => c.GetType().Name + " " + c.Name));

            // Silos after a query info with more fields are read too.
            string xml = "<Query><Query_Info><Query_ID>9</Query_ID><Query_String>bolt</Query_String><Date_Submitted>today</Date_Submitted></Query_Info>"
                       + "<Data_Silo><Name>Other</Name><File>Other.xml</File><Query_matches>1</Query_matches></Data_Silo></Query>";
            // No list loader is passed because no silo is expanded here; one match gives the
            // singular "match".
            var other = Expand(new VEDriveQueryNode("bolt", r => VEDriveXML.ProcessQuery(xml, (VEDriveQueryNode)r, null)));
            Assert.Equal(new[] { "Other(1 match)" }, other.Children.Select(c => c.Name));
        }

        [Fact]
        public void TableIsReadIntoColumnsAndRows()
        {
            var client = SignIn();
            var root = Browse(client, "widget");
            var node = Child<VEDriveTableNode>(Expand(Child<VEDriveDataSiloNode>(root, "Parts")), "widget.csv");

            // The table's ID is the query id and its Container is the file name; the header row
            // becomes the columns and each later line a row.
            var table = VEDriveXML.ProcessTable(client.GetContent(node.GetQueryID(), node.GetReference()));

            Assert.Equal(root.GetQueryID(), table.ID);
            Assert.Equal("widget.csv", table.Container);
            Assert.Equal(new[] { "Name", "Size" }, table.Columns);
            Assert.Equal(new[] { new[] { "widget", "10" }, new[] { "bolt", "2" } }, table.Rows);
        }

        [Fact]
        public void ModelIsWrittenToTheCacheAsAOnePartStructure()
        {
            var client = SignIn();
            var node = Child<VEDriveModelNode>(Expand(Child<VEDriveDataSiloNode>(Browse(client, "widget"), "Parts")), "widget.stp");
            // The activity's ID picks the component and structure file paths in the cache.
            var activity = new VEDriveStructureActivityModel(node.Name, node.GetQueryID());

            // As VEDriveModel.ViewModel writes it for Product Structure.
            string componentFile = ServiceLocator.Cache.GetComponentFile(activity.ID, "widget");
            // Writes the model content to the component file and a structure file that names the
            // single part "widget".
            VEDriveXML.ProcessModelFile(client.GetContent(node.GetQueryID(), node.GetReference()), componentFile, "widget", ServiceLocator.Cache.GetStructureFile(activity.ID));

            Assert.Equal("solid widget", File.ReadAllText(componentFile));
            Assert.Contains("<pdn_object name=\"widget\" />", File.ReadAllText(ServiceLocator.Cache.GetStructureFile(activity.ID)));
        }

        [Fact]
        public void AssemblyIsWrittenToTheCacheAndItsActivityRestored()
        {
            var client = SignIn();
            var parts = Expand(Child<VEDriveDataSiloNode>(Browse(client, "widget"), "Parts"));
            var node = Child<VEDrivePSObjectNode>(Expand(Child<VEDriveListNode>(parts, "Assemblies")), "frame");
            var activity = new VEDriveStructureActivityModel(node.Name, node.GetQueryID());
            // ProcessFile reports true and writes the psobject content, as it is, into the
            // activity's structure file.
            Assert.True(VEDriveXML.ProcessFile(client.GetContent(node.GetQueryID(), node.GetReference()), ServiceLocator.Cache.GetStructureFile(activity.ID)));
            Assert.Contains("widget frame", File.ReadAllText(ServiceLocator.Cache.GetStructureFile(activity.ID)));

            // ReadComponent (it names TALLANEX's tree node, which holds WPF types) records each part it loads.
            activity.SetComponentResult("widget", CADverterResult.Success);

            // Round trip through GetSaveData and LoadActivity; with its one component marked
            // Success, FullReadResult is Success as well.
            var restored = (VEDriveStructureActivityModel)ActivityFactory.LoadActivity(activity.GetSaveData());
            Assert.Equal(activity.ID, restored.ID);
            Assert.Equal(CADverterResult.Success, restored.GetComponentResult("widget"));
            Assert.Equal(CADverterResult.Success, restored.FullReadResult);
            // The restored activity matches on its type, the psobject file name and the query id.
            Assert.True(restored.IsMatched(ActivityType.VEDrive, "frame.psobject", null, null, null, node.GetQueryID()));
        }

        [Fact]
        public void AdvancedQueryJoinsItsFieldsByTheRules()
        {
            var model = new AdvancedQueryModel();
            // With every field empty the model is invalid, and no further query item can be added.
            Assert.False(model.IsValid());
            Assert.False(model.CanAddQuery());

            model.QueryItems[0].Value = "bolt";
            model.AddQuery();
            model.QueryItems[1].Value = "nut";
            model.StartValue = 2000;
            // Setting StartValue to 2000 also moves StopValue to 2000.
            Assert.Equal(2000, model.StopValue);
            // Query items are joined with ':', then a comma and the start-stop range; with
            // decimation on, ",5" follows.
            Assert.Equal("bolt:nut,2000-2000", model.GetAdvancedQuery());
            model.HasDecimation = true;
            model.DecimationValue = 5;
            Assert.Equal("bolt:nut,2000-2000,5", model.GetAdvancedQuery());
            model.HasDecimation = false;
            model.ClaimItems[0].Value = "7";
            // With decimation off, a claim value still goes after a -1 in the decimation position.
            Assert.Equal("bolt:nut,2000-2000,-1,7", model.GetAdvancedQuery());
            Assert.True(model.IsValid());

            model.ClaimItems[0].Value = "7:9";
            // A claim value containing ':' makes the whole model invalid.
            Assert.False(model.IsValid());
        }

        [Fact]
        public void BranchStaysExpandedWhenItsChildrenArriveThroughTheDispatcher()
        {
            var dispatcher = new QueuedDispatcher();
            var inline = ServiceLocator.Dispatcher;
            // Swapped in for this test only; the finally block puts the inline dispatcher back so
            // later tests aren't left with queued work.
            ServiceLocator.SetDispatcherService(dispatcher);
            try
            {
                // The loader adds one model node to the root.
                var root = new VEDriveQueryNode("widget", r => ((IVEDriveTreeBranch)r).AddChild(new VEDriveModelNode((IVEDriveTreeBranch)r, "widget.stp")));
                var finished = new ManualResetEventSlim();
                root.PropertyChanged += (s, e) => { if (e.PropertyName == "IsExpanded") finished.Set(); };

                root.IsExpanded = true;
                // Done when the load has ended: its child (and any queued completion) wait on the UI thread.
                for (int i = 0; i < 250 && !finished.IsSet && dispatcher.Queue.Count < 2; i++)
                {
                    Thread.Sleep(20);
                }
                Action work;
                while (dispatcher.Queue.TryDequeue(out work)) work();

                Assert.Single(root.Children);
                Assert.True(root.IsExpanded);
            }
            finally
            {
                ServiceLocator.SetDispatcherService(inline);
            }
        }

        /// <summary>A UI thread's dispatcher: work from other threads waits until the test runs it.</summary>
        private class QueuedDispatcher : IDispatcher
        {
            public readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
            /// <summary>
            /// Reporting false makes callers marshal through BeginInvoke, which only queues the
            /// work until the test drains it.
            /// </summary>
            public bool IsUIThread() { return false; }
            public void Invoke(Delegate method, params object[] args) { method.DynamicInvoke(args); }
            public void BeginInvoke(Delegate method, params object[] args) { Queue.Enqueue(() => method.DynamicInvoke(args)); }
        }
    }
}
