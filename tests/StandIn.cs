/*
 * Serves as the xUnit collection fixture that StandInCollection declares: the constructor starts
 * the server process once, Address stays fixed for the fixture's life, and Dispose ends the
 * process after the last test. LoggedIn hands each test a client with its own session on that
 * server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace KgnmonedBD.Tests
{
    /// <summary>
    /// Runs the application-server stand-in (stubs/KgnmonedServer, built by the README's test
    /// command) with mono on a free loopback port, and restarts it on the same port to drop sessions.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The port is chosen once, when the fixture is created, so Restart brings the server back
        /// where existing clients still point.
        /// </summary>
        public readonly string Address = "net.tcp://127.0.0.1:" + FreePort() + "/Kgnmoned";
        Process server;

        public StandIn()
        {
            Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; stopping the listener releases it
            // for the server to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public Kgnmoned LoggedIn(string user)
        {
            Kgnmoned kgnmoned = new Kgnmoned();
            kgnmoned.Set_Appserver(Address, Address);
            Assert.Equal(0, kgnmoned.ProgramLogin(new object[] { user }, out object dataOut, out string error));
            return kgnmoned;
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        void Start()
        {
            // This is the name of the folder above the test binaries' folder, such as Debug, so
            // the server is taken from the build of the same configuration.
            string configuration = Path.GetFileName(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..")));
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/KgnmonedServer/bin", configuration, "net48/KgnmonedServer.exe");
            ManualResetEventSlim listening = new ManualResetEventSlim();
            server = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + Address) { RedirectStandardOutput = true } };
            // The server prints a line starting with "listening" only after its host is open, so
            // waiting for it means connections can be accepted.
            server.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("listening")) listening.Set(); };
            server.Start();
            server.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the stand-in did not start");
        }

        public void Dispose()
        {
            // WaitForExit makes sure the old process is gone before Restart starts another one on
            // the same port.
            server.Kill();
            server.WaitForExit();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
