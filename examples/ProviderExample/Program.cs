// Example of using the provider: connect, commands, reading, a transaction, a data adapter, the factory,
// statistics and the trace. Usage: ProviderExample.exe [host] [port] [database]  (default localhost 1583 DEMODATA)
using System;
using System.Data;
using System.Data.Common;
using Caldevan.Data.SqlClient;

class Program
{
    static int Main(string[] args)
    {
        // The builder turns these properties into ConnectionString, which is then reused for all
        // three connections below. Missing arguments give localhost, 1583 and DEMODATA, and a
        // non-numeric port throws FormatException here, outside the try block.
        var builder = new PsqlConnectionStringBuilder
        {
            Host = args.Length > 0 ? args[0] : "localhost",
            Port = args.Length > 1 ? int.Parse(args[1]) : 1583,
            DatabaseName = args.Length > 2 ? args[2] : "DEMODATA",
        };
        // Only PsqlException is caught. Any other exception leaves Main unhandled instead of
        // returning 1.
        try
        {
            using (var connection = new PsqlConnection(builder.ConnectionString))
            {
                // 14. connect
                connection.StatisticsEnabled = true;
                connection.Open();
                Console.WriteLine($"Connect: {builder.ConnectionString} -> {connection.State}, database {connection.Database}, server {connection.ServerVersion}");

                // 16. reading
                using (var command = new PsqlCommand("SELECT Student_ID, Log, Amount_Owed, Comments FROM Billing ORDER BY Student_ID, Transaction_Number", connection))
                using (var reader = command.ExecuteReader())
                {
                    // Column names and types can be read right after ExecuteReader, before the
                    // first Read.
                    for (int i = 0; i < reader.FieldCount; i++)
                        Console.Write($"{reader.GetName(i)} ({reader.GetDataTypeName(i)}, {reader.GetFieldType(i).Name})  ");
                    Console.WriteLine();
                    // Only Comments is tested with IsDBNull. The row format assumes that Log and
                    // Amount_Owed hold a value in every row.
                    while (reader.Read())
                        Console.WriteLine($"  {reader.GetInt32(0)}  {reader.GetDateTime(1):yyyy-MM-dd HH:mm}  {reader.GetDecimal(2),8}  {(reader.IsDBNull(3) ? "(null)" : reader.GetString(3))}");
                }

                // 15. commands with parameters
                using (var command = new PsqlCommand("DROP TABLE IF EXISTS ExampleNotes", connection))
                    command.ExecuteNonQuery();
                // The table was dropped just before, so every run starts from an empty
                // ExampleNotes table.
                using (var command = new PsqlCommand("CREATE TABLE ExampleNotes (Id INTEGER PRIMARY KEY, Note VARCHAR(40), Amount DECIMAL(9,2))", connection))
                    command.ExecuteNonQuery();
                // The '?' markers are positional and take the parameters in the order they are
                // added: id, note, amount.
                using (var insert = new PsqlCommand("INSERT INTO ExampleNotes VALUES (?, ?, ?)", connection))
                {
                    // Types are declared before Prepare so the statement can be prepared once. The
                    // VarChar size 40 matches the Note column.
                    insert.Parameters.Add("id", PsqlDbType.Integer);
                    insert.Parameters.Add("note", PsqlDbType.VarChar, 40);
                    insert.Parameters.Add("amount", PsqlDbType.Decimal);
                    insert.Prepare();
                    for (int i = 1; i <= 3; i++)
                    {
                        insert.Parameters[0].Value = i;
                        insert.Parameters[1].Value = "note " + i;
                        // The amounts are 10.25, 20.50 and 30.75. The sum for Id 2 and 3 below is
                        // therefore 51.25.
                        insert.Parameters[2].Value = 10.25m * i;
                        insert.ExecuteNonQuery();
                    }
                }
                using (var count = new PsqlCommand("SELECT SUM(Amount) FROM ExampleNotes WHERE Id >= @first", connection))
                {
                    // The named marker @first is bound by name, which is why BindByName is turned
                    // on for this command only.
                    count.BindByName = true;
                    count.Parameters.AddWithValue("first", 2);
                    Console.WriteLine($"Commands: 3 rows inserted; sum of amounts from id 2: {count.ExecuteScalar()}");
                }

                // 17. transactions
                PsqlTransaction transaction = connection.BeginTransaction();
                // The command is tied to the transaction, so its delete of all three rows can
                // still be undone.
                using (var delete = new PsqlCommand("DELETE FROM ExampleNotes", connection, transaction))
                    Console.Write($"Transaction: deleted {delete.ExecuteNonQuery()} rows, rolled back; ");
                // After the rollback all three rows are back. The finished transaction cannot be
                // reused, so a new one begins next.
                transaction.Rollback();
                transaction = connection.BeginTransaction();
                using (var update = new PsqlCommand("UPDATE ExampleNotes SET Note = ? WHERE Id = ?", connection, transaction))
                {
                    update.Parameters.AddWithValue("note", "committed");
                    update.Parameters.AddWithValue("id", 1);
                    update.ExecuteNonQuery();
                }
                // Only row 1 changes here, so the count below is still 3.
                transaction.Commit();
                using (var count = new PsqlCommand("SELECT COUNT(*) FROM ExampleNotes", connection))
                    Console.WriteLine($"{count.ExecuteScalar()} rows remain, row 1 committed");

                // 18. data adapter and command builder
                var adapter = new PsqlDataAdapter("SELECT Id, Note, Amount FROM ExampleNotes", connection);
                // The command builder derives the INSERT, UPDATE and DELETE that Update needs from
                // the SELECT, which includes the key column Id.
                var commandBuilder = new PsqlCommandBuilder(adapter);
                var table = new DataTable();
                int filled = adapter.Fill(table);
                // Rows[1] and Rows[2] are the second and third rows in the order the unordered
                // SELECT returned them, not necessarily Id 2 and Id 3.
                table.Rows[1]["Note"] = "changed";
                table.Rows[2].Delete();
                table.Rows.Add(4, "added", 1.5m);
                // The update is expected to write 3 changes: one modified, one deleted and one
                // added row.
                Console.WriteLine($"DataAdapter: filled {filled} rows, update wrote {adapter.Update(table)} changes");
                using (var reader = new PsqlCommand("SELECT Id, Note FROM ExampleNotes ORDER BY Id", connection).ExecuteReader())
                    while (reader.Read())
                        Console.WriteLine($"  {reader.GetInt32(0)} {reader.GetString(1)}");

                // 21. statistics
                Console.WriteLine($"Statistics: {connection.RetrieveStatistics()["ServerRoundTrips"]} server round trips");
            }

            // 21. the factory, with the trace on (the file is named by GALVELIO_NET_Trace_File, else GALVELIO_NETTrace.txt)
            DbProviderFactory factory = PsqlFactory.Instance;
            // The trace switch is a static setting, so it is on only for the factory work between
            // here and the reset to 0 below.
            PsqlTrace.EnableTrace = 1;
            // The factory returns the provider's connection as a DbConnection. From here on only
            // the general DbConnection and DbCommand API is used.
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = builder.ConnectionString;
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = "SELECT COUNT(*) FROM Billing";
                // GetType().Name prints the concrete connection class behind the DbConnection.
                Console.WriteLine($"Factory: {connection.GetType().Name} counts {command.ExecuteScalar()} Billing rows (traced)");
            }
            PsqlTrace.EnableTrace = 0;

            // 14. errors
            using (var connection = new PsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                // This failure is caught on the spot, so the program goes on and still returns 0.
                // Errors[0] is the first server error, which carries the SQLSTATE.
                try { new PsqlCommand("SELECT * FROM NoSuchTable", connection).ExecuteReader(); }
                catch (PsqlException e) { Console.WriteLine($"Error: {e.Errors[0].SQLState} {e.Message}"); }
            }
            return 0;
        }
        catch (PsqlException e)
        {
            Console.WriteLine($"Failed: {e.Message}");
            // Every error in the collection is listed with its number and SQLSTATE before exit
            // code 1.
            foreach (PsqlError error in e.Errors)
                Console.WriteLine($"  [{error.Number}] {error.SQLState} {error.Message}");
            return 1;
        }
    }
}
