using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests share the process-wide web service client, registry and WMI setting: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarraToTests
{
    /// <summary>
    /// Starts the CCS web service stand-in on a free port, with its own data folder, and points
    /// the client (and the console programs the tests start) at it.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "ccs-" + Guid.NewGuid());
        private readonly Process _Service;

        public StandIn()
        {
            TcpListener Free = new TcpListener(IPAddress.Loopback, 0);
            Free.Start();
            int Port = ((IPEndPoint)Free.LocalEndpoint).Port;
            Free.Stop();
            _Service = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "CcsService.exe") + "\" " + Port + " \"" + DataFolder + "\"") { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", Port).Close(); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            Environment.SetEnvironmentVariable("GARRATO_WEBSERVICE_URL", "http://127.0.0.1:" + Port + "/CCS.asmx");
        }

        /// <summary>
        /// Runs the console program as its users do, with no standard input; its exit code and output.
        /// </summary>
        public static Tuple<int, string> Run(string Arguments)
        {
            Process Program = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "GarraToServicesConsole.exe") + "\" " + Arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
            Program.StandardInput.Close();
            string Output = Program.StandardOutput.ReadToEnd();
            Program.WaitForExit();
            return Tuple.Create(Program.ExitCode, Output);
        }

        public void Dispose()
        {
            _Service.Kill();
        }
    }

    [CollectionDefinition("CCS stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
