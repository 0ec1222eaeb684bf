// Stand-in for the database server that the provider talks to (a test tool; not part of the product).
// Usage: PsqlServer [--port 1583] [--data <folder>] [--verbose]
//   --data     folder of the SQLite files, one per database name (default: ./data under the current directory)
//   --verbose  logs every request and reply code to stderr
using System.Net;
using System.Net.Sockets;

namespace PsqlServer;

static class Program
{
    static int Main(string[] args)
    {
        int port = 1583;
        bool verbose = false;
        string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port" when i + 1 < args.Length: port = int.Parse(args[++i]); break;
                case "--data" when i + 1 < args.Length: data = Path.GetFullPath(args[++i]); break;
                case "--verbose": verbose = true; break;
                default:
                    Console.Error.WriteLine("usage: PsqlServer [--port 1583] [--data <folder>] [--verbose]");
                    return 2;
            }
        }
        Db.DataDir = data;
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Console.WriteLine($"PsqlServer (stand-in) listening on 127.0.0.1:{port}, data folder {data}");
        var accept = new Thread(() =>
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                client.NoDelay = true;
                string peer = client.Client.RemoteEndPoint?.ToString() ?? "?";
                new Thread(() => new Session(client.GetStream(), peer, verbose).Run()) { IsBackground = true }.Start();
            }
        });
        accept.Start();
        accept.Join();
        return 0;
    }
}
