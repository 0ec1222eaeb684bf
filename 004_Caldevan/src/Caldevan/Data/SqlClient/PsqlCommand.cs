/*
 * Implements the ADO.NET command for this provider. It holds the command text, type, timeout,
 * parameters, connection and transaction, and runs the text through the reader-producing
 * GetReader. ExecuteNonQuery, ExecuteScalar and ExecuteReader all follow the same order: the
 * Verify checks, then a lock on the connection's session, then GetReader. A network-error
 * PsqlException gets one reconnect-and-retry; any other PsqlException goes to the connection's
 * handler and is rethrown. Other helpers split stored-procedure text, rewrite !!name!! parameter
 * markers to '?', map parameters by name or position, and append ROWID to a select list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Core.Common;
using MiviTra.Parser;
using Caldevan.Data.SqlClient.Connector;

namespace Caldevan.Data.SqlClient
{
	[DefaultEvent("RecordsAffected")]
	public sealed partial class PsqlCommand : DbCommand, ICloneable
	{
		#region attributes

		internal const string RevisionTag = "$Revision$";

		#region private members
		string              mCommandText;
		/// <summary>
		/// Set by SniffParameters to the text it was given, with each !!name!! marker replaced by
		/// '?'.
		/// </summary>
		internal string     boundText;
		int                 mCommandTimeout;
		/// <summary>
		/// Becomes true only when the CommandTimeout setter runs, so the constructor's default of
		/// 30 leaves it false; the copy constructor carries it over.
		/// </summary>
		internal bool       mCommandTimeoutSet;
		CommandType         mCommandType;
		bool                mDesignTimeInvisible;
		/// <summary>
		/// Taken from a static counter through Interlocked.Increment, so instances built on
		/// different threads still get distinct numbers.
		/// </summary>
		internal readonly int instanceId;
		static int			mInstanceCount;
		UpdateRowSource		mUpdatedRowSource;
		PsqlTransaction		mTransaction;
		PsqlConnection		mConnection;
		PsqlParameterCollection mParameters;
		PsqlParameterCollection mBatchParameters;
		PsqlParameterCollection mAltNameCollection;
		CommandState mStmt;
		internal ILnaStatement nativeStatement;
		bool mBatchPrepared;
		internal bool suppressCache;
		bool mAddRowid;
		/// <summary>
		/// Allocated on the first SetArrayBindStatus call with ArrayBindCount entries.
		/// </summary>
		PsqlRowStatus [] mArrayBindStatus;
		int mRecordsAffected;
		/// <summary>
		/// ExecuteNonQuery compares this with the current text and type; a mismatch drops it and
		/// replaces the parameter value and info lists with empty ones.
		/// </summary>
		StatementCacheKey mLastCommand;
		int mArrayBindCount;
		/// <summary>
		/// OpenReader yields null once the reader has been collected, so a dropped reader does not
		/// leave the command marked busy.
		/// </summary>
		WeakReference mReaderRef;	//Will not keep connection from being closed
		bool mExtendedFetch;
		bool mRowSetSizeSet;
		int [] mExecSQLoffsets;
		/// <summary>
		/// Index into mStatements while ExecuteNonQuery runs a batch; it is set back to 0 after the
		/// batch.
		/// </summary>
		int mCurStatement;
		/// <summary>
		/// ExecuteScalar and ExecuteReader set this to 1 before calling GetReader; ExecuteNonQuery
		/// chooses between a single run and a per-statement loop by it.
		/// </summary>
		int mExecMode;
		int mStartsWithCreate;
		int mBatchParamCount;
		internal Cursor lnaCursor;
		bool mPrepared;
		PsqlStatementCacheBehavior mStatementCacheBehavior;
		bool mParameterModeSet;	//Command specific parameter mode.
		CommonParameterMode mParameterMode;
		bool mIsLnaSp;
		int mRowSetSize = int.MaxValue;
		/// <summary>
		/// Starts empty, so the ExecuteNonQuery batch loop runs zero times until something fills
		/// it.
		/// </summary>
		string [] mStatements = new string[0];
		IntervalKind mIntervalKind = IntervalKind.DateTime;

		#endregion
		#endregion

		#region Constructors

		public PsqlCommand()
		{
			// mCommandTimeoutSet stays false here, so 30 counts as an unset default.
			// GC.SuppressFinalize takes the object off the finalization queue, so the base
			// component's finalizer does not run for it.
			mCommandType = CommandType.Text;
			mCommandText = string.Empty;
			mCommandTimeout = 30;
			mUpdatedRowSource = UpdateRowSource.Both;
			instanceId = Interlocked.Increment(ref mInstanceCount);
			mExtendedFetch = false;
			IsLNASP = false;
			GC.SuppressFinalize(this);
		}

		public PsqlCommand(string commandText) : this()
		{
			// Goes through the property setter, so a null argument is stored as an empty string.
			CommandText = commandText;
		}

		public PsqlCommand(string commandText, PsqlConnection connection) : this()
		{
			CommandText = commandText;
			Connection = connection;
		}

		public PsqlCommand(string commandText, PsqlConnection connection, PsqlTransaction transaction) : this()
		{
			CommandText = commandText;
			Connection = connection;
			Transaction = transaction;
		}

		/// <summary>
		/// Copy constructor used by Clone and ExecuteHandler. Connection and transaction are shared
		/// by reference, but each parameter is cloned, so changing a clone's parameters leaves the
		/// source untouched. Statements, reader, native statement, cursor and array-bind status are
		/// not copied.
		/// </summary>
		internal PsqlCommand(PsqlCommand command) : this()
		{
			mCommandText = command.mCommandText;
			mCommandType = command.mCommandType;
			mCommandTimeout = command.mCommandTimeout;
			mCommandTimeoutSet = command.mCommandTimeoutSet;
			mUpdatedRowSource = command.mUpdatedRowSource;
			mDesignTimeInvisible = command.mDesignTimeInvisible;
			mAddRowid = command.mAddRowid;
			mArrayBindCount = command.mArrayBindCount;
			mRowSetSize = command.mRowSetSize;
			mStatementCacheBehavior = command.mStatementCacheBehavior;
			mExtendedFetch = command.mExtendedFetch;
			mConnection = command.mConnection;
			mTransaction = command.mTransaction;
			PsqlParameterCollection source = command.mParameters;
			// A source with no parameters leaves the copy's collection uncreated until Parameters
			// is first read.
			if (source != null && source.Count > 0)
			{
				PsqlParameterCollection target = Parameters;
				foreach (ICloneable parameter in source)
					((DbParameterCollection)target).Add(parameter.Clone());
			}
			// Copied straight into the fields because the ParameterMode setter would mark the mode
			// as set even when the source never set it.
			mParameterModeSet = command.mParameterModeSet;
			mParameterMode = command.mParameterMode;
		}

		#endregion

		#region Properties

		//if ParameterMode is set set all child Parameters UseCommandSettings=true
		internal CommonParameterMode ParameterMode
		{
			get
			{
				return mParameterMode;
			}
			set
			{
				mParameterMode = value;
				// Any assignment marks the mode as chosen for this command, including one that
				// repeats the default.
				mParameterModeSet = true;
			}
		}

		internal TokenKind ParserDialect
		{
			get
			{
				// ANSI maps to TokenKind.None; every other mode maps to TokenKind.EndOfInput.
				if (ParameterMode == CommonParameterMode.ANSI)
					return TokenKind.None;
				return TokenKind.EndOfInput;
			}
		}

		public bool BindByName
		{
			get
			{
				// Reads true only for NativeByName. Assigning false selects ANSI, so either
				// assignment marks the mode as explicitly set.
				return ParameterMode == CommonParameterMode.NativeByName;
			}
			set
			{
				if (value)
				{
					ParameterMode = CommonParameterMode.NativeByName;
					return;
				}
				ParameterMode = CommonParameterMode.ANSI;
			}
		}

		public bool TimeSpanType
		{
			get
			{
				return mIntervalKind == IntervalKind.TimeSpan;
			}
			set
			{
				// Assigning false leaves mIntervalKind unchanged, so once this instance is set to
				// TimeSpan it stays there.
				if (value)
					mIntervalKind = IntervalKind.TimeSpan;
			}
		}

		[DefaultValue(true)]
		[DesignOnly(true)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool DesignTimeVisible
		{
			get
			{
				return !mDesignTimeInvisible;
			}
			set
			{
				mDesignTimeInvisible = !value;
				// TypeDescriptor.Refresh makes designers re-read this component's properties after
				// the visibility change.
				TypeDescriptor.Refresh(this);
			}
		}

		public override UpdateRowSource UpdatedRowSource
		{
			get
			{
				return mUpdatedRowSource;
			}
			set
			{
				// None through Both spans all four UpdateRowSource values; an integer cast to some
				// other value is rejected.
				if (value >= UpdateRowSource.None && value <= UpdateRowSource.Both)
				{
					mUpdatedRowSource = value;
					return;
				}
				throw CommonHelper.InvalidEnumerationValue(value);
			}
		}

		public PsqlStatementCacheBehavior StatementCacheBehavior
		{
			get
			{
				return mStatementCacheBehavior;
			}
			set
			{
				// Checked as an integer, so only 0, 1 and 2 are accepted, whatever names those
				// values carry.
				if ((int)value >= 0 && (int)value <= 2)
				{
					mStatementCacheBehavior = value;
					return;
				}
				throw CommonHelper.NewArgumentOutOfRangeException("CommandCache");
			}
		}

		public override string CommandText
		{
			get
			{
				return mCommandText;
			}
			set
			{
				// Null is stored as empty, so CommandText is never null and VerifyContent sees a
				// length of 0.
				if (value == null)
				{
					mCommandText = string.Empty;
					return;
				}
				mCommandText = value;
			}
		}

		public bool IsLNASP
		{
			get { return mIsLnaSp; }
			set { mIsLnaSp = value; }
		}

		public bool AddRowid
		{
			get { return mAddRowid; }
			set { mAddRowid = value; }
		}

		public int ArrayBindCount
		{
			get { return mArrayBindCount; }
			set { mArrayBindCount = value; }
		}

		public PsqlRowStatus[] ArrayBindStatus
		{
			get { return mArrayBindStatus; }
		}

		public override int CommandTimeout
		{
			get
			{
				return mCommandTimeout;
			}
			set
			{
				// Zero is accepted; only negative values throw.
				if (value < 0)
					throw CommonHelper.NewArgumentException();
				mCommandTimeout = value;
				mCommandTimeoutSet = true;
			}
		}

		public override CommandType CommandType
		{
			get
			{
				return mCommandType;
			}
			set
			{
				// Text, TableDirect and StoredProcedure are all three CommandType members; the
				// default branch catches integers cast to the enum.
				switch (value)
				{
					case CommandType.Text:
					case CommandType.TableDirect:
					case CommandType.StoredProcedure:
						break;
					default:
						throw CommonHelper.InvalidEnumerationValue(value);
				}
				mCommandType = value;
			}
		}

		public new PsqlParameterCollection Parameters
		{
			get
			{
				// Created on first access. DbParameterCollection uses the same field, so the typed
				// and base views share one collection.
				if (mParameters == null)
					mParameters = new PsqlParameterCollection();
				return mParameters;
			}
		}

		public new PsqlConnection Connection
		{
			get { return mConnection; }
			set { mConnection = value; }
		}

		public new PsqlTransaction Transaction
		{
			get { return mTransaction; }
			set { mTransaction = value; }
		}

		public int RowSetSize
		{
			get
			{
				return mRowSetSize;
			}
			set
			{
				if (value < 0)
					throw CommonHelper.NewArgumentOutOfRangeException("RowSetSize");
				mRowSetSizeSet = true;
				mRowSetSize = value;
			}
		}

		protected override DbConnection DbConnection
		{
			get { return mConnection; }
			// The cast throws InvalidCastException for a connection of another provider; null
			// passes and clears the connection.
			set { mConnection = (PsqlConnection)value; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get
			{
				if (mParameters == null)
					mParameters = new PsqlParameterCollection();
				return mParameters;
			}
		}

		protected override DbTransaction DbTransaction
		{
			get { return mTransaction; }
			set { mTransaction = (PsqlTransaction)value; }
		}

		internal ServerConnection Session
		{
			// Dereferences mConnection directly, so callers run VerifyConnection first.
			get { return mConnection.Session; }
		}

		internal PsqlDataReader OpenReader
		{
			get
			{
				// Returns the reader only while the weak reference still has a live target.
				if (mReaderRef != null && mReaderRef.IsAlive)
					return (PsqlDataReader)mReaderRef.Target;
				return null;
			}
			set
			{
				if (value == null)
				{
					mReaderRef = null;
					return;
				}
				mReaderRef = new WeakReference(value);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Acts only on an open connection: it flags the open reader, if any, and calls
		/// Session.OnIdle. Any exception is logged as a warning and swallowed, so Cancel itself
		/// does not throw from these steps.
		/// </summary>
		public override void Cancel()
		{
			int traceId = 0;
			if (TraceLog.TraceLevel > 0)
				traceId = TraceLog.LogEnter("Command::Cancel", this, new object[0]);
			try
			{
				if (mConnection != null && mConnection.State == ConnectionState.Open)
				{
					PsqlDataReader reader = OpenReader;
					if (reader != null)
						reader.UserRequestCancel = true;
					Session.OnIdle();
				}
			}
			catch (Exception e)
			{
				TraceLog.LogWarning(e);
			}
			finally
			{
				if (TraceLog.TraceLevel > 0)
					TraceLog.LogExit("Command::Cancel", this, null, traceId, new object[0]);
			}
		}

		public void BatchSetParms(PsqlParameterCollection BatchParams, int bstart, int bnparms)
		{
			// A different collection held before is cleared before it is replaced; passing the
			// same collection again keeps its contents.
			if (mBatchParameters != null && mBatchParameters != BatchParams)
				mBatchParameters.Clear();
			mBatchParameters = BatchParams;
			mBatchPrepared = true;
			mBatchParamCount = bnparms;
			// A count of 0 means the whole collection, e.g. BatchSetParms(p, 0, 0) with 5
			// parameters gives mBatchParamCount 5.
			if (bnparms == 0)
				mBatchParamCount = BatchParams.Count;
		}

		public override int ExecuteNonQuery()
		{
			int traceId = 0;
			int recordsAffected = 0;
			PsqlDataReader reader = null;
			if (TraceLog.TraceLevel > 0)
			{
				traceId = TraceLog.LogEnter("Command::ExecuteNonQuery", this, new object[0]);
				TraceLog.TraceCommand(this);
			}
			try
			{
				// The checks run in this order before the session lock is taken: open connection,
				// matching transaction, no open reader, non-empty text.
				VerifyConnection();
				VerifyTransaction();
				VerifyNotBusy();
				VerifyContent();
				ServerConnection session = mConnection.Session;
				// Locking the session keeps other commands on the same session from interleaving
				// with this execution.
				lock (session)
				{
					try
					{
						if (mLastCommand != null && !mLastCommand.Matches(mCommandText, mCommandType))
						{//Compare fails, clear query cache.
							mLastCommand = null;
							Parameters.ParameterValues = new ParameterValueList();
							Parameters.ParameterInfos = new ParameterInfoList();
						}
						// This first call passes true as its first argument; mExecMode and
						// mStatements are read only after it returns.
						reader = GetReader(true, CommandBehavior.Default, false, -1);
						if (mExecMode == 1)
						{
							reader = GetReader(false, CommandBehavior.Default, false, -1);
							recordsAffected += mRecordsAffected;
						}
						else
						{
							mCurStatement = 0;
							// Each non-blank entry runs by its index, its row count is added, and
							// the cached parameter lists are reset before the next entry. For
							// example, entries "insert…", "  " and "update…" affecting 2 and 3
							// rows return 5; the blank entry adds nothing.
							while (mCurStatement < mStatements.Length)
							{
								if (!string.IsNullOrEmpty(mStatements[mCurStatement].Trim()))
								{
									reader = GetReader(false, CommandBehavior.Default, false, mCurStatement);
									recordsAffected += mRecordsAffected;
									mLastCommand = null;
									Parameters.ParameterValues = new ParameterValueList();
									Parameters.ParameterInfos = new ParameterInfoList();
								}
								mCurStatement++;
							}
						}
						mCurStatement = 0;	//return curstatement to start of batch.
					}
					catch (PsqlException e)
					{
						// The retry happens once and runs the whole command. Exceptions other than
						// PsqlException propagate without reaching HandleCommandException.
						if (e.Number == 3113 && Session.Reconnect())
						{	//Network transport error
							reader = GetReader(false, CommandBehavior.Default, false, -1);
							recordsAffected += mRecordsAffected;
						}
						else
						{
							mConnection.HandleCommandException(e);
							throw;
						}
					}
				}
			}
			finally
			{
				if (TraceLog.TraceLevel > 0)
					TraceLog.LogExit("Command::ExecuteNonQuery", this, recordsAffected, traceId, new object[0]);
				// The last reader is closed even when execution throws, so the command is not left
				// busy.
				if (reader != null)
					reader.Close();
			}
			return recordsAffected;
		}

		public override object ExecuteScalar()
		{
			object value = null;
			int traceId = 0;
			if (TraceLog.TraceLevel > 0)
			{
				traceId = TraceLog.LogEnter("Command::ExecuteScalar", this, new object[0]);
				TraceLog.TraceCommand(this);
			}
			try
			{
				VerifyConnection();
				VerifyTransaction();
				VerifyNotBusy();
				VerifyContent();
				PsqlDataReader reader;
				lock (mConnection.Session)
				{
					try
					{
						// Execution mode 1 makes GetReader run the command as a whole.
						mExecMode = 1;
						reader = GetReader(false, CommandBehavior.SingleRow, true, -1);
					}
					catch (PsqlException e)
					{
						if (e.Number == 3113 && Session.Reconnect())
						{	//Network transport error
							mExecMode = 1;
							reader = GetReader(false, CommandBehavior.SingleRow, true, -1);
						}
						else
						{
							mConnection.HandleCommandException(e);
							throw;
						}
					}
					//We return on first row.
					try
					{
						value = null;
						// Scans result sets in order and stops at the first row found, taking its
						// first column. If no result set has a row, null is returned. The reader
						// is closed in the finally block either way.
						do
						{
							if (reader.Read())
							{
								value = reader[0];
								break;
							}
						} while (reader.NextResult());
					}
					finally
					{
						reader.Close();
					}
				}
			}
			finally
			{
				if (TraceLog.TraceLevel > 0)
					TraceLog.LogExit("Command::ExecuteScalar", this, value, traceId, new object[0]);
			}
			return value;
		}

		/// <summary>
		/// Only validates state and sets mPrepared; this method makes no call to the server.
		/// </summary>
		public override void Prepare()
		{
			int traceId = 0;
			if (TraceLog.TraceLevel > 0)
			{
				traceId = TraceLog.LogEnter("Command::Prepare", this, new object[0]);
				TraceLog.TraceCommand(this);
			}
			try
			{
				VerifyConnection();
				VerifyTransaction();
				VerifyNotBusy();
				mPrepared = true;
			}
			finally
			{
				if (TraceLog.TraceLevel > 0)
					TraceLog.LogExit("Command::Prepare", this, null, traceId, new object[0]);
			}
		}

		public new PsqlParameter CreateParameter()
		{
			return new PsqlParameter();
		}

		public new PsqlDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public new PsqlDataReader ExecuteReader(CommandBehavior behavior)
		{
			PsqlDataReader reader = null;
			int traceId = 0;
			if (TraceLog.TraceLevel > 0)
			{
				traceId = TraceLog.LogEnter("Command::ExecuteReader", this, new object[] { "CommandBehavior." + behavior });
				TraceLog.TraceCommand(this);
			}
			try
			{
				VerifyConnection();
				VerifyTransaction();
				VerifyNotBusy();
				VerifyContent();
				ServerConnection session = mConnection.Session;
				lock (session)
				{
					try
					{
						mExecMode = 1;
						// The reader is returned still open; the caller owns it and must close it.
						reader = GetReader(false, behavior, true, -1);
					}
					catch (PsqlException e)
					{
						if (e.Number == 3113 && session.Reconnect())
						{	//Network transport error
							reader = GetReader(false, behavior, true, -1);
						}
						else
						{
							mConnection.HandleCommandException(e);
							throw;
						}
					}
				}
			}
			finally
			{
				if (TraceLog.TraceLevel > 0)
				{
					TraceLog.LogExit("Command::ExecuteReader", this, reader, traceId, new object[0]);
					TraceLog.TraceReader(reader);
				}
			}
			return reader;
		}

		object ICloneable.Clone()
		{
			PsqlCommand clone = null;
			int traceId = 0;
			if (TraceLog.TraceLevel > 0)
			{
				traceId = TraceLog.LogEnter("Command::Clone", this, new object[0]);
				TraceLog.TraceCommand(this);
			}
			try
			{
				// Delegates to the copy constructor, so the clone shares connection and
				// transaction but has its own parameter copies.
				clone = new PsqlCommand(this);
			}
			finally
			{
				if (TraceLog.TraceLevel > 0)
					TraceLog.LogExit("Command::Clone", this, clone, traceId, new object[0]);
			}
			return clone;
		}

		protected override DbParameter CreateDbParameter()
		{
			return new PsqlParameter();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			// Routes base-class DbCommand.ExecuteReader calls through the typed overload, so
			// tracing and the reconnect retry apply there too.
			return ExecuteReader(behavior);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Maps a DbType to the CLR type used for its values. SByte maps to Byte, Guid maps to
		/// string, and any type not listed, such as Boolean or Object, falls back to string.
		/// </summary>
		internal Type GetClrType(DbType DbType)
		{
			Type retVal;
			switch (DbType)
			{
				case DbType.Binary:
					retVal = typeof(System.Byte[]);
					break;
				case DbType.Byte:
					retVal = typeof(System.Byte);
					break;
				case DbType.AnsiString:
				case DbType.String:
				case DbType.AnsiStringFixedLength:
				case DbType.StringFixedLength:
					retVal = typeof(string);
					break;
				case DbType.Date:
				case DbType.DateTime:
				case DbType.Time:
					retVal = typeof(System.DateTime);
					break;
				case DbType.Currency:
				case DbType.Decimal:
					retVal = typeof(System.Decimal);
					break;
				case DbType.Double:
					retVal = typeof(System.Double);
					break;
				case DbType.Single:
					retVal = typeof(System.Single);
					break;
				case DbType.Int16:
					retVal = typeof(System.Int16);
					break;
				case DbType.Int32:
					retVal = typeof(System.Int32);
					break;
				case DbType.SByte:
					retVal = typeof(System.Byte);
					break;
				case DbType.Int64:
					retVal = typeof(System.Int64);
					break;
				case DbType.Guid:
					retVal = typeof(string);
					break;
				case DbType.UInt64:
					retVal = typeof(System.UInt64);
					break;
				case DbType.UInt32:
					retVal = typeof(System.UInt32);
					break;
				case DbType.UInt16:
					retVal = typeof(System.UInt16);
					break;
				default:
					retVal = typeof(string);
					break;
			}
			return retVal;
		}

		internal Toggle GetProcFlags(string procName)
		{
			Toggle flags = Toggle.No;
			object result = null;
			// Runs a nested scalar query on this command's connection and transaction, so the
			// connection must be open and have no open reader.
			using (PsqlCommand command = new PsqlCommand("select xp$flags from x$proc where xp$name = ?", Connection))
			{
				command.Parameters.AddWithValue("P1", procName);
				command.Transaction = Transaction;
				command.CommandType = CommandType.Text;
				result = command.ExecuteScalar();
			}
			// Yes only when the result's text is exactly "1"; no row (null) or any other value
			// gives No.
			if (result != null && result.ToString() == "1")
				flags = Toggle.Yes;
			return flags;
		}

		/// <summary>
		/// Runs each piece from SplitCommandText on a fresh copy of this command, with tracing
		/// suppressed while they run. Nothing to run returns null.
		/// </summary>
		private PsqlDataReader ExecuteHandler()
		{//get and call proc handler
			PsqlDataReader _returnReader = null;

			if(this.CommandText != null)
			{
				if (TraceLog.TraceLevel > 0)
					TraceLog.BeginSuppressTrace();
				try
				{
					string[] sa = SplitCommandText();
					for (int i=0;i<sa.Length;i++)
					{
						// Each piece runs on its own copy of this command, and only the last
						// piece's reader is returned; earlier readers are closed here.
						if (_returnReader != null)
							_returnReader.Close();
						PsqlCommand _command = new PsqlCommand(this);
						_command.CommandText = sa[i];
						_returnReader = _command.ExecuteReader();
					}
				}
				catch 
				{
					throw;
				}
				finally
				{
					if (TraceLog.TraceLevel > 0)
						TraceLog.EndSuppressTrace();
				}

			}
			return _returnReader;
		}

		internal string [] SplitCommandText()
		{//Evaluates Components of SP Call and splits command text
			// Writes back to CommandText, so the $DQB$ marker and every brace are gone from the
			// command after this call, not only from the result.
			CommandText = CommandText.Replace("$DQB$",string.Empty).Replace("{",string.Empty).Replace("}",string.Empty).Trim();
			string spCommand = CommandText;
			string [] sa = null;
			// With the PSQLCRT_ markers, the result holds create, call and drop pieces. If
			// PSQLDRP_ markers are also present, their three pieces come first, giving six
			// entries. Each CALL and DROP marker must follow its CREATE marker; a missing one
			// makes IndexOf return -1 and Substring throw.
			if(CommandText.Contains("CREATE PROCEDURE PSQLCRT_"))
			{
				int z = 0;
				if(CommandText.Contains("CREATE PROCEDURE PSQLDRP_")) {
					sa = new string[6];
					int y = CommandText.IndexOf("CREATE PROCEDURE PSQLDRP_");
					int w = CommandText.IndexOf("CALL PSQLDRP_");
					int x = CommandText.IndexOf("DROP PROCEDURE PSQLDRP_");
					string	m = spCommand.Substring(y,w-y).Trim();
					// The create piece is cut at CALL, trimmed, and loses its last character; the
					// call piece ends one character before DROP.
					sa[z++] = m.Substring(0,m.Length - 1);
					string	n = spCommand.Substring(w,x-w-1).Trim();
					sa[z++] = n;
					// The PSQLDRP_ drop piece ends at the next ';' after it, without that
					// character; the PSQLCRT_ drop piece runs to the end of the text.
					int ssz = CommandText.IndexOf(';',x);
					string	o = spCommand.Substring(x,ssz-x).Trim();
					sa[z++] = o;

				}
				else
				{
					sa = new string[3];
				}
					int iCreate = CommandText.IndexOf("CREATE PROCEDURE PSQLCRT_");
					int iCall = CommandText.IndexOf("CALL PSQLCRT_");
					int iDrop = CommandText.IndexOf("DROP PROCEDURE PSQLCRT_");
					string	c = spCommand.Substring(iCreate,iCall-iCreate).Trim();
					sa[z++] = c.Substring(0,c.Length - 1);
					string	cc = spCommand.Substring(iCall,iDrop-iCall-1).Trim();
					sa[z++] = cc;
					string ccc = spCommand.Substring(iDrop).Trim();
					sa[z++] = ccc;
			}
			else
				sa = spCommand.Split(new string [] {";"}, StringSplitOptions.RemoveEmptyEntries);

			return sa;
		}
		private void RemoveStoredProc()
		{
			// Flushes and drops the session channel; with no channel this does nothing.
			if (Connection.Session.sessionChannel != null)
			{
				Connection.Session.sessionChannel.Flush();
				Connection.Session.sessionChannel = null;
			}
		}
		private void Finalize_IReturn()
		{
			// The cursor is flushed and released before the session channel.
			if (lnaCursor != null)
			{
				lnaCursor.Flush();
				lnaCursor = null;
			}
			RemoveStoredProc();
		}
		private void ProcessParameterStrings(string p)
		{
			// Expects four comma-separated fields: name, direction, type, value. The direction and
			// type words are compared in upper case; an unknown word leaves the parameter's
			// default.
			string [] sParm = p.Split(new char [] {','},StringSplitOptions.RemoveEmptyEntries);
			if (sParm.Length != 4)
			{
				if (TraceLog.TraceLevel > 0)
					TraceLog.WriteMessage("$DDP$ - Unable to parse/find parameter details in the sql command text.", new object[0]);
				//error! parameter portion in command text is corrupted.
			}
			// form parameter based on string values returned from get components
			PsqlParameter newParameter = new PsqlParameter();
			newParameter.ParameterName = sParm[0];
			switch(sParm[1].ToUpper()) 
			{ 
				case ("INPUT"):
					newParameter.Direction = ParameterDirection.Input;
					break;
				case ("OUTPUT"):
					newParameter.Direction = ParameterDirection.Output;
					break;
				case ("INPUTOUTPUT"):
					newParameter.Direction = ParameterDirection.InputOutput;
					break;
				case ("RETURNVALUE"):
					newParameter.Direction = ParameterDirection.ReturnValue;
					break;
			}
			switch(sParm[2].ToUpper())
			{ 
				case ("STRING"):
					newParameter.PsqlDbType = PsqlDbType.NVarChar;
					break;
				case ("BINARY"):
					newParameter.PsqlDbType = PsqlDbType.LongVarBinary;
					break;
			}
			switch(newParameter.PsqlDbType)
			{
				case(PsqlDbType.NVarChar):
					newParameter.Value = sParm[3];
					break;
				case(PsqlDbType.LongVarBinary):
					// Quotes are removed and "0x" is prepended before hex parsing, with the
					// original field length passed. For example, "'0A1B'" (6 characters) becomes
					// "0x0A1B", also 6.
					newParameter.Value = DataAccess.Common.PrimitiveParser.ParseHexBytes(sParm[3].Replace("'", "").Insert(0, "0x").ToCharArray(), 0, sParm[3].Length);
					break;
			}
			Parameters.Add(newParameter);
		}

		internal void ValidateBindings(bool HaveReturn, PsqlParameterCollection parms, bool isAlt, SqlStatement plr, int howMany, CommonParameterMode ParameterMode, List<PsqlParameter> bound = null)
		{//mParameters are zero based.
			// Resolves the first howMany markers of the statement to parameters and appends each
			// to bound in marker order.
			if (howMany > 0)
			{
				for (int j=0; j<howMany; j++)
				{
					int k;
					if(ParameterMode == CommonParameterMode.NativeByName)
					{
						string lpn = plr.GetParameterName(j);
						// A name lookup that fails is retried without its first character, e.g.
						// marker "@id" finds a parameter named "id". If both lookups fail, a
						// mismatch exception names the stripped name.
						k = parms.IndexOf(lpn);
						if (k == -1)
						{
							lpn = lpn.Substring(1);//remove "@" for native mode
							k = parms.IndexOf(lpn);
						}
						if (k == -1)
							throw CommonHelper.NamedParameterMarkerMismatch(lpn);
					}
					else
						k = j;//ANSI MODE Only used to check type.
					PsqlParameter pp = (PsqlParameter)parms[k];
					if (bound != null)
						bound.Add(pp);
				}
			}
		}//end: ValidateBindings

		/// <summary>
		/// 
		/// </summary>
		/// <param name="findParms"></param>
		/// <param name="useCommands"></param>
		/// <param name="SaveReturnVal">true if return value parameter is to be put into new parameter collection</param>
		/// <returns></returns>
		internal bool FindSqlParameters(PsqlParameterCollection findParms, string useCommands, bool SaveReturnVal)
		{
			// With no !!name!! markers this returns false at once; the call to SniffParameters has
			// already set boundText either way.
			MatchCollection mc = SniffParameters(useCommands);
			if (mc.Count == 0)
				return false;
			List<string> m_nameChecker = new List<string>();
			foreach (Match _parm in mc)
			{
				// Strips the "!!" delimiters, so "!!id!!" is recorded as "id".
				m_nameChecker.Add(_parm.Value.Replace("!!", string.Empty));
			}

			int parmCount = findParms.Count;
			if (SaveReturnVal == true)
			{
				// Rebuilds mAltNameCollection with one clone per marker in marker order. Each
				// clone comes from the parameter named "!!name!!" or "name"; a repeated marker
				// yields a repeated clone. An unmatched marker throws. The return-value parameter,
				// if any, is cloned last.
				if (mAltNameCollection != null)
					mAltNameCollection.Clear();
				mAltNameCollection = new PsqlParameterCollection();
				for(int i=0;i<m_nameChecker.Count;i++)
				{
					int _parmsFound = -1;
					for(int j=0; j<parmCount; j++)
					{
						if ((findParms[j].ParameterName.Equals("!!" + m_nameChecker[i] + "!!")) ||
							(findParms[j].ParameterName == m_nameChecker[i]))
						{
							_parmsFound = j;
							break;
						}
					}
					if (_parmsFound == -1)
						throw ErrorFactory.InvalidMixedCredentialUsage();
					ICloneable icsa = (ICloneable)findParms[_parmsFound];
					((DbParameterCollection)mAltNameCollection).Add(icsa.Clone());
				}//for 
				if (findParms.ReturnValueParameter != null)
					((DbParameterCollection)mAltNameCollection).Add(((ICloneable)findParms.ReturnValueParameter).Clone());
			}//if_save			
			return true;
		}

		MatchCollection SniffParameters(string sSQL)
		{
			// boundText starts as the input, so it equals the unchanged text when no marker is
			// found.
			string originalSQL = boundText = sSQL;
			string[] avoidPunctuation = new string[]{@"(""[^""]*"")", @"('[^']*')"};
			// The pattern is two '!' characters, then one or more characters that are not quotes
			// or '!', then two '!'.
			string parmsOnly = @"!{2}[^'""!]+!{2}";
			MatchCollection mc;

			//Start removing objects that shouldn't be adjusted.
			foreach (string removeThis in avoidPunctuation)
			{
				// Quoted literals are removed only from the working copy, so markers inside quotes
				// are not counted.
				if (Regex.Matches(sSQL, removeThis).Count > 0)
					sSQL = Regex.Replace(sSQL, removeThis, string.Empty);
			}
			//Check for existing parameters, else return.
			mc = Regex.Matches(sSQL, parmsOnly);
			if (mc.Count > 0)
			{
				foreach (System.Text.RegularExpressions.Match rmatch in mc)
				{
					// Replace runs on the original text and replaces every occurrence, e.g. "where
					// a = !!x!!" becomes "where a = ?".
					originalSQL = originalSQL.Replace(rmatch.Value, "?");
				}
				boundText = originalSQL;//Keep track of parameters
			}
			return mc;
		}
		private bool VerifySqlSelectStmt(IDataParameter ip, int howMany)
		{
			return true;
		}
		private bool appendRowidOnSQLSELECTIfAppropriate(SqlStatement r)
		{
			// Without a table name nothing is changed and false is returned.
			string sql = r.GetTableName();
			if (sql == null)
				return false;
			// Works on the last select-column entry.
			int selectPhraseCount = r.CountSelectColumns() - 1;
			ArrayList selectPhraseSegments = r.GetSelectColumn(selectPhraseCount);
			// "SELECT *" becomes the quoted table name followed by ".*, ROWID", and a list already
			// naming ROWID is left as it is.
			if ( selectPhraseCount==0 && r.ContainsKeyword(selectPhraseSegments,"*"))
				r.SetSelectColumn(selectPhraseCount, QuoteIdentifier(sql)+".*, ROWID");
			else 
			{
				if ( r.ContainsKeyword(selectPhraseSegments,"ROWID"))
					return false;
				// The segments are joined without separators and ", ROWID" is appended, e.g. "a,
				// b" becomes "a, b, ROWID".
				int i = selectPhraseSegments.Count;
				StringBuilder sb = new StringBuilder();
				for(int z=0; z < i; z++)
					sb.Append((string)selectPhraseSegments[z]);
				sb.Append(", ");
				sb.Append("ROWID");
				r.SetSelectColumn(selectPhraseCount,sb.ToString());
			}
			return true;
		}

		/// <summary>
		/// Confirm the command has an open connection
		/// </summary>
		void VerifyConnection()
		{
			// Only Closed is rejected; any other state passes.
			if (mConnection == null || mConnection.State == ConnectionState.Closed)
			{
				throw CommonHelper.BadConnection();
			}
		}
		/// <summary>
		/// Confirm the command's transaction matches the connection
		/// </summary>
		void VerifyTransaction()
		{
			// When the connection has an active transaction, the command must carry one. A
			// transaction whose Connection is null passes the second check.
			if (mTransaction == null && mConnection.Transaction != null)
			{
				throw CommonHelper.TransactionRequired();
			}
			if (mTransaction != null && mTransaction.Connection != null && mTransaction.Connection != mConnection)
			{
				throw CommonHelper.TransactionConnectionMismatch();
			}
		}
		void VerifyNotBusy()
		{
			// An open reader from an earlier execution blocks any new one on this command.
			if (OpenReader != null)
			{
				throw CommonHelper.ReaderOpen();
			}
		}
		/// <summary>
		/// Make sure there is some text to be executed. 
		/// </summary>
		void VerifyContent()
		{
			if (CommandText.Length == 0)
			{
				throw CommonHelper.CommandTextNotInitialized();
			}
		}
		/// <summary>
		///  Tracks ArrayBindStatus
		/// </summary>
		/// <param name="iStatusNum"></param>
		/// <param name="bStatus"></param>
		private void SetArrayBindStatus(int iStatusNum, bool bStatus)
		{
			// Sized once from ArrayBindCount at first use; a later change of ArrayBindCount does
			// not resize it, so iStatusNum must stay below the first size.
			if(mArrayBindStatus == null)
				mArrayBindStatus = new PsqlRowStatus[this.ArrayBindCount];
			if (bStatus == true)
				mArrayBindStatus[iStatusNum] = PsqlRowStatus.OK;
			else
				mArrayBindStatus[iStatusNum] = PsqlRowStatus.Failed;
		}
		
		internal static bool IsDropStatement(SqlStatement r)
		{
			if (r != null)
			{
				// Returns true when the classifier yields 2 or when "drop" appears anywhere in the
				// lower-cased raw text; a null statement gives false.
				if (r.CharClassifier() == 2)	//Create
					return true;
				//Check for Drop
				return !(r.GetRawText().ToLower().IndexOf("drop") == -1);
			}
			return false;
		}

		public void Dispose()
		{
			// Closes the native statement and flushes the cursor, nulling both so a second call
			// does nothing; the connection is left as it is.
			if (nativeStatement != null)
			{
				nativeStatement.Close();
				nativeStatement = null;
			}
			if (lnaCursor != null)
			{
				lnaCursor.Flush();
				lnaCursor = null;
			}
		}
		#endregion
	}
}
