/*
 * Provides the client-side pieces of an ADO.NET data provider: enum converters, a shared
 * performance-counter set, a credential type, per-command execution state, a data adapter with
 * batching, typed row-update event arguments, a data reader, a localized description attribute and
 * error holder types. CommandState keeps the SQL text, column metadata and row counters for one
 * command, and IssueNewQuery resets them before each execution. PsqlDataReader reads column values
 * either through its FieldCollection or through the command's native statement. It checks that it
 * is still open by comparing a snapshot of the connection's close count with the live one. The
 * adapter routes batched updates through one BulkCopyContext, created in InitializeBatching and
 * released in TerminateBatching, and ClearBatch, AddToBatch and GetBatchedParameter rely on that
 * context existing between those two calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Security.Permissions;
using Caldevan.Data.SqlClient.Connector;
using Core.Common;
using MiviTra.Parser;

namespace Caldevan.Data.SqlClient
{
    #region Wrapped Enumerations

        /// <summary>
        /// Each converter in this region hands one enum type to the shared EnumValueConverter base,
        /// which does all the conversion work. Supporting another enum needs only another subclass
        /// with a matching base call.
        /// </summary>
        internal sealed class EncryptConverter : EnumValueConverter
        {
            public EncryptConverter() : base(typeof(PsqlEncrypt)) 
            { 
            }
        }
    
        internal sealed class EncryptionConverter : EnumValueConverter
        {
            public EncryptionConverter() : base(typeof(PsqlEncryption)) 
            { 
            }
        }
    
        internal sealed class PvTranslateConverter : EnumValueConverter
        {
            public PvTranslateConverter() : base(typeof(PsqlPVTranslate)) 
            { 
            }
        }
    
        internal sealed class TimestampConverter : EnumValueConverter
        {
            public TimestampConverter() : base(typeof(PsqlTimestampType)) 
            { 
            }
        }
    
        /// <summary>
        /// This converter is bound to IntervalKind, while its neighbours are each bound to their
        /// own enum type.
        /// </summary>
        internal sealed class TimeTypeConverter : EnumValueConverter
        {
            public TimeTypeConverter() : base(typeof(IntervalKind)) 
            { 
            }
        }
        #endregion /* Wrapped Enumerations */

        #region Performance Counters

        /// <summary>
        /// Performance counters of the provider.
        /// </summary>
        internal sealed class PsqlPerformanceCounters : CommonCounters
        {
            /// <summary>
            /// The single shared instance is created by the static constructor. The runtime runs
            /// that constructor once per application domain, so counter setup happens at most once.
            /// </summary>
            public static readonly PsqlPerformanceCounters Instance;
            static PsqlPerformanceCounters()
            {
                Instance = new PsqlPerformanceCounters();
            }

            /// <summary>
            /// The assertion grants write access to the counter category on the local machine ('.'
            /// means the local machine). This lets InitCounters run even when callers further up
            /// the stack lack that permission.
            /// </summary>
            [System.Diagnostics.PerformanceCounterPermission(SecurityAction.Assert,
		        PermissionAccess=PerformanceCounterPermissionAccess.Write,
		        MachineName = ".", CategoryName = "Bradenex Zen ADO.NET Data Provider")
            ]
            private PsqlPerformanceCounters()
            {
                // The private constructor limits creation to the Instance field. InitCounters
                // receives the source name and the category description text.
                InitCounters(CaldevanStrings.SOURCE_NAME, CaldevanStrings.COUNTER_CATEGORY_DESCRIPTION);
            }
        }

        #endregion /* Performance Counters */

    /// <summary>
    /// Class holding Zen credentials.
    /// </summary>
    public sealed class PsqlCredential : CommonCredential
    {
        /// <summary>
        /// A constructor that takes a user id and password.
        /// </summary>
        /// <param name="userId">User name the engine expects.</param>
        /// <param name="password">User password the engine expects.</param>
        public PsqlCredential(string userId, System.Security.SecureString password) : base(userId, password) { }
    }

    #region Cursor

    /// <summary>
    /// Class representing the client-side state of an executed command.
    /// </summary>
    internal sealed partial class CommandState : CachedStatement
    {
        internal const string RevisionMarker="$Revision$";

        /// <summary>
        /// Holds error text for the latest execution. IssueNewQuery resets it to null, and
        /// OpenDatabase passes it to the protocol's OpenDatabase call.
        /// </summary>
        public string LastErrorText;

        /// <summary>
        /// Kept here as well as handed to the base constructor, so that the Connection property and
        /// the FieldCollection construction in IssueNewQuery can reach it.
        /// </summary>
        private ServerConnection connection;
        /// <summary>
        /// Column metadata of the current result. It is dropped when the SQL text changes and when
        /// ExecuteCursor runs. CreateCursor rebuilds it, and so does IssueNewQuery when it is given
        /// column descriptions.
        /// </summary>
        private FieldCollection fields;
        internal PsqlCommand command;
        private int rowsFetched;
        private bool userCancel;
        /// <summary>
        /// Counts rows advanced by TryAdvanceRow since the last IssueNewQuery, which sets it back
        /// to 0. TryAdvanceRow compares it against maxRows.
        /// </summary>
        private int rowsRead;
        private CommandBehavior commandBehavior;
        private string sql;
        private int rowCount;
        private bool restart;
        /// <summary>
        /// Parse mode recorded by Prepare. Nothing else in this class writes it.
        /// </summary>
        internal ParseMode bindingContext;
        /// <summary>
        /// Request object stored by SetLnaRequest. Each call overwrites the previous value.
        /// </summary>
        internal Cursor lnaRequest;
        private PsqlParameterCollection inputParameters;
        internal PacketWriter lnaResult;
        private PsqlParameterCollection outputParameters;
        internal int dataLength;
        /// <summary>
        /// Together with dataLength, holds the snapshot taken by CopyResponseBuffer. Only the first
        /// dataLength bytes came from the writer.
        /// </summary>
        internal byte[] dataBuffer;
        /// <summary>
        /// -1 means no fetch offset is set. ResetFetchOffset returns the field to this value.
        /// </summary>
        private short fetchOffset = -1;
        /// <summary>
        /// int.MaxValue marks that no row is current. IssueNewQuery puts the field back to this
        /// value before each execution.
        /// </summary>
        private int currentRow = int.MaxValue;
        /// <summary>
        /// Starts at -1 and becomes 0 once IssueNewQuery has run. That 0 is the value IssueNewQuery
        /// returns.
        /// </summary>
        private int nullPosn = -1;
        private CommandType commandType = System.Data.CommandType.Text;
        /// <summary>
        /// Upper limit on rows. It sizes the FieldCollection made by CreateCursor and caps rowsRead
        /// in TryAdvanceRow. With the default int.MaxValue the cap lies far beyond any ordinary row
        /// count.
        /// </summary>
        private int maxRows = int.MaxValue;

        /// <summary>
        /// Create a new CommandState object.
        /// </summary>
        /// <param name="connection">Connection to which this object belongs.</param>
        /// <param name="command">PsqlCommand object to which this object belongs.</param>
        internal CommandState(ServerConnection connection, PsqlCommand command) : base(connection)
        {
            // The base receives the same connection object. This field keeps a typed reference for
            // the Connection property and for building field metadata.
            this.connection = connection;
            this.command = command;
        }

        internal void SetLnaRequest(Cursor request)
        {
            this.lnaRequest = request;
        }

        /// <summary>
        /// Copy the response information to a local buffer in this object.
        /// This is useful because the data will be available later, and maintain the correct information.
        /// </summary>
        /// <param name="writer">Buffer with the information to save.</param>
        internal void CopyResponseBuffer(PacketWriter writer)
        {
            // Takes a snapshot so that later writes to the writer's buffer do not change what this
            // object holds. The new array is as long as the writer's whole buffer, but only
            // dataLength bytes are copied. For example, a 4096-byte buffer holding 300 bytes of
            // data gives a 4096-byte array whose bytes past 300 stay zero.
            this.dataLength = writer.GetDataLength();
            this.dataBuffer = new byte[writer.GetBuffer().Length];
            Array.Copy(writer.GetBuffer(), this.dataBuffer, this.dataLength);
        }

        internal void ResetState()
        {
        }

        internal void SetInputParameters(PsqlParameterCollection parameters)
        {
            // The previous collection is cleared before it is replaced, which also empties it for
            // any other code still holding that reference. On the first call the field is null, so
            // nothing is cleared.
            if (this.inputParameters != null)
            {
                this.inputParameters.Clear();
            }
            this.inputParameters = parameters;
        }

        internal PsqlParameterCollection GetInputParameters()
        {
            return this.inputParameters;
        }

        internal void SetOutputParameters(PsqlParameterCollection parameters)
        {
            // Same replace-and-clear rule as SetInputParameters, applied to the output parameter
            // collection.
            if (this.outputParameters != null)
            {
                this.outputParameters.Clear();
            }
            this.outputParameters = parameters;
        }

        internal PsqlParameterCollection GetOutputParameters()
        {
            return this.outputParameters;
        }

        internal override void Prepare(ParseMode mode)
        {
            // Only records the parse mode. No server exchange happens in this override.
            bindingContext = mode;
        }

        internal int RowCount
        {
            get { return this.rowCount; }
            set { this.rowCount = value; }
        }

        internal ServerConnection Connection
        {
            get { return connection; }
        }

        internal FieldCollection Fields
        {
            get { return fields; }
        }

        internal short FetchOffset
        {
            get { return fetchOffset; }
            set { fetchOffset = value; }
        }

        internal void ResetFetchOffset()
        {
            // Puts the offset back to the -1 'no offset' value. An offset already at -1 is left
            // untouched.
            if (fetchOffset != -1)
            {
                fetchOffset = -1;
            }
        }

        /// <summary>
        /// Cancellation flag. While it is set, TryAdvanceRow refuses to advance; IssueNewQuery
        /// clears it for the next execution.
        /// </summary>
        internal bool UserRequestCancel
        {
            get { return userCancel; }
            set { userCancel = value; }
        }

        internal FieldCollection CreateCursor()
        {
            // Replaces any earlier metadata with an empty collection sized by maxRows. It returns
            // that same object, so the caller and this state share one instance.
            fields = new FieldCollection(maxRows);
            return fields;
        }

        internal FieldCollection ExecuteCursor(DeletionSet deletions, bool forwardOnly, bool unused, PsqlCommand cmd)
        {
            // Clearing fields first means no metadata from an earlier execution is carried into
            // this one.
            fields = null;
            return ExecuteQuery(deletions, forwardOnly, cmd);
        }

        internal int ExecuteText(string sql)
        {
            // Plain text execution: not prepared, default behavior, not schema-only and without
            // column descriptions. Whether fields survives therefore depends only on the SQL-text
            // comparison in IssueNewQuery.
            return IssueNewQuery(sql, false, System.Data.CommandType.Text, null, System.Data.CommandBehavior.Default, false, null);
        }

        internal int ExecuteWithParameters(string sql, ColumnInfo[] columns)
        {
            // Same as ExecuteText, except that the column descriptions let IssueNewQuery build a
            // FieldCollection when none is held.
            return IssueNewQuery(sql, false, System.Data.CommandType.Text, null, System.Data.CommandBehavior.Default, false, columns);
        }

        /// <summary>
        /// Prepare a new query -- or re-executing an existing one.  
        /// </summary>
        /// <param name="sql">Text of the query.</param>
        /// <param name="isPrepared">true if query is prepared; otherwise false.</param>
        /// <param name="commandType">Type of command to execute (normal SQL query, or stored procedure).</param>
        /// <param name="statement">Parsed statement, if any.</param>
        /// <param name="commandBehavior">Behavior requested for the execution.</param>
        /// <param name="schemaOnly">true if only metadata is requested; otherwise false.</param>
        /// <param name="columns">Column descriptions of the result, if any.</param>
        /// <returns>The current null position.</returns>
        int IssueNewQuery(string sql, bool isPrepared, CommandType commandType, SqlStatement statement, CommandBehavior commandBehavior, bool schemaOnly, ColumnInfo[] columns)
        {
            this.commandType = commandType;

            // restore normal query state
            userCancel = false;
            // Row counters and position return to their starting values so a re-execution begins
            // afresh. currentRow goes back to the int.MaxValue 'not positioned' marker.
            rowsRead = 0;
            rowsFetched = 0;
            currentRow = int.MaxValue;

            this.commandBehavior = commandBehavior;

            // Error text from an earlier run must not appear to belong to this one.
            LastErrorText = null;

            // Metadata is kept only when the same SQL text runs again. Running 'SELECT a FROM t'
            // twice keeps the FieldCollection; switching to 'SELECT b FROM t' stores the new text
            // and drops it. The comparison is ordinal and case-sensitive, so a change in letter
            // case alone also drops the metadata.
            if (null == this.sql || !this.sql.Equals(sql))
            {
                this.sql = sql;
                fields = null;
            }

            // new set of columns
            if (null == fields && null != columns)
                fields = new FieldCollection(connection, command, columns);

            // The null position restarts at 0 on every call, and that value is what the method
            // returns.
            nullPosn = 0;

            return nullPosn;
        }

        internal bool TryAdvanceRow()
        {
            // A pending cancel stops advancing without clearing the flag. Every later call also
            // returns false until IssueNewQuery resets it.
            if (userCancel)
                return false;

            // Row cap check. With maxRows of 100, the 101st call returns false because rowsRead
            // has already reached 100.
            if (rowsRead >= maxRows)
                return false;

            // On success both counters move together: currentRow is the position, and rowsRead is
            // the running total since the last IssueNewQuery.
            currentRow++;
            rowsRead++;
            return true;
        }

        private bool ResumeFetch(int rowCount)
        {
            int fetched = 0;
            rowsFetched = fetched;
            if (rowsFetched == 0)
            {
                userCancel = false;
                return false;
            }
            currentRow = -1;
            return true;
        }

        private bool OpenDatabase(string database, string options)
        {
            DeletionSet deletions = new DeletionSet();
            connection.Protocol.OpenDatabase(deletions, null, database, this.LastErrorText);
            return true;
        }
    }

    #endregion /* Cursor */
    
    //----------------------------------------------------------------------
    // PsqlDataAdapter
    //
    public sealed partial class PsqlDataAdapter : 
        System.Data.Common.DbDataAdapter,
        System.Data.IDbDataAdapter, 
        System.Data.IDataAdapter
    {
        internal const string RevisionMarker="$Revision$";
        /// <summary>
        /// Batch context shared by the batching overrides. InitializeBatching creates it and
        /// TerminateBatching sets it back to null. AddToBatch, ClearBatch and GetBatchedParameter
        /// dereference it, so they need it to be set.
        /// </summary>
        private BulkCopyContext Batch;
        /// <summary>
        /// Starts at 1. UpdateBatchSize reads and writes this field.
        /// </summary>
        private int batchSize = 1;

        /// <override></override>
        public PsqlDataAdapter()
        {
        }

        /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.PsqlDataAdapter1"]/*'></include>
        public PsqlDataAdapter(PsqlCommand selectCommand)
        {
            // Stored through the base class's SelectCommand, so the typed property and the untyped
            // base property share one value.
            this.SelectCommand = selectCommand;
        }

        /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.PsqlDataAdapter2"]/*'></include>
        public PsqlDataAdapter(string selectCommandText, string selectConnectionString)
        {
            // The adapter builds its own connection from the string. The connection is not opened
            // in this constructor.
            PsqlConnection connection = new PsqlConnection(selectConnectionString);
            PsqlCommand command = new PsqlCommand(selectCommandText, connection);
            this.SelectCommand = command;
        }

        /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.PsqlDataAdapter3"]/*'></include>
        public PsqlDataAdapter(string selectCommandText, PsqlConnection selectConnection)
        {
            // Uses the caller's connection instead of creating one, so the caller keeps control of
            // its lifetime.
            PsqlCommand command = new PsqlCommand(selectCommandText, selectConnection);
            this.SelectCommand = command;
        }

                /// <summary>
                /// Private keys for the base Events list. Each event stores and looks up its
                /// handlers under its own key object, so the two events never share handlers.
                /// </summary>
                private static readonly object EventRowUpdated = new object();
                private static readonly object EventRowUpdating = new object();

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.SelectCommand"]/*'></include>
                public PsqlCommand SelectCommand
                {
                        get 
                        {
                                // The base stores an IDbCommand. A command of another type reads
                                // back here as null rather than throwing.
                                System.Data.IDbCommand command = base.SelectCommand;
                                return (command as PsqlCommand);
                        }
                        set 
                        {
                                base.SelectCommand = value;
                        }
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.InsertCommand"]/*'></include>
                public PsqlCommand InsertCommand
                {
                        get 
                        {
                                // As with SelectCommand, the as-cast returns null for a command
                                // that is not a PsqlCommand.
                                return (base.InsertCommand as PsqlCommand);
                        }
                        set 
                        {
                                base.InsertCommand = value;
                        }
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.UpdateCommand"]/*'></include>
                public PsqlCommand UpdateCommand
                {
                        get 
                        {
                                return (base.UpdateCommand as PsqlCommand);
                        }
                        set 
                        {
                                base.UpdateCommand = value;
                        }
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.DeleteCommand"]/*'></include>
                public PsqlCommand DeleteCommand
                {
                        get 
                        {
                                return (base.DeleteCommand as PsqlCommand);
                        }
                        set 
                        {
                                base.DeleteCommand = value;
                        }
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.CreateRowUpdatedEvent"]/*'></include>
                protected override System.Data.Common.RowUpdatedEventArgs CreateRowUpdatedEvent(System.Data.DataRow dataRow, System.Data.IDbCommand command, System.Data.StatementType statementType, System.Data.Common.DataTableMapping tableMapping) 
                {
                        // The base adapter calls this factory for each row. OnRowUpdated forwards
                        // only arguments of this typed class, so returning it is what allows
                        // handlers to run.
                        return new PsqlRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.CreateRowUpdatingEvent"]/*'></include>
                protected override System.Data.Common.RowUpdatingEventArgs CreateRowUpdatingEvent(System.Data.DataRow dataRow, System.Data.IDbCommand command, System.Data.StatementType statementType, System.Data.Common.DataTableMapping tableMapping) 
                {
                        return new PsqlRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.OnRowUpdating"]/*'></include>
                override protected void OnRowUpdating(System.Data.Common.RowUpdatingEventArgs value) 
                {
                        // Handlers are looked up under the private key. If none are registered, or
                        // the arguments are not of the typed class, nothing is raised.
                        PsqlRowUpdatingEventHandler handler = (PsqlRowUpdatingEventHandler)(this.Events[EventRowUpdating]);
                        if ((null != handler) && (value is PsqlRowUpdatingEventArgs)) 
                        {
                                handler(this, (PsqlRowUpdatingEventArgs)value);
                        }
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.OnRowUpdated"]/*'></include>
                override protected void OnRowUpdated(System.Data.Common.RowUpdatedEventArgs value) 
                {
                        // Same lookup as OnRowUpdating, using the RowUpdated key and typed
                        // arguments.
                        PsqlRowUpdatedEventHandler handler = (PsqlRowUpdatedEventHandler)(this.Events[EventRowUpdated]);
                        if ((null != handler) && (value is PsqlRowUpdatedEventArgs)) 
                        {
                                handler(this, (PsqlRowUpdatedEventArgs)value);
                        }
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.RowUpdating"]/*'></include>
                public event PsqlRowUpdatingEventHandler RowUpdating
                {
                        add 
                        {
                                PsqlRowUpdatingEventHandler handler = (PsqlRowUpdatingEventHandler)(this.Events[EventRowUpdating]);
                                // When a handler is already registered and the new one belongs to
                                // a PsqlCommandBuilder, FindCommandBuilderTarget searches the
                                // existing chain. Any handler it returns is removed before the new
                                // one is added, and other handlers stay in place.
                                if ((null != handler) && (value.Target is PsqlCommandBuilder))
                                {
                                        PsqlRowUpdatingEventHandler builderHandler = (PsqlRowUpdatingEventHandler)(object)CommonHelpers.FindCommandBuilderTarget(handler);
                                        if (null != builderHandler)
                                        {
                                                this.Events.RemoveHandler(EventRowUpdating, builderHandler);
                                        }
                                }
                                // Runs in every case, after any builder handler has been removed
                                // above.
                                this.Events.AddHandler(EventRowUpdating, value);
                        }
                        remove 
                        {
                                this.Events.RemoveHandler(EventRowUpdating, value);
                        }
                }

                /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataAdapter.RowUpdated"]/*'></include>
                public event PsqlRowUpdatedEventHandler RowUpdated
                {
                        add 
                        {
                                // RowUpdated has no special command-builder handling. Handlers are
                                // simply added and removed under its key.
                                this.Events.AddHandler(EventRowUpdated, value);
                        }
                        remove 
                        {
                                this.Events.RemoveHandler(EventRowUpdated, value);
                        }
                }

        /// <override></override>
        override protected void InitializeBatching()
        {
                        // Tracing pattern used throughout the adapter. LogEnter returns a value
                        // that LogExit later needs, and a zero value means tracing was off at
                        // entry, so no exit is logged.
                        int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                                traceValue = TraceLog.LogEnter("DataAdapter::InitializeBatching", this, new object[0]);
                        try
                        {
                                // Chooses the command the batch context is built around, in the
                                // order Update, Insert, Delete, Select. For example, an adapter
                                // with only InsertCommand and SelectCommand set uses
                                // InsertCommand. If all four are null, null is passed on.
                                PsqlCommand command = this.UpdateCommand;

                                if (null == command)
                                {
                                        command = this.InsertCommand;

                                        if (null == command)
                                        {
                                                command = this.DeleteCommand;

                                                if (null == command)
                                                {
                                                        command = this.SelectCommand;
                                                }
                                        }
                                }
            
                                // A fresh context is created for each batching session started by
                                // the base adapter.
                                Batch = new BulkCopyContext(command);
                        }
                        finally
                        {
                                if (traceValue != 0)
                                        TraceLog.LogExit("DataAdapter::InitializeBatching", this, null, traceValue, new object[0]);
                        }
        }

        /// <override></override>
        override protected int AddToBatch(System.Data.IDbCommand command)
        {
            int rowsAffected = 0;
                        int trace = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                trace = TraceLog.LogEnter("DataAdapter::AddToBatch", this, new object[0]);
                                // The command is logged before it is appended. The cast expects a
                                // command derived from DbCommand.
                                TraceLog.LogCommand((System.Data.Common.DbCommand) command);
                        }
            try
            {
                // The cast requires a PsqlCommand, and any other IDbCommand throws
                // InvalidCastException. The count returned by Append is what this override returns
                // to the base adapter.
                rowsAffected = Batch.Append((PsqlCommand)command);
            }
            finally
            {
                if (trace != 0)
                    TraceLog.LogExit("DataAdapter::AddToBatch", this, rowsAffected, trace, new object[0]);
            }

            return rowsAffected;
        }

        /// <override></override>
        override protected void ClearBatch() 
        {
                        int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                                traceValue = TraceLog.LogEnter("DataAdapter::ClearBatch", this, new object[0]);
                        try
                        {
                                // Empties the batch but keeps the context, so more commands can be
                                // appended before TerminateBatching.
                                Batch.Clear();
                        }
                        finally
                        {
                                if (traceValue != 0)
                                        TraceLog.LogExit("DataAdapter::ClearBatch", this, null, traceValue, new object[0]);
                        }
        }

        /// <override></override>
        override protected void TerminateBatching() 
        {
                        int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                                traceValue = TraceLog.LogEnter("DataAdapter::TerminateBatching", this, new object[0]);
                        try
                        {
                                // The null check lets TerminateBatching run when no batch was
                                // started, or after an earlier call already ended it.
                                if (null != Batch)
                                {
                                        Batch.Dispose();
                                        // Clearing the field after Dispose keeps the other
                                        // batching overrides from reaching a disposed context.
                                        Batch = null;
                                }
                        }
                        finally
                        {
                                if (traceValue != 0)
                                        TraceLog.LogExit("DataAdapter::TerminateBatching", this, null, traceValue, new object[0]);
                        }
        }

        /// <override></override>
        override protected System.Data.IDataParameter GetBatchedParameter(int commandIdentifier, int parameterIndex) 
        {
                        System.Data.Common.DbParameter dataParameter = null;
                        int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                                traceValue = TraceLog.LogEnter("DataAdapter::GetBatchedParameter", this, new object[] { commandIdentifier, parameterIndex });
                        try
                        {
                                // Both indexes go unchanged to the batch context, which holds the
                                // commands appended so far.
                                dataParameter = Batch.GetBatchedParameter(commandIdentifier, parameterIndex);
                        }
                        finally
                        {
                                if (traceValue != 0)
                                        TraceLog.LogExit("DataAdapter::GetBatchedParameter", this, dataParameter, traceValue, new object[0]);
                        }
                        return dataParameter;
        }

        /// <override></override>
        override public int UpdateBatchSize
        {
            get { return this.batchSize; }
            set 
            {
                // Negative sizes are rejected, while 0 and positive values are stored as given.
                // The base DbDataAdapter reads this property during updates, and a value of 1
                // sends rows one at a time.
                if (value < 0) 
                {
                    throw CommonHelper.NewArgumentOutOfRangeException("UpdateBatchSize");
                }
                this.batchSize = value;
            }
        }
    }
    
    //----------------------------------------------------------------------
    // PsqlRowUpdatingEventArgs
    //
    /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlRowUpdatingEventArgs"]/*'></include>
    public class PsqlRowUpdatingEventArgs : System.Data.Common.RowUpdatingEventArgs 
    {
        /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlRowUpdatingEventArgs.PsqlRowUpdatingEventArgs"]/*'></include>
        public PsqlRowUpdatingEventArgs(System.Data.DataRow row, System.Data.IDbCommand command, System.Data.StatementType statementType, System.Data.Common.DataTableMapping tableMapping) : base(row, command, statementType, tableMapping) 
        {
        }

        /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlRowUpdatingEventArgs.Command"]/*'></include>
        new public PsqlCommand Command 
        {
            // The setter accepts any PsqlCommand. The getter casts the base value, so it throws
            // InvalidCastException if the base holds a different command type.
            get { return (PsqlCommand) base.Command; }
            set { base.Command = value; }
        }
    }

    //----------------------------------------------------------------------
    // PsqlRowUpdatedEventArgs
    //
    /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlRowUpdatedEventArgs"]/*'></include>
    public class PsqlRowUpdatedEventArgs : System.Data.Common.RowUpdatedEventArgs
    {
        /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlRowUpdatedEventArgs.PsqlRowUpdatedEventArgs"]/*'></include>
        public PsqlRowUpdatedEventArgs(System.Data.DataRow row, System.Data.IDbCommand command, System.Data.StatementType statementType, System.Data.Common.DataTableMapping tableMapping) : base(row, command, statementType, tableMapping) 
        {
        }

        /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlRowUpdatedEventArgs.Command"]/*'></include>
        new public PsqlCommand Command 
        {
            // Read-only here. The direct cast throws if the base command is not a PsqlCommand.
            get { return (PsqlCommand) base.Command; }
        }
    }

    //------------------------------------------------------------------------
    // PsqlDataReader
    //
    /// <include file='CSharpDocumentation.xml' path='file[@path="Galvelio.NET/doc[@for="PsqlDataReader"]/*'></include>
    public sealed partial class PsqlDataReader : DbDataReader
    {
        internal const string RevisionMarker="$Revision$";

        // data members

        PsqlConnection connection;            // Open connection related to this DataReader
        /// <summary>
        /// Server session that HasRows locks while it asks the native statement whether rows exist.
        /// </summary>
        ServerConnection session;
        PsqlCommand command;
        /// <summary>
        /// Column metadata used by GetOrdinal and by the typed getters that read through fields.
        /// </summary>
        FieldCollection fields;

        /// <summary>
        /// The .NET resultset's schema.
        /// </summary>
        DataTable tableSchema;

        /// <summary>
        /// When the query was executed, this indicated what behavior had been specified.  This is useful to retrieval functions.
        /// </summary>
        CommandBehavior commandBehavior;

        /// <summary>
        /// Used as a three-state flag: Info means not yet determined, Error means the result has
        /// rows, and Warning means it has none. HasRows resolves Info into one of the other two,
        /// and SetValue writes the same mapping into a DataRow.
        /// </summary>
        ErrorSeverity rowState;
        int rowsHasRows;
        bool hasRows;
        /// <summary>
        /// The typed getters check it only to choose between an invalid-operation error and a
        /// no-data error.
        /// </summary>
        CommandState cursor;

        /// <summary>
        /// Row limit compared in IndeedRead and reported by RecordsAffected.
        /// </summary>
        internal int recordsAffected;

        /// <summary>
        /// Set from outside through UserRequestCancel. The next IndeedRead or HasRows call clears
        /// it and throws.
        /// </summary>
        bool userCancel;

        /// <summary>
        /// 8 * 1024 = 8192 bytes.
        /// </summary>
        private const int LOB_BLOCK_SIZE = 8 * 1024;

        internal readonly int pageSize;

        /// <summary>
        /// Static, so one counter is shared by every reader instance.
        /// </summary>
        static int sequenceNumber;
        
        /// <summary>
        /// Keep track of the validation of our reader as compared to the live connection it came supposedly from.
        /// </summary>
        int connectionCloseCount;

        /// <summary>
        /// While negative, IndeedRead fetches without consulting recordsAffected. From 0 upwards,
        /// each IndeedRead call compares it and then increments it.
        /// </summary>
        public int current_row;

        /// <summary>
        /// Checked by CheckState, which also clears it once the connection's close count has moved.
        /// </summary>
        bool isOpen;

        /// <summary>
        /// Finalizer: runs Close when the garbage collector reclaims a reader. It runs on the
        /// finalizer thread, not the thread that used the reader.
        /// </summary>
        ~PsqlDataReader()
        {
            Close();
        }

        /// <summary>
        /// Advances to the next row. A pending cancel is consumed and turned into a user-canceled
        /// exception. When current_row is below 0, the only test is that a native statement exists
        /// and its Fetch(1, true) succeeds. Otherwise current_row is compared with recordsAffected
        /// and then incremented. With recordsAffected 3 and current_row 0, three calls may fetch,
        /// and the fourth returns false without calling Fetch.
        /// </summary>
        bool IndeedRead()
        {
            if (userCancel)
            {
                // Clearing the flag before throwing means one cancel request raises exactly one
                // exception.
                userCancel = false;
                throw PsqlException.CreateFromReason(1013, PsqlExceptionReason.USER_CANCELED_OPERATION);
            }     
           
            if (current_row < 0)
            {
                return null != command.nativeStatement &&
                        command.nativeStatement.Fetch(1, true);
            }

            return current_row++ < recordsAffected &&
                        (null != command.nativeStatement &&
                        command.nativeStatement.Fetch(1, true));
        }

        /// <summary>
        /// Gets a value indicating whether the PsqlDataReader is closed.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.IsClosed"]/*' />
        override public bool IsClosed 
        {
            get 
            {
                // Open only while the connection is set and has not been closed since.
                if (connection != null && connectionCloseCount == connection.CloseCount)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets the number of rows inserted, updated, or deleted for insert, update, delete,
        /// and store procedure statements
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.RecordsAffected"]/*' />
        override public int RecordsAffected
        {
            get { return recordsAffected; }
        }

        /// <summary>
        /// Overridden from the <see cref='DbDataReader.HasRows'/>property to return
        /// true if the result set contains at least one row.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.HasRows"]/*' />
        override public bool HasRows
        {
            get 
            {
                // Kept only so that the trace exit can report the result.
                bool returnValue = false;
                int traceValue = 0;

                if (TraceLog.TraceLevel > 0)
                {
                    traceValue = TraceLog.LogEnter("DataReader::HasRows", this, new object[0]);
                }
 
                try
                {
                    // A closed or replaced connection is reported before any row check.
                    CheckState();

                    if (userCancel)
                    {
                        userCancel = false;
                        throw ErrorFactory.ReaderAlreadyActiveForConnection();
                    }

                    // Only a call that finds the state undetermined asks for rows. Later calls
                    // reuse the cached answer.
                    if (ErrorSeverity.Info == rowState)
                    {
                        // A schema-only execution is marked as having no rows without touching the
                        // session.
                        if (HasBehavior(CommandBehavior.SchemaOnly)) {
                            this.rowState = ErrorSeverity.Warning;
                        } else {
                            ServerConnection currentSession = session;
                            // The session object is locked while the native statement is asked, so
                            // other code locking the same object waits. The local copy makes sure
                            // the same object is released in finally.
                            System.Threading.Monitor.Enter(currentSession);
                            try
                            {
                                if (userCancel)
                                {
                                    userCancel = false;
                                    throw PsqlException.CreateFromReason(1013, PsqlExceptionReason.USER_CANCELED_OPERATION);
                                }
                                else if (null != command.nativeStatement) 
                                {
                                    // The native statement's answer fixes the cached state: true
                                    // gives Error (has rows), false gives Warning (no rows).
                                    if (command.nativeStatement.HasRows())
                                        this.rowState = ErrorSeverity.Error;
                                    else
                                        this.rowState = ErrorSeverity.Warning;
                                }
                                else
                                {
                                    // With no native statement, the result counts as having no
                                    // rows.
                                    this.rowState = ErrorSeverity.Warning;
                                }
                            }
                            finally
                            {
                                System.Threading.Monitor.Exit(currentSession);
                            }
                        }
                    }
        
                    // True only when the cached state is Error.
                    return returnValue = ErrorSeverity.Error == this.rowState;
                }
                finally
                {
                    if (TraceLog.TraceLevel > 0) 
                    {
                        TraceLog.LogExit("DataReader::HasRows", this, returnValue, traceValue, new object[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a DataTable that describes the column metadata of the <see cref='PsqlDataReader'/>.
        /// </summary>
        /// <returns>A <see cref='DataTable'/> that describes the column metadata.</returns>
        override public DataTable GetSchemaTable()
        {
            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetSchemaTable", this, new object[0]);
                        }
            try
            {
                // The schema table is built once and cached. Later calls return the same DataTable
                // object.
                if (null == tableSchema)
                {
                    CheckState();

                    int columnCount = FieldCount;

                    // With no columns nothing is built and tableSchema stays null. The method then
                    // returns null, and the next call tries again.
                    if (0 < columnCount)
                    {
                        DataTable schema = CommonHelpers.CreateSchemaTable(columnCount);
                        this.PopulateSchema(schema);
                        tableSchema = schema;
                    }
                }
            }
            finally
            {
                                if (TraceLog.TraceLevel > 0)
                                {
                                        TraceLog.LogExit("DataReader::GetSchemaTable", this, tableSchema, traceValue, new object[0]);
                                        // The table is logged in finally, so logging happens even
                                        // when building it threw, and the logged table may be
                                        // null.
                                        TraceLog.LogTable(tableSchema);
                                }
            }

            return tableSchema;
        }

        /// <summary>
        /// Gets a value that indicates the depth of nesting for the current row.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.Depth"]/*' />
        override public int Depth 
        {
            get 
            {
                CheckState();
                // An open reader always reports depth 0.
                return 0;
            }
        }

        /// <summary>
        /// Returns an IEnumerator that can be used to iterate through the rows in the data reader.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetEnumerator"]/*' />
        override public System.Collections.IEnumerator GetEnumerator()
        {
            // When the command ran with CloseConnection, DbEnumerator is told to close the reader
            // once enumeration ends.
            return new System.Data.Common.DbEnumerator(this, HasBehavior(System.Data.CommandBehavior.CloseConnection));
        }

        /// <summary>
        /// Returns the index value in the column collection with the specified name.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetOrdinal"]/*' />
        override public int GetOrdinal(string name) 
        {
            CheckState();
            CheckMetaData();

            // An unknown name gives -1 from fields, which becomes an out-of-range exception
            // instead of being returned.
            int ordinalValue = fields.GetOrdinal(name);
            if (ordinalValue == -1)
            {
                throw CommonHelper.ColumnIndexOutOfRange();
            }
            return ordinalValue;
        }

        /// <summary>
        /// Returns the value of the column at the specified ordinal, implemented by the provider.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.this"]/*' />
        override public object this[int i] 
        {
            get 
            {
                return GetValue(i);
            }
        }

        /// <summary>
        /// Returns the value of the column with the specified name, implemented by the provider.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.this1"]/*' />
        override public object this[string name] 
        {
            get 
            {
                // The name goes through GetOrdinal, so an unknown name throws before GetValue
                // runs.
                return GetValue(GetOrdinal(name));
            }
        }

        /// <summary>
        /// Gets the value of the specified column as a Boolean.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetBoolean"]/*' />
        override public bool GetBoolean(int i) 
        { 
            bool returnValue = false;
        
            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetBoolean", this, new object[] { i });
                        }

            try
            {
                CheckState();
                // The column index is used twice: to pick the field entry and as the argument to
                // its GetBoolean.
                returnValue = fields[i].GetBoolean(i);
                return returnValue;
            }
            finally
            {
                            if (TraceLog.TraceLevel > 0)
                                {
                                        TraceLog.LogExit("DataReader::GetBoolean", this, returnValue, traceValue, new object[0]);
                                }
            }
        }

        /// <summary>
        /// Gets the value of the specified column as a byte.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetByte"]/*' />
        override public byte GetByte(int i)
        {
            byte returnValue = 0;
            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetByte", this, new object[] { i });
                        }

            try
            {
                CheckState();
                returnValue = fields[i].GetByte(i);
                return returnValue;
            }
            finally
            {
                            if (TraceLog.TraceLevel > 0)
                                {
                                        TraceLog.LogExit("DataReader::GetByte", this, returnValue, traceValue, new object[0]);
                                }
            }
        }

        /// <summary>
        /// Reads a stream of bytes from the specified column, starting at location indicated by dataIndex into the buffer,
        /// starting at the location indicated by bufferIndex.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetBytes"]/*' />
        override public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            long returnValue = 0;

            int traceValue = 0;

            byte [] alobData = null;

            if (TraceLog.TraceLevel > 0)
            {
                traceValue = TraceLog.LogEnter("DataReader::GetBytes", this, new object[] { i, fieldOffset, buffer, bufferOffset, length });
            }

            try
            {
                CheckState();
                // CheckCursor throws when hasRows is false, so GetBytes needs a result that has
                // rows.
                CheckCursor();

                // Check the type of the data before we cast it
                object lob = command.nativeStatement.GetColumnValue(i);
                // The value may arrive as a whole byte array or as a LongDataReader, whose bytes
                // are read in full here. Any other type is rejected as an invalid cast.
                if (lob is byte[])
                {
                    alobData = (byte[]) lob;
                }
                else
                {
                    if (!(lob is LongDataReader))
                    {
                        throw CommonHelper.NewInvalidCastException();
                    }
                    alobData = ((LongDataReader)lob).ReadBytes();
                }

                // A null buffer asks only for the total length. The answer is 0 for null data, and
                // otherwise the full byte count whatever fieldOffset is.
                if (null == buffer)
                {
                    if (null == alobData)
                    {
                        length = 0;
                        return length;
                    }
                    //We are indicating how long this var byte is here
                    length = alobData.Length;
                    return length;
                }

                // Clamps the copy to what remains after fieldOffset. For 10 bytes of data,
                // fieldOffset 4 and length 8, length becomes 6 and six bytes are copied.
                if (alobData.Length - fieldOffset < length)
                {
                    length = (int)(alobData.Length - fieldOffset);
                }

                // A fieldOffset past the end gives a negative length; fieldOffset 12 on 10 bytes
                // gives -2. That case is rejected here.
                if (length < 0)
                {
                    throw CommonHelper.NewIndexOutOfRangeException();
                }
                // Rejects a length larger than the destination buffer, a bufferOffset outside
                // 0..buffer.Length, and a negative fieldOffset.
                if (length > buffer.Length || bufferOffset > buffer.Length || bufferOffset < 0 || fieldOffset < 0)
                {
                    throw CommonHelper.NewIndexOutOfRangeException();
                }
                // Copies from the fully read array. The return value is the number of bytes
                // copied.
                System.Array.Copy(alobData,(int)fieldOffset,buffer,bufferOffset,length);
                return length;
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                {
                    TraceLog.LogExit("DataReader::GetBytes", this, returnValue, traceValue, new object[0]);
                }
            }
        }

        /// <summary>
        /// Gets the value of the specified column as a single character.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetChar"]/*' />
        override public char GetChar(int i)
        {
            char returnValue = '\0';
            
            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetChar", this, new object[] { i });
                        }

            try
            {
                                CheckState();
                // Returns the first character of the value's string form. A value whose string
                // form is empty makes the [0] index throw IndexOutOfRangeException.
                return (fields[i].ReadValue(i).ToString()).ToCharArray()[0];
                        }
            finally
            {
                            if (TraceLog.TraceLevel > 0)
                                {
                                        TraceLog.LogExit("DataReader::GetChar", this, returnValue, traceValue, new object[0]);
                                }
            }
        }

        /// <summary>
        /// Gets the value of the specified column as a globally-unique identifier(GUID).
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetGuid"]/*' />
        override public Guid GetGuid(int i)
        {
            Guid returnValue = System.Guid.Empty;

            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetGuid", this, new object[] { i });
                        }

            try
            {
                                CheckState();
                                // Parses the value's string form, so the column may hold a GUID
                                // value or text in a layout the Guid constructor accepts. Other
                                // text raises FormatException.
                                returnValue = new Guid(fields[i].ReadValue(i).ToString());
                        }
            finally
            {
                            if (TraceLog.TraceLevel > 0)
                                {
                                        TraceLog.LogExit("DataReader::GetGuid", this, returnValue, traceValue, new object[0]);
                                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the value of the specified column as a 16-bit signed integer.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetInt16"]/*' />
        override public Int16 GetInt16(int i)
        {
            Int16 returnValue = 0;

            int traceValue = 0;
            if (TraceLog.TraceLevel > 0)
            {
                traceValue = TraceLog.LogEnter("DataReader::GetInt16", this, new object[] { i });
            }

            try
            {
                CheckState();
                // This getter checks both the connection state and the row state, then reads
                // straight from the native statement.
                CheckCursor();

                object obj = command.nativeStatement.GetColumnValue(i);

                // An Int16 is unboxed directly. Anything else goes through Convert.ToInt16, which
                // rounds fractional numbers and throws OverflowException outside -32768..32767;
                // 40000, for example, throws.
                if (obj is Int16)
                {
                    returnValue = (Int16)obj;
                }
                else
                {
                    returnValue = Convert.ToInt16(obj);
                }
                
            }
                        finally
                        {
                            if (TraceLog.TraceLevel > 0)
                                {
                                        TraceLog.LogExit("DataReader::GetInt16", this, returnValue, traceValue, new object[0]);
                                }
                        }
            return returnValue;
        }

        /// <summary>
        /// Gets the value of the specified column as a 32-bit signed integer.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetInt32"]/*' />
        override public Int32 GetInt32(int i)
        {
            Int32 returnValue = 0;

            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetInt32", this, new object[] { i });
                        }

            try
            {
                // This getter checks for rows first. With no rows and no cursor it raises an
                // invalid-operation error. With a cursor it runs CheckState first, so a closed
                // connection is reported ahead of the no-data error.
                if (!hasRows) 
                {
                    if (cursor == null)
                    {
                        throw CommonHelper.NewInvalidOperationException();
                    }
                    else
                    {
                        CheckState();
                        throw CommonHelper.DataReaderNoData();
                    }
                }

                // Reads from the native statement rather than through fields.
                object obj = command.nativeStatement.GetColumnValue(i);

                // Same unbox-or-convert rule as GetInt16, using the Int32 range.
                if (obj is Int32)
                {
                    returnValue = (Int32)obj;
                }
                else
                {
                    returnValue = Convert.ToInt32(obj);
                }
            }
                        finally
                        {
                            // The exit is logged whenever LogEnter returned a non-zero value.
                            if (traceValue != 0)
                                {
                                        TraceLog.LogExit("DataReader::GetInt32", this, returnValue, traceValue, new object[0]);
                                }
                        }
            return returnValue;
        }

        /// <summary>
        /// Gets the value of the specified column as a 64-bit signed integer.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetInt64"]/*' />
        override public Int64 GetInt64(int i)
        {
            Int64 returnValue = 0;

            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetInt64", this, new object[] { i });
                        }

            try
            {
                // Same row and connection checks as GetInt32.
                if (!hasRows) 
                {
                    if (cursor == null)
                    {
                        throw CommonHelper.NewInvalidOperationException();
                    }
                    else
                    {
                        CheckState();
                        throw CommonHelper.DataReaderNoData();
                    }
                }

                object obj = command.nativeStatement.GetColumnValue(i);

                // An Int64 is unboxed directly, and other values go through Convert.ToInt64.
                if (obj is Int64)
                {
                    returnValue = (Int64)obj;
                }
                else
                {
                    returnValue = Convert.ToInt64(obj);
                }
            }
                        finally
                        {
                            if (traceValue != 0)
                                {
                                        TraceLog.LogExit("DataReader::GetInt64", this, returnValue, traceValue, new object[0]);
                                }
                        }
            return returnValue;
        }

        /// <summary>
        /// Gets the value of the specified column as a single-precision floating point number.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetFloat"]/*' />
        override public float GetFloat(int i)
        {
            float returnValue = 0;
           
            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetFloat", this, new object[] { i });
                        }

            try
            {
                if (!hasRows) 
                {
                    if (cursor == null)
                    {
                        throw CommonHelper.NewInvalidOperationException();
                    }
                    else
                    {
                        CheckState();
                        throw CommonHelper.DataReaderNoData();
                    }
                }
                // Unlike the integer getters, the float value comes through the field collection,
                // not the native statement.
                returnValue = fields[i].GetFloat(i);
            }
            finally
            {
                            if (traceValue != 0)
                                {
                                        TraceLog.LogExit("DataReader::GetFloat", this, returnValue, traceValue, new object[0]);
                                }
            }
        
            return returnValue;
        }

        /// <summary>
        /// Gets the value of the specified column as a double-precision floating point number.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetDouble"]/*' />
        override public double GetDouble(int i)
        {
            double returnValue = 0;
            
            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetDouble", this, new object[] { i });
                        }

            try
            {
                if (!hasRows) 
                {
                    if (cursor == null)
                    {
                        throw CommonHelper.NewInvalidOperationException();
                    }
                    else
                    {
                        CheckState();
                        throw CommonHelper.DataReaderNoData();
                    }
                }

                // As in GetFloat, the value is read through the field collection.
                returnValue = fields[i].GetDouble(i);
            }
            finally
            {
                            if (traceValue != 0)
                                {
                                        TraceLog.LogExit("DataReader::GetDouble", this, returnValue, traceValue, new object[0]);
                                }
            }           
            return returnValue;
        }

        /// <summary>
        /// Gets the value of the specified column as a Decimal object.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetDecimal"]/*' />
        override public Decimal GetDecimal(int i)
        {
            Decimal returnValue = Decimal.Zero;
            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetDecimal", this, new object[] { i });
                        }

            try
            {
                if (!hasRows) 
                {
                    if (cursor == null)
                    {
                        throw CommonHelper.NewInvalidOperationException();
                    }
                    else
                    {
                        CheckState();
                        throw CommonHelper.DataReaderNoData();
                    }
                }

                // As in GetFloat, the value is read through the field collection.
                returnValue = fields[i].GetDecimal(i);
            }
            finally
            {
                            if (traceValue != 0)
                                {
                                        TraceLog.LogExit("DataReader::GetDecimal", this, returnValue, traceValue, new object[0]);
                                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the value of the specified column as a DateTime object.
        /// </summary>
        /// <included file='doc\PsqlDataReader.uex' path='docs/doc[@for="PsqlDataReader.GetDateTime"]/*' />
        override public DateTime GetDateTime(int i)
        {
            DateTime returnValue = System.DateTime.MinValue;
           
            int traceValue = 0;
                        if (TraceLog.TraceLevel > 0)
                        {
                                traceValue = TraceLog.LogEnter("DataReader::GetDateTime", this, new object[] { i });
                        }

            try
            {
                if (!hasRows) 
                {
                    if (cursor == null)
                    {
                        throw CommonHelper.NewInvalidOperationException();
                    }
                    else
                    {
                        CheckState();
                        throw CommonHelper.DataReaderNoData();
                    }
                }

                // The type of ReadColumn's result decides the path. Text is parsed with
                // DateTime.Parse under the current culture, and any other value must be a boxed
                // DateTime or the cast throws InvalidCastException. A null result throws on the
                // GetType call.
                object o = ReadColumn(i);
                // This logic is for auto cast data retrieval.
                if(o.GetType() == typeof(string)) 
                {
                    returnValue = DateTime.Parse(o.ToString());
                }
                else
                {
                    returnValue = (DateTime) o;
                }
            }
            finally
            {
                            if (traceValue != 0)
                                {
                                        TraceLog.LogExit("DataReader::GetDateTime", this, returnValue, traceValue, new object[0]);
                                }
            }
            return returnValue;
        }

        /// <summary>
        /// Writes the three-state flag into a DataRow as a Boolean: Error becomes true and Warning
        /// becomes false. Info leaves the column unchanged.
        /// </summary>
        static void SetValue(DataRow row, string column, ErrorSeverity value)
        {
            if (value != ErrorSeverity.Info) {
                row[column] = ErrorSeverity.Error == value;
            }
        }

        /// <summary>
        /// Lets other code request cancellation. IndeedRead and HasRows consume the flag.
        /// </summary>
        internal bool UserRequestCancel
        {
            get { return userCancel; }
            set { userCancel = value; }
        }

        internal ServerConnection Session 
        {
            get 
            {
                return session;
            }
        }

        /// <summary>
        /// Check to make sure the connection is open for business.
        /// </summary>
        void CheckState()
        {
            // A close count that differs from the snapshot means the connection was closed after
            // this reader was created. In that case the reader marks itself closed before the open
            // checks run. The isOpen check comes first, so a reader that was never opened reports
            // an invalid operation rather than a bad connection.
            if (connection!=null && connectionCloseCount != connection.CloseCount)
            {
                isOpen = false;
            }

            if (!isOpen)
            {
                throw CommonHelper.NewInvalidOperationException();
            }
            else if (connection == null || connection.State != System.Data.ConnectionState.Open)
            {
                throw CommonHelper.BadConnection();
            }
        }

        /// <summary>
        /// Check to make sure there is data to read.
        /// </summary>
        void CheckCursor()
        {
            // The typed getters that read the native statement rely on this check to refuse
            // reading when the result has no rows.
            if (!hasRows)
            {
                throw CommonHelper.DataReaderNoData();
            }
        }

        /// <summary>
        /// Reading this property fetches one row from the native statement before returning cursor,
        /// so each read moves the statement forward.
        /// </summary>
        CommandState CurrentCursor 
        {
            get 
            {
                command.nativeStatement.Fetch(1, true);
                return cursor;
            }
        }

        bool HasBehavior(CommandBehavior cmd_behavior)
        {
            // Bit test that is true only when every flag in the argument is set in the stored
            // behavior. With SchemaOnly | CloseConnection stored, asking for CloseConnection gives
            // true and asking for SequentialAccess gives false.
            return (cmd_behavior == (cmd_behavior & commandBehavior));
        }
    }

    /// <summary>
    /// A storage class to attach attributes to for intellisense purposes.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    sealed class LocalizedDescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        /// <summary>
        /// Becomes true on the first read of Description, after which the looked-up text has
        /// replaced the original value.
        /// </summary>
        bool replaced;

        /// <summary>
        /// Create this attribute with a default message.
        /// </summary>
        /// <param name="description"></param>
        public LocalizedDescriptionAttribute(string description) : base(description)
        {
        }

        /// <summary>
        /// Returns the description stored in this DescriptionAttribute.
        /// </summary>
        override public string Description 
        {
            get 
            {
                // The constructor text acts as a lookup key. The first Description read swaps in
                // the result of ResourceLookup.LookupMessage, and later reads return that stored
                // result without another lookup.
                if (!this.replaced) {
                    this.replaced = true;
                    DescriptionValue = ResourceLookup.LookupMessage(base.Description);
                }
                return base.Description;
            }
        }
    }

    /// <summary>
    /// A storage class to hold error messages from a SQL call.
    /// </summary>
    [Serializable]
    public sealed class PsqlError
    {
        internal const string footprint="$Revision$";

        string message;
        int number;
        int errorPosition;
        string sqlState;
        /// <summary>
        /// -1 means no row is linked to the error, and MarkFailedRow then marks nothing.
        /// </summary>
        int row = -1;

        /// <summary>
        /// Internal protect constructor.
        /// </summary>
        internal PsqlError() 
        {
        }

        internal PsqlError(Exception ex)
        {
            // Details are copied from a PsqlException. For any other exception only the message is
            // kept: number and errorPosition stay 0 and row stays -1. SQLState is not set by this
            // constructor in either case.
            if (ex is PsqlException) {
                PsqlException psqlEx = (PsqlException) ex;
                message = psqlEx.Message;
                number = psqlEx.Number;
                errorPosition = psqlEx.ErrorPosition;
                row = psqlEx.Row;
                return;
            }
            message = ex.Message;
        }

        public string Message
        {
            get
            {
                return message;
            }
        }

        public int Number
        {
            get
            {
                return number;
            }
        }

        internal int ErrorPosition
        {
            get
            {
                return errorPosition;
            }
        }

        internal int Row
        {
            get
            {
                return row;
            }
        }

        public string SQLState
        {
            get
            {
                return sqlState;
            }
        }

        internal void SetMessage(string message)
        {
            this.message = message;
        }

        internal void SetNumber(int number)
        {
            this.number = number;
        }

        internal void SetErrorPosition(int ePos)
        {
            errorPosition = ePos;
        }

        internal void SetSqlState(string sqlState)
        {
            this.sqlState = sqlState;
        }

        internal void SetRow(int row_offset)
        {
            row = row_offset;
        }

        /// <summary>
        /// Marks the row of this error as Failed in a caller's status array. A null array, or a row
        /// outside 0..Length-1, leaves everything unchanged. For example, row 2 with a 5-element
        /// array sets element 2, while the default row -1 sets nothing.
        /// </summary>
        internal void MarkFailedRow(PsqlRowStatus[] rowStatus)
        {
            if (null == rowStatus) {
                return;
            } 

            PsqlRowStatus rowstatus = PsqlRowStatus.Failed;
            if (row >= 0 && row < rowStatus.Length) {
                rowStatus[row] = rowstatus;
            }
        }
   }

    /// <summary>
    /// A collection of error messages.
    /// </summary>
    [Serializable()]
    public sealed class PsqlErrorCollection : System.Collections.ICollection
    {
        internal const string footprint="$Revision$";

        /// <summary>
        /// Every collection member forwards to this list. Items are stored as objects and cast back
        /// by the indexer.
        /// </summary>
        private System.Collections.ArrayList m_errorList = new System.Collections.ArrayList();

        public void CopyTo(System.Array array, int index) 
        {
            m_errorList.CopyTo(array, index);
        }

        public int Count 
        {
            get
            {
                return m_errorList.Count;
            }
        }

        public bool IsSynchronized 
        {
            get
            {
                // A list created with the plain ArrayList constructor is not synchronized, so this
                // reports false.
                return m_errorList.IsSynchronized;
            }
        }

        public object SyncRoot 
        {
            get
            {
                return m_errorList.SyncRoot;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_errorList.GetEnumerator();
        }

        /// <summary>
        /// The getter casts back to PsqlError. The setter stores whatever value it is given,
        /// including null.
        /// </summary>
        public PsqlError this[int index] {
            
            get 
            {
                return (PsqlError) m_errorList[index];
            }

            set 
            {
                m_errorList[index] = value;
            }
        }

        /// <summary>
        /// Returns the index at which the error was stored, which equals the count before the add.
        /// </summary>
        internal int Add(PsqlError error) 
        {
            return m_errorList.Add(error);
        }
   }
}
