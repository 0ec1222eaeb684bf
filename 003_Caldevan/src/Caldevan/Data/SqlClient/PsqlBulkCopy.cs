/*
 * Bulk-copies rows from an IDataReader, a DataRow array or a DataTable into the table named by
 * DestinationTableName over a PsqlConnection. Each WriteToServer checks its input and calls
 * Initialize, which opens an owned connection and checks that the transaction matches the
 * connection. It then sets the mapping collection's writing flag, wraps the source in a
 * RecordAccessor and runs WriteRecords under a lock on the connection's session, clearing the flag
 * in a finally block. Constructors that take a connection string create and own the connection,
 * and only an owned connection is disposed by Close or Dispose. Progress handlers can ask to stop
 * through NotifyRowsCopied.
 */
using System;
using System.Data;
using System.Text;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using System.Collections.Generic;

using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    /// <exclude/>
    public sealed partial class PsqlBulkCopy : IDisposable
    {
        internal const string RevisionTag = "$Revision$";

        /// <summary>
        /// Set to null by Cleanup, after which Initialize throws ConnectionIsInvalid on any later
        /// write.
        /// </summary>
        internal PsqlConnection connection;
        internal PsqlCommand command;

        /// <exclude/>
        public event PsqlRowsCopiedEventHandler PsqlRowsCopied
        {
            // Handlers are combined into rowsCopiedHandler, which NotifyRowsCopied reads.
            add { rowsCopiedHandler += value; }
            remove { rowsCopiedHandler -= value; }
        }
        /// <exclude/>
        public PsqlBulkCopy(PsqlConnection connection)
        {
            if (connection == null)
            {
                throw ErrorFactory.ArgumentNull("connection");
            }

            this.connection = connection;
            // Each instance gets its own mapping collection, so mappings are never shared between
            // copies.
            columnMappings = new PsqlBulkCopyColumnMappingCollection();

        }

        /// <exclude/>
        public PsqlBulkCopy(string connectionString)
        {
            if (connectionString == null)
            {
                throw ErrorFactory.ArgumentNull("connectionString");
            }

            // The connection is created here and owned by this instance. localConnection lets
            // Initialize open it and Cleanup dispose it.
            connection = new PsqlConnection(connectionString);
            localConnection = true;

            columnMappings = new PsqlBulkCopyColumnMappingCollection();
        }

        /// <exclude/>
        public PsqlBulkCopy(string connectionString, PsqlBulkCopyOptions copyOptions)
            : this(connectionString)
        {
            this.copyOptions = copyOptions;
        }

        /// <exclude/>
        public PsqlBulkCopy(PsqlConnection connection, PsqlBulkCopyOptions copyOptions, PsqlTransaction externalTransaction)
            : this(connection)
        {
            // Options must be set before the checks below, because HasOption reads copyOptions.
            this.copyOptions = copyOptions;
            // Asking for an internal transaction while passing an external one throws. With the
            // option set and a null transaction, nothing is stored.
            if (externalTransaction != null && HasOption(PsqlBulkCopyOptions.UseInternalTransaction))
            {
                throw ErrorFactory.ExternalTransactionPresent();
            }

            if (!HasOption(PsqlBulkCopyOptions.UseInternalTransaction))
            {
                this.externalTransaction = externalTransaction;
            }
        }

        /// <summary>
        /// Disposes the connection only when this instance created it and it is still open. A
        /// caller's connection is left untouched. In both cases the reference is dropped, so a
        /// second call does nothing.
        /// </summary>
        private void Cleanup(bool disposing)
        {
            if (disposing)
            {

                if (connection != null)
                {

                    if (localConnection && connection.State == ConnectionState.Open)
                    {
                        connection.Dispose();
                    }
                    connection = null;
                }

            }
        }

        void IDisposable.Dispose()
        {
            Cleanup(true);

        }

        /// <exclude/>
        public void Close()
        {
            Cleanup(true);
        }

        /// <exclude/>
        public void WriteToServer(IDataReader reader)
        {
            // TraceEnter returns a token that TraceLeave needs, and zero means tracing was off, so
            // no leave call is made.
            int Injected = 0;
            if (DiagnosticTrace.TraceLevel > 0)
            {
                Injected = DiagnosticTrace.TraceEnter("BulkCopy::WriteToServer", this, new object[] { reader });
            }

            try
            {
                if (reader == null)
                {
                    throw ErrorFactory.ArgumentNull("reader");
                }

                Initialize();
                DataReaderType readerType = CommonUtilities.GetDataReaderType(reader);

                // Set before the copy so that code running during it, such as row-copied handlers,
                // cannot change the mappings, because AssertWriteAccess throws. The finally block
                // clears it even if the copy fails.
                columnMappings.WritingToServer = true;
                RecordAccessor accessor = new DataReaderRecord(reader, readerType);

                // Locking the session keeps copies that share one session from running at the same
                // time.
                lock (connection.Session)
                {
                    WriteRecords(accessor);						 	// Perform BulkCopy with enumerator input.
                }
            }
            catch (ArgumentNullException e)
            {
                throw e;
            }
            catch (System.OperationCanceledException e)
            {
                throw e;
            }
            catch (NotSupportedException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Any exception not caught above reaches the caller as an
                // InvalidOperationException with the StreamWriteFailure message, and the original
                // is kept as the inner exception.
                throw new InvalidOperationException(ErrorFactory.StreamWriteFailure().Message, e);
            }
            finally
            {
                columnMappings.WritingToServer = false;
                if (Injected != 0)
                {
                    DiagnosticTrace.TraceLeave("BulkCopy::WriteToServer", this, null, Injected);
                }
            }
        }

        /// <exclude/>
        public void WriteToServer(DataRow[] rows)
        {
            int Injected1 = 0;
            if (DiagnosticTrace.TraceLevel > 0)
            {
		        Injected1 = DiagnosticTrace.TraceEnter("BulkCopy::WriteToServer", this, rows);
            }

            try
            {
                if (rows == null)
                {
                    throw ErrorFactory.ArgumentNull("rows");
                }

                // An empty array returns before Initialize, so no connection is opened and no lock
                // is taken.
                if (rows.Length == 0)
                {
                    return;
                }

                Initialize();

                columnMappings.WritingToServer = true;

                RecordAccessor accessor = new DataRowArrayRecord(rows);
                lock (connection.Session)
                {
                    WriteRecords(accessor);						// Perform BulkCopy with enumerator input.
                }
            }
            finally
            {
                columnMappings.WritingToServer = false;
                if (Injected1 != 0)
                {
                    DiagnosticTrace.TraceLeave("BulkCopy::WriteToServer", this, null, Injected1);
                }
            }
        }

        /// <exclude/>
        public void WriteToServer(DataTable table)
        {
            // Passes 0, which is none of the DataRowState flags. DataTableCursor decides which
            // rows that selects.
            WriteToServer(table, 0);
        }

        /// <exclude/>
        public void WriteToServer(DataTable table, DataRowState rowState)
        {
            int Injected = 0;
            if (DiagnosticTrace.TraceLevel > 0)
            {
                Injected = DiagnosticTrace.TraceEnter("BulkCopy::WriteToServer", this, new object[] { table });
            }

            try
            {
                if (table == null)
                {
                    throw ErrorFactory.ArgumentNull("table");
                }

                Initialize();

                columnMappings.WritingToServer = true;

                // The cursor is given rowState, so which rows are copied is decided there.
                RecordAccessor accessor = new DataTableCursor(table, rowState);
                lock (connection.Session)
                {
                    WriteRecords(accessor);						// Perform BulkCopy with enumerator input.
                }
            }
            finally
            {
                columnMappings.WritingToServer = false;
                if (Injected != 0)
                {
                    DiagnosticTrace.TraceLeave("BulkCopy::WriteToServer", this, null, Injected);
                }
            }
        }

        /// <exclude/>
        public int BatchSize
        {
            get { return batchSize; }

            set
            {
                // Zero is accepted, and only negative values are rejected.
                if (value < 0)
                {
                    throw ErrorFactory.ArgumentOutOfRange("BatchSize");
                }
                batchSize = value;
            }
        }

        /// <exclude/>
        public int BulkCopyTimeout
        {
        get { return timeout;}

        set
        {
            // Zero is allowed, and the default set on the field is 60.
            if(value < 0)
            {
                throw ErrorFactory.ArgumentOutOfRange("BulkCopyTimeout");
	        }
	        timeout = value;
        }
        }

        /// <exclude/>
        public PsqlBulkCopyColumnMappingCollection ColumnMappings
        {
            get { return columnMappings; }
        }

        /// <exclude/>
        public string DestinationTableName
        {
            get { return destinationTableName; }
            set
            {
                // A null name and an empty name are reported with different errors.
                if (value == null)
                {
                    throw ErrorFactory.ArgumentNull("DestinationTableName");
                }
                if (value.Length == 0)
                {
                    throw ErrorFactory.ArgumentOutOfRange("DestinationTableName");
                }
                destinationTableName = value;
            }
        }

        /// <exclude/>
        public int NotifyAfter
        {
            get { return notifyAfter; }
            set
            {
                if (value < 0)
                {
                    throw ErrorFactory.ArgumentOutOfRange("NotifyAfter");
                }
                notifyAfter = value;

            }
        }


        // Private Implementation
        internal bool NotifyRowsCopied(long rowsCopied)
        {
            // The handler is copied to a local first, so a handler removed after the null check
            // cannot cause a null call. All handlers share one args object, so the Abort value
            // left by the last handler is what gets returned. With no handlers the result is
            // false.
            bool abort = false;

            PsqlRowsCopiedEventHandler onRowsCopied = rowsCopiedHandler;
            if (onRowsCopied != null)
            {
                PsqlRowsCopiedEventArgs args = new PsqlRowsCopiedEventArgs(rowsCopied);
                onRowsCopied(this, args);
                abort = args.Abort;
            }
            return abort;
        }

        internal bool HasOption(PsqlBulkCopyOptions options)
        {
            // True only when every bit of options is set in copyOptions. For example, asking for
            // A|B when only A is set gives false, and asking for 0 always gives true.
            return (((int)options & (int)copyOptions) == (int)options);
        }

        private void Initialize()
        {
            if (connection == null)
            {
                throw ErrorFactory.ConnectionIsInvalid();
            }

            // A connection supplied by the caller is not opened here and must already be usable.
            if (localConnection && connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            // An external transaction must belong to this same connection object.
            if (externalTransaction != null && connection != externalTransaction.Connection)
            {
                throw ErrorFactory.TransactionConnectionMismatch();
            }
        }

        // Meta-data support
        private void GetDestinationColumnMetaData(CommandSession session)
        {
            // Asks the stored procedure RPC_ColumnsSP1 for the columns of destinationTableName,
            // with catalog, schema and column name left null. It builds metaData from result
            // columns 3 (name), 4 (stored as the ColumnInfo type) and 16 (server length), with the
            // client length fixed at 100. A PsqlException is rethrown as InvalidDestinationTable.
            try
            {
                string catalog = null;

                string schema = null;

                string tableName = destinationTableName;

                string columnName = null;

                short unicode = 0;
                int length = 0;

                PsqlCommand command = new PsqlCommand("RPC_ColumnsSP1", connection);

                // Uses the connection's current transaction, so the metadata query runs in the
                // same transaction as the copy.
                command.Transaction = connection.Transaction;
                command.IsLNASP = true;


                command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = catalog;
                command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = schema;
                command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
                command.Parameters.Add("columnName", PsqlDbType.VarChar).Value = columnName;

                PsqlDataReader dataReader = command.ExecuteReader();

                // The list is replaced on every call, before the field-count check, so a rejected
                // result still leaves metaData empty.
                metaData = new List<ColumnInfo>();

                // A result with fewer than 16 fields is treated as an invalid schema table.
                if (dataReader.FieldCount < 16)
                {
                    throw ErrorFactory.InvalidSchemaTable();
                }

                while (dataReader.Read())
                {
                    columnName = dataReader.GetString(3);
                    unicode = dataReader.GetInt16(4);
                    length = dataReader.GetInt32(16);

                    ColumnInfo col = new ColumnInfo(columnName, unicode, 100, length);
                    metaData.Add(col);
                }

                dataReader.Close();
            }
            catch (PsqlException e)
            {
                throw ErrorFactory.InvalidDestinationTable(destinationTableName, e);
            }
        }

        // internal data members
        private PsqlBulkCopyColumnMappingCollection columnMappings;
        private int batchSize;
        private int timeout = 60;
        private PsqlBulkCopyOptions copyOptions;
        private PsqlTransaction externalTransaction;
        private static PsqlParameterCollection s_cachedMetaData = null;

        // destination related members
        private string destinationTableName;
        private int notifyAfter;
        /// <summary>
        /// True only for connections created by the string constructors. It controls opening in
        /// Initialize and disposing in Cleanup.
        /// </summary>
        private bool localConnection = false;
        private PsqlRowsCopiedEventHandler rowsCopiedHandler;
        private List<ColumnInfo> metaData;
    }
}
