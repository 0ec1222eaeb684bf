/*
 * Checks PsqlConnection.GetSchema against a database on the shared server. It covers the
 * collection list, the Tables and Columns rows, filtering by restrictions, and the
 * ArgumentException for an unknown collection or too many restrictions. Open creates the schema
 * objects on its first call under a static lock. Rows flattens a DataTable into pipe-joined
 * strings of the chosen columns, so whole results compare as string arrays.
 */
using System;
using System.Data;
using System.Linq;
using Caldevan.Data.SqlClient;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>PsqlConnection.GetSchema and its collections, read from the stand-in's catalog.</summary>
    [Collection("server")]
    public class SchemaTests
    {
        /// <summary>
        /// Static, like _made, because each test gets a new instance but the DDL may run only once.
        /// </summary>
        private static readonly object Made = new object();
        private static bool _made;
        private readonly StandInServer _server;

        public SchemaTests(StandInServer server) { _server = server; }

        /// <summary>Opens SCHEMADB; the first call makes its tables (a primary key, an index, a foreign key) and a view.</summary>
        private PsqlConnection Open()
        {
            var connection = new PsqlConnection(_server.ConnectionString("SCHEMADB"));
            connection.Open();
            // The lock keeps two concurrent first calls from both running CREATE TABLE, which
            // would fail the second time.
            lock (Made)
            {
                if (!_made)
                {
                    foreach (var sql in new[] {
                        "CREATE TABLE Dept (Dept_ID INTEGER PRIMARY KEY, Name VARCHAR(30) NOT NULL DEFAULT 'none')",
                        "CREATE TABLE Staff (Staff_ID INTEGER NOT NULL, Dept_ID INTEGER REFERENCES Dept(Dept_ID), Last_Name VARCHAR(40), PRIMARY KEY (Staff_ID))",
                        "CREATE INDEX IX_Staff_Name ON Staff (Last_Name)",
                        "CREATE VIEW StaffNames AS SELECT Staff_ID, Last_Name FROM Staff" })
                        using (var command = new PsqlCommand(sql, connection))
                            command.ExecuteNonQuery();
                    // Set only after all four statements have succeeded.
                    _made = true;
                }
            }
            return connection;
        }

        /// <summary>
        /// Convert.ToString turns DBNull into "", which is why integer columns end in "|" when
        /// CHARACTER_MAXIMUM_LENGTH is included.
        /// </summary>
        private static string[] Rows(DataTable table, params string[] columns) =>
            table.Rows.Cast<DataRow>().Select(r => string.Join("|", columns.Select(c => Convert.ToString(r[c])))).ToArray();

        [Fact]
        public void ListsTheTablesAndColumnsOfADatabaseItMade()
        {
            using (var connection = Open())
            {
                var collections = Rows(connection.GetSchema(), "CollectionName");
                // Subset only requires these names to be present, so extra collections do not fail
                // the test.
                Assert.Subset(collections.ToHashSet(), new[] { "Tables", "Columns", "Views", "Indexes", "PrimaryKeys", "ForeignKeys", "Procedures", "DataTypes" }.ToHashSet());

                Assert.Equal(new[] { "SCHEMADB|Dept|TABLE", "SCHEMADB|Staff|TABLE", "SCHEMADB|StaffNames|VIEW" },
                    Rows(connection.GetSchema("Tables"), "TABLE_CATALOG", "TABLE_NAME", "TABLE_TYPE"));

                // Dept_ID is not nullable without NOT NULL because it is the primary key. Name
                // reports a default. The view's columns are filtered out because they repeat
                // Staff's.
                Assert.Equal(new[] {
                        "Dept|Dept_ID|1|False|System.Int32|False|",
                        "Dept|Name|2|False|System.String|True|30",
                        "Staff|Staff_ID|1|False|System.Int32|False|",
                        "Staff|Dept_ID|2|True|System.Int32|False|",
                        "Staff|Last_Name|3|True|System.String|False|40" },
                    Rows(connection.GetSchema("Columns"), "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION", "IS_NULLABLE", "DATA_TYPE", "COLUMN_HASDEFAULT", "CHARACTER_MAXIMUM_LENGTH")
                        .Where(r => !r.StartsWith("StaffNames|")));
            }
        }

        /// <summary>
        /// Restrictions are positional, with null meaning no filter. For Tables, index 2 is the
        /// type. For ForeignKeys, index 1 is the referenced table and index 3 the referencing
        /// table. The Indexes case includes PK_Staff, an index made for the primary key. An empty
        /// string means no rows.
        /// </summary>
        [Theory]
        [InlineData("Tables", new[] { null, null, "VIEW" }, "TABLE_NAME", "StaffNames")]
        [InlineData("Tables", new[] { "OTHERDB" }, "TABLE_NAME", "")]
        [InlineData("Columns", new[] { "SCHEMADB", "Staff", "Last_Name" }, "COLUMN_NAME", "Last_Name")]
        [InlineData("Indexes", new[] { null, "Staff" }, "INDEX_NAME", "IX_Staff_Name,PK_Staff")]
        [InlineData("PrimaryKeys", new[] { null, "Staff" }, "COLUMN_NAME", "Staff_ID")]
        [InlineData("ForeignKeys", new[] { null, "Dept" }, "FKTABLE_NAME", "Staff")]
        [InlineData("ForeignKeys", new[] { null, null, null, "Staff" }, "PKTABLE_NAME", "Dept")]
        [InlineData("VS.UniqueKeys", new[] { null, "Staff" }, "Name", "PK_Staff")]
        [InlineData("VS.IndexColumns", new[] { null, "Staff" }, "Name", "Last_Name,Staff_ID")]
        public void RestrictionsFilterTheRows(string collection, string[] restrictions, string column, string expected)
        {
            using (var connection = Open())
                Assert.Equal(expected, string.Join(",", Rows(connection.GetSchema(collection, restrictions), column).OrderBy(s => s, StringComparer.Ordinal)));
        }

        [Theory]
        [InlineData("NoSuchCollection", 0, "is not defined")]
        [InlineData("Tables", 4, "Too many restrictions")]
        public void RefusesUnknownCollectionsAndTooManyRestrictions(string collection, int restrictionCount, string message)
        {
            using (var connection = Open())
                Assert.Contains(message, Assert.Throws<ArgumentException>(() => connection.GetSchema(collection, new string[restrictionCount])).Message);
        }
    }
}
