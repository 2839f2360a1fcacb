// Stand-in for Microsoft SQL Server used by Pelnemex's tests and runs (SQL Server can't run here).
// Written from the TDS protocol description (MS-TDS) and the project's callers: it accepts TDS
// connections on 127.0.0.1 and hands the T-SQL it receives, rewritten, to SQLite.

using System.Net;
using System.Net.Sockets;

namespace Pelnemex.Stubs.SqlServer;

/// <summary>
/// Entry point: <c>SqlServerStandIn &lt;port&gt; &lt;dataFolder&gt;</c>.
/// Listens on 127.0.0.1 and serves every client on its own thread; each catalog named at login
/// is one SQLite file in the data folder.
/// </summary>
public static class Program
{
    /// <summary>Starts the listener and serves clients until the process is stopped.</summary>
    /// <param name="args">The port and the data folder.</param>
    /// <returns>Non-zero when the arguments are wrong.</returns>
    public static int Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: SqlServerStandIn <port> <dataFolder>");
            return 2;
        }
        string dataFolder = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(dataFolder);
        SQLitePCL.Batteries_V2.Init();

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        Console.Out.Flush();

        int nextSpid = 51;
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            int spid = Interlocked.Increment(ref nextSpid);
            var thread = new Thread(() => new TdsSession(client, dataFolder, spid).Run())
            {
                IsBackground = true,
                Name = "tds-" + spid,
            };
            thread.Start();
        }
    }
}
