/*
 * Copies rows from a data reader, a DataRow array or a DataTable into a server table. Each
 * WriteToServer overload checks its argument and runs Validate, which requires a connection, opens
 * one this object created, and checks that any transaction uses the same connection. It then marks
 * the column mappings as in use so they cannot change, wraps the source in a ValueReader, and
 * calls Write while holding the connection session's monitor. The finally block always clears the
 * in-use flag. NotifyRowsCopied raises the progress event and reports whether a handler asked to
 * abort, and LoadSchema fills Columns from a server column-listing procedure.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using System.Text;
using System.Security;
using System.Threading;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Carries the running row count to PsqlRowsCopied handlers. A handler sets Abort to true to
    /// ask for a stop, and NotifyRowsCopied hands that flag back to its caller.
    /// </summary>
    public class PsqlRowsCopiedEventArgs : EventArgs
    {
        bool	m_Abort;
        long	m_RowsCopied;

        public PsqlRowsCopiedEventArgs(long rowsCopied) {
            m_RowsCopied = rowsCopied;
        }
        public bool Abort {
            get { return m_Abort; }
            set { m_Abort = value; }
        }
        public long RowsCopied {
            get { return m_RowsCopied; }
        }
    }


    public sealed partial class PsqlBulkCopy : IDisposable
    {
        internal const string RevisionTag = "$Revision$";
        internal PsqlConnection connection;
        internal PsqlCommand command;

        private PsqlBulkCopyColumnMappingCollection _columnMappings;
        private PsqlBulkCopyOptions _copyOptions;
        private int _batchSize;
        //transaction
        private PsqlTransaction _externalTransaction;
        private static PsqlParameterCollection _columnMappingParameters;

        int _timeout = 60;
        string _destinationTableName;
        int _notifyAfter;
        /// <summary>
        /// True only for the connection-string constructors. Validate opens, and Dispose disposes,
        /// the connection only when this is set.
        /// </summary>
        bool createdInternally;
        PsqlRowsCopiedEventHandler rowsCopied;
        /// <summary>
        /// Null until LoadSchema runs, then holds one entry per row the server returned.
        /// </summary>
        List<ColumnInfo>	Columns;

        // Events
        public event PsqlRowsCopiedEventHandler PsqlRowsCopied {
            add {
                rowsCopied += value;
            }
            remove {
                rowsCopied -= value;
            }
        }

        // Constructors

        public PsqlBulkCopy(PsqlConnection connection) {
            // A connection passed in here is never opened or disposed by this object.
            if(connection == null)
                throw CommonHelper.NewArgumentNullException("connection");

            this.connection = connection;
            _columnMappings = new PsqlBulkCopyColumnMappingCollection();
        }

        /// <summary>
        /// Builds its own connection without opening it. Validate opens it on the first write, and
        /// Dispose disposes it.
        /// </summary>
        public PsqlBulkCopy(string connectionString) {
            if(connectionString == null)
                throw CommonHelper.NewArgumentNullException("connectionString");

            connection = new PsqlConnection(connectionString);
            createdInternally = true;
            _columnMappings = new PsqlBulkCopyColumnMappingCollection();
        }

        public PsqlBulkCopy(string connectionString, PsqlBulkCopyOptions copyOptions)
            : this(connectionString) {
            _copyOptions = copyOptions;
        }

        /// <summary>
        /// An external transaction combined with UseInternalTransaction throws. With
        /// UseInternalTransaction and a null transaction nothing is stored. Otherwise the given
        /// transaction, possibly null, is kept for Validate's connection check.
        /// </summary>
        public PsqlBulkCopy(PsqlConnection connection, PsqlBulkCopyOptions copyOptions,
            PsqlTransaction externalTransaction)
            : this(connection) {
            _copyOptions = copyOptions;

            if(externalTransaction != null
                && HasOption(PsqlBulkCopyOptions.UseInternalTransaction))
                throw CommonHelper.BulkCopyConflictingTransactionOption();

            if(!HasOption(PsqlBulkCopyOptions.UseInternalTransaction))
                _externalTransaction = externalTransaction;
        }


        // Disposables

        void Dispose(bool disposing) {
            // Disposes the connection only if this object created it and it is still open; a
            // closed internal connection is just dropped. The reference is cleared either way, so
            // later writes fail in Validate, and repeated calls do nothing.
            if(disposing && connection != null) {
                if(createdInternally && connection.State == ConnectionState.Open) {
                    connection.Dispose();
                }
                connection = null;
            }
        }
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Close the PsqlBulkCopy instance. This will close the connection if it was created internally; releasing unmanaged resources.
        /// </summary>
        public void Close() {
            // Same as Dispose(); there is no separate close path.
            Dispose(true);
        }


        // Writes

        public void WriteToServer(IDataReader reader) {
            // traceId stays 0 when tracing is off, which lets the finally block skip LogExit.
            int traceId = 0;
            if(TraceLog.TraceLevel > 0) {
                traceId = TraceLog.LogEnter("BulkCopy::WriteToServer", this, new object[] { reader });
            }

            try {
                if(reader == null) {
                    throw CommonHelper.NewArgumentNullException("reader");
                }

                // conn, transaction check
                Validate();

                DataReaderKind kind = CommonHelpers.GetReaderKind(reader);

                // Set before Write so that any mapping change made during the copy throws. It is
                // reset in finally, even on failure.
                _columnMappings.WritingToServer = true;
                ValueReader provider = new DataReaderValues(reader, kind);

                // The monitor on the session object serializes this copy with other users of the
                // same connection. The inner finally releases it even when Write throws.
                ServerConnection session = connection.Session; // Locking
                Monitor.Enter(session);
                try {
                    Write(provider);
                } finally {
                    Monitor.Exit(session);
                }
            }
            catch(ArgumentNullException e) {
                throw e;
            }
            catch(OperationCanceledException e) {
                throw e;
            }
            catch(NotSupportedException e) {
                throw e;
            }
            catch(System.Exception e) {
                // Argument-null, cancellation and not-supported errors are rethrown as the same
                // objects. Any other exception, from Validate, Write or the reader, is wrapped in
                // InvalidOperationException with the original as its inner exception.
                throw new InvalidOperationException(CommonHelper.NewInvalidOperationException().Message, e);
            }
            finally {
                _columnMappings.WritingToServer = false;

                if(traceId != 0) {
                    TraceLog.LogExit("BulkCopy::WriteToServer", this, null, traceId, new object[0]);
                }
            }
        }

        //#DataRow[]
        public void WriteToServer(DataRow[] rows) {
            int traceId = 0;
            if(TraceLog.TraceLevel > 0) {
                traceId = TraceLog.LogEnter("BulkCopy::WriteToServer", this, rows);
            }

            try {
                if(rows == null) {
                    throw CommonHelper.NewArgumentNullException("rows");
                }

                // An empty array returns without validating the connection or taking the lock.
                // Unlike the reader overload, exceptions from this overload are not wrapped.
                if(rows.Length != 0) {
                    Validate();

                    _columnMappings.WritingToServer = true;
                    ValueReader provider = new DataRowArrayValues(rows);

                    ServerConnection session = connection.Session; // Locking
                    Monitor.Enter(session);
                    try {
                        Write(provider);
                        // Returning inside try still runs both finally blocks, so the lock is
                        // released and WritingToServer is cleared.
                        return;
                    } finally {
                        Monitor.Exit(session);
                    }
                }
            }
            finally {
                _columnMappings.WritingToServer = false;

                if(traceId != 0) {
                    TraceLog.LogExit("BulkCopy::WriteToServer", this, null, traceId, new object[0]);
                }
            }
        }


        //#DataTable
        public void WriteToServer(DataTable table) {
            // default(DataRowState) is 0, which equals none of the named states. DataTableRows
            // decides which rows that selects.
            WriteToServer(table, default(DataRowState));
        }

        //#DataTable, DataRowState
        public void WriteToServer(DataTable table, DataRowState rowState) {
            int traceId = 0;
			if(TraceLog.TraceLevel > 0) {
                traceId = TraceLog.LogEnter("BulkCopy::WriteToServer", this, new object[] { table });
            }

            try {
                if(table == null) {
                    throw CommonHelper.NewArgumentNullException("table");
                }

                // Unlike the DataRow[] overload, an empty table still validates and takes the
                // lock.
                Validate();
                _columnMappings.WritingToServer = true;

                ValueReader provider = new DataTableRows(table, rowState);

                ServerConnection session = connection.Session; // Locking
                Monitor.Enter(session);
                try {
                    Write(provider);
                } finally {
                    Monitor.Exit(session);
                }
            }
            finally {
                _columnMappings.WritingToServer = false;

                if(traceId != 0) {
                    TraceLog.LogExit("BulkCopy::WriteToServer", this, null, traceId, new object[0]);
                }
            }
        }

        // Properties
        public int BatchSize {
            // Zero is accepted, and only negative values are rejected.
            get {
                return _batchSize;
            }
            set {
                if(value < 0)
                    throw CommonHelper.NewArgumentOutOfRangeException("BatchSize");
                _batchSize = value;
            }
        }

        public int BulkCopyTimeout {
            get {
                return _timeout;
            }
            set {
                if(value < 0)
                    throw CommonHelper.NewArgumentOutOfRangeException("BulkCopyTimeout");
                _timeout = value;
            }
        }

        // allow transform source to destination
        public PsqlBulkCopyColumnMappingCollection ColumnMappings {
            get {
                return _columnMappings;
            }
        }

        /// <summary>
        /// Null and empty are rejected separately, but a whitespace-only name passes. LoadSchema
        /// sends this name to the server as tableName.
        /// </summary>
        public string DestinationTableName {
            get {
                return _destinationTableName;
            }
            set {
                if(value == null)
                    throw CommonHelper.NewArgumentNullException("DestinationTableName");
                else if(value.Length == 0)
                    throw CommonHelper.NewArgumentOutOfRangeException("DestinationTableName");
                _destinationTableName = value;
            }
        }

        public int NotifyAfter {
            get {
                return _notifyAfter;
            }
            set {
                if(value < 0)
                    throw CommonHelper.NewArgumentOutOfRangeException("NotifyAfter");
                _notifyAfter = value;
            }
        }


        /// <summary>
        /// The delegate is copied to a local before the null check, so an unsubscribe between the
        /// test and the call cannot null it. Every handler sees the same args object, so the result
        /// is whatever Abort holds after the last handler. With no handlers it returns false.
        /// </summary>
        internal bool NotifyRowsCopied(long rowsCopied) {
            bool bFlag = false;
            PsqlRowsCopiedEventHandler handler = this.rowsCopied;
            if(handler != null) {
                PsqlRowsCopiedEventArgs eArgs = new PsqlRowsCopiedEventArgs(rowsCopied);
                handler(this, eArgs);
                bFlag = eArgs.Abort;
            }
            return bFlag;
        }

        /// <summary>
        /// True only when every bit of options is set in _copyOptions. With _copyOptions 5 (binary
        /// 101), HasOption(1) and HasOption(5) are true, while HasOption(2) and HasOption(3) are
        /// false. Passing 0 is always true.
        /// </summary>
        internal bool HasOption(PsqlBulkCopyOptions options) {
            return ((int)options == (int)(_copyOptions & options));
        }

        /// <summary>
        /// A caller-supplied connection is left in whatever state it is in. The transaction check
        /// compares connections by reference.
        /// </summary>
        private void Validate() {
            if(connection == null) {
                throw CommonHelper.BadConnection();
            }
            if(createdInternally && connection.State != ConnectionState.Open) {
                connection.Open();
            }
            if(_externalTransaction != null && connection != _externalTransaction.Connection) {    // PsqlTransaction 
                throw CommonHelper.TransactionConnectionMismatch();
            }
        }


        /// <summary>
        /// Asks the server for the destination table's columns through the RPC_ColumnsSP1
        /// procedure, inside the connection's current transaction. It passes null qualifier, owner
        /// and column filters with the destination name.
        /// </summary>
        private void LoadSchema(CommandState state) {
            try {
                String schemaTable = null;
                String schemaName = null;
                String TableName = this._destinationTableName;
                String schemaColumn = null;
                Int16 DataType = 0;

                PsqlCommand cmd = new PsqlCommand("RPC_ColumnsSP1", connection); 

                cmd.Transaction		= connection.Transaction;
                cmd.IsLNASP			= true;

                cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = schemaTable;
                cmd.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value		= schemaName;
                cmd.Parameters.Add("tableName", PsqlDbType.VarChar).Value		= TableName;
                cmd.Parameters.Add("columnName", PsqlDbType.VarChar).Value		= schemaColumn;

                PsqlDataReader reader = cmd.ExecuteReader();

                // Columns is replaced before the field-count check, so a rejected result leaves it
                // empty.
                this.Columns = new List<ColumnInfo>();

                //#require
                if(reader.FieldCount < 16)
                    throw CommonHelper.NewNotSupportedException();

                Int32 ordinalPosition = 0;

                while(reader.Read()) {
                    // Per row, field 3 gives the column name, field 4 the type code and field 16
                    // the ordinal. The length is always recorded as 100.
                    schemaColumn = reader.GetString(3);
                    DataType = reader.GetInt16(4);
                    ordinalPosition = reader.GetInt32(16);

                    ColumnInfo info = new ColumnInfo(schemaColumn, DataType, 100, ordinalPosition);
                    this.Columns.Add(info);
                }
                reader.Close();
            } catch(PsqlException e) {
                throw CommonHelper.BulkCopyInvalidDestinationTable(_destinationTableName, e);
            }
        }
    }
}
