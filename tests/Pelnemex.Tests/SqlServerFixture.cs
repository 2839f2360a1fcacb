using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Pelnemex.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer, built with the solution) on a free port with a fresh
    /// data folder for the tests of the "SqlServer" collection, and stops it after them.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process server;

        public SqlServerFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the one holding the solution file. With
            // none, GetDirectoryName gives null at the root and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "Pelnemex.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            string dll = Path.Combine(root, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServerStandIn.dll");
            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // server process can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            DataFolder = DatabaseInfoTests.NewFolder();

            server = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\"", dll, Port, Path.Combine(DataFolder, "sql")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // ReadLine blocks until the server writes its first line. Null means its output closed
            // before it wrote one.
            string line = server.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening"))
            {
                throw new InvalidOperationException("The SQL Server stand-in did not start: " + server.StandardError.ReadToEnd());
            }
        }

        /// <summary>
        /// The server name a database definition uses to reach the stand-in.
        /// </summary>
        public string ServerName
        {
            // "host,port" is the SQL Server form for giving a port in a server name.
            get { return "127.0.0.1," + Port; }
        }

        public int Port { get; private set; }

        /// <summary>
        /// A fresh folder for the tests' database definitions.
        /// </summary>
        public string DataFolder { get; private set; }

        public void Dispose()
        {
            // The process is killed only if still running. Dispose frees the handle either way.
            if (!server.HasExited)
            {
                server.Kill();
            }
            server.Dispose();
        }
    }

    /// <summary>
    /// Classes marked [Collection("SqlServer")] share one fixture instance, so one server serves
    /// them all and they run one after another.
    /// </summary>
    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
