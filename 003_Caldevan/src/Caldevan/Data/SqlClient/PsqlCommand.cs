/*
 * Implements an ADO.NET DbCommand for the Psql provider. It holds command text, type, timeout,
 * parameters, connection and transaction, and checks that state before each execute. Each execute
 * locks the connection's ServerConnection session and hands the work to an internal routine,
 * retrying once on one specific error number. Helpers split multi-statement text, rewrite !!name!!
 * markers into ? placeholders with a matching cloned parameter list, and append a ROWID column to
 * SELECT statements. A weak reference to the last opened reader makes any new execute or Prepare
 * throw while that reader is still reachable.
 */
using System;
using System.Data;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using DataAccess.Common;
using Sql.Parser;
using Caldevan.Data.SqlClient.Protocol;
namespace Caldevan.Data.SqlClient
{
  [DefaultEvent("RecordsAffected")]
  public sealed partial class PsqlCommand :
    DbCommand, ICloneable
  {
    internal const string RevisionTag = "$Revision$";
    private string commandText;
    /// <summary>
    /// Set by ReplaceNamedMarkers: the text with each !!name!! marker replaced by "?", or the
    /// unchanged text when it has no markers.
    /// </summary>
    internal string parsedText;
    private int commandTimeout;
    private bool commandTimeoutSet;
    private CommandType commandType;
    private bool designTimeInvisible;
    /// <summary>
    /// Taken from the static counter with Interlocked.Increment, so commands built at the same time
    /// on different threads still get distinct numbers, starting at 1.
    /// </summary>
    internal readonly int InstanceNumber;
    private static int instanceCounter;
    private UpdateRowSource updatedRowSource;
    private PsqlTransaction transaction;
    private PsqlConnection connection;
    private PsqlParameterCollection parameterCollection;
    internal bool isSealed = false;
    private PsqlParameterCollection batchParameters;
    private PsqlParameterCollection rewrittenParameters;
    private CommandSession commandSession;
    internal ILnaSession activeCursor;
    private bool isBatch;
    private bool addRowid;
    private PsqlRowStatus[] arrayBindStatus;
    private int rowsAffected;
    private CommandSignature signature;
        /// <summary>
        /// Defaults to int.MaxValue until RowSetSize is set; the setter rejects only negative
        /// values.
        /// </summary>
        private int rowSetSize = int.MaxValue;
        private bool internalFlag = false;
        private bool rowSetSizeSet = false;
        /// <summary>
        /// Starts empty, so the per-statement loop in ExecuteNonQuery runs zero times until this
        /// array is filled.
        /// </summary>
        private string[] statements = new string[0];
    private int arrayBindCount;
    /// <summary>
    /// Weak, so the command does not keep a reader alive; OpenReader returns null once the reader
    /// has been collected.
    /// </summary>
    private WeakReference openReaderReference;
        private int[] statementMap;
        private int statementIndex = 0;
    /// <summary>
    /// Set to 1 by ExecuteScalar and ExecuteReader before they execute; ExecuteNonQuery reads it
    /// after its first internal call to choose between a single run and the per-statement loop.
    /// </summary>
    private int executionMode = 0;
    private int pendingCount = 0;
    private int batchParameterCount = 0;
    private bool isPrepared = false;
    internal CursorRequest nativeHandle;
        private PsqlStatementCacheBehavior statementCacheBehavior;
    private TimeKind timeKind = TimeKind.DateTime;
    private bool parameterModeSet = false;
    private CommonParameterMode parameterMode = CommonParameterMode.ANSI;
    private bool isLnaStoredProcedure = false;

    /// <summary>
    /// Defaults are Text type, empty text, a 30 second timeout and UpdateRowSource.Both. Component
    /// declares a finalizer, and SuppressFinalize keeps this object off the finalization queue.
    /// </summary>
    public PsqlCommand()
    {
      this.commandType = CommandType.Text;
      this.commandText = string.Empty;
      this.commandTimeout = 30;
      this.updatedRowSource = UpdateRowSource.Both;
      this.InstanceNumber = Interlocked.Increment(ref PsqlCommand.instanceCounter);
      this.internalFlag = false;
      this.IsLNASP = false;
      GC.SuppressFinalize((object) this);
    }

    public PsqlCommand(string commandText)
      : this()
    {
      this.CommandText = commandText;
    }

    public PsqlCommand(string commandText, PsqlConnection connection)
      : this()
    {
      this.CommandText = commandText;
      this.Connection = connection;
    }

    public PsqlCommand(string commandText, PsqlConnection connection, PsqlTransaction transaction)
      : this()
    {
      this.CommandText = commandText;
      this.Connection = connection;
      this.Transaction = transaction;
    }

    /// <summary>
    /// Copies settings and the connection and transaction references, and clones each parameter so
    /// the copy's parameters can change without touching the source. Signature, prepared state,
    /// batch state, array-bind status, timeKind, IsLNASP and the open reader are not copied.
    /// </summary>
    internal PsqlCommand(PsqlCommand source)
      : this()
    {
      this.commandText = source.commandText;
      this.commandType = source.commandType;
      this.commandTimeout = source.commandTimeout;
      this.commandTimeoutSet = source.commandTimeoutSet;
      this.updatedRowSource = source.updatedRowSource;
      this.designTimeInvisible = source.designTimeInvisible;
      this.addRowid = source.addRowid;
      this.arrayBindCount = source.arrayBindCount;
      this.rowSetSize = source.rowSetSize;
      this.statementCacheBehavior = source.statementCacheBehavior;
      this.internalFlag = source.internalFlag;
      this.connection = source.connection;
      this.transaction = source.transaction;
      PsqlParameterCollection parameters = source.parameterCollection;
      if (parameters != null && parameters.Count > 0)
      {
        IEnumerator enumerator = parameters.GetEnumerator();
        // Reuses the variable for the target collection after the enumerator over the source was
        // taken; the Parameters getter creates that collection on first access.
        parameters = this.Parameters;
        try
        {
          while (enumerator.MoveNext())
          {
            // Each source parameter must implement ICloneable, or this cast throws
            // InvalidCastException.
            ICloneable current = (ICloneable) enumerator.Current;
            parameters.Add(current.Clone());
          }
        }
        finally
        {
          if (enumerator is IDisposable disposable)
            disposable.Dispose();
        }
      }
      // Copied through the fields so parameterModeSet keeps the source's value; the ParameterMode
      // setter would always force it to true.
      this.parameterModeSet = source.parameterModeSet;
      this.parameterMode = source.parameterMode;
    }

    [DefaultValue(true)]
    [DesignOnly(true)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override bool DesignTimeVisible
    {
      get
      {
        // Stored inverted so the field's default of false means visible, which matches
        // DefaultValue(true).
        return !this.designTimeInvisible;
      }
      set
      {
        this.designTimeInvisible = !value;
        // Makes designers re-read the component's properties after visibility changes.
        TypeDescriptor.Refresh((object) this);
      }
    }

    public override UpdateRowSource UpdatedRowSource
    {
      get
      {
        return this.updatedRowSource;
      }
      set
      {
        // Only the four defined UpdateRowSource values are accepted; any other cast integer throws
        // the error factory's exception.
        switch (value)
        {
          case UpdateRowSource.None:
          case UpdateRowSource.OutputParameters:
          case UpdateRowSource.FirstReturnedRecord:
          case UpdateRowSource.Both:
            this.updatedRowSource = value;
            break;
          default:
            throw DataAccess.Common.ErrorFactory.a(value);
        }
      }
    }

    public PsqlStatementCacheBehavior StatementCacheBehavior
    {
      get
      {
        return this.statementCacheBehavior;
      }
      set
      {
        // Values outside the three defined cache behaviors throw, so the field only ever holds a
        // named member.
        switch (value)
        {
          case PsqlStatementCacheBehavior.Default:
          case PsqlStatementCacheBehavior.AlwaysPrepare:
          case PsqlStatementCacheBehavior.NeverPrepare:
            this.statementCacheBehavior = value;
            break;
          default:
            throw DataAccess.Common.ErrorFactory.p("CommandCache");
        }
      }
    }

    public override string CommandText
    {
      get
      {
        return this.commandText;
      }
      set
      {
        // Null is stored as the empty string, so the getter never returns null and
        // CheckCommandText sees length 0.
        this.commandText = value == null ? string.Empty : value;
      }
    }

    internal CommonParameterMode ParameterMode
    {
      get
      {
        return this.parameterMode;
      }
      set
      {
        // Marking the mode as set lets it be told apart from the ANSI default held in the field.
        this.parameterMode = value;
        this.parameterModeSet = true;
      }
    }

    internal TokenType ParserDialect
    {
      get
      {
        // ANSI maps to TokenType.EndOfInput; every other mode maps to TokenType.Keyword.
        return this.ParameterMode == CommonParameterMode.ANSI ? TokenType.EndOfInput : TokenType.Keyword;
      }
    }

    public bool BindByName
    {
      get
      {
        return this.ParameterMode == CommonParameterMode.NativeByName;
      }
      set
      {
        // Both values go through ParameterMode, so setting BindByName to either true or false
        // marks the mode as explicitly set; false always selects ANSI.
        if (value)
          this.ParameterMode = CommonParameterMode.NativeByName;
        else
          this.ParameterMode = CommonParameterMode.ANSI;
      }
    }

    public bool TimeSpanType
    {
      get
      {
        return this.timeKind == TimeKind.TimeSpan;
      }
      set
      {
        // Only switches TimeSpan handling on: assigning false returns early, so once true it stays
        // true for this command.
        if (!value)
          return;
        this.timeKind = TimeKind.TimeSpan;
      }
    }

    public bool IsLNASP
    {
      get
      {
        return this.isLnaStoredProcedure;
      }
      set
      {
        this.isLnaStoredProcedure = value;
      }
    }

    public bool AddRowid
    {
      get
      {
        return this.addRowid;
      }
      set
      {
        this.addRowid = value;
      }
    }

    public int ArrayBindCount
    {
      get
      {
        return this.arrayBindCount;
      }
      set
      {
        // Not validated; SetRowStatus sizes the status array from this value on its first call.
        this.arrayBindCount = value;
      }
    }

    public PsqlRowStatus[] ArrayBindStatus
    {
      get
      {
        return this.arrayBindStatus;
      }
    }

    public override int CommandTimeout
    {
      get
      {
        return this.commandTimeout;
      }
      set
      {
        // Zero is accepted and only negative values throw; commandTimeoutSet records that the
        // value was set explicitly rather than left at the default of 30.
        if (value < 0)
          throw DataAccess.Common.ErrorFactory.ar();
        this.commandTimeout = value;
        this.commandTimeoutSet = true;
      }
    }

    public override CommandType CommandType
    {
      get
      {
        return this.commandType;
      }
      set
      {
        // Only Text, TableDirect and StoredProcedure are accepted; other values throw.
        if (value != CommandType.Text && value != CommandType.TableDirect && value != CommandType.StoredProcedure)
          throw DataAccess.Common.ErrorFactory.a(value);
        this.commandType = value;
      }
    }

    public PsqlParameterCollection Parameters
    {
      get
      {
        // Created on first access; DbParameterCollection returns this same instance.
        if (this.parameterCollection == null)
          this.parameterCollection = new PsqlParameterCollection();
        return this.parameterCollection;
      }
    }

    public PsqlConnection Connection
    {
      get
      {
        return this.connection;
      }
      set
      {
        this.connection = value;
      }
    }

    public PsqlTransaction Transaction
    {
      get
      {
        return this.transaction;
      }
      set
      {
        this.transaction = value;
      }
    }

    public int RowSetSize
    {
      get
      {
        return this.rowSetSize;
      }
      set
      {
        // Only negative values are rejected, so 0 is accepted; rowSetSizeSet records an explicit
        // setting.
        if (value < 0 || value > int.MaxValue)
          throw DataAccess.Common.ErrorFactory.p("RowSetSize");
        this.rowSetSizeSet = true;
        this.rowSetSize = value;
      }
    }

    /// <summary>
    /// Does nothing unless a connection exists and is Open. It flags the open reader, if any, with
    /// UserRequestCancel and then calls Touch on the session. Any exception is logged quietly and
    /// not rethrown, so Cancel never fails for the caller.
    /// </summary>
    public override void Cancel()
    {
      int traceId = 0;
      if (DiagnosticTrace.TraceLevel > 0)
        traceId = DiagnosticTrace.TraceEnter("Command::Cancel", (object) this, new object[0]);
      try
      {
        if (this.connection == null || this.connection.State != ConnectionState.Open)
          return;
        PsqlDataReader openReader = this.OpenReader;
        if (openReader != null)
          openReader.UserRequestCancel = true;
        this.Session.Touch();
      }
      catch (Exception ex)
      {
        DiagnosticTrace.LogExceptionQuietly(ex);
      }
      finally
      {
        if (DiagnosticTrace.TraceLevel > 0)
          DiagnosticTrace.TraceExit("Command::Cancel", (object) this, (object) null, traceId, new object[0]);
      }
    }

    /// <summary>
    /// A different collection replaces the previous one, and the previous collection is cleared
    /// first. A bnparms of 0 means "all of them": BatchSetParms(p, 0, 0) with p.Count of 5 leaves
    /// batchParameterCount at 5.
    /// </summary>
    public void BatchSetParms(PsqlParameterCollection BatchParams, int bstart, int bnparms)
    {
      if (this.batchParameters != null && this.batchParameters != BatchParams)
        this.batchParameters.Clear();
      this.batchParameters = BatchParams;
      this.isBatch = true;
      this.batchParameterCount = bnparms;
      if (bnparms != 0)
        return;
      this.batchParameterCount = BatchParams.Count;
    }

    public override int ExecuteNonQuery()
    {
      int traceId = 0;
      int total = 0;
      PsqlDataReader reader = (PsqlDataReader) null;
      if (DiagnosticTrace.TraceLevel > 0)
      {
        traceId = DiagnosticTrace.TraceEnter("Command::ExecuteNonQuery", (object) this, new object[0]);
        DiagnosticTrace.a((DbCommand) this);
      }
      try
      {
        // The checks run in this order; CheckTransaction dereferences the connection, so
        // CheckConnection must come first.
        this.CheckConnection();
        this.CheckTransaction();
        this.CheckNoOpenReader();
        this.CheckCommandText();
        ServerConnection session = this.connection.Session;
        // Locking the connection's session serializes every execute path in this class on the same
        // connection, so parameter and signature state are not changed halfway through by another
        // thread.
        lock (session)
        {
          try
          {
            if (this.signature != null)
            {
              // A cached signature for different text or type is dropped, and the parameters'
              // binding state and column context are replaced with empty lists so stale binding
              // information is not reused.
              if (!this.signature.MatchesCommand(this.commandText, this.commandType))
              {
                this.signature = (CommandSignature) null;
                this.Parameters.lnaState = new BoundParameterList();
                this.Parameters.lnaContext = new ColumnDescriptorList();
              }
            }
            reader = this.a(true, CommandBehavior.Default, false, -1);
            // In mode 1 one more internal call runs and its rowsAffected is the total; otherwise
            // each entry of statements runs in turn.
            if (this.executionMode == 1)
            {
              reader = this.a(false, CommandBehavior.Default, false, -1);
              total += this.rowsAffected;
            }
            else
            {
              this.statementIndex = 0;
              while (this.statementIndex < this.statements.Length)
              {
                // Blank or whitespace-only entries are skipped. For statements {"A", " ", "B"}
                // only indices 0 and 2 run, and total is the sum of their two rowsAffected values.
                if (!string.IsNullOrEmpty(this.statements[this.statementIndex].Trim()))
                {
                  reader = this.a(false, CommandBehavior.Default, false, this.statementIndex);
                  total += this.rowsAffected;
                  // Reset after each statement so the next one starts without the previous
                  // statement's signature or parameter binding state.
                  this.signature = (CommandSignature) null;
                  this.Parameters.lnaState = new BoundParameterList();
                  this.Parameters.lnaContext = new ColumnDescriptorList();
                }
                ++this.statementIndex;
              }
            }
            // Reset so a later call starts again from the first statement.
            this.statementIndex = 0;
          }
          catch (PsqlException ex)
          {
            // For error number 3113, when aj() on the session returns true, the work is retried
            // once; an exception from the retry is not caught here. Any other error goes to
            // connection.a and is rethrown with throw;, which keeps the original stack trace.
            if (ex.Number == 3113 && this.Session.aj())
            {
              reader = this.a(false, CommandBehavior.Default, false, -1);
              total += this.rowsAffected;
            }
            else
            {
              this.connection.a(ex);
              throw;
            }
          }
        }
      }
      finally
      {
        if (DiagnosticTrace.TraceLevel > 0)
          DiagnosticTrace.TraceExit("Command::ExecuteNonQuery", (object) this, (object) total, traceId, new object[0]);
        // The last reader is closed even when an exception is leaving the method, so a failed call
        // cannot leave an open reader behind.
        if (reader != null)
          reader.Close();
      }
      return total;
    }

    /// <summary>
    /// Returns the first column of the first row found. Result sets without rows are skipped
    /// through NextResult, and null (not DBNull) is returned when no result set has a row. The
    /// reader is always closed before returning.
    /// </summary>
    public override object ExecuteScalar()
    {
      object obj = (object) null;
      int traceId = 0;
      if (DiagnosticTrace.TraceLevel > 0)
      {
        traceId = DiagnosticTrace.TraceEnter("Command::ExecuteScalar", (object) this, new object[0]);
        DiagnosticTrace.a((DbCommand) this);
      }
      try
      {
        this.CheckConnection();
        this.CheckTransaction();
        this.CheckNoOpenReader();
        this.CheckCommandText();
        PsqlDataReader reader;
        ServerConnection session = this.connection.Session;
        lock (session)
        {
          try
          {
            this.executionMode = 1;
            reader = this.a(false, CommandBehavior.SingleRow, true, -1);
          }
          catch (PsqlException ex)
          {
            if (ex.Number == 3113 && this.Session.aj())
            {
              this.executionMode = 1;
              reader = this.a(false, CommandBehavior.SingleRow, true, -1);
            }
            else
            {
              this.connection.a(ex);
              throw;
            }
          }
          try
          {
            obj = (object) null;
            do
            {
              // Breaks at the first row, so later rows and result sets are never read.
              if (reader.Read())
              {
                obj = reader[0];
                break;
              }
            }
            while (reader.NextResult());
          }
          finally
          {
            reader.Close();
          }
        }
      }
      finally
      {
        if (DiagnosticTrace.TraceLevel > 0)
          DiagnosticTrace.TraceExit("Command::ExecuteScalar", (object) this, obj, traceId, new object[0]);
      }
      return obj;
    }

    /// <summary>
    /// Only checks the connection, transaction and open reader, then sets isPrepared; no statement
    /// is sent to the server here and the command text is not checked.
    /// </summary>
    public override void Prepare()
    {
      int traceId = 0;
      if (DiagnosticTrace.TraceLevel > 0)
      {
        traceId = DiagnosticTrace.TraceEnter("Command::Prepare", (object) this, new object[0]);
        DiagnosticTrace.a((DbCommand) this);
      }
      try
      {
        this.CheckConnection();
        this.CheckTransaction();
        this.CheckNoOpenReader();
        this.isPrepared = true;
      }
      finally
      {
        if (DiagnosticTrace.TraceLevel > 0)
          DiagnosticTrace.TraceExit("Command::Prepare", (object) this, (object) null, traceId, new object[0]);
      }
    }

    public PsqlParameter CreateParameter()
    {
      return new PsqlParameter();
    }

    public PsqlDataReader ExecuteReader()
    {
      return this.ExecuteReader(CommandBehavior.Default);
    }

    /// <summary>
    /// Unlike ExecuteNonQuery and ExecuteScalar, the reader is returned open and the caller owns
    /// closing it. It uses the same single retry on error 3113.
    /// </summary>
    public PsqlDataReader ExecuteReader(CommandBehavior behavior)
    {
      PsqlDataReader reader = (PsqlDataReader) null;
      int traceId = 0;
      if (DiagnosticTrace.TraceLevel > 0)
      {
        traceId = DiagnosticTrace.TraceEnter("Command::ExecuteReader", (object) this, new object[1]
        {
          (object) ("CommandBehavior." + behavior.ToString())
        });
        DiagnosticTrace.a((DbCommand) this);
      }
      try
      {
        this.CheckConnection();
        this.CheckTransaction();
        this.CheckNoOpenReader();
        this.CheckCommandText();
        ServerConnection session = this.connection.Session;
        lock (session)
        {
          try
          {
            this.executionMode = 1;
            reader = this.a(false, behavior, true, -1);
          }
          catch (PsqlException ex)
          {
            if (ex.Number == 3113 && session.aj())
            {
              reader = this.a(false, behavior, true, -1);
            }
            else
            {
              this.connection.a(ex);
              throw;
            }
          }
        }
      }
      finally
      {
        if (DiagnosticTrace.TraceLevel > 0)
        {
          DiagnosticTrace.TraceExit("Command::ExecuteReader", (object) this, (object) reader, traceId, new object[0]);
          DiagnosticTrace.a((DbDataReader) reader);
        }
      }
      return reader;
    }

    /// <summary>
    /// Delegates to the copy constructor, so the clone shares the connection and transaction but
    /// owns cloned parameters.
    /// </summary>
    object ICloneable.Clone()
    {
      PsqlCommand psqlCommand = (PsqlCommand) null;
      int traceId = 0;
      if (DiagnosticTrace.TraceLevel > 0)
      {
        traceId = DiagnosticTrace.TraceEnter("Command::Clone", (object) this, new object[0]);
        DiagnosticTrace.a((DbCommand) this);
      }
      try
      {
        psqlCommand = new PsqlCommand(this);
      }
      finally
      {
        if (DiagnosticTrace.TraceLevel > 0)
          DiagnosticTrace.TraceExit("Command::Clone", (object) this, (object) psqlCommand, traceId, new object[0]);
      }
      return (object) psqlCommand;
    }

    protected override DbParameter CreateDbParameter()
    {
      return (DbParameter) new PsqlParameter();
    }

    protected override DbConnection DbConnection
    {
      get
      {
        return (DbConnection) this.connection;
      }
      set
      {
        this.connection = (PsqlConnection) value;
      }
    }

    protected override DbParameterCollection DbParameterCollection
    {
      get
      {
        if (this.parameterCollection == null)
          this.parameterCollection = new PsqlParameterCollection();
        return (DbParameterCollection) this.parameterCollection;
      }
    }

    protected override DbTransaction DbTransaction
    {
      get
      {
        return (DbTransaction) this.transaction;
      }
      set
      {
        this.transaction = (PsqlTransaction) value;
      }
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
      return (DbDataReader) this.ExecuteReader(behavior);
    }

    /// <summary>
    /// Dereferences connection directly, so it throws NullReferenceException when no connection is
    /// set; the public callers check the connection first.
    /// </summary>
    internal ServerConnection Session
    {
      get
      {
        return this.connection.Session;
      }
    }

    internal PsqlDataReader OpenReader
    {
      get
      {
        // Returns null both when no reader was recorded and when the recorded reader has been
        // garbage collected.
        return this.openReaderReference == null || !this.openReaderReference.IsAlive ? (PsqlDataReader) null : (PsqlDataReader) this.openReaderReference.Target;
      }
      set
      {
        if (value == null)
        {
          this.openReaderReference = (WeakReference) null;
        }
        else
        {
          WeakReference weakReference = new WeakReference((object) value);
          this.openReaderReference = weakReference;
        }
      }
    }

    internal Type ToClrType(DbType dbType)
    {
      // Guid and both string kinds map to string, and Date, DateTime and Time all map to DateTime.
      // SByte maps to byte, and any unlisted type (for example DbType.Boolean) falls back to
      // string.
      switch (dbType)
      {
        case DbType.AnsiString:
        case DbType.Guid:
        case DbType.String:
        case DbType.AnsiStringFixedLength:
        case DbType.StringFixedLength:
          return typeof (string);
        case DbType.Binary:
          return typeof (byte[]);
        case DbType.Date:
        case DbType.DateTime:
        case DbType.Time:
          return typeof (DateTime);
        case DbType.Currency:
        case DbType.Decimal:
          return typeof (Decimal);
        case DbType.Double:
          return typeof (double);
        case DbType.Single:
          return typeof (float);
        case DbType.Int16:
          return typeof (short);
        case DbType.Int32:
          return typeof (int);
        case DbType.Int64:
          return typeof (long);
        case DbType.Byte:
        case DbType.SByte:
          return typeof (byte);
        case DbType.UInt16:
          return typeof (ushort);
        case DbType.UInt32:
          return typeof (uint);
        case DbType.UInt64:
          return typeof (ulong);
        default:
          return typeof (string);
      }
    }

    /// <summary>
    /// Runs a scalar query against x$proc on the same connection and transaction. The result is
    /// Enabled only when its string form is exactly "1"; null or any other value gives Disabled.
    /// </summary>
    internal PsqlFlag GetProcedureFlags(string procedureName)
    {
      PsqlFlag flag = PsqlFlag.Disabled;
      object result = (object) null;
      using (PsqlCommand psqlCommand = new PsqlCommand("select xp$flags from x$proc where xp$name = ?", this.Connection))
      {
        psqlCommand.Parameters.AddWithValue("P1", (object) procedureName);
        psqlCommand.Transaction = this.Transaction;
        psqlCommand.CommandType = CommandType.Text;
        result = psqlCommand.ExecuteScalar();
      }
      if (result != null && result.ToString() == "1")
        flag = PsqlFlag.Enabled;
      return flag;
    }

    /// <summary>
    /// Runs each piece from SplitStatements on a fresh copy of this command. Before the next piece
    /// starts, the previous reader is closed and the previous command disposed. The last piece's
    /// reader is returned still open, and the command that produced it is not disposed here.
    /// Tracing is suppressed during the loop and resumed afterwards.
    /// </summary>
    private PsqlDataReader ExecuteStatements()
    {
      PsqlDataReader psqlDataReader = (PsqlDataReader) null;
      if (this.CommandText != null)
      {
        if (DiagnosticTrace.TraceLevel > 0)
          DiagnosticTrace.SuppressTracing();
        try
        {
          // SplitStatements also rewrites this command's CommandText, so the cleaned text remains
          // after this call.
          string[] statementTexts = this.SplitStatements();
          PsqlCommand previousCommand = (PsqlCommand) null;
          for (int index = 0; index < statementTexts.Length; ++index)
          {
            if (psqlDataReader != null)
            {
              psqlDataReader.Close();
              psqlDataReader = (PsqlDataReader) null;
            }
            if (previousCommand != null)
            {
              previousCommand.Dispose();
              previousCommand = (PsqlCommand) null;
            }
            PsqlCommand psqlCommand = new PsqlCommand(this);
            psqlCommand.CommandText = statementTexts[index];
            previousCommand = psqlCommand;
            psqlDataReader = psqlCommand.ExecuteReader();
          }
        }
        catch
        {
          throw;
        }
        finally
        {
          if (DiagnosticTrace.TraceLevel > 0)
            DiagnosticTrace.ResumeTracing();
        }
      }
      return psqlDataReader;
    }

    /// <summary>
    /// Removes every "$DQB$" token and every brace, trims, and stores the result back in
    /// CommandText. Plain text is split on ';' with empty entries removed, so "A;B;" gives {"A",
    /// "B"}; whitespace-only entries such as " " are kept. Text holding a PSQLCRT_ procedure is cut
    /// into create, call and drop parts instead.
    /// </summary>
    internal string[] SplitStatements()
    {
      this.CommandText = this.CommandText.Replace("$DQB$", string.Empty).Replace("{", string.Empty).Replace("}", string.Empty).Trim();
      string text = this.CommandText;
      string[] parts;
      if (this.CommandText.Contains("CREATE PROCEDURE PSQLCRT_"))
      {
        int count = 0;
        if (this.CommandText.Contains("CREATE PROCEDURE PSQLDRP_"))
        {
          // With a PSQLDRP_ block the array has six slots: the three PSQLDRP_ parts come first,
          // then the three PSQLCRT_ parts.
          parts = new string[6];
          int createStart = this.CommandText.IndexOf("CREATE PROCEDURE PSQLDRP_");
          int callStart = this.CommandText.IndexOf("CALL PSQLDRP_");
          int dropStart = this.CommandText.IndexOf("DROP PROCEDURE PSQLDRP_");
          string create = text.Substring(createStart, callStart - createStart).Trim();
          // Drops the last character of the trimmed create text, the separator just before CALL.
          parts[count++] = create.Substring(0, create.Length - 1);
          // The length stops one character before the DROP keyword. If the CALL or DROP marker is
          // absent, IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
          string call = text.Substring(callStart, dropStart - callStart - 1).Trim();
          parts[count++] = call;
          // The PSQLDRP_ drop part ends at the next ';' after its DROP keyword, while the PSQLCRT_
          // drop part takes the rest of the text.
          int dropEnd = this.CommandText.IndexOf(';', dropStart);
          string drop = text.Substring(dropStart, dropEnd - dropStart).Trim();
          parts[count++] = drop;
        }
        else
          parts = new string[3];
        int procedureStart = this.CommandText.IndexOf("CREATE PROCEDURE PSQLCRT_");
        int procedureCall = this.CommandText.IndexOf("CALL PSQLCRT_");
        int procedureDrop = this.CommandText.IndexOf("DROP PROCEDURE PSQLCRT_");
        string createProcedure = text.Substring(procedureStart, procedureCall - procedureStart).Trim();
        parts[count++] = createProcedure.Substring(0, createProcedure.Length - 1);
        string callProcedure = text.Substring(procedureCall, procedureDrop - procedureCall - 1).Trim();
        parts[count++] = callProcedure;
        string dropProcedure = text.Substring(procedureDrop).Trim();
        parts[count++] = dropProcedure;
      }
      else
        parts = text.Split(new string[1]
        {
          ";"
        }, StringSplitOptions.RemoveEmptyEntries);
      return parts;
    }

    private void ReleaseSettingsRequest()
    {
      // Flushes and clears the session's settings request if one exists; nulling it means a second
      // call returns early.
      if (this.Connection.Session.Settings == null)
        return;
      this.Connection.Session.Settings.Flush();
      this.Connection.Session.Settings = null;
    }

    private void ReleaseRequests()
    {
      // The native handle is flushed and nulled before the settings request, so repeated calls do
      // not flush either one twice.
      if (this.nativeHandle != null)
      {
        this.nativeHandle.Flush();
        this.nativeHandle = (CursorRequest) null;
      }
      this.ReleaseSettingsRequest();
    }

    /// <summary>
    /// Expects "name,direction,type,value". The text is split on ',', so a value cannot contain a
    /// comma. A count other than 4 is only traced; with fewer than 4 parts the later indexing
    /// throws IndexOutOfRangeException.
    /// </summary>
    private void AddParameterFromText(string parameterText)
    {
      string[] parts = parameterText.Split(new char[1]
      {
        ','
      }, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length != 4 && DiagnosticTrace.TraceLevel > 0)
        DiagnosticTrace.WriteTrace("$DDP$ - Unable to parse/find parameter details in the sql command text.", new object[0]);
      PsqlParameter psqlParameter = new PsqlParameter();
      psqlParameter.ParameterName = parts[0];
      // Direction and type are matched case-insensitively; an unrecognized word leaves the new
      // parameter's default in place.
      switch (parts[1].ToUpper())
      {
        case "INPUT":
          psqlParameter.Direction = ParameterDirection.Input;
          break;
        case "OUTPUT":
          psqlParameter.Direction = ParameterDirection.Output;
          break;
        case "INPUTOUTPUT":
          psqlParameter.Direction = ParameterDirection.InputOutput;
          break;
        case "RETURNVALUE":
          psqlParameter.Direction = ParameterDirection.ReturnValue;
          break;
      }
      switch (parts[2].ToUpper())
      {
        case "STRING":
          psqlParameter.PsqlDbType = PsqlDbType.NVarChar;
          break;
        case "BINARY":
          psqlParameter.PsqlDbType = PsqlDbType.LongVarBinary;
          break;
      }
      switch (psqlParameter.PsqlDbType)
      {
        case PsqlDbType.NVarChar:
          psqlParameter.Value = (object) parts[3];
          break;
        case PsqlDbType.LongVarBinary:
          // Binary values have their single quotes stripped and "0x" prefixed before hex parsing;
          // the length passed is that of the original part.
          psqlParameter.Value = (object) PrimitiveParser.ParseHexBytes(parts[3].Replace("'", "").Insert(0, "0x").ToCharArray(), 0, parts[3].Length);
          break;
      }
      this.Parameters.Add(psqlParameter);
    }

    internal void BindParameters(bool isInitial, PsqlParameterCollection parameters, bool batch, SqlStatement statement, int markerCount, CommonParameterMode mode)
    {
      PsqlParameter psqlParameter = (PsqlParameter) null;
      int count = parameters.Count;
      for (int index = 0; index < count; ++index)
        psqlParameter = parameters[index];
      if (markerCount <= 0)
        return;
      for (int index1 = 0; index1 < markerCount; ++index1)
      {
        int index2;
        if (mode == CommonParameterMode.NativeByName)
        {
          string name = statement.apq(index1);
          index2 = parameters.IndexOf(name);
          if (index2 == -1)
          {
            name = name.Substring(1);
            index2 = parameters.IndexOf(name);
          }
          if (index2 == -1)
            throw DataAccess.Common.ErrorFactory.f(name);
          psqlParameter = parameters[index2];
        }
        else
        {
          index2 = index1;
          psqlParameter = parameters[index1];
        }
      }
    }

    /// <summary>
    /// Returns false when the text has no !!name!! markers; ReplaceNamedMarkers still sets
    /// parsedText either way. With copyParameters, one clone is added per marker in text order. For
    /// "a = !!x!! and b = !!y!! or c = !!x!!" the list is {x, y, x}, followed by the return-value
    /// parameter if one exists.
    /// </summary>
    internal bool TryRewriteParameters(PsqlParameterCollection source, string text, bool copyParameters)
    {
      MatchCollection matchCollection = this.ReplaceNamedMarkers(text);
      if (matchCollection.Count == 0)
        return false;
      List<string> stringList = new List<string>();
      foreach (Match match in matchCollection)
        stringList.Add(match.Value.Replace("!!", string.Empty));
      int count = source.Count;
      if (copyParameters)
      {
        // The previous rewritten collection is cleared before it is replaced.
        if (this.rewrittenParameters != null)
          this.rewrittenParameters.Clear();
        this.rewrittenParameters = new PsqlParameterCollection();
        for (int index1 = 0; index1 < stringList.Count; ++index1)
        {
          int index2 = -1;
          for (int index3 = 0; index3 < count; ++index3)
          {
            // A source parameter matches when it is named either with the !! delimiters or without
            // them, and the first match in collection order wins.
            if (source[index3].ParameterName.Equals("!!" + stringList[index1] + "!!") || source[index3].ParameterName.Equals(stringList[index1]))
            {
              index2 = index3;
              break;
            }
          }
          // A marker with no matching parameter throws instead of leaving a placeholder unbound.
          if (index2 == -1)
            throw ErrorFactory.a();
          ICloneable obj = (ICloneable) source[index2];
          this.rewrittenParameters.Add(obj.Clone());
        }
        if (source.ReturnValueParameter != null)
          this.rewrittenParameters.Add(((ICloneable) source.ReturnValueParameter).Clone());
      }
      return true;
    }

    /// <summary>
    /// Markers are searched for in a scan copy with double- and single-quoted segments removed, so
    /// markers inside literals are not counted. Each match must be two '!' characters, at least one
    /// character that is not a quote or '!', then two '!' characters.
    /// </summary>
    private MatchCollection ReplaceNamedMarkers(string text)
    {
      // parsedText starts as the unchanged text, so it is valid even when no marker is found.
      string str = this.parsedText = text;
      foreach (string pattern in new string[2]
      {
        "(\"[^\"]*\")",
        "('[^']*')"
      })
      {
        if (Regex.Matches(str, pattern).Count > 0)
          str = Regex.Replace(str, pattern, string.Empty);
      }
      MatchCollection matchCollection = Regex.Matches(str, "!{2}[^'\"!]+!{2}");
      if (matchCollection.Count > 0)
      {
        foreach (Match match in matchCollection)
          text = text.Replace(match.Value, "?");
        this.parsedText = text;
      }
      return matchCollection;
    }

    private bool ValidateParameter(IDataParameter parameter, int index)
    {
      return true;
    }

    /// <summary>
    /// Returns false when the statement has no qualified table name or its last select column
    /// already contains ROWID. A lone "*" column is replaced using the table name with ", ROWID"
    /// added. Otherwise the last column's tokens are concatenated and ", ROWID" is appended, so
    /// "SELECT a, b FROM t" ends with "b, ROWID".
    /// </summary>
    private bool AppendRowidColumn(SqlStatement statement)
    {
      string tableName = statement.GetQualifiedName();
      if (tableName == null)
        return false;
      int lastColumn = statement.CountSelectColumns() - 1;
      ArrayList columnTokens = statement.GetSelectColumn(lastColumn);
      if (lastColumn == 0 && statement.ContainsToken(columnTokens, "*"))
      {
        statement.SetSelectColumn(lastColumn, this.a(tableName) + ", ROWID");
      }
      else
      {
        if (statement.ContainsToken(columnTokens, "ROWID"))
          return false;
        int count = columnTokens.Count;
        StringBuilder stringBuilder = new StringBuilder();
        for (int index = 0; index < count; ++index)
          stringBuilder.Append((string) columnTokens[index]);
        stringBuilder.Append(", ");
        stringBuilder.Append("ROWID");
        statement.SetSelectColumn(lastColumn, stringBuilder.ToString());
      }
      return true;
    }

    private void CheckConnection()
    {
      // Only a missing or Closed connection throws, so other states pass here; Cancel, by
      // contrast, requires the state to be Open.
      if (this.connection == null || this.connection.State == ConnectionState.Closed)
        throw DataAccess.Common.ErrorFactory.aj();
    }

    private void CheckTransaction()
    {
      // A command must carry the connection's active transaction, and a transaction bound to
      // another connection is rejected. A transaction whose Connection is null passes both checks.
      if (this.transaction == null && this.connection.Transaction != null)
        throw DataAccess.Common.ErrorFactory.af();
      if (this.transaction != null && this.transaction.Connection != null && this.transaction.Connection != this.connection)
        throw DataAccess.Common.ErrorFactory.ae();
    }

    private void CheckNoOpenReader()
    {
      // Any still-reachable reader from this command blocks a new execute, even after the caller
      // stopped using it, until it is closed and OpenReader is cleared.
      if (this.OpenReader != null)
        throw DataAccess.Common.ErrorFactory.ah();
    }

    private void CheckCommandText()
    {
      if (this.CommandText.Length == 0)
        throw DataAccess.Common.ErrorFactory.ad();
    }

    private void SetRowStatus(int row, bool succeeded)
    {
      // Allocated on first use with the current ArrayBindCount; later changes to ArrayBindCount do
      // not resize it, so row must be below the length it had at allocation.
      if (this.arrayBindStatus == null)
        this.arrayBindStatus = new PsqlRowStatus[this.ArrayBindCount];
      if (succeeded)
        this.arrayBindStatus[row] = PsqlRowStatus.OK;
      else
        this.arrayBindStatus[row] = PsqlRowStatus.Failed;
    }

    internal static bool IsSchemaChange(SqlStatement statement)
    {
      if (statement == null)
        return false;
      // Kind 2 counts as a schema change outright. Otherwise any lower-cased occurrence of "drop"
      // anywhere in the statement text counts, including inside identifiers or literals.
      int kind = statement.GetStatementKind();
      if (kind == 2)
        return true;
      return statement.GetStatementText().ToLower().IndexOf("drop") != -1;
    }

    /// <summary>
    /// Closes the active cursor and flushes the native handle. Each is nulled afterwards, so a
    /// second call does nothing more.
    /// </summary>
    public void Dispose()
    {
      if (this.activeCursor != null)
      {
        this.activeCursor.Close();
        this.activeCursor = (ILnaSession) null;
      }
      if (this.nativeHandle == null)
        return;
      this.nativeHandle.Flush();
      this.nativeHandle = (CursorRequest) null;
    }
  }
}
