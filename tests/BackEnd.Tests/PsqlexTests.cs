/*
 * Runs the PSQLEx console program end to end under mono through the launcher and checks what it
 * leaves behind: the JavaScript result file, the CSV written beside it, PsqlErr.log and a trace
 * log. Each test writes its query to q.sql in a fresh temp folder. Launch builds the mono command
 * line from the launcher's Cl* words, any variables, the PSQLEx path and its eight arguments.
 * WaitForEnd then closes standard input and waits up to a minute, killing a hung process. The
 * constructor seeds the Tile table once per server port through a static field, so later instances
 * reuse the same two rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Caldevan.Data.SqlClient;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The console program (006) as its users run it: `mono TileLauncher.exe Cl*=... PSQLEx.exe` with the
    /// eight arguments, against the stand-in server (the host argument carries the fixture's port as the
    /// provider's own `;Port=` key). Culture en-US; MONO_IOMAP=all so that PsqlErr.log, whose path PSQLEx
    /// joins with backslashes, lands in ClDataDir/ClDossierDir.
    /// </summary>
    [Collection("server")]
    public class PsqlexTests : IDisposable
    {
        /// <summary>
        /// Used both for seeding and as the fifth program argument, so the queries in Run find the
        /// seeded Tile rows.
        /// </summary>
        private const string Database = "PSQLEXTILES";
        /// <summary>
        /// Both executables are Debug net48 build outputs under the solution root, so they must be
        /// built before these tests run.
        /// </summary>
        private static readonly string Launcher = Path.Combine(StandInServer.Root, "stubs", "TileLauncher", "bin", "Debug", "net48", "TileLauncher.exe");
        private static readonly string Psqlex = Path.Combine(StandInServer.Root, "006_PSQLEx", "bin", "Debug", "net48", "PSQLEx.exe");
        /// <summary>
        /// Static because xUnit makes a new instance for every test. Comparing it with the port
        /// makes a new server, which starts with an empty data folder, get seeded again.
        /// </summary>
        private static int _seededPort;

        private readonly StandInServer _server;
        /// <summary>
        /// Unique per instance, with 32 hex digits from the "N" format. It holds tile.js, q.sql,
        /// tile.csv and the dos folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "psqlex-test-" + Guid.NewGuid().ToString("N"));

        public PsqlexTests(StandInServer server)
        {
            _server = server;
            // ClDossierDir=dos in Launch puts PsqlErr.log in this subfolder, so the folder has to
            // exist before any run.
            Directory.CreateDirectory(Path.Combine(_dir, "dos"));
            if (_seededPort == server.Port)
                return;
            using (var connection = new PsqlConnection(server.ConnectionString(Database)))
            {
                connection.Open();
                // The '<' and the embedded double quotes check HTML escaping in the .js file and
                // quote doubling in the CSV. The second row's NULLs check empty output.
                foreach (string sql in new[]
                {
                    "CREATE TABLE Tile (Name VARCHAR(20), Code CHAR(4), Day DATE, At TIME, Qty INTEGER, Price DOUBLE, Ok BIT)",
                    "INSERT INTO Tile VALUES ('a<b', 'X', '2024-01-02', '13:14:15', 3, 1.5, 1)",
                    "INSERT INTO Tile VALUES ('say \"hi\"', NULL, NULL, NULL, 12, 2.25, 0)",
                })
                    using (var command = new PsqlCommand(sql, connection))
                        command.ExecuteNonQuery();
            }
            // Set only after every statement has succeeded, so a failed seed is tried again by the
            // next test.
            _seededPort = server.Port;
        }

        public void Dispose()
        {
            // An IOException, for example from a file still held open, leaves the folder in the
            // temp directory instead of failing the test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Passed as the third argument. PSQLEx writes tile.csv beside it, deriving that name from
        /// this path.
        /// </summary>
        private string Js => Path.Combine(_dir, "tile.js");
        private string SqlFile => Path.Combine(_dir, "q.sql");

        [Fact]
        public void TableOutputWritesDataAndCsvBeside()
        {
            // A seventh argument of "1" gives row arrays in `var data` plus the CSV, and an eighth
            // of "0" adds no format arrays.
            Run("SELECT Name, Code, Day, At, Qty, Price FROM Tile ORDER BY Qty", "1", "0");

            // Strings are HTML-escaped here but raw in the CSV. Dates and times use en-US short
            // forms, so 2024-01-02 becomes 1/2/2024 and 13:14:15 becomes 1:14 PM. NULL becomes "".
            Assert.Equal(new[] { "var data = [[\"a&lt;b\",\"X\",\"1/2/2024\",\"1:14 PM\",3,1.5],[\"say &quot;hi&quot;\",\"\",\"\",\"\",12,2.25]];" },
                File.ReadAllLines(Js));
            // The CSV starts with the second argument as a title and a blank line, then a header.
            // Every value is quoted, with inner quotes doubled, except NULLs, which are left
            // empty.
            Assert.Equal(new[]
            {
                "\"Tile <1>\"", "",
                "\"Name\",\"Code\",\"Day\",\"At\",\"Qty\",\"Price\"",
                "\"a<b\",\"X\",\"1/2/2024\",\"1:14 PM\",\"3\",\"1.5\"",
                "\"say \"\"hi\"\"\",,,,\"12\",\"2.25\"",
            }, File.ReadAllLines(Path.Combine(_dir, "tile.csv")));
        }

        [Fact]
        public void ChartOutputListsEachColumn()
        {
            // A seventh argument of "0" switches to `var col`, which holds one array per column
            // instead of one per row.
            Run("SELECT Name, Qty FROM Tile ORDER BY Qty", "0", "0");

            Assert.Equal(new[] { "var col = [[\"a&lt;b\",\"say &quot;hi&quot;\"],[3,12]];" }, File.ReadAllLines(Js));
        }

        [Fact]
        public void FormattingAddsFormatAndHeaderRow()
        {
            // Format "1" adds per-column format objects and a header row. Strings are aligned
            // left, INTEGER right with 0 decimals and no separator, DOUBLE right with 2 decimals
            // and a separator, and BIT centred as an image and written as true/false.
            Run("SELECT Name, Qty, Price, Ok FROM Tile ORDER BY Qty", "1", "1");

            Assert.Equal(new[]
            {
                "var data = [[\"a&lt;b\",3,1.5,true],[\"say &quot;hi&quot;\",12,2.25,false]];",
                "var format = [{\"align\":\"left\",\"image\":false,\"decimals\":null,\"separator\":null},"
                    + "{\"align\":\"right\",\"image\":false,\"decimals\":0,\"separator\":false},"
                    + "{\"align\":\"right\",\"image\":false,\"decimals\":2,\"separator\":true},"
                    + "{\"align\":\"center\",\"image\":true,\"decimals\":null,\"separator\":null}];",
                "var hdrrow = [\"Name\",\"Qty\",\"Price\",\"Ok\"];",
            }, File.ReadAllLines(Js));
        }

        /// <summary>
        /// Variables reach PSQLEx as extra launcher words. The last two rows show %Name% replaced
        /// as plain text inside SQL literals.
        /// </summary>
        [Theory]
        [InlineData("SELECT Name FROM Tile WHERE Qty < 0", null, "var data = [ ];")]
        // unset: the empty result without running the query (its table does not exist)
        [InlineData("SELECT Name FROM Nowhere WHERE Code = '%ClYearDir%'", null, "var data = [ ];")]
        [InlineData("SELECT Name FROM Tile WHERE Code = '%ClCurYear%'", "ClCurYear=X", "var data = [[\"a&lt;b\"]];")]
        [InlineData("SELECT '%ClYearDir%' AS Dir", "ClYearDir=2024", "var data = [[\"2024\"]];")]
        public void EmptyResultsAndPlaceholders(string sql, string variable, string js)
        {
            // A null variable adds no word, so only the three fixed Cl* words are passed.
            Run(sql, "1", "0", variable == null ? new string[0] : new[] { variable });

            Assert.Equal(new[] { js }, File.ReadAllLines(Js));
        }

        [Theory]
        [InlineData("bad SQL", "no such table: Nowhere")]
        [InlineData("missing SQL file", "Could not find file")]
        [InlineData("too few arguments", "Index was outside the bounds of the array.")]
        public void ErrorsGoToTheResultFileAndPsqlErrLog(string error, string message)
        {
            // Only the bad-SQL case gets a failing query, so in the other two cases only their
            // argument can cause the error.
            File.WriteAllText(SqlFile, error == "bad SQL" ? "SELECT Name FROM Nowhere" : "SELECT Name FROM Tile");
            string[] args = Arguments(error == "missing SQL file" ? Path.Combine(_dir, "missing.sql") : SqlFile, "1", "0");
            // Take(7) drops the format argument. The expected message is the English runtime text
            // of an index-out-of-range error.
            using (Process process = Launch(new string[0], error == "too few arguments" ? args.Take(7).ToArray() : args))
                WaitForEnd(process, 60000);

            string js = File.ReadAllText(Js);
            Assert.StartsWith("var error = '<pre>", js);
            Assert.Contains(message, js);
            Assert.EndsWith("</pre>';", js);
            // The log line carries a tab right before the message.
            Assert.Contains(File.ReadAllLines(Path.Combine(_dir, "dos", "PsqlErr.log")), line => line.Contains("\t" + message));
        }

        [Fact]
        public void CancelReleasesTheMutexAndEndsTheRun()
        {
            // Counting to 100 million keeps the server busy long enough for the cancel to arrive
            // mid-query.
            File.WriteAllText(SqlFile, "WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 100000000) SELECT COUNT(*) FROM c");
            // The database argument is a different name from the seeded one, and the recursive
            // query reads no table.
            using (Process process = Launch(new string[0], Arguments(SqlFile, "1", "0", "PSQLEXCANCEL")))
            {
                // Unlike WaitForEnd, this writes a line while input is still open, which is what
                // cancels the run after 1.5 s.
                Thread.Sleep(1500);
                process.StandardInput.WriteLine();
                bool ended = process.WaitForExit(10000);
                if (!ended)
                    process.Kill();
                Assert.True(ended, "the cancelled run did not end");
                Assert.Equal(0, process.ExitCode);
            }
            // After a cancel, no result file may exist, and the exit code must still be 0.
            Assert.False(File.Exists(Js), "the cancelled run wrote its result");
        }

        [Fact]
        public void TraceLogIsAppendedToTheFileTheRegistryNames()
        {
            string log = Path.Combine(_dir, "trace.log");
            // A line written beforehand proves the program appends to the log instead of
            // overwriting it.
            File.WriteAllText(log, "earlier line" + Environment.NewLine);
            // Records whether the parent registry key already existed, so the finally block either
            // removes only the value or deletes the whole tree this test created.
            bool hadKey;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\DalvoNix"))
                hadKey = key != null;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\DalvoNix\PsqlEx"))
                key.SetValue("LogFileName", log);
            try
            {
                Run("SELECT Name FROM Tile", "1", "0");
            }
            finally
            {
                if (hadKey)
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\DalvoNix\PsqlEx"))
                        key.DeleteValue("LogFileName", false);
                else
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\DalvoNix", false);
            }

            string[] lines = File.ReadAllLines(log);
            Assert.Equal("earlier line", lines[0]);
            // The first argument, "7", is logged padded after "TileId:".
            Assert.Contains(lines, line => line.EndsWith(" TileId:     7"));
            Assert.Contains(lines, line => line.EndsWith(" Writing .csv file."));
            Assert.EndsWith(" Done.", lines.Last());
        }

        private void Run(string sql, string chart, string format, params string[] variables)
        {
            File.WriteAllText(SqlFile, sql);
            using (Process process = Launch(variables, Arguments(SqlFile, chart, format)))
                WaitForEnd(process, 60000);
        }

        private string[] Arguments(string sqlFile, string chart, string format, string database = Database)
        {
            // The order is tile id, title, result file, SQL file, database, host, chart flag,
            // format flag. The port rides inside the host as ";Port=", for the provider to read.
            return new[] { "7", "Tile <1>", Js, sqlFile, database, "localhost;Port=" + _server.Port, chart, format };
        }

        private Process Launch(string[] variables, string[] args)
        {
            // ClDossierDir is relative to ClDataDir, which puts PsqlErr.log in _dir/dos.
            var words = new[] { Launcher, "ClProdName=Back End", "ClDataDir=" + _dir, "ClDossierDir=dos" }
                .Concat(variables).Concat(new[] { Psqlex }).Concat(args);
            // Each word is wrapped in quotes with inner quotes backslash-escaped, so "Tile <1>"
            // and "ClProdName=Back End" each stay one argument.
            var info = new ProcessStartInfo("mono", string.Join(" ", words.Select(w => "\"" + w.Replace("\"", "\\\"") + "\"")))
            {
                // Standard input is redirected so a test can either write a cancel line or close
                // it.
                UseShellExecute = false,
                RedirectStandardInput = true,
            };
            // The expected "1/2/2024" and "1:14 PM" depend on this culture.
            info.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        private static void WaitForEnd(Process process, int milliseconds)
        {
            // Closing input first gives the program end of input rather than a line, so the run is
            // not cancelled.
            process.StandardInput.Close();
            bool ended = process.WaitForExit(milliseconds);
            if (!ended)
                process.Kill();
            // The assert comes after Kill, so a hung run fails the test without leaving the
            // process running.
            Assert.True(ended, "PSQLEx did not end");
        }
    }
}
