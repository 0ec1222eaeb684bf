using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts the stand-in database server (stubs/PsqlServer) on a free port with an empty data folder,
    /// for the tests of one collection; stops it at the end.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public static readonly string Root = FindRoot();

        private readonly Process _process;

        public int Port { get; }
        public string DataDir { get; }

        public StandInServer() : this(0) { }

        /// <summary>On the given port (0: a free one); throws SocketException when the port is taken.</summary>
        internal StandInServer(int port)
        {
            var probe = new TcpListener(IPAddress.Loopback, port);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            DataDir = Path.Combine(Path.GetTempPath(), "psqlserver-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);

            string dll = Path.Combine(Root, "stubs", "PsqlServer", "bin", "Debug", "net10.0", "PsqlServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {Port} --data \"{DataDir}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
        }

        /// <summary>A connection string for a database on this server.</summary>
        public string ConnectionString(string database) => $"Host=localhost;Port={Port};Database={database};";

        public void Dispose()
        {
            try { _process.Kill(); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StandInServer> { }
}
