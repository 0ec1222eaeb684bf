// Stand-in for the dashboard that launches PSQLEx (not part of the product).
// PSQLEx runs only while its launcher holds the tile mutex, and under Mono a named mutex is seen only
// inside its own process, so this launcher runs PSQLEx in its own process:
//   mono TileLauncher.exe [ClName=value ...] path/to/PSQLEx.exe <PSQLEx's eight arguments>
// It sets the Cl* variables given, creates and holds the tile mutex on a thread of its own, runs
// PSQLEx with ExecuteAssembly, and releases the mutex when the user cancels (a line on standard input).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace TileLauncher
{
    static class Program
    {
        [DllImport("libc")]
        static extern void _exit(int status);

        static int Main(string[] args)
        {
            int i = 0;
            for (; i < args.Length && args[i].StartsWith("Cl") && args[i].Contains("="); i++)
            {
                int eq = args[i].IndexOf('=');
                Environment.SetEnvironmentVariable(args[i].Substring(0, eq), args[i].Substring(eq + 1));
            }

            if (i >= args.Length)
            {
                Console.Error.WriteLine("usage: TileLauncher.exe [ClName=value ...] PSQLEx.exe <arguments>");
                return 2;
            }

            string program = args[i];
            string[] programArgs = args.Skip(i + 1).ToArray();

            long tileId;
            string product = Environment.GetEnvironmentVariable("ClProdName");
            string mutexName = programArgs.Length > 0 && long.TryParse(programArgs[0], out tileId) && product != null
                ? string.Format("ClMutexTile_{0}_{1}", tileId, product.Replace('\\', '_').Replace(' ', '_'))
                : null;

            var held = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);
            // Released on cancel but kept open, so that PSQLEx can still open it after an early cancel.
            Mutex mutex = null;
            var owner = new Thread(() =>
            {
                mutex = new Mutex(true, mutexName);
                held.Set();
                release.WaitOne();
                mutex.ReleaseMutex();
            }) { IsBackground = true };

            if (mutexName != null)
            {
                owner.Start();
                held.WaitOne();
            }

            // Cancel: any line typed on standard input (end of input is no cancel).
            bool cancelled = false;
            new Thread(() =>
            {
                if (Console.In.ReadLine() != null)
                {
                    cancelled = true;
                    release.Set();
                }
            }) { IsBackground = true }.Start();

            // On cancel PSQLEx ends the process with Environment.Exit while its query still holds the
            // provider's socket lock. Mono then runs the finalizers of all live objects, and the
            // provider's session finalizer waits for that lock until the server answers (Mono gives up
            // after 40 seconds). A cancelled run ends here at once, with PSQLEx's exit code.
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                if (cancelled)
                    _exit(Environment.ExitCode);
            };

            int code = AppDomain.CurrentDomain.ExecuteAssembly(program, programArgs);

            release.Set();
            if (mutexName != null)
                owner.Join();

            return code;
        }
    }
}
