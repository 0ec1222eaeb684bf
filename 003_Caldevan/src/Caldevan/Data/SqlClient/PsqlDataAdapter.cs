/*
 * Adapts DbDataAdapter to the Psql command types: the four command properties and both row events
 * are retyped to Psql classes, and the batch-update hooks hand their work to a CommandContext.
 * When Update batches rows, the base class calls InitializeBatching first, then AddToBatch and
 * GetBatchedParameter per row, ClearBatch after each batch and TerminateBatching at the end. All
 * of these hooks use the single m_BatchCommand field, so it must be built before the others run.
 * Row event handlers are kept in the inherited Events list under two static keys, and each hook
 * wraps its work in trace enter/exit calls when tracing is on.
 */
using System.Data.Common;
using System.Data;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// A Psql data adapter. It abstracts a very rudimentary
    /// implementation supporting a tight readonly loop using the SqlDataReader.
    /// </summary>
    public sealed class PsqlDataAdapter : DbDataAdapter, IDbDataAdapter 
    {
        internal const string RevisionTag = "$Revision$";
        
        /// <summary>
        /// Created in InitializeBatching and disposed and cleared in TerminateBatching; AddToBatch,
        /// ClearBatch and GetBatchedParameter dereference it without a null check.
        /// </summary>
        private CommandContext m_BatchCommand;
        /// <summary>
        /// Starts at 1, which the base class treats as sending each row on its own, so batching
        /// stays off until UpdateBatchSize is changed.
        /// </summary>
        private int m_updateBatchSize = 1;
        #region Constructors.
        public PsqlDataAdapter() : base() 
        {
            m_updateBatchSize = 1;
        }

        public PsqlDataAdapter(PsqlCommand selectCommand) : base() 
        {
            SelectCommand = selectCommand;
        }

        /// <summary>
        /// The connection is only created from the string, not opened; the adapter reaches it only
        /// through SelectCommand.
        /// </summary>
        public PsqlDataAdapter(string selectCommandText, string selectConnectionString) : base() 
        {
            PsqlConnection conn = new PsqlConnection(selectConnectionString);
            PsqlCommand cmd = new PsqlCommand(selectCommandText, conn);
            SelectCommand = cmd;
        }

        public PsqlDataAdapter(string selectCommandText, PsqlConnection selectConnection) : base() 
        {
            PsqlCommand selectCommand = new PsqlCommand(selectCommandText, selectConnection);
            SelectCommand = selectCommand;
        }
        #endregion
        
        #region IDbDataAdapter

        /// <summary>
        /// The getter uses "as", so a command of another type stored through the base class reads
        /// back as null here; the other three properties behave the same way.
        /// </summary>
        public new PsqlCommand SelectCommand {
            get { return base.SelectCommand as PsqlCommand; }
            set { base.SelectCommand = value; }
        }

        public new  PsqlCommand InsertCommand {
            get { return base.InsertCommand as PsqlCommand; }
            set { base.InsertCommand = value; }
        }

        public new  PsqlCommand UpdateCommand {
            get { return base.UpdateCommand as PsqlCommand; }
            set { base.UpdateCommand = value; }
        }

        public new  PsqlCommand DeleteCommand {
            get { return base.DeleteCommand as PsqlCommand; }
            set { base.DeleteCommand = value; }
        }

        /// <summary>
        /// Both factories produce the Psql argument types, which OnRowUpdating and OnRowUpdated
        /// require before they call any handler.
        /// </summary>
        override protected RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) {
            return new PsqlRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
        }

        override protected RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) {
            return new PsqlRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
        }

        override protected void OnRowUpdating(RowUpdatingEventArgs value) 
        {
            // Events holds null when nothing is subscribed; arguments of any other type are
            // dropped without calling the handler.
            PsqlRowUpdatingEventHandler handler = (PsqlRowUpdatingEventHandler)Events[EventRowUpdating];
            if ((null != handler) && (value is PsqlRowUpdatingEventArgs)) 
            {
                handler(this, (PsqlRowUpdatingEventArgs)value);
            }
        }

        override protected void OnRowUpdated(RowUpdatedEventArgs value) 
        {
            PsqlRowUpdatedEventHandler handler = (PsqlRowUpdatedEventHandler)Events[EventRowUpdated];
            if ((null != handler) && (value is PsqlRowUpdatedEventArgs)) 
            {
                handler(this, (PsqlRowUpdatedEventArgs)value);
            }
        }

        public event PsqlRowUpdatingEventHandler RowUpdating 
        {
            add 
            {
                // When the new handler belongs to a PsqlCommandBuilder, a builder delegate already
                // in the list is removed first, so adding builders one after another leaves just
                // one attached.
                PsqlRowUpdatingEventHandler handler = (PsqlRowUpdatingEventHandler)Events[EventRowUpdating];
                if ((null != handler) && (value.Target is PsqlCommandBuilder)) {
                    PsqlRowUpdatingEventHandler builderHandler = (PsqlRowUpdatingEventHandler)CommonUtilities.FindDbCommandBuilderDelegate(handler);
                    if (builderHandler != null) {
                        // remove handler prior to adding
                        Events.RemoveHandler(EventRowUpdating, builderHandler);
                    }
                }
                Events.AddHandler(EventRowUpdating, value);
            }
            remove 
            {
                Events.RemoveHandler(EventRowUpdating, value);
            }
        }

        public event PsqlRowUpdatedEventHandler RowUpdated 
        {
            add { Events.AddHandler(EventRowUpdated, value); }
            remove { Events.RemoveHandler(EventRowUpdated, value); }
        }

        /// <summary>
        /// Initializes batch processing support
        /// </summary>
        override protected void InitializeBatching() 
        {
            // A cookie of 0 means tracing was off at entry, so the finally block skips the exit
            // trace.
            int logcookie = 0;
            if (DiagnosticTrace.TraceLevel > 0) 
                logcookie = DiagnosticTrace.TraceEnter("DataAdapter::InitializeBatching", this);
            try {
                // Picks the first non-null of Update, Insert, Delete, Select; for example, an
                // adapter with only InsertCommand and SelectCommand builds its context from
                // InsertCommand, and with none set the context gets null.
                PsqlCommand command = UpdateCommand;
                if (null == command) {
                    command = InsertCommand;
                    if (null == command) {
                        command = DeleteCommand;
                        if (null == command) {
                            command = SelectCommand;
                        }
                    }
                }
                m_BatchCommand = new CommandContext(command);
            } finally { 
                if (logcookie != 0)
                    DiagnosticTrace.TraceExit("DataAdapter::InitializeBatching", this, null, logcookie);
            }
        }

        /// <summary>
        /// Adds a PsqlCommand for batching execution
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        override protected int AddToBatch(IDbCommand command) 
        {
            int commandIdentifier = 0;
            int logcookie = 0;
            if (DiagnosticTrace.TraceLevel > 0) {
                logcookie = DiagnosticTrace.TraceEnter("DataAdapter::AddToBatch", this);
                // Logs the command being batched, but only when tracing is on.
                DiagnosticTrace.a((DbCommand)command);
            }
            try {
                // The cast throws InvalidCastException for commands that are not PsqlCommand; the
                // identifier returned by the context is what the base class later passes to
                // GetBatchedParameter.
                commandIdentifier = m_BatchCommand.a((PsqlCommand)command);
            } finally {
                if (logcookie!= 0)
                    DiagnosticTrace.TraceExit("DataAdapter::AddToBatch", this, commandIdentifier, logcookie);
            }
            return commandIdentifier;
        }

        /// <summary>
        /// Removes previously added batched commands
        /// </summary>
        override protected void ClearBatch() 
        {
            int logcookie = 0;
            if (DiagnosticTrace.TraceLevel > 0) 
                logcookie = DiagnosticTrace.TraceEnter("DataAdapter::ClearBatch", this);
            try {
                // Empties the commands gathered so far but keeps the context for the next batch.
                m_BatchCommand.j();
            } finally { 
                if (logcookie != 0)
                    DiagnosticTrace.TraceExit("DataAdapter::ClearBatch", this, null, logcookie);
            }
        }

        /// <summary>
        /// Clean-up any resources used for batch processing support
        /// </summary>
        override protected void TerminateBatching() 
        {
            int logcookie = 0;
            if (DiagnosticTrace.TraceLevel > 0) 
                logcookie = DiagnosticTrace.TraceEnter("DataAdapter::TerminateBatching", this);
            try {
                // The null check lets TerminateBatching run when InitializeBatching never did, or
                // run twice.
                if (null != m_BatchCommand) {
                    m_BatchCommand.Dispose();
                    m_BatchCommand = null;
                }
            } finally { 
                if (logcookie != 0)
                    DiagnosticTrace.TraceExit("DataAdapter::TerminateBatching", this, null, logcookie);
            }
        }

		/// <summary>
		/// Looks up one parameter of a batched command, using the identifier from AddToBatch and
		/// the parameter index within that command.
		/// </summary>
		override protected IDataParameter GetBatchedParameter(int commandIdentifier, int parameterIndex) 
        {
            DbParameter parameter = null;
            int logcookie = 0;
            if (DiagnosticTrace.TraceLevel > 0) {
                logcookie = DiagnosticTrace.TraceEnter("DataAdapter::GetBatchedParameter", this, commandIdentifier, parameterIndex);
            }
            try {
                parameter = m_BatchCommand.a(commandIdentifier, parameterIndex);
            } finally { 
                if (logcookie != 0)
                    DiagnosticTrace.TraceExit("DataAdapter::GetBatchedParameter", this, parameter, logcookie);
            }
            return parameter;
        }
        #endregion

        /// <summary>
        /// Get/Set the number of batched commands that are processed at a time in batch updates.
        /// </summary>
        override public int UpdateBatchSize {
            get { return m_updateBatchSize; }
            set {
                // Only negative sizes are rejected; 0 and any value above 1 are stored as given
                // and left to the base class to interpret.
                if (value <0) {
                    throw DataAccess.Common.ErrorFactory.p("UpdateBatchSize");
                }
                m_updateBatchSize = value;
            }
        }

        /// <summary>
        /// These keys are static and shared by every adapter, while each adapter keeps its own
        /// Events list, so handlers never leak between instances.
        /// </summary>
        private static readonly object EventRowUpdated = new object();
        private static readonly object EventRowUpdating = new object();
    }

    public class PsqlRowUpdatingEventArgs : RowUpdatingEventArgs 
    {
        public PsqlRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) : base(row, command, statementType, tableMapping) {}

        /// <summary>
        /// The getter uses a direct cast, so a command that is not a PsqlCommand throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        public new PsqlCommand Command 
        {
            get { return(PsqlCommand)base.Command;  }
            set { base.Command = value;             }
        }
    }

    public class PsqlRowUpdatedEventArgs : RowUpdatedEventArgs 
    {
        public PsqlRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) : base(row, command, statementType, tableMapping) {}
        /// <summary>
        /// Only a getter is offered, with the same throwing cast; setting the command requires the
        /// base type.
        /// </summary>
        public new PsqlCommand Command {
            get { return (PsqlCommand)base.Command; }
        }
    }
}
