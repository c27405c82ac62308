/*
 * Runs the Publish panel's service client, view models and activity model against a local server
 * that StandInServer starts on a free port, with one user and two processes in its data folder.
 * The constructor also shortens the activity poll interval and swaps the CADverterActivities
 * singleton for one backed by text files in a fresh folder. Dispose clears that singleton and
 * stops the server. Connect makes the service client, and SignIn signs it in and builds a
 * signed-in DordeRioViewModel. The activity tests then follow submitted jobs until they finish and
 * check the downloaded outputs and the saved state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.ServiceModel;
using System.Threading;
using ServiceStandIn;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Data;
using UnifiedGUI.DordeRio.Model;
using UnifiedGUI.DordeRio.ViewModel;
using UnifiedGUI.Services;
using Xunit;

namespace UnifiedGUI.Tests
{
    /// <summary>
    /// The Publish panel against the conversion service stand-in on a free port.
    /// </summary>
    public class PublishTests : IDisposable
    {
        private readonly StandInServer _server;
        private readonly IActivities _activities;

        public PublishTests()
        {
            TestServices.SetUp();
            // A short poll interval keeps the wait for a job's result brief.
            DordeRioActivityModel.PollInterval = 50;
            string data = TestServices.NewFolder();
            File.WriteAllText(Path.Combine(data, "users.txt"), "ann:secret\n");
            Directory.CreateDirectory(Path.Combine(data, "dorderio"));
            // One process per line, split by "|" into id, display name and description; ToStep and
            // ToPdf are the ids the tests submit with.
            File.WriteAllText(Path.Combine(data, "dorderio", "processes.txt"), "ToStep|To STEP|Writes STEP|\nToPdf|To 3D PDF|Writes a 3D PDF|\n");
            _server = StandInServer.Start(0, data);

            string store = TestServices.NewFolder();
            // Cleared before CreateInstance so the instance is built over this test's stores.
            CADverterActivities.ClearInstanceForUnitTesting();
            CADverterActivities.CreateInstance(new TextFileItemStore(Path.Combine(store, "Activities.txt")), new TextFileItemStore(Path.Combine(store, "BatchActivities.txt")));
            _activities = CADverterActivities.Instance;
        }

        public void Dispose()
        {
            CADverterActivities.ClearInstanceForUnitTesting();
            _server.Dispose();
        }

        [Fact]
        public void SignInRefusesAWrongPasswordAndTakesTheRightOne()
        {
            IWebService service = Connect(_server.DordeRioUrl);
            string error;

            Assert.False(service.Login("ann", Password("wrong"), out error));
            // A failed sign-in returns false and passes back this exact message.
            Assert.Equal("The user name or password is incorrect.", error);
            Assert.True(service.Login("ann", Password("secret"), out error));
            Assert.True(service.IsLoggedOn);
        }

        [Fact]
        public void NoServiceWhereNothingAnswers()
        {
            // Port 0 gets a free port; stopping the listener leaves nothing answering on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Connect gives null instead of a client when nothing answers.
            Assert.Null(Connect("http://127.0.0.1:" + port + "/DordeRio/ConversionService.svc"));
        }

        [Fact]
        public void SignedInListsTheProcessesAndKeepsFavourites()
        {
            DordeRioViewModel viewModel = SignIn();

            Assert.Equal(new[] { "To STEP", "To 3D PDF" }, viewModel.Processes.Select(p => p.DisplayName));
            // NameDescription is the display name and the description joined by a newline.
            Assert.Equal("To 3D PDF\nWrites a 3D PDF", viewModel.Processes[1].NameDescription);
            viewModel.Processes[1].IsFavourite = true;
            // A new entry view model over a new favourites manager already sees ToPdf as a
            // favourite, so marking one is stored through the property service, not in the view
            // model.
            Assert.True(new ProcessEntryViewModel(new FavouriteProcessesManager(ServiceLocator.Property), new ProcessEntry("ToPdf", "", "")).IsFavourite);
            Assert.False(viewModel.Processes[0].IsFavourite);

            viewModel.LogOutCommand.Execute(null);
            // Logging out marks the panel signed out and empties the process list.
            Assert.True(viewModel.IsSignedOut);
            Assert.Empty(viewModel.Processes);
        }

        [Fact]
        public void DroppedFileIsSubmittedFollowedAndItsOutputDownloaded()
        {
            DordeRioViewModel viewModel = SignIn();
            string file = Path.Combine(TestServices.NewFolder(), "part.stp");
            File.WriteAllText(file, "model");

            // Submits the file with the first process, ToStep.
            viewModel.SubmitFiles(viewModel.Processes[0], new[] { file });

            var activity = (DordeRioActivityModel)_activities.Activities.Single();
            // Waits up to 20 seconds for the background job to reach a result.
            Assert.True(SpinWait.SpinUntil(() => activity.Result != CADverterResult.None, 20000));
            Assert.Equal(CADverterResult.Success, activity.Result);
            Assert.Equal(ActivityStatus.Ready, activity.Status);
            // The output is named as the process id, an underscore and the source name, and is
            // downloaded beside the source file.
            Assert.Equal(new[] { "ToStep_part.stp" }, activity.OutputNames);
            Assert.Equal("model", File.ReadAllText(Path.Combine(Path.GetDirectoryName(file), "ToStep_part.stp")));
            // The server keeps a callbacks.txt under its jobs folder, naming the file it reported
            // back on.
            string callbacks = Directory.GetFiles(Path.Combine(_server.DataFolder, "dorderio", "jobs"), "callbacks.txt", SearchOption.AllDirectories).Single();
            Assert.Equal("part.stp", File.ReadAllText(callbacks).Trim());
        }

        [Fact]
        public void SavedJobIsTakenUpAgainAndKeptWithItsOutputs()
        {
            IWebService service = Connect(_server.DordeRioUrl);
            string message;
            Assert.True(service.Login("ann", Password("secret"), out message));
            string file = Path.Combine(TestServices.NewFolder(), "part.stp");
            File.WriteAllText(file, "model");
            // Submits directly through the service and keeps the job id it returns.
            Guid id = service.SubmitRequest("ToPdf", null, file, out message);
            string ticks = DateTime.Now.Ticks.ToString();

            // Builds the activity from a comma-separated save line naming the DordeRio type, the
            // ToPdf process, the file, a Running status and the job id, so it starts as a job
            // taken up again.
            var activity = (DordeRioActivityModel)ActivityFactory.LoadActivity(string.Join(",", "DordeRio", "7", "ToPdf", "", file, ticks, ticks, "Running", "None", "", id, ""));
            // Results are checked straight after Run returns.
            activity.Run();

            Assert.Equal(CADverterResult.Success, activity.Result);
            Assert.Equal(new[] { "ToPdf_part.stp" }, activity.OutputNames);
            Assert.True(File.Exists(activity.GetOutputFile("ToPdf_part.stp")));
            // The save line of the finished activity reloads as Ready with the same outputs, and
            // saving it again gives the same line.
            var restored = (DordeRioActivityModel)ActivityFactory.LoadActivity(activity.GetSaveData());
            Assert.Equal(ActivityStatus.Ready, restored.Status);
            Assert.Equal(activity.OutputNames, restored.OutputNames);
            Assert.Equal(activity.GetSaveData(), restored.GetSaveData());
        }

        private DordeRioViewModel SignIn()
        {
            IWebService service = Connect(_server.DordeRioUrl);
            string error;
            // The service's error text is shown if the sign-in fails.
            Assert.True(service.Login("ann", Password("secret"), out error), error);
            var viewModel = new DordeRioViewModel(service, _activities, new FavouriteProcessesManager(ServiceLocator.Property),
                new LoginViewModel(ServiceLocator.Dialog, ServiceLocator.Process, ServiceLocator.Property, service));
            // SignedIn is called by the test itself, after the service has signed in.
            viewModel.SignedIn();
            Assert.True(viewModel.IsSignedIn);
            return viewModel;
        }

        private static IWebService Connect(string url)
        {
            // Cookies are allowed so the client keeps its signed-in session between calls; the
            // largest message size lets big replies through.
            return WebService.CreateInstance(new BasicHttpBinding { AllowCookies = true, MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(url));
        }

        private static SecureString Password(string text)
        {
            // Built one character at a time, since SecureString takes no plain string.
            var password = new SecureString();
            foreach (char c in text)
            {
                password.AppendChar(c);
            }
            return password;
        }
    }
}
