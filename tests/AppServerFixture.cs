using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace KIgNgrafBD.Tests
{
    /// <summary>
    /// Runs the built stand-in application server under mono on a free loopback port, over a new
    /// database in a temporary folder.
    /// </summary>
    public sealed class AppServerFixture : IDisposable
    {
        public readonly string Port;
        private readonly string folder = Directory.CreateTempSubdirectory("kactus").FullName;
        private Process server;

        public AppServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        /// <summary>Stops the stand-in and starts it again on the same port and database.</summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        private void Start()
        {
            string exe = typeof(AppServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AppServer").Value;
            server = Process.Start(new ProcessStartInfo("mono", new[] { exe, Port, Path.Combine(folder, "kactus.db") }) { RedirectStandardOutput = true });
            if (server.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("The stand-in application server did not start");
        }

        private void Stop()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(folder, true);
        }
    }
}
