using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

using System.Collections;
using System.Collections.Generic;

namespace MiviTra.Common.Entity
{
	internal abstract partial class ProxyDbCommand : DbCommand, ICloneable
	{
		/// <summary>
		/// Holds the names of the stored procedures that IsStatisticsCommand treats as statistics
		/// commands rather than ordinary procedures.
		/// </summary>
		internal class StatisticsCommandNames
		{
			/// <summary>
			/// These names are matched case-insensitively after surrounding double quotes are
			/// trimmed, so a quoted name such as "\"JalroNia_Connection_EnableStatistics\"" also
			/// matches.
			/// </summary>
			internal const string EnableStatistics = "JalroNia_Connection_EnableStatistics";
			internal const string DisableStatistics = "JalroNia_Connection_DisableStatistics";
			internal const string RetrieveStatistics = "JalroNia_Connection_RetrieveStatistics";
			internal const string ResetStatistics = "JalroNia_Connection_ResetStatistics";
			internal const string Reauthenticate = "JalroNia_Connection_Reauthenticate";
		} // Close StatisticsCommandNames class.

		// General data members.
		protected DbCommand InnerCommand;
		/// <summary>
		/// Returned as-is by DbParameterCollection, so parameters added through this command go to
		/// this collection and not to a copy.
		/// </summary>
		protected DbParameterCollection InnerParameters;
		protected DbConnection InnerConnection;
		protected DbTransaction InnerTransaction;
		/// <summary>
		/// Null until set through ResultColumns; it is passed unchanged to WrapReader when a reader
		/// is wrapped.
		/// </summary>
		protected EntityColumn[] Columns = null;
		private bool designTimeVisible = true;

		// Dictionary for storing select statistics counters.
		private Dictionary<string, Type> statsDictionary = null;
		/// <summary>
		/// Built lazily together with statsDictionary by CreateStatsCache; both are always created
		/// at the same time, so either one being null means neither has been built.
		/// </summary>
		private Dictionary<string, string> statsMap = null;

		// Logging data members.
		private bool isLoggingEnabled;

		/// <summary>Wraps a reader returned by the inner command.</summary>
		protected abstract DbDataReader WrapReader(ProxyDbCommand command, DbDataReader reader, EntityColumn[] columns);

		/// <summary>Returns the statistics of the connection.</summary>
		protected abstract IDictionary GetStatistics();

		/// <summary>Initializes the inner command.</summary>
		protected abstract void Initialize();

		/// <summary>Returns the key of the command.</summary>
		protected abstract string GetCommandKey();

		/// <summary>Returns the key of the connection.</summary>
		protected abstract string GetConnectionKey();

		/// <summary>Creates a copy of the command.</summary>
		public abstract object Clone();

		/// <summary>Default CTOR for ProxyDbCommand.</summary>
		protected ProxyDbCommand()
		{
			// The logging flag is captured once at construction, while Cancel and Prepare read
			// CommonSettings.EnableLoggingApplicationBlock again on each call, so changing
			// IsLoggingEnabled does not affect them.
			isLoggingEnabled = CommonSettings.EnableLoggingApplicationBlock;
		}
		/// <summary>Sets the command text, connection and transaction of the command.</summary>
		protected void SetCommand(String commandText, DbConnection connection, DbTransaction transaction)
		{

			// Each of these setters forwards to InnerCommand, so InnerCommand must already be
			// assigned before SetCommand is called.
			CommandText = commandText;
			// SetCommand always resets the type to Text, so a caller that needs StoredProcedure
			// must set CommandType after calling it.
			CommandType = CommandType.Text;
			// Assigning the connection goes through the DbConnection setter, which calls
			// OnConnectionStringChanged before the inner command sees the connection.
			Connection = connection;
			Transaction = transaction;
		}
		/// <summary>Stores a SQL statement or a stored procedure to execute on the data source.</summary>
		/// <value>A SQL statement or a stored procedure to execute on the data source.</value>
		///<exception cref="InvalidOperationException">The property is set while waiting for the execution of an asynchronous operation to finish.</exception>
		public override String CommandText
		{
			get
			{
				return InnerCommand.CommandText;
			}
			set
			{
				InnerCommand.CommandText = value;
			}
		}

		/// <summary>Gets or sets the time in seconds to wait for the command to execute.</summary>
		/// <value>The time in seconds to wait for the command to execute.</value>
		///<exception cref="InvalidOperationException">The property is set while waiting for the execution of an asynchronous operation to finish.</exception>
		public override Int32 CommandTimeout
		{
			get { return InnerCommand.CommandTimeout; }
			set { InnerCommand.CommandTimeout = value; }
		}

		/// <summary>Gets or sets a value indicating how the CommandText property is to be interpreted.</summary>
		/// <value>One of the CommandType values.</value>
		///<exception cref="InvalidOperationException">
		///<para>The property was not set to one of the defined CommandType values.</para>
		///<para>-or-</para>
		///<para>The property is set while waiting for the execution of an asynchronous operation to finish.</para>
		///</exception>
		public override CommandType CommandType
		{
			get { return InnerCommand.CommandType; }
			set { InnerCommand.CommandType = value; }
		}

		/// <summary>Gets or sets a value indicating whether the command object should be visible in a customer interface control.</summary>
		/// <value>
		///<para>true, if the command object should be visible in a control; otherwise false. The default is true.</para>
		///</value>
		public override bool DesignTimeVisible
		{
			get { return designTimeVisible; }
			set { designTimeVisible = value; }
		}

		/// <summary>Gets or sets the columns of the result.</summary>
		internal EntityColumn[] ResultColumns
		{
			get { return Columns; }
			set { Columns = value; }
		}

		/// <summary>Gets the DbParameterCollection.</summary>
		/// <value>The parameters of the SQL statement or stored procedure.</value>
		protected override DbParameterCollection DbParameterCollection
		{
			get { return InnerParameters; }
		}

		/// <summary>Gets or sets the DbConnection used by this command.</summary>
		/// <value>The connection to a data source. The default value is a null reference (Nothing in Visual Basic).</value>
		///<exception cref="InvalidOperationException">The property is set while waiting for the execution of an asynchronous operation to finish.</exception>
		protected override DbConnection DbConnection
		{
			get
			{
				return InnerConnection;
			}
			set
			{
				// A null connection skips the hook and still clears the inner command's
				// connection.
				if (value != null)
					OnConnectionStringChanged(value.ConnectionString);
				InnerConnection = value;
				// Keeps the wrapper and the inner command on the same connection; if they
				// differed, the inner command would execute against a connection this wrapper does
				// not report.
				InnerCommand.Connection = InnerConnection;
			}
		}


		/// <summary>Called with the connection string of a connection before it is assigned to the command.
		/// The default makes no modifications but can be overridden.</summary>
		/// <param name="connectionString">The connection string of the connection.</param>
		protected virtual void OnConnectionStringChanged(string connectionString)
		{
		}

		/// <summary>Gets or sets the DbTransaction within which this DbCommand object executes.</summary>
		/// <value>The transaction within which a Command object of a .NET Framework data provider executes.
		/// The default value is a null reference (Nothing in Visual Basic).</value>
		///<exception cref="InvalidOperationException">The property is set while waiting for the execution of an asynchronous operation to finish.</exception>
		protected override DbTransaction DbTransaction
		{
			get
			{
				return InnerTransaction;
			}
			set
			{
				InnerTransaction = value;
				// Keeps the inner command's transaction in step with the wrapper, including when
				// the transaction is set to null.
				InnerCommand.Transaction = InnerTransaction;
			}
		}

		/// <summary>Gets or sets how command results are applied to the DataRow when used by the Update method of the DbDataAdapter.</summary>
		/// <value>One of the UpdateRowSource values.</value>
		public override UpdateRowSource UpdatedRowSource
		{
			get
			{
				return InnerCommand.UpdatedRowSource;
			}
			set
			{
				InnerCommand.UpdatedRowSource = value;
			}
		}
		
		/// <summary>
		/// Gives 120 seconds by default; subclasses can return a different value.
		/// </summary>
		protected virtual Int32 GetDefaultTimeout()
		{
			return 120;
		}
		
		/// <summary>
		/// Only stored procedure text is changed, by removing a trailing ";digits" suffix. For
		/// example, proc;12 becomes proc and "proc;12" becomes "proc", while proc;ab and proc; are
		/// returned unchanged.
		/// </summary>
		protected virtual string NormalizeCommandText()
		{
			//do the trim for the commands here so we don't have to have trim logic
			//everywhere it's used.
			string actualCommandText = CommandText;
			if (CommandType == System.Data.CommandType.StoredProcedure)
			{
				//now strip off any possible parameter values on the text
				int lastIndex = actualCommandText.LastIndexOf(';');
				// Set when the digits are followed by a closing quote, so that the quote can be
				// added back after the suffix is cut off.
				bool lastIndexInString = false;
				// A ';' that is the last character has no suffix after it, so the text is kept as
				// it is.
				if (lastIndex != -1 && lastIndex != actualCommandText.Length - 1)
				{
					//it's just possible the last indexof ; is inside the parameter value as
					//the validation (of sorts) would be ignored as it happens in a string literal
					//so we need to make sure. Basically all characters after the ; need to be valid
					//numbers for us to know we found the separator and not a ; as part of a parameter value.
					for (int i = lastIndex + 1; i < actualCommandText.Length; i++)
					{
						//if the last character is a quote, then this is a valid index wont find it to be part of a string literal
						if (actualCommandText[i] == '\"' && (i == actualCommandText.Length - 1))
						{
							// A quote that is the last character ends the suffix instead of making
							// the text invalid.
							lastIndexInString = true;
							break;
						}
						else if ((actualCommandText[i] & (char)(0xf0)) != ((char)(0x30)))
						{
							// The mask test accepts only the characters 0x30 to 0x3F, which are
							// the digits and : ; < = > ?. Any other character means the ';' was
							// not a suffix separator, so the text is returned untouched.
							return actualCommandText;
						}
					}

					// Removes the ';' and everything after it, including the closing quote, which
					// is added back on the next line when needed.
					actualCommandText = actualCommandText.Substring(0, lastIndex);
					if(lastIndexInString)
						actualCommandText += "\"";
				}
			}
			return actualCommandText;
		}

		/// <summary>Removes the leading and trailing double quotes of a text.</summary>
		/// <param name="text">The text to trim.</param>
		/// <returns>The text without surrounding double quotes.</returns>
		protected virtual string TrimQuotes(string text)
		{
			// Trims every leading and trailing double quote, so ""name"" becomes name; quotes
			// inside the text are kept.
			return text.Trim(new char[] { '"' });
		}

		/// <summary>This protects an stored procedure that has special meaning to accessing statistical information.
		/// Tests for any of the statistics stored procedure names.
		/// Case insensitive comparison.</summary>
		/// <returns>A flag specifying whether (or not) the command is a special statistics command.</returns>
		bool IsStatisticsCommand
		{
			get
			{
				if (CommandType == System.Data.CommandType.StoredProcedure)
				{
					// Quotes are removed before comparing, so the quoted and unquoted forms of a
					// name are treated the same.
					string newCommandText = TrimQuotes(CommandText);
					// Uses the current culture for the case-insensitive comparison, so the result
					// can depend on the thread's culture.
					if ( (newCommandText.Equals(StatisticsCommandNames.EnableStatistics, StringComparison.CurrentCultureIgnoreCase)) ||
						 (newCommandText.Equals(StatisticsCommandNames.DisableStatistics, StringComparison.CurrentCultureIgnoreCase)) ||
						 (newCommandText.Equals(StatisticsCommandNames.RetrieveStatistics, StringComparison.CurrentCultureIgnoreCase)) ||
						 (newCommandText.Equals(StatisticsCommandNames.ResetStatistics, StringComparison.CurrentCultureIgnoreCase)) ||
						 (newCommandText.Equals(StatisticsCommandNames.Reauthenticate, StringComparison.CurrentCultureIgnoreCase))
					   )
					{
						return true;
					}
				}
				return false;
			}
		}
		/// <summary>Compares the CommandText of a stored procedure command, without surrounding quotes,
		/// against a procedure name.
		/// </summary>
		/// <returns>True if the command is the given stored procedure.</returns>
		private bool CommandTextMatches(string procedure)
		{
			// Applies the same quote trimming and culture-based, case-insensitive comparison as
			// IsStatisticsCommand, but against a single name.
			return (CommandType == System.Data.CommandType.StoredProcedure) && TrimQuotes(CommandText).Equals(procedure, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>The statsDictionary maps the statistic counter names to Connection property types.</summary>
		protected Dictionary<string, Type> StatsDictionary
		{
			get
			{
				// Building the cache fills both maps together; it is not synchronized, so two
				// threads reading this at once may both build it.
				if (statsDictionary == null)
					CreateStatsCache();
				return statsDictionary;
			}
		}

		/// <summary>The statsMap maps the statistic counter names to Connection property
		/// names.</summary>
		protected Dictionary<string, string> StatsMap
		{
			get
			{
				if(statsMap == null)
					CreateStatsCache();
				return statsMap;
			}
		}

		/// <summary>Creates statistical cache for map values.
		/// All the select statistics names and their mapping Connection property types are stored in a dictionary.</summary>
		private void CreateStatsCache()
		{
			// Capacity 40 is only a sizing hint; there are 36 entries below.
			statsMap = new Dictionary<string, string>(40);
			statsDictionary = new Dictionary<string, Type>(40);

			// Per-select statistics
			AddColumn("SocketReadTime", "SocketReadTime", typeof(System.Double)); // double
			AddColumn("MaxSocketReadTime", "MaxSocketReadTime", typeof(System.Double)); // double
			AddColumn("SocketReads", "SocketReads", typeof(System.Int64)); // long
			AddColumn("BytesReceived", "BytesReceived", typeof(System.Int64)); // long
			AddColumn("MaxBytesPerSocketRead", "MaxBytesPerSocketRead", typeof(System.Int64)); // long
			AddColumn("SocketWriteTime", "SocketWriteTime", typeof(System.Double)); // double
			AddColumn("MaxSocketWriteTime", "MaxSocketWriteTime", typeof(System.Double)); // double
			AddColumn("SocketWrites", "SocketWrites", typeof(System.Int64)); // long
			AddColumn("BytesSent", "BytesSent", typeof(System.Int64)); // long
			AddColumn("MaxBytesPerSocketWrite", "MaxBytesPerSocketWrite", typeof(System.Int64)); // long
			// To be consistent with the other statistics which are calculated per select, we calculate
			// the following three statistics for just the prior select.
			AddColumn("TimeToDisposeOfUnreadRows", "TimeToDisposeOfUnreadRows", typeof(System.Double)); // double
			// The counter name and the property name differ here and on the next line, so statsMap
			// has to be used to look up the property name, not the counter name.
			AddColumn("SocketReadsToDisposeOfUnreadRows", "SocketReadsToDisposeUnreadRows", typeof(System.Int64)); // long
			AddColumn("BytesReceivedToDisposeOfUnreadRows", "BytesRecvToDisposeUnreadRows", typeof(System.Int64)); // long

			// Per-connection statistics.
			AddColumn("IDUCount", "IDUCount", typeof(System.Int64)); // long
			AddColumn("SelectCount", "SelectCount", typeof(System.Int64)); // long
			AddColumn("StoredProcedureCount", "StoredProcedureCount", typeof(System.Int64)); // long
			AddColumn("DDLCount", "DDLCount", typeof(System.Int64)); // long
			AddColumn("PacketsReceived", "PacketsReceived", typeof(System.Int64)); // long
			AddColumn("PacketsSent", "PacketsSent", typeof(System.Int64)); // long
			AddColumn("ServerRoundTrips", "ServerRoundTrips", typeof(System.Int64)); // long
			AddColumn("SelectRowsRead", "SelectRowsRead", typeof(System.Int64)); // long
			AddColumn("StatementCacheHits", "StatementCacheHits", typeof(System.Int64)); // long
			AddColumn("StatementCacheMisses", "StatementCacheMisses", typeof(System.Int64)); // long
			AddColumn("StatementCacheReplaces", "StatementCacheReplaces", typeof(System.Int64)); // long
			AddColumn("StatementCacheTopHit1", "StatementCacheTopHit1", typeof(System.Int64)); // long
			AddColumn("StatementCacheTopHit2", "StatementCacheTopHit2", typeof(System.Int64)); // long
			AddColumn("StatementCacheTopHit3", "StatementCacheTopHit3", typeof(System.Int64)); // long
			AddColumn("PacketsReceivedPerSocketRead", "PacketsReceivedPerSocketRead", typeof(System.Double)); // double
			AddColumn("BytesReceivedPerSocketRead", "BytesReceivedPerSocketRead", typeof(System.Double)); // double
			AddColumn("PacketsSentPerSocketWrite", "PacketsSentPerSocketWrite", typeof(System.Double)); // double
			AddColumn("BytesSentPerSocketWrite", "BytesSentPerSocketWrite", typeof(System.Double)); // double
			AddColumn("PacketsSentPerRoundTrip", "PacketsSentPerRoundTrip", typeof(System.Double)); // double
			AddColumn("PacketsReceivedPerRoundTrip", "PacketsReceivedPerRoundTrip", typeof(System.Double)); // double
			AddColumn("BytesSentPerRoundTrip", "BytesSentPerRoundTrip", typeof(System.Double)); // double
			AddColumn("BytesReceivedPerRoundTrip", "BytesReceivedPerRoundTrip", typeof(System.Double)); // double
			AddColumn("PartialPacketShifts", "PartialPacketShifts", typeof(System.Int64));
			AddColumn("PartialPacketShiftBytes", "PartialPacketShiftBytes", typeof(System.Int64));
			AddColumn("MaxReplyBytes", "MaxReplyBytes", typeof(System.Int64)); // long
			AddColumn("MaxReplyPacketChainCount", "MaxReplyPacketChainCount", typeof(System.Int64));

		}

		/// <summary>Add a statistic counter name.</summary>
		/// <param name="counter">Statistic counter name.</param>
		/// <param name="selProp">Select statistic property.</param>
		/// <param name="propType">The Connection property type for the statistics counter.</param>
		protected void AddColumn(String counter, string selProp, Type propType)
		{
			// Dictionary.Add throws on a duplicate key, so adding a counter name twice makes
			// CreateStatsCache fail partway through.
			statsMap.Add(counter, selProp);
			statsDictionary.Add(counter, propType);
		}

		/// <summary>Attempts to cancel the execution of a Command.</summary>
		public override void Cancel()
		{
			try
			{
				// Any failure is logged when logging is enabled and then rethrown with its
				// original stack trace.
				InnerCommand.Cancel();
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}

		/// <summary>Executes the command and returns the number of rows affected.</summary>
		/// <returns>The rows affected, or -1.</returns>
		private int ExecuteNonQueryCore()
		{
			// The reader is disposed here, so the connection is free for the next command; the
			// result is the reader's count of affected rows.
			using(DbDataReader reader = ExecuteInnerReader())
				return reader == null ? -1 : reader.RecordsAffected;
		}

		/// <summary>Executes the command and returns the first column of the first row.</summary>
		/// <returns>The value of the first column of the first row, or null.</returns>
		private Object ExecuteScalarCore()
		{
			Object returnValue = null;
			// The reader is disposed once the first value has been read, so any rows after the
			// first are not read.
			using(DbDataReader reader = ExecuteInnerReader())
			{
				// A null reader, or one with no rows, gives null rather than DBNull.
				if(reader != null && reader.Read())
				{
					returnValue = reader.GetValue(0);
				}
			}
			return returnValue;

		}

		/// <summary>Creates a prepared version of the command.</summary>
      ///<exception cref="System.InvalidOperationException">
      ///<para>The connection is not open.</para>
      ///<para>-or-</para>
      ///<para>The property has not been initialized.</para>
      ///<para>-or-</para>
      ///<para>The Transaction property is not null and the transaction is not open.</para>
      ///<para>-or-</para>
      ///<para>The command is being executed when Prepare is called.</para>
      ///</exception>
		public override void Prepare()
		{
			try
			{
				// Failures are logged when logging is enabled and then rethrown unchanged.
				InnerCommand.Prepare();
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}

		/// <summary>Gets or sets whether logging is enabled for the command.</summary>
		/// <value>True if logging is enabled.</value>
		public bool IsLoggingEnabled
		{
			get { return isLoggingEnabled; }
			set { isLoggingEnabled = value; }
		}	
	} // Close ProxyDbCommand class.
}// Close MiviTra.Common.Entity namespace.
