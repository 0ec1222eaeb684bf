/*
 * Drives the provider's connection, command, reader, transaction, adapter and factory classes
 * against the shared test server. Connection strings, pooling and errors are covered, along with
 * parameter binding, the type mapping of each column, transactions, data adapter updates, the
 * DbProviderFactory entry point and per-connection statistics. Open connects to a named database,
 * PROVDB by default. NewTable creates a table under a random name so tests do not see each other's
 * rows. Exec and Scalar both build through Command, which binds values by position in argument
 * order. The trace test sits in its own non-parallel collection because the trace switch is
 * process-wide.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Caldevan.Data.SqlClient;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The provider through its public classes, against the stand-in server:
    /// connect, commands, reading, transactions, data adapter, factory and statistics.
    /// </summary>
    [Collection("server")]
    public class ProviderTests
    {
        /// <summary>
        /// Server fixture injected by the "server" collection; every connection string here comes
        /// from it.
        /// </summary>
        private readonly StandInServer _server;

        public ProviderTests(StandInServer server) { _server = server; }

        /// <summary>
        /// Returns a connection that is already open; the caller disposes it.
        /// </summary>
        private PsqlConnection Open(string database = "PROVDB")
        {
            var connection = new PsqlConnection(_server.ConnectionString(database));
            connection.Open();
            return connection;
        }

        /// <summary>Creates a table under a fresh name from a column list.</summary>
        private static string NewTable(PsqlConnection connection, string columns)
        {
            // Eight hex digits of a new GUID behind a P, such as P3f9a0c1d, so the name starts
            // with a letter. No test here drops these tables.
            string name = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Exec(connection, "CREATE TABLE " + name + " (" + columns + ")");
            return name;
        }

        /// <summary>Runs a statement; values bind to its '?' markers in order.</summary>
        private static int Exec(PsqlConnection connection, string sql, PsqlTransaction transaction = null, params object[] values)
        {
            using (var command = Command(connection, sql, transaction, values))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Always runs with no transaction, so it can only be used while none is pending on the
        /// connection.
        /// </summary>
        private static object Scalar(PsqlConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, null, values))
                return command.ExecuteScalar();
        }

        /// <summary>
        /// Names parameters p0, p1 and so on from the running count. Under '?' markers the names do
        /// not matter, because binding is by position unless BindByName is set. The caller disposes
        /// the command.
        /// </summary>
        private static PsqlCommand Command(PsqlConnection connection, string sql, PsqlTransaction transaction, object[] values)
        {
            var command = new PsqlCommand(sql, connection, transaction);
            foreach (object value in values)
                command.Parameters.AddWithValue("p" + command.Parameters.Count, value);
            return command;
        }

        // ---- connect -----------------------------------------------------------------------------

        [Fact]
        public void Connect_OpensWithBuilderChangesDatabaseAndCloses()
        {
            // Builder properties produce the keyword string; the Port comes from the fixture.
            var builder = new PsqlConnectionStringBuilder { Host = "localhost", Port = _server.Port, DatabaseName = "DEMODATA" };
            using (var connection = new PsqlConnection(builder.ConnectionString))
            {
                Assert.Equal(ConnectionState.Closed, connection.State);
                connection.Open();
                Assert.Equal(ConnectionState.Open, connection.State);
                Assert.Equal("DEMODATA", connection.Database);
                // DEMODATA's Billing table holds five rows, a count several tests below rely on.
                Assert.Equal(5, Convert.ToInt32(Scalar(connection, "SELECT COUNT(*) FROM Billing")));

                // ChangeDatabase switches the open connection; the next query runs in PROVDB,
                // where no Billing table exists.
                connection.ChangeDatabase("PROVDB");
                Assert.Equal("PROVDB", connection.Database);
                // Queries the server's catalog table; the '?' binds the name 'Billing' as a string
                // value.
                Assert.Equal(0, Convert.ToInt32(Scalar(connection, "SELECT COUNT(*) FROM sqlite_master WHERE name = ?", "Billing")));

                connection.Close();
                Assert.Equal(ConnectionState.Closed, connection.State);
            }
        }

        /// <summary>
        /// Keywords are matched without regard to case. 'Server DSN' is accepted as another keyword
        /// for the database, and each variant resolves to DEMODATA.
        /// </summary>
        [Theory]
        [InlineData("host=LOCALHOST; port={0}; DatabaseName=DEMODATA;")]
        [InlineData("Server DSN=DEMODATA;Host=localhost;Port={0}")]
        [InlineData("Host=localhost;Port={0}")]   // no database named: the demo database
        public void ConnectionStringKeywordsNameHostPortAndDatabase(string format)
        {
            using (var connection = new PsqlConnection(string.Format(format, _server.Port)))
            {
                Assert.Equal("DEMODATA", connection.Database);   // from the string, before Open
                connection.Open();
                Assert.Equal(5, Convert.ToInt32(Scalar(connection, "SELECT COUNT(*) FROM Billing")));
            }
        }

        [Fact]
        public void PoolTakesBackAClosedSessionUntilCleared()
        {
            // With Max Pool Size=1 the pool holds a single session, so the second Open, after the
            // first connection is disposed, should get the same SessionID back.
            string pooled = _server.ConnectionString("PROVDB") + "Max Pool Size=1;";
            int first, again, afterClear;
            using (var connection = new PsqlConnection(pooled)) { connection.Open(); first = connection.SessionID; }
            // ClearPool runs while this connection holds the session, so the session is not reused
            // afterwards and the third Open gets a new SessionID.
            using (var connection = new PsqlConnection(pooled)) { connection.Open(); again = connection.SessionID; PsqlConnection.ClearPool(connection); }
            using (var connection = new PsqlConnection(pooled)) { connection.Open(); afterClear = connection.SessionID; }
            Assert.Equal(first, again);
            Assert.NotEqual(first, afterClear);

            // With pooling off, each Open gets a different session even with an identical string.
            string unpooled = _server.ConnectionString("PROVDB") + "Pooling=false;";
            using (var connection = new PsqlConnection(unpooled)) { connection.Open(); first = connection.SessionID; }
            using (var connection = new PsqlConnection(unpooled)) { connection.Open(); again = connection.SessionID; }
            Assert.NotEqual(first, again);
        }

        [Fact]
        public void NothingListeningGivesPsqlException()
        {
            // nothing listening on the port: a PsqlException carrying its error
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Binding to port 0 lets the system choose a free port; stopping the listener right
            // away leaves a port with nothing listening on it.
            probe.Start();
            int freePort = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var connection = new PsqlConnection($"Host=localhost;Port={freePort};Database=DEMODATA;Pooling=false"))
            {
                var e = Assert.Throws<PsqlException>(() => connection.Open());
                Assert.Equal(3113, e.Errors[0].Number);
                Assert.Equal("08S01", e.Errors[0].SQLState);
                // A failed Open leaves State at Closed.
                Assert.Equal(ConnectionState.Closed, connection.State);
            }
        }

        /// <summary>
        /// The cases are an unknown keyword, a port that is not a number, a Pooling value that is
        /// not a boolean, a database named under two keywords, and a minimum pool size above the
        /// maximum. The message must name the offending keyword, compared without case.
        /// </summary>
        [Theory]
        [InlineData("Host=localhost;Colour=blue", "colour")]
        [InlineData("Host=localhost;Port=abc", "port")]
        [InlineData("Host=localhost;Pooling=maybe", "pooling")]
        [InlineData("Host=localhost;Database=A;Server DSN=B", "server dsn")]
        [InlineData("Host=localhost;Min Pool Size=5;Max Pool Size=2", "Max Pool Size")]
        public void BadConnectionStringsAreRefusedWhenSet(string connectionString, string named)
        {
            // refused while the string is parsed, before any connect (ArgumentException, as the provider's parser throws)
            var e = Assert.Throws<ArgumentException>(() => new PsqlConnection(connectionString));
            Assert.Contains(named, e.Message, StringComparison.OrdinalIgnoreCase);
        }

        // ---- commands ----------------------------------------------------------------------------

        [Fact]
        public void Commands_ExecuteNonQueryScalarReaderAndPreparedParameters()
        {
            using (var connection = Open())
            {
                string t = NewTable(connection, "Id INTEGER, Name VARCHAR(20)");
                // One statement inserts two rows, so ExecuteNonQuery reports 2; the four values
                // bind to the four markers from left to right.
                Assert.Equal(2, Exec(connection, $"INSERT INTO {t} VALUES (?, ?), (?, ?)", null, 1, "one", 2, "two"));

                using (var insert = new PsqlCommand($"INSERT INTO {t} VALUES (?, ?)", connection))
                {
                    // Parameters get a type and size but no value before Prepare. Only Value
                    // changes between the two executions of the same command, for ids 3 and 4.
                    insert.Parameters.Add("id", PsqlDbType.Integer);
                    insert.Parameters.Add("name", PsqlDbType.VarChar, 20);
                    insert.Prepare();
                    for (int i = 3; i <= 4; i++)
                    {
                        insert.Parameters[0].Value = i;
                        insert.Parameters[1].Value = "n" + i;
                        Assert.Equal(1, insert.ExecuteNonQuery());
                    }
                }
                // Ids 3 and 4 are over 2, so two rows change.
                Assert.Equal(2, Exec(connection, $"UPDATE {t} SET Name = ? WHERE Id > ?", null, "x", 2));
                Assert.Equal(4, Convert.ToInt32(Scalar(connection, $"SELECT COUNT(*) FROM {t}")));

                using (var select = new PsqlCommand($"SELECT Name FROM {t} WHERE Id = ?", connection))
                {
                    // Named 'id' but bound by position to the single marker.
                    select.Parameters.AddWithValue("id", 2);
                    using (var reader = select.ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal("two", reader.GetString(0));
                        Assert.False(reader.Read());
                    }
                }
            }
        }

        [Fact]
        public void CommandTimeoutEndsALongStatement()
        {
            // Counting to 10^10 runs for minutes on the stand-in; the read waits the timeout plus 10 seconds.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            using (var connection = Open())
            using (var command = new PsqlCommand("WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 10000000000) SELECT COUNT(*) FROM c", connection))
            {
                // One-second timeout; with the extra ten-second wait that gives about 11 seconds,
                // inside the 10–20 window asserted below.
                command.CommandTimeout = 1;
                Assert.Throws<PsqlException>(() => command.ExecuteScalar());
            }
            Assert.InRange(watch.Elapsed.TotalSeconds, 10, 20);
            // A new Open still gets a working session after the timed-out statement.
            using (var connection = Open())
                Assert.Equal(1, Convert.ToInt32(Scalar(connection, "SELECT 1")));
        }

        [Theory]
        [InlineData("@sid", "@com", true, 1)]   // by name, parameters added out of marker order
        [InlineData("@sid", "@com", false, 0)]  // by position, the same parameters miss
        [InlineData("?", "?", false, 1)]        // by position, in marker order
        public void ParametersBindByNameOrByPosition(string first, string second, bool byName, int expected)
        {
            using (var connection = Open("DEMODATA"))
            using (var command = new PsqlCommand($"SELECT COUNT(*) FROM Billing WHERE Student_ID = {first} AND Comments = {second}", connection))
            {
                command.BindByName = byName;
                // With '?' markers, parameters are added in marker order. The else branch adds com
                // before sid, the reverse of marker order. By name they still pair correctly. By
                // position, Student_ID is compared with 'Lab fee' and Comments with the number, so
                // no row matches.
                if (first == "?")
                {
                    command.Parameters.AddWithValue("a", 100062607);
                    command.Parameters.AddWithValue("b", "Lab fee");
                }
                else
                {
                    command.Parameters.AddWithValue("com", "Lab fee");   // the '@' may be left out of the name
                    command.Parameters.AddWithValue("@sid", 100062607);
                }
                Assert.Equal(expected, Convert.ToInt32(command.ExecuteScalar()));
            }
        }

        [Fact]
        public void NamedMarkerWithoutParameterIsRefused()
        {
            using (var connection = Open("DEMODATA"))
            using (var command = new PsqlCommand("SELECT COUNT(*) FROM Billing WHERE Student_ID = @nobody", connection))
            {
                command.BindByName = true;
                command.Parameters.AddWithValue("sid", 1);
                // With BindByName on, a marker with no parameter of its name fails even though
                // another parameter is present, and the message names the missing marker.
                var e = Assert.Throws<InvalidOperationException>(() => command.ExecuteScalar());
                Assert.Contains("nobody", e.Message);
            }
        }

        [Fact]
        public void BadSqlGivesTheServersMessage()
        {
            using (var connection = Open())
            using (var command = new PsqlCommand("SELEC nothing", connection))
            {
                var e = Assert.Throws<PsqlException>(() => command.ExecuteReader());
                // The server's own text reaches the exception message, and its SQLSTATE is kept in
                // Errors[0].
                Assert.Contains("syntax error", e.Message);
                Assert.Equal("42000", e.Errors[0].SQLState);
                // the connection stays usable
                Assert.Equal(1, Convert.ToInt32(Scalar(connection, "SELECT 1")));
            }
        }

        [Theory]
        [InlineData("INTEGER", PsqlDbType.Integer, 123456)]
        [InlineData("BIGINT", PsqlDbType.BigInt, 5000000000L)]
        [InlineData("SMALLINT", PsqlDbType.SmallInt, (short)-12)]
        [InlineData("DOUBLE", PsqlDbType.Double, 2.25)]
        [InlineData("DECIMAL(9,2)", PsqlDbType.Decimal, "-1234.56")]
        [InlineData("VARCHAR(20)", PsqlDbType.VarChar, "héllo")]
        [InlineData("DATE", PsqlDbType.Date, "2024-02-29")]
        [InlineData("TIMESTAMP", PsqlDbType.Timestamp, "2024-02-29 13:14:15")]
        [InlineData("VARBINARY(8)", PsqlDbType.Binary, new byte[] { 0, 1, 254, 255 })]
        [InlineData("BIT", PsqlDbType.Bit, true)]
        [InlineData("INTEGER", PsqlDbType.Integer, null)]
        public void ParameterValuesRoundTrip(string column, PsqlDbType type, object given)
        {
            object value = given;
            // InlineData takes only constants, so decimal and DateTime values arrive as
            // invariant-culture strings and are parsed here. For example, "-1234.56" becomes the
            // decimal -1234.56.
            if (type == PsqlDbType.Decimal) value = decimal.Parse((string)given, CultureInfo.InvariantCulture);
            if (type == PsqlDbType.Date || type == PsqlDbType.Timestamp) value = DateTime.Parse((string)given, CultureInfo.InvariantCulture);
            using (var connection = Open())
            {
                string t = NewTable(connection, "V " + column);
                using (var insert = new PsqlCommand($"INSERT INTO {t} VALUES (?)", connection))
                {
                    // The null case is sent as DBNull.Value, the ADO.NET value for SQL NULL.
                    insert.Parameters.Add("v", type).Value = value ?? DBNull.Value;
                    Assert.Equal(1, insert.ExecuteNonQuery());
                }
                // Both sides fall back to DBNull.Value, so the null case compares equal. Every
                // other case must come back with the same CLR type as sent, since equality on
                // boxed objects fails across types; for example, the short -12 must not come back
                // as an int.
                Assert.Equal(value ?? DBNull.Value, Scalar(connection, $"SELECT V FROM {t}") ?? DBNull.Value);
            }
        }

        // ---- reading -----------------------------------------------------------------------------

        [Theory]
        [InlineData("INTEGER", "-7", "INTEGER", typeof(int), "-7")]
        [InlineData("SMALLINT", "300", "SHORT", typeof(short), "300")]
        [InlineData("TINYINT", "-5", "TINYINT", typeof(sbyte), "-5")]
        [InlineData("BIGINT", "-5000000000", "BIGINT", typeof(long), "-5000000000")]
        [InlineData("DECIMAL(7,2)", "1200.5", "DECIMAL", typeof(decimal), "1200.50")]
        [InlineData("NUMERIC(12,3)", "-0.125", "NUMBER", typeof(decimal), "-0.125")]
        [InlineData("DECIMAL(10,0)", "702324112", "BIGINT", typeof(long), "702324112")]
        [InlineData("DOUBLE", "1.5", "DOUBLE", typeof(double), "1.5")]
        [InlineData("REAL", "2.5", "FLOAT", typeof(float), "2.5")]
        [InlineData("VARCHAR(10)", "abc", "VARCHAR", typeof(string), "abc")]
        [InlineData("CHAR(3)", "xyz", "CHAR", typeof(string), "xyz")]
        [InlineData("LONGVARCHAR", "long text", "LONGVARCHAR", typeof(string), "long text")]
        [InlineData("DATE", "2024-08-26", "DATE", typeof(DateTime), "2024-08-26 00:00:00")]
        [InlineData("TIMESTAMP", "2024-08-26 09:14:00", "TIMESTAMP", typeof(DateTime), "2024-08-26 09:14:00")]
        [InlineData("BIT", "1", "BIT", typeof(bool), "True")]
        [InlineData("VARBINARY(4)", new byte[] { 1, 2, 255 }, "BCLOB", typeof(byte[]), "01-02-FF")]
        [InlineData("LONGVARBINARY", new byte[] { 0, 255 }, "BCLOB", typeof(byte[]), "00-FF")]
        public void ReaderMapsEachColumnType(string column, object given, string typeName, Type clrType, string expected)
        {
            using (var connection = Open())
            {
                string t = NewTable(connection, "V " + column);
                // given and DBNull.Value fill the two markers, giving a value row and then a NULL
                // row.
                Exec(connection, $"INSERT INTO {t} VALUES (?), (?)", null, given, DBNull.Value);
                using (var command = new PsqlCommand($"SELECT V FROM {t}", connection))
                using (var reader = command.ExecuteReader())
                {
                    // Name and CLR type come from the result metadata before any Read.
                    // DECIMAL(10,0) reports BIGINT and long, while NUMERIC(12,3) reports NUMBER
                    // and decimal.
                    Assert.Equal(typeName, reader.GetDataTypeName(0));
                    Assert.Equal(clrType, reader.GetFieldType(0));
                    Assert.True(reader.Read());
                    object value = reader.GetValue(0);
                    Assert.IsType(clrType, value);
                    // Turns the value into comparable text: bytes as hyphenated hex, dates in a
                    // fixed invariant format, everything else through invariant Convert.
                    // DECIMAL(7,2) 1200.5 prints as 1200.50, so the decimal read back carries
                    // scale 2.
                    string text = value is byte[] b ? BitConverter.ToString(b)
                        : value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                        : Convert.ToString(value, CultureInfo.InvariantCulture);
                    Assert.Equal(expected, text);
                    // The typed getter for the expected CLR type must give the same value as
                    // GetValue.
                    Assert.Equal(value, Typed(reader, clrType));
                    // Only DECIMAL columns are also read through GetDouble, which must equal the
                    // decimal converted to double; NUMBER columns skip this check.
                    if (value is decimal number && typeName == "DECIMAL") Assert.Equal((double)number, reader.GetDouble(0));
                    // The second row is the NULL: IsDBNull is true and GetValue gives DBNull.Value
                    // rather than throwing.
                    Assert.True(reader.Read());
                    Assert.True(reader.IsDBNull(0));
                    Assert.Equal(DBNull.Value, reader.GetValue(0));
                    Assert.False(reader.Read());
                }
            }
        }

        /// <summary>The value through the reader's typed getter for the type.</summary>
        private static object Typed(PsqlDataReader reader, Type type)
        {
            // Dispatches on the exact CLR type the theory expects; sbyte has no case and falls
            // through to GetValue.
            if (type == typeof(int)) return reader.GetInt32(0);
            if (type == typeof(short)) return reader.GetInt16(0);
            if (type == typeof(long)) return reader.GetInt64(0);
            if (type == typeof(decimal)) return reader.GetDecimal(0);
            if (type == typeof(double)) return reader.GetDouble(0);
            if (type == typeof(float)) return reader.GetFloat(0);
            if (type == typeof(string)) return reader.GetString(0);
            if (type == typeof(DateTime)) return reader.GetDateTime(0);
            if (type == typeof(bool)) return reader.GetBoolean(0);
            if (type == typeof(byte[]))
            {
                // GetBytes with a null buffer returns the field's total length, which sizes the
                // array; the second call copies the whole field from offset 0.
                var buffer = new byte[reader.GetBytes(0, 0, null, 0, 0)];
                reader.GetBytes(0, 0, buffer, 0, buffer.Length);
                return buffer;
            }
            return reader.GetValue(0);
        }

        [Fact]
        public void Reader_TypedGettersNamesSchemaTableAndResults()
        {
            // Two statements joined by ';', with one '?' used by the first; the reader walks the
            // first result set, then NextResult moves to the COUNT.
            using (var connection = Open("DEMODATA"))
            using (var command = Command(connection, "SELECT Student_ID, Transaction_Number, Log, Amount_Owed, Comments FROM Billing WHERE Student_ID = ? ORDER BY Transaction_Number; SELECT COUNT(*) FROM Billing", null, new object[] { 100062607 }))
            using (var reader = command.ExecuteReader())
            {
                Assert.True(reader.HasRows);
                Assert.Equal(5, reader.FieldCount);
                Assert.Equal("Amount_Owed", reader.GetName(3));
                Assert.Equal(3, reader.GetOrdinal("Amount_Owed"));
                // The schema table has one row per selected column in select order, so row 3
                // describes Amount_Owed and row 4 Comments.
                DataTable schema = reader.GetSchemaTable();
                Assert.Equal("Comments", schema.Rows[4]["ColumnName"]);
                Assert.Equal(typeof(decimal), schema.Rows[3]["DataType"]);

                Assert.True(reader.Read());
                Assert.Equal(100062607, reader.GetInt32(0));
                Assert.Equal((short)1, reader.GetInt16(1));
                Assert.Equal(new DateTime(2024, 8, 26, 9, 14, 0), reader.GetDateTime(2));
                Assert.Equal(1200.00m, reader.GetDecimal(3));
                Assert.Equal("Fall tuition", reader.GetString(4));
                Assert.True(reader.Read());
                // The indexer by name returns a boxed decimal, here 85.50 for the second
                // transaction.
                Assert.Equal(85.50m, reader["Amount_Owed"]);
                Assert.False(reader.Read());

                Assert.True(reader.NextResult());
                Assert.True(reader.Read());
                Assert.Equal(5, Convert.ToInt32(reader.GetValue(0)));
                // There is no third result set, so NextResult returns false.
                Assert.False(reader.NextResult());
            }
        }

        [Fact]
        public void TimeColumnsAreDateTimeOrTimeSpanByCommand()
        {
            using (var connection = Open())
            {
                string t = NewTable(connection, "V TIME");
                Exec(connection, $"INSERT INTO {t} VALUES (?)", null, "10:11:12");
                using (var command = new PsqlCommand($"SELECT V FROM {t}", connection))
                {
                    // By default a TIME value comes back as a DateTime whose time of day holds it;
                    // the date part is not checked.
                    Assert.Equal(new TimeSpan(10, 11, 12), ((DateTime)command.ExecuteScalar()).TimeOfDay);
                    // TimeSpanType is set on the command and changes the type of the same column
                    // on its next execution.
                    command.TimeSpanType = true;
                    Assert.Equal(new TimeSpan(10, 11, 12), command.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void ReaderOfAStatementWithoutRowsReportsRecordsAffected()
        {
            using (var connection = Open())
            {
                string t = NewTable(connection, "Id INTEGER");
                Exec(connection, $"INSERT INTO {t} VALUES (?), (?), (?)", null, 1, 2, 3);
                // Ids 1 and 2 are below 3, so this DELETE, run through ExecuteReader, removes two
                // rows. The reader has no rows, only RecordsAffected.
                using (var command = Command(connection, $"DELETE FROM {t} WHERE Id < ?", null, new object[] { 3 }))
                using (var reader = command.ExecuteReader())
                {
                    Assert.False(reader.HasRows);
                    Assert.False(reader.Read());
                    Assert.Equal(2, reader.RecordsAffected);
                }
            }
        }

        [Fact]
        public void ReaderFromBeforeACloseLeavesTheReopenedConnectionOpen()
        {
            using (var connection = Open())
            using (var reader = Command(connection, "SELECT 1", null, new object[0]).ExecuteReader())
            {
                // A reader made before Close stays unusable after the reopen: Read throws, yet the
                // connection stays Open and serves new commands.
                connection.Close();
                connection.Open();

                Assert.Throws<InvalidOperationException>(() => reader.Read());
                Assert.Equal(ConnectionState.Open, connection.State);
                Assert.Equal(1L, Convert.ToInt64(Scalar(connection, "SELECT 1")));
            }
        }

        // ---- transactions ------------------------------------------------------------------------

        [Fact]
        public void Transactions_CommitKeepsAndRollbackUndoes()
        {
            string t;
            using (var connection = Open())
            {
                t = NewTable(connection, "Id INTEGER");
                // The Rollback discards the insert of 1, and Scalar then runs with no transaction
                // pending.
                PsqlTransaction transaction = connection.BeginTransaction();
                Exec(connection, $"INSERT INTO {t} VALUES (?)", transaction, 1);
                transaction.Rollback();
                Assert.Equal(0, Convert.ToInt32(Scalar(connection, $"SELECT COUNT(*) FROM {t}")));

                // After the Serializable commit, the inserts of 2 and 3 remain. A sum of 2 + 3 = 5
                // read on a second connection shows that both the commit and the later autocommit
                // insert took effect.
                transaction = connection.BeginTransaction(IsolationLevel.Serializable);
                Exec(connection, $"INSERT INTO {t} VALUES (?)", transaction, 2);
                transaction.Commit();
                // autocommit again after the commit
                Exec(connection, $"INSERT INTO {t} VALUES (?)", null, 3);
            }
            using (var other = Open())
                Assert.Equal(5, Convert.ToInt32(Scalar(other, $"SELECT SUM(Id) FROM {t}")));
        }

        [Fact]
        public void TransactionRules()
        {
            using (var connection = Open())
            {
                PsqlTransaction transaction = connection.BeginTransaction();
                // a command on a connection with a transaction must carry it
                Assert.Throws<InvalidOperationException>(() => Exec(connection, "SELECT 1"));
                transaction.Commit();
                // a finished transaction cannot end twice
                Assert.Throws<InvalidOperationException>(() => transaction.Rollback());
                // only ReadCommitted and Serializable are offered
                Assert.Throws<InvalidOperationException>(() => connection.BeginTransaction(IsolationLevel.ReadUncommitted));
            }
        }

        // ---- data adapter ------------------------------------------------------------------------

        [Fact]
        public void DataAdapter_FillsAndUpdatesThroughTheCommandBuilder()
        {
            using (var connection = Open())
            {
                string t = NewTable(connection, "Id INTEGER PRIMARY KEY, Name VARCHAR(20)");
                Exec(connection, $"INSERT INTO {t} VALUES (?, ?), (?, ?), (?, ?)", null, 1, "one", 2, "two", 3, "three");
                var adapter = new PsqlDataAdapter($"SELECT Id, Name FROM {t}", connection);
                // Creating the builder attaches it to the adapter, which then gets INSERT, UPDATE
                // and DELETE commands derived from the SELECT; the variable itself is not read
                // again.
                var builder = new PsqlCommandBuilder(adapter);
                var table = new DataTable();
                Assert.Equal(3, adapter.Fill(table));

                // One row changed, one deleted and one added, so Update returns 3, one for each.
                table.Select("Id = 1")[0]["Name"] = "uno";
                table.Select("Id = 2")[0].Delete();
                table.Rows.Add(4, "four");
                Assert.Equal(3, adapter.Update(table));

                var after = new DataTable();
                new PsqlDataAdapter($"SELECT Id, Name FROM {t} ORDER BY Id", connection).Fill(after);
                // Read back in Id order: 2 is gone, 1 is renamed and 4 is new.
                Assert.Equal(new[] { "1 uno", "3 three", "4 four" },
                    new[] { after.Rows[0], after.Rows[1], after.Rows[2] }.Select(r => r["Id"] + " " + r["Name"]));
                Assert.Equal(3, after.Rows.Count);
            }
        }

        [Fact]
        public void DataAdapterUpdateOfARowChangedMeanwhileIsAConcurrencyViolation()
        {
            using (var connection = Open())
            {
                string t = NewTable(connection, "Id INTEGER PRIMARY KEY, Name VARCHAR(20)");
                Exec(connection, $"INSERT INTO {t} VALUES (?, ?)", null, 1, "one");
                var adapter = new PsqlDataAdapter($"SELECT Id, Name FROM {t}", connection);
                var builder = new PsqlCommandBuilder(adapter);
                var table = new DataTable();
                adapter.Fill(table);
                // This write goes straight to the table after Fill, so the DataTable's original
                // value 'one' no longer matches. The built UPDATE affects zero rows, which the
                // adapter reports as DBConcurrencyException.
                Exec(connection, $"UPDATE {t} SET Name = ? WHERE Id = ?", null, "other", 1);
                table.Rows[0]["Name"] = "mine";
                Assert.Throws<DBConcurrencyException>(() => adapter.Update(table));
                // The table keeps the other write; the local change was not applied.
                Assert.Equal("other", Scalar(connection, $"SELECT Name FROM {t}"));
            }
        }

        // ---- factory, statistics -----------------------------------------------------------------

        [Fact]
        public void Factory_CreatesWorkingObjects()
        {
            // Every object comes from the factory and is used only through the base Db* types.
            DbProviderFactory factory = PsqlFactory.Instance;
            var builder = factory.CreateConnectionStringBuilder();
            builder.ConnectionString = _server.ConnectionString("DEMODATA");
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = builder.ConnectionString;
                connection.Open();
                DbCommand command = factory.CreateCommand();
                command.Connection = connection;
                command.CommandText = "SELECT Comments FROM Billing WHERE Student_ID = ? AND Transaction_Number = ?";
                // Factory parameters have no name; the two values bind to the '?' markers in the
                // order they are added.
                DbParameter id = factory.CreateParameter();
                id.Value = 100062607;
                DbParameter number = factory.CreateParameter();
                number.Value = 2;
                command.Parameters.Add(id);
                command.Parameters.Add(number);
                Assert.Equal("Lab fee", command.ExecuteScalar());

                DbDataAdapter adapter = factory.CreateDataAdapter();
                // The same command, still holding its parameters, becomes the adapter's
                // SelectCommand, so Fill gets the single row for 100062607 and transaction 2.
                adapter.SelectCommand = command;
                var table = new DataTable();
                adapter.Fill(table);
                Assert.Single(table.Rows);
                Assert.IsType<PsqlCommandBuilder>(factory.CreateCommandBuilder());
            }
        }

        [Fact]
        public void Statistics_CountRoundTripsWhenEnabled()
        {
            using (var connection = new PsqlConnection(_server.ConnectionString("DEMODATA") + "Pooling=false"))
            {
                // Statistics are switched on before Open. ServerRoundTrips must grow with each
                // further command, and ResetStatistics sets it back to zero.
                connection.StatisticsEnabled = true;
                connection.Open();
                Scalar(connection, "SELECT COUNT(*) FROM Billing");
                long trips = Convert.ToInt64(connection.RetrieveStatistics()["ServerRoundTrips"]);
                Assert.True(trips > 0);
                Scalar(connection, "SELECT 1");
                Assert.True(Convert.ToInt64(connection.RetrieveStatistics()["ServerRoundTrips"]) > trips);
                connection.ResetStatistics();
                Assert.Equal(0L, Convert.ToInt64(connection.RetrieveStatistics()["ServerRoundTrips"]));
            }
        }
    }

    /// <summary>PsqlTrace turns the process-wide trace on; runs alone since the trace is global.</summary>
    [Collection("trace")]
    public class ProviderTraceTests
    {
        [Fact]
        public void TraceWritesItsFileWhenTurnedOn()
        {
            // A unique temp file per run; its path reaches the provider through the trace-file
            // environment variable, which is set before tracing is turned on.
            string file = Path.Combine(Path.GetTempPath(), "psqltrace-" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("GALVELIO_NET_Trace_File", file);
            try
            {
                // EnableTrace is process-wide, so the finally block turns it back to 0 even when
                // the assertion fails.
                PsqlTrace.EnableTrace = 1;
                // Connecting to port 1 is expected to fail, so the trace should record the Open
                // entry and the link-failure text asserted below.
                using (var connection = new PsqlConnection("Host=localhost;Port=1;Database=DEMODATA;Pooling=false"))
                    Assert.Throws<PsqlException>(() => connection.Open());
            }
            finally
            {
                PsqlTrace.EnableTrace = 0;
            }
            string text;
            // FileShare.ReadWrite lets the file be read even if the trace writer still holds it
            // open.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                text = new StreamReader(stream).ReadToEnd();
            Assert.Contains("Connection::Open ENTER", text);
            Assert.Contains("Communication link failure", text);
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running alongside the other test
    /// collections.
    /// </summary>
    [CollectionDefinition("trace", DisableParallelization = true)]
    public class TraceCollection { }
}
