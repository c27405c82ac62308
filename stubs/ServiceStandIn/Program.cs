// Stand-in for the outside web services that UnifiedGUI calls: the command-line start of the
// server (mono ServiceStandIn.exe [port] [dataFolder] [launcher]; the launcher, cad_run.cmd beside
// the server by default, converts the Publish jobs).
using System;
using System.Threading;

namespace ServiceStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : StandInServer.DefaultPort;
            string folder = args.Length > 1 ? args[1] : "data";
            string launcher = args.Length > 2 ? args[2] : null;
            using (var server = StandInServer.Start(port, folder, launcher))
            {
                Console.WriteLine("ServiceStandIn ready on {0} (data folder {1})", server.BaseUrl, server.DataFolder);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
