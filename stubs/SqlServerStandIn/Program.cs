// Stands in for Microsoft SQL Server for the tests and the example, on machines that cannot run it.
// It listens on 127.0.0.1, speaks enough TDS 7.4 for Microsoft.Data.SqlClient (Encrypt=False), and
// hands every batch to one shared in-memory SQLite database after rewriting the T-SQL spellings
// SQLite lacks. Nothing is canned: every result comes from SQLite running the SQL it gets.
//
//   dotnet run --project stubs/SqlServerStandIn -- 14333
//   StandIn.Start(14333);   // in-process, from a test project that references this one
//
// Connection string: Server=127.0.0.1,14333;Database=Foundations;User Id=sa;Password=StandIn1!;
//                    Encrypt=False;TrustServerCertificate=True
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public static class StandIn
{
    public const int DefaultPort = 14333;
    static readonly object gate = new();
    static TcpListener listener;

    /// <summary>The port the stand-in listens on, or 0 before Start.</summary>
    public static int Port { get; private set; }

    /// <summary>The connection string a client uses to reach the running stand-in.</summary>
    public static string ConnectionString(string database = "Foundations") =>
        $"Server=127.0.0.1,{Port};Database={database};User Id=sa;Password=StandIn1!;Encrypt=False;TrustServerCertificate=True";

    /// <summary>Starts listening on 127.0.0.1:port on background threads. Later calls do nothing.</summary>
    public static void Start(int port = DefaultPort)
    {
        lock (gate)
        {
            if (listener != null) return;
            Engine.Init();
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            listener = l;
            Port = port;
            new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "StandIn accept" }.Start();
        }
    }

    static void AcceptLoop(TcpListener l)
    {
        while (true)
        {
            TcpClient client;
            try { client = l.AcceptTcpClient(); }
            catch (SocketException) { return; }
            catch (ObjectDisposedException) { return; }
            client.NoDelay = true;
            new Thread(() => new TdsSession(client).Run()) { IsBackground = true, Name = "StandIn session" }.Start();
        }
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        int port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : StandIn.DefaultPort;
        StandIn.Start(port);
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port} (Ctrl+C to stop)");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
