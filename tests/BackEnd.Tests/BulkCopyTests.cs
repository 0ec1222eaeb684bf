using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Caldevan.Data.Common;
using Caldevan.Data.SqlClient;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// PsqlBulkCopy from a DataTable and from a reader, mappings, rows-copied event.
    /// CsvDataWriter writes a reader's rows to a bulk CSV file; DbBulkCopy loads it through the provider.
    /// </summary>
    [Collection("server")]
    public class BulkCopyTests
    {
        /// <summary>
        /// Fixture shared by the "server" collection; xUnit passes it to the constructor, and
        /// ConnectionString builds the connection text for a named database.
        /// </summary>
        private readonly StandInServer _server;

        public BulkCopyTests(StandInServer server) { _server = server; }

        /// <summary>
        /// Returns an already opened connection; each caller disposes it through its using block.
        /// </summary>
        private PsqlConnection Open()
        {
            var connection = new PsqlConnection(_server.ConnectionString("BULKDB"));
            connection.Open();
            return connection;
        }

        /// <summary>Creates an empty table (Id INTEGER, Name VARCHAR(40), Note VARCHAR(40), then any further columns) under a fresh name.</summary>
        private static string NewTable(PsqlConnection connection, string moreColumns = null)
        {
            // "T" plus the first eight hex digits of a GUID, so tables from different tests in the
            // same BULKDB database do not collide.
            string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Extra columns come after Note, so typed columns start at ordinal 3, which the later
            // actual.Skip(3) relies on.
            using (var command = new PsqlCommand("CREATE TABLE " + name + " (Id INTEGER, Name VARCHAR(40), Note VARCHAR(40)" + (moreColumns == null ? "" : ", " + moreColumns) + ")", connection))
                command.ExecuteNonQuery();
            return name;
        }

        /// <summary>Inserts rows of (Id, Name, Note), the values as parameters.</summary>
        private static void Insert(PsqlConnection connection, string table, params object[] values)
        {
            // Values are taken three per row, one VALUES group each: six values give a repeat
            // count of 6/3-1 = 1, so the text ends "(?, ?, ?), (?, ?, ?)". Fewer than three values
            // make the count negative, which Enumerable.Repeat rejects.
            using (var command = new PsqlCommand("INSERT INTO " + table + " (Id, Name, Note) VALUES (?, ?, ?)" + string.Concat(Enumerable.Repeat(", (?, ?, ?)", values.Length / 3 - 1)), connection))
            {
                // Parameters are named p0, p1, … from the running count; the ? placeholders bind
                // in the order they are added.
                foreach (object value in values)
                    command.Parameters.AddWithValue("p" + command.Parameters.Count, value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Renders each row as "Id|Name|Note" ordered by Id; a NULL is DBNull, which concatenates
        /// as empty text, so Id 1 with a NULL Note reads "1|x|".
        /// </summary>
        private static List<string> Rows(PsqlConnection connection, string table)
        {
            var rows = new List<string>();
            using (var command = new PsqlCommand("SELECT Id, Name, Note FROM " + table + " ORDER BY Id", connection))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(reader.GetValue(0) + "|" + reader.GetValue(1) + "|" + reader.GetValue(2));
            return rows;
        }

        /// <summary>Five rows: Label "name1".."name5", Number 1..5.</summary>
        private static DataTable Source()
        {
            // Source column names differ from the destination's, so only mapped columns reach the
            // table.
            var source = new DataTable();
            source.Columns.Add("Label", typeof(string));
            source.Columns.Add("Number", typeof(int));
            for (int i = 1; i <= 5; i++)
                source.Rows.Add("name" + i, i);
            return source;
        }

        /// <summary>
        /// NotifyAfter = 2 over five rows raises the event after rows 2 and 4 only, since 5 is no
        /// multiple of 2; Note has no mapping and stays NULL.
        /// </summary>
        [Fact]
        public void CopiesDataTableThroughNameMappingsAndRaisesRowsCopied()
        {
            using (var connection = Open())
            {
                string table = NewTable(connection);
                var bulkCopy = new PsqlBulkCopy(connection) { DestinationTableName = table, NotifyAfter = 2 };
                bulkCopy.ColumnMappings.Add("Number", "Id");
                bulkCopy.ColumnMappings.Add("Label", "Name");
                var notified = new List<long>();
                bulkCopy.PsqlRowsCopied += (s, e) => notified.Add(e.RowsCopied);
                bulkCopy.WriteToServer(Source());

                Assert.Equal(new long[] { 2, 4 }, notified);
                Assert.Equal(new[] { "1|name1|", "2|name2|", "3|name3|", "4|name4|", "5|name5|" }, Rows(connection, table));
            }
        }

        /// <summary>
        /// The copy writes through target while the source reader stays open on connection. Mapping
        /// 0→0 copies Id and 2→1 puts Note into Name, so row 1 gives "1|x|" and row 2, whose Note
        /// was NULL, gives "2||".
        /// </summary>
        [Fact]
        public void CopiesFromAnotherTablesReaderThroughOrdinalMappings()
        {
            using (var connection = Open())
            using (var target = Open())
            {
                string from = NewTable(connection);
                Insert(connection, from, 1, "a", "x", 2, "b", DBNull.Value);
                string to = NewTable(connection);

                var bulkCopy = new PsqlBulkCopy(target) { DestinationTableName = to };
                bulkCopy.ColumnMappings.Add(0, 0);
                bulkCopy.ColumnMappings.Add(2, 1);
                using (var command = new PsqlCommand("SELECT Id, Name, Note FROM " + from, connection))
                using (var reader = command.ExecuteReader())
                    bulkCopy.WriteToServer(reader);

                Assert.Equal(new[] { "1|x|", "2||" }, Rows(connection, to));
            }
        }

        /// <summary>
        /// 64 KB (the default): text values stand in the CSV file; 0: each goes to a side .lob file.
        /// The other columns carry values whose text forms the number and time parsers must read back
        /// as written (Billing's 1200.00 among them).
        /// </summary>
        [Theory]
        [InlineData(64)]
        [InlineData(0)]
        public void WritesCsvBulkFileAndLoadsItThroughDbBulkCopy(int characterThreshold)
        {
            string folder = Path.Combine(Path.GetTempPath(), "bulkcsv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Seven typed columns added after Id, Name and Note; each row of values below lists
            // its values in this order.
            const string typed = "R REAL, D DOUBLE, N NUMERIC(10,3), Amount DECIMAL(7,2), Dt DATE, Tm TIME, Ts TIMESTAMP";
            var values = new[]
            {
                new object[] { 0.5f, 1E+20, -30.000m, 1200.00m, new DateTime(2024, 2, 29), new TimeSpan(13, 45, 10), new DateTime(2024, 2, 29, 13, 45, 10) },
                new object[] { 0f, 0.0, 1450.5m, 85.50m, new DateTime(1999, 12, 31), TimeSpan.Zero, new DateTime(2000, 1, 1) },
            };
            try
            {
                using (var connection = Open())
                {
                    string from = NewTable(connection, typed);
                    // Row 1's Name holds a comma and quotes, to test quoting, and its Note is
                    // NULL; row 2 has an empty Name and Note "y".
                    Insert(connection, from, 1, "a, \"quoted\"", DBNull.Value, 2, "", "y");
                    // Each row gets its typed values by UPDATE, the Id for the WHERE appended last
                    // as row + 1.
                    for (int row = 0; row < values.Length; row++)
                        using (var command = new PsqlCommand("UPDATE " + from + " SET R = ?, D = ?, N = ?, Amount = ?, Dt = ?, Tm = ?, Ts = ? WHERE Id = ?", connection))
                        {
                            foreach (object value in values[row].Concat(new object[] { row + 1 }))
                                command.Parameters.AddWithValue("p" + command.Parameters.Count, value);
                            command.ExecuteNonQuery();
                        }
                    string to = NewTable(connection, typed);
                    // No extension is given; the writer's .csv and .xml files go next to this
                    // path, which CsvDataReader and xml.Load later find.
                    string bulkFile = Path.Combine(folder, "rows");

                    // Written under a culture whose decimal separator is a comma: the file still has points.
                    var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    // de-DE formats 0.5 as "0,5"; the finally restores the thread's culture so
                    // later code on the thread is unaffected.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                    try
                    {
                        // SELECT * yields Id, Name, Note and then the typed columns, which all go
                        // into the file.
                        using (var command = new PsqlCommand("SELECT * FROM " + from, connection))
                        using (var reader = command.ExecuteReader())
                            new CsvDataWriter { CharacterThreshold = characterThreshold }.WriteToFile(bulkFile, reader);
                    }
                    finally
                    {
                        System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    }

                    // The bulk file and the loaded table both give back the values written (a TIME
                    // column reads as today's date at that time).
                    Action<IDataReader> assertValues = reader =>
                    {
                        // Skip(3) drops Id, Name and Note from each row; a reader with fewer rows
                        // than values fails at Read, but extra rows are not checked.
                        foreach (object[] expected in values)
                        {
                            Assert.True(reader.Read());
                            var actual = new object[reader.FieldCount];
                            reader.GetValues(actual);
                            Assert.Equal(expected.Select(v => v is TimeSpan ? DateTime.Today.Add((TimeSpan)v) : v), actual.Skip(3));
                        }
                    };
                    // First check: the file read straight back, before any load.
                    using (var csv = new CsvDataReader(bulkFile))
                        assertValues(csv);

                    var copied = new List<long>();
                    using (var bulkCopy = new DbBulkCopy(connection))
                    using (var csv = new CsvDataReader(bulkFile))
                    {
                        bulkCopy.DestinationTableName = to;
                        bulkCopy.NotifyAfter = 1;
                        // Name and Note are crossed, so row 1's "a, \"quoted\"" lands in Note and
                        // row 2's "y" in Name, as the Rows check expects.
                        bulkCopy.ColumnMappings.Add("Id", "Id");
                        bulkCopy.ColumnMappings.Add("Name", "Note");
                        bulkCopy.ColumnMappings.Add("Note", "Name");
                        foreach (string column in new[] { "R", "D", "N", "Amount", "Dt", "Tm", "Ts" })
                            bulkCopy.ColumnMappings.Add(column, column);
                        bulkCopy.RowsCopied += (s, e) => copied.Add(e.RowsCopied);
                        // Added and then removed: were removal to fail, negative counts would
                        // appear in copied and the check below would fail.
                        DbBulkCopy.DbRowsCopiedEventHandler removed = (s, e) => copied.Add(-e.RowsCopied);
                        bulkCopy.RowsCopied += removed;
                        bulkCopy.RowsCopied -= removed;
                        bulkCopy.WriteToServer(csv);
                    }

                    // NotifyAfter = 1 over two rows reports after each row: 1, then 2.
                    Assert.Equal(new long[] { 1, 2 }, copied);
                    Assert.Equal(new[] { "1||a, \"quoted\"", "2|y|" }, Rows(connection, to));
                    using (var command = new PsqlCommand("SELECT * FROM " + to + " ORDER BY Id", connection))
                    using (var reader = command.ExecuteReader())
                        assertValues(reader);
                    // The column description carries the declared precision and scale.
                    var xml = new System.Xml.XmlDocument();
                    xml.Load(bulkFile + ".xml");
                    // XPath picks the column element whose text is Amount, declared DECIMAL(7,2)
                    // in the typed column list.
                    var amount = (System.Xml.XmlElement)xml.SelectSingleNode("table/row/column[.='Amount']");
                    Assert.Equal("7", amount.GetAttribute("precision"));
                    Assert.Equal("2", amount.GetAttribute("scale"));
                }
            }
            finally
            {
                // Recursive delete removes the .csv and .xml files and any .lob files written for
                // threshold 0.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>Number texts of a bulk file, in the forms other writers give them, read back as written.</summary>
        [Fact]
        public void CsvBulkFileNumbersReadAsWritten()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bulkcsv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string bulkFile = Path.Combine(folder, "rows");
                // Written as UTF-16 to match the control file's codepage; each line holds a D
                // value, then an N value.
                File.WriteAllText(bulkFile + ".csv", "0.0,0.00\r\n0.05,1200.00\r\n1.5E-05,-30.000\r\n-2.5E+20,.5\r\n100000000000000000000,1\r\n"
                    + "1.23456789012345678,1E5\r\n200000000000000000000.5,1\r\n9978910512281.07,1\r\n0.000000E+00,1\r\n", System.Text.Encoding.Unicode);
                // The datatype attributes decide the value type: D reads as double, N as decimal.
                File.WriteAllText(bulkFile + ".xml", "<table codepage=\"UTF-16LE\"><row><column datatype=\"DOUBLE_PRECISION\">D</column>"
                    + "<column datatype=\"DECIMAL\" precision=\"10\" scale=\"3\">N</column></row></table>");

                var values = new List<object>();
                using (var reader = new CsvDataReader(bulkFile))
                    while (reader.Read())
                        values.AddRange(new[] { reader.GetValue(0), reader.GetValue(1) });

                // Pairs per line, D then N; examples: "200000000000000000000.5" reads as the
                // double 2E+20, "1.23456789012345678" rounds to 1.2345678901234567, "1E5" in the
                // decimal column gives 100000m and ".5" gives 0.5m.
                Assert.Equal(new object[] { 0.0, 0m, 0.05, 1200m, 1.5E-05, -30m, -2.5E+20, 0.5m, 1E+20, 1m,
                    1.2345678901234567, 100000m, 2E+20, 1m, 9978910512281.07, 1m, 0.0, 1m }, values);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// An interval value reads as its text; a large-object tag that straddles the reader's
        /// 32768-char buffer reads as the file's contents, its length asked first.
        /// </summary>
        [Fact]
        public void CsvBulkFileIntervalAndLobValuesReadAsWritten()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bulkcsv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string bulkFile = Path.Combine(folder, "rows");
                // After the quote, the 32760 padding characters, the closing quote and the comma,
                // the LOB tag starts at text position 32763 and its 30 characters run past 32768.
                string padding = new string('a', 32760);
                File.WriteAllText(bulkFile + ".csv", "\"" + padding + "\",{DD LOBFILE \"rows_000001.lob\"},\"5\"\r\n\"b\",{DD LOBFILE \"rows_000001.lob\"},\"6\"\r\n", System.Text.Encoding.Unicode);
                // bulkFile plus "_000001.lob" is rows_000001.lob, the name both rows' tags give;
                // UTF-16 matches the column's externalfilecodepage.
                File.WriteAllText(bulkFile + "_000001.lob", "lob text", System.Text.Encoding.Unicode);
                File.WriteAllText(bulkFile + ".xml", "<table codepage=\"UTF-16LE\"><row><column datatype=\"VARCHAR\">P</column>"
                    + "<column datatype=\"LONGVARCHAR\" externalfilecodepage=\"UTF-16LE\">L</column><column datatype=\"INTERVAL_DAY\">I</column></row></table>");

                using (var reader = new CsvDataReader(bulkFile))
                {
                    Assert.True(reader.Read());
                    // A null buffer asks only for the length: "lob text" is 8 characters.
                    Assert.Equal(8L, reader.GetChars(1, 0, null, 0, 0));
                    // The INTERVAL_DAY column gives back the text "5", not a parsed value.
                    Assert.Equal(new object[] { padding, "lob text", "5" }, new[] { reader.GetValue(0), reader.GetValue(1), reader.GetValue(2) });
                    // Read twice, then in part, the value stays whole.
                    Assert.True(reader.Read());
                    // Row 2 points at the same lob file, so the same text must come back again.
                    Assert.Equal(new[] { "lob text", "lob text" }, new[] { reader.GetString(1), reader.GetString(1) });
                    var chars = new char[3];
                    Assert.Equal(3L, reader.GetChars(1, 0, chars, 0, 3));
                    Assert.Equal("lob", new string(chars));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // Error paths

        [Theory]
        [InlineData("Number", "NoSuchColumn")]
        [InlineData("NoSuchColumn", "Id")]
        [InlineData(1, 9)]
        public void MappingToAMissingColumnFailsAndCopiesNothing(object source, object destination)
        {
            using (var connection = Open())
            {
                string table = NewTable(connection);
                // An int fills the ordinal property, a string the name property; ordinal 9 lies
                // past both the source's two columns and the destination's three.
                var mapping = new PsqlBulkCopyColumnMapping();
                if (source is int) mapping.SourceOrdinal = (int)source; else mapping.SourceColumn = (string)source;
                if (destination is int) mapping.DestinationOrdinal = (int)destination; else mapping.DestinationColumn = (string)destination;
                var bulkCopy = new PsqlBulkCopy(connection) { DestinationTableName = table };
                bulkCopy.ColumnMappings.Add(mapping);

                // The error carries its cause, from a table and from a reader alike.
                Assert.NotNull(Assert.Throws<InvalidOperationException>(() => bulkCopy.WriteToServer(Source())).InnerException);
                // Same mapping, now through a reader over a fresh copy of the source rows.
                Assert.NotNull(Assert.Throws<InvalidOperationException>(() => bulkCopy.WriteToServer(Source().CreateDataReader())).InnerException);
                // Neither failed call left any row behind.
                Assert.Empty(Rows(connection, table));
            }
        }

        [Fact]
        public void MissingDestinationTableIsNamedInTheError()
        {
            using (var connection = Open())
            {
                // No table of this name is created, so the copy has to fail on looking it up.
                var bulkCopy = new PsqlBulkCopy(connection) { DestinationTableName = "NoSuchTable" };

                var e = Assert.Throws<InvalidOperationException>(() => bulkCopy.WriteToServer(Source()));
                Assert.Contains("'NoSuchTable'", e.Message);
            }
        }

        [Fact]
        public void MappingsMustAllBeOfOneKind()
        {
            // Built from a connection string only, with no server contact; the mixed-kind check
            // happens at Add, before any copy.
            var bulkCopy = new PsqlBulkCopy("Host=localhost");
            bulkCopy.ColumnMappings.Add("Number", "Id");

            Assert.Throws<InvalidOperationException>(() => bulkCopy.ColumnMappings.Add(1, 0));
        }

        [Fact]
        public void AbortFromTheRowsCopiedHandlerStopsTheCopy()
        {
            using (var connection = Open())
            {
                string table = NewTable(connection);
                var bulkCopy = new PsqlBulkCopy(connection) { DestinationTableName = table, NotifyAfter = 2 };
                bulkCopy.ColumnMappings.Add("Number", "Id");
                // Abort is set at the first notification, after two rows; the copy then throws and
                // rows 1 and 2, with only Id mapped, stay in the table.
                bulkCopy.PsqlRowsCopied += (s, e) => e.Abort = true;

                Assert.Throws<OperationCanceledException>(() => bulkCopy.WriteToServer(Source()));
                Assert.Equal(new[] { "1||", "2||" }, Rows(connection, table));
            }
        }

        [Theory]
        [InlineData(null, false, "'rows.csv' does not exist")]
        [InlineData("1,\"a\"\r\n", false, "'rows.xml' does not exist")]
        [InlineData("1,\"a\"\r\n2\r\n", true, "Row 2 of the bulk data file has 1 columns; 2 were expected.")]
        public void CsvBulkFileErrors(string csv, bool controlFile, string message)
        {
            string folder = Path.Combine(Path.GetTempPath(), "bulkcsv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string bulkFile = Path.Combine(folder, "rows");
                if (csv != null)
                    File.WriteAllText(bulkFile + ".csv", csv, System.Text.Encoding.Unicode);
                // The control file declares two columns, so the CSV's second row, with one field,
                // breaks the column count.
                if (controlFile)
                    File.WriteAllText(bulkFile + ".xml", "<table codepage=\"UTF-16LE\"><row>"
                        + "<column datatype=\"INTEGER\">Id</column><column datatype=\"VARCHAR\" length=\"40\" externalfilecodepage=\"UTF-16LE\">Name</column>"
                        + "</row></table>");

                // Record.Exception catches the failure whether the constructor, Read or GetValue
                // raises it; GetValue(1) makes each row's second column be read.
                var e = Record.Exception(() =>
                {
                    using (var reader = new CsvDataReader(bulkFile))
                        while (reader.Read())
                            reader.GetValue(1);
                });

                Assert.NotNull(e);
                Assert.Contains(message, e.Message);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
