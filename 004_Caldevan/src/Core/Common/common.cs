/*
 * Collects per-connection network and statement counters, slices fields out of a version stamp,
 * writes a process-wide trace log, and tracks which pooled connections belong to each distributed
 * transaction. ConnectionStatistics adds up socket timings and counts as reads and writes finish,
 * classifies commands, and reports everything as a Hashtable of named values with overflowed
 * counters clamped. TraceLog is static: its level is read lazily from environment variables or set
 * explicitly, which opens a shared file writer that is only written while SyncRoot is held.
 * TransactionConnectionMap keeps a list of connections per transaction, keyed by a clone of that
 * transaction. EnsureEntry must run before TakeConnection or ReturnConnection can find a list, and
 * ReleaseConnection drops the entry and disposes the clone when the last connection leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Transactions;
using MiviTra.Parser;

namespace Core.Common
{
	/// <summary>
	/// Accumulates socket, statement-type and statement-cache counters for one connection;
	/// AddStatistics reports them by name and Reset zeroes them.
	/// </summary>
	internal class ConnectionStatistics
	{
		/// <summary>
		/// The read stopwatch runs only between StartReadTimer and EndSocketRead, so its elapsed
		/// ticks are the summed time of all reads; lastReadTicks holds that sum as it stood after
		/// the previous read. The write fields below work the same way.
		/// </summary>
		private Stopwatch readTimer = new Stopwatch();
		private long lastReadTicks;
		private long maxReadTicks;
		private long socketReads;
		private long bytesReceived;
		private long maxBytesPerRead;

		private Stopwatch writeTimer = new Stopwatch();
		private long lastWriteTicks;
		private long maxWriteTicks;
		private long socketWrites;
		private long bytesSent;
		private long maxBytesPerWrite;

		/// <summary>
		/// Covers only the span between BeginUnreadRows and EndUnreadRows; reads in that span are
		/// counted here and also in the general read totals.
		/// </summary>
		private Stopwatch unreadRowsTimer = new Stopwatch();
		private long unreadRowsSocketReads;
		private long unreadRowsBytes;
		private bool disposingUnreadRows = false; //capture time to dispose of unread rows
		/// <summary>
		/// Internal counters that other classes can update directly; AddStatistics reports each one
		/// and Reset zeroes them.
		/// </summary>
		internal long IduCount;
		internal long SelectCount;
		internal long StoredProcedureCount;
		internal long DdlCount;
		internal long PacketsReceived;
		internal long PacketsSent;
		internal long ServerRoundTrips;
		internal long SelectRowsRead;
		internal long StatementCacheHits;
		internal long StatementCacheMisses;
		internal long StatementCacheReplaces;
		/// <summary>
		/// Refilled on every AddStatistics call, either through the connection's statement cache or
		/// by setting them to long.MaxValue.
		/// </summary>
		internal long StatementCacheTopHit1;
		internal long StatementCacheTopHit2;
		internal long StatementCacheTopHit3;

		//Record the start of a socket read
		internal void StartReadTimer()
		{
			// Start resumes the stopwatch without clearing it, so time keeps adding up across
			// reads.
			readTimer.Start();
		}

		// Update counters after a socket read
		internal void EndSocketRead(int count)
		{
			// Stopping first fixes ElapsedTicks at the total of all reads so far, including this
			// one.
			readTimer.Stop();
			socketReads++;
			bytesReceived = bytesReceived + count;

			if (count > maxBytesPerRead)
			{ maxBytesPerRead = count; }

			// MaxSocketReadTime (ticks)
			long elapsed = readTimer.ElapsedTicks - lastReadTicks;

			// This read's duration is how much the running total grew: with 500 ticks recorded
			// before and a 120-tick read, ElapsedTicks is 620 and elapsed is 120.
			if (elapsed > maxReadTicks)
			{ maxReadTicks = elapsed; }

			// Kept for the next read's subtraction; without it each read would be measured from
			// zero and maxReadTicks would track the running total.
			lastReadTicks = readTimer.ElapsedTicks;

			// Reads made while unread rows are being disposed go into both sets of counters.
			if (disposingUnreadRows)
			{
				unreadRowsSocketReads++;
				unreadRowsBytes += count;
			}
		}

		// Record the start of a socket write
		internal void StartWriteTimer()
		{
			writeTimer.Start();
		}

		//Update counters aater a socket write 
		internal void EndSocketWrite(int count)
		{
			// Same bookkeeping as EndSocketRead, applied to the write counters; writes never touch
			// the unread-rows figures.
			writeTimer.Stop();
			socketWrites++;
			this.bytesSent += count;

			if (count > this.maxBytesPerWrite)
			{ this.maxBytesPerWrite = count; }

			// MaxSocketWriteTime (ticks)
			long elapsed = writeTimer.ElapsedTicks - this.lastWriteTicks;

			if (elapsed > this.maxWriteTicks)
			{ this.maxWriteTicks = elapsed; }

			this.lastWriteTicks = writeTimer.ElapsedTicks;
		}


		/// <summary>
		/// Opens the window in which EndSocketRead also charges reads to the unread-rows counters;
		/// until EndUnreadRows runs, the timer keeps running and reads keep being charged.
		/// </summary>
		internal void BeginUnreadRows()
		{ disposingUnreadRows = true; unreadRowsTimer.Start(); }
		internal void EndUnreadRows()
		{ unreadRowsTimer.Stop(); disposingUnreadRows = false; }

		//Update the statement type counter 
		internal void RecordCommand(CommandType commandType, SqlStatement statement)
		{
			// TableDirect counts as a select and StoredProcedure is counted separately, neither
			// looking at statement; for any other command type statement must be non-null.
			if (commandType == System.Data.CommandType.TableDirect)
			{
				SelectCount++;
				return;
			}

			if (commandType == System.Data.CommandType.StoredProcedure)
			{
				StoredProcedureCount++;
				return;
			}

			// Codes 1, 2, 4, 5, 6 and 7 map to counters as the labels show; any other code, such
			// as 0 or 3, leaves every counter unchanged.
			switch (statement.CharClassifier())
			{
				case 1: // select
					SelectCount++;
					return;

				case 4: // insert, delete, update
				case 5:
				case 6:
					IduCount++;
					return;

				case 2: // DDL
				case 7:
					DdlCount++;
					return;

				default:
					return;
			}
		}

		//Get a hash table of the trace info 
		internal virtual void AddStatistics(PooledConnection connection, Hashtable table)
		{
			// SocketReadTime (seconds)

			if (readTimer.ElapsedTicks < 0)
				table.Add("SocketReadTime", 9.223372036854776E18);
			else
				table.Add("SocketReadTime", (double)readTimer.ElapsedTicks / Stopwatch.Frequency);

			// Every counter goes through the same clamp: a negative value, as a wrapped long would
			// be, is reported as long.MaxValue (as a double for times). Times are divided by
			// Stopwatch.Frequency, so 3,000,000 ticks at a frequency of 10,000,000 report 0.3
			// seconds.
			if (maxReadTicks < 0)
				table.Add("MaxSocketReadTime", 9.223372036854776E18);
			else
				table.Add("MaxSocketReadTime", (double)maxReadTicks / Stopwatch.Frequency);

			// Hashtable.Add throws ArgumentException on a key already present, so the table passed
			// in must not already hold any of these names.
			if (socketReads < 0)
				table.Add("SocketReads", long.MaxValue);
			else
				table.Add("SocketReads", socketReads);

			if (bytesReceived < 0)
				table.Add("BytesReceived", long.MaxValue);
			else
				table.Add("BytesReceived", bytesReceived);

			if (maxBytesPerRead < 0)
				table.Add("MaxBytesPerSocketRead", long.MaxValue);
			else
				table.Add("MaxBytesPerSocketRead", maxBytesPerRead);

			// SocketWriteTime (Seconds)

			if (writeTimer.ElapsedTicks < 0)
				table.Add("SocketWriteTime", 9.223372036854776E18d);
			else
				table.Add("SocketWriteTime", (double)writeTimer.ElapsedTicks / Stopwatch.Frequency);

			if (maxWriteTicks < 0)
				table.Add("MaxSocketWriteTime", 9.223372036854776E18d);
			else
				table.Add("MaxSocketWriteTime", (double)maxWriteTicks / Stopwatch.Frequency);

			if (socketWrites < 0)
				table.Add("SocketWrites", long.MaxValue);
			else
				table.Add("SocketWrites", socketWrites);

			if (bytesSent < 0)
				table.Add("BytesSent", long.MaxValue);
			else
				table.Add("BytesSent", bytesSent);

			if (maxBytesPerWrite < 0)
				table.Add("MaxBytesPerSocketWrite", long.MaxValue);
			else
				table.Add("MaxBytesPerSocketWrite", maxBytesPerWrite);

			if (unreadRowsTimer.ElapsedTicks < 0)
				table.Add("TimeToDisposeOfUnreadRows", 9.223372036854776E18);
			else
				table.Add("TimeToDisposeOfUnreadRows", (double)unreadRowsTimer.ElapsedTicks / Stopwatch.Frequency);

			if (unreadRowsSocketReads < 0)
				table.Add("SocketReadsToDisposeOfUnreadRows", long.MaxValue);
			else
				table.Add("SocketReadsToDisposeOfUnreadRows", unreadRowsSocketReads);

			if (unreadRowsBytes < 0)
				table.Add("BytesReceivedToDisposeOfUnreadRows", long.MaxValue);
			else
				table.Add("BytesReceivedToDisposeOfUnreadRows", unreadRowsBytes);

			if (IduCount < 0)
				table.Add("IDUCount", long.MaxValue);
			else
				table.Add("IDUCount", IduCount);

			if (SelectCount < 0)
				table.Add("SelectCount", long.MaxValue);
			else
				table.Add("SelectCount", SelectCount);

			if (StoredProcedureCount < 0)
				table.Add("StoredProcedureCount", long.MaxValue);
			else
				table.Add("StoredProcedureCount", StoredProcedureCount);

			if (DdlCount < 0)
				table.Add("DDLCount", long.MaxValue);
			else
				table.Add("DDLCount", DdlCount);

			if (PacketsReceived < 0)
				table.Add("PacketsReceived", long.MaxValue);
			else
				table.Add("PacketsReceived", PacketsReceived);

			if (PacketsSent < 0)
				table.Add("PacketsSent", long.MaxValue);
			else
				table.Add("PacketsSent", PacketsSent);

			if (ServerRoundTrips < 0)
				table.Add("ServerRoundTrips", long.MaxValue);
			else
				table.Add("ServerRoundTrips", ServerRoundTrips);

			if (SelectRowsRead < 0)
				table.Add("SelectRowsRead", long.MaxValue);
			else
				table.Add("SelectRowsRead", SelectRowsRead);

			if (StatementCacheHits < 0)
				table.Add("StatementCacheHits", long.MaxValue);
			else
				table.Add("StatementCacheHits", StatementCacheHits);

			if (StatementCacheMisses < 0)
				table.Add("StatementCacheMisses", long.MaxValue);
			else
				table.Add("StatementCacheMisses", StatementCacheMisses);

			if (StatementCacheReplaces < 0)
				table.Add("StatementCacheReplaces", long.MaxValue);
			else
				table.Add("StatementCacheReplaces", StatementCacheReplaces);

			// FillTopHits receives this object and the three top-hit fields are read right after
			// it; with no connection they are set to long.MaxValue.
			if (connection != null)
				connection.StatementCache.FillTopHits(this);
			else
			{
				StatementCacheTopHit1 = long.MaxValue;
				StatementCacheTopHit2 = long.MaxValue;
				StatementCacheTopHit3 = long.MaxValue;
			}

			// Top hits use their own clamp: anything above int.MaxValue, including the
			// long.MaxValue set for a null connection, is reported as long.MaxValue, while a
			// negative value passes through unchanged.
			if (StatementCacheTopHit1 > 0x7fffffff)  // Max integer value
				table.Add("StatementCacheTopHit1", long.MaxValue);
			else
				table.Add("StatementCacheTopHit1", StatementCacheTopHit1);

			if (StatementCacheTopHit2 > 0x7fffffff)
				table.Add("StatementCacheTopHit2", long.MaxValue);
			else
				table.Add("StatementCacheTopHit2", StatementCacheTopHit2);

			if (StatementCacheTopHit3 > 0x7fffffff)
				table.Add("StatementCacheTopHit3", long.MaxValue);
			else
				table.Add("StatementCacheTopHit3", StatementCacheTopHit3);

			// Calculations
			// SocketReads

			if (socketReads == 0L)
			{
				// With no reads the ratios are stored as a boxed int 0, not a double, so unboxing
				// these entries as double would throw InvalidCastException.
				table.Add("PacketsReceivedPerSocketRead", 0);
				table.Add("BytesReceivedPerSocketRead", 0);
			}
			else
			{
				// Averages per read: 10 packets over 4 reads gives 2.5.
				table.Add("PacketsReceivedPerSocketRead", (double)PacketsReceived / (double)socketReads);
				table.Add("BytesReceivedPerSocketRead", (double)bytesReceived / (double)socketReads);
			}

			//SocketWrites

			if (socketWrites == 0)
			{
				// Same int 0 fallback as for reads.
				table.Add("PacketsSentPerSocketWrite", 0);
				table.Add("BytesSentPerSocketWrite", 0);
			}
			else
			{
				table.Add("PacketsSentPerSocketWrite", (double)PacketsSent / (double)socketWrites);
				table.Add("BytesSentPerSocketWrite", (double)bytesSent / (double)socketWrites);
			}


			// RoundTrips

			if (ServerRoundTrips == 0)
			{
				table.Add("PacketsSentPerRoundTrip", 0);
				table.Add("PacketsReceivedPerRoundTrip", 0);
				table.Add("BytesSentPerRoundTrip", 0);
				table.Add("BytesReceivedPerRoundTrip", 0);
			}
			else
			{
				// Each per-trip figure is a total divided by ServerRoundTrips, so 12,000 bytes
				// sent over 3 trips gives 4000.
				table.Add("PacketsSentPerRoundTrip", (double)PacketsSent / (double)ServerRoundTrips);
				table.Add("PacketsReceivedPerRoundTrip", (double)PacketsReceived / (double)ServerRoundTrips);
				table.Add("BytesSentPerRoundTrip", (double)bytesSent / (double)ServerRoundTrips);
				table.Add("BytesReceivedPerRoundTrip", (double)bytesReceived / (double)ServerRoundTrips);
			}
		}

		// reset my variables to 0
		internal virtual void Reset()
		{
			// read
			readTimer.Reset();
			// Stopwatch.Reset stops and zeroes the timer, so lastReadTicks has to be zeroed with
			// it or the next read would be measured against a stale total.
			lastReadTicks = 0L;
			maxReadTicks = 0L;
			socketReads = 0L;
			bytesReceived = 0L;
			maxBytesPerRead = 0L;

			// write
			writeTimer.Reset();
			lastWriteTicks = 0L;
			maxWriteTicks = 0L;
			socketWrites = 0L;
			bytesSent = 0L;
			maxBytesPerWrite = 0L;

			// unread row bytes
			unreadRowsTimer.Reset();
			unreadRowsSocketReads = 0L;
			unreadRowsBytes = 0L;
			// Clearing the flag closes any unread-rows window left open.
			disposingUnreadRows = false;

			// stmt types
			IduCount = 0L;
			SelectCount = 0L;
			StoredProcedureCount = 0L;
			DdlCount = 0L;

			// other counters
			PacketsReceived = 0L;
			PacketsSent = 0L;
			ServerRoundTrips = 0L;
			SelectRowsRead = 0L;
			StatementCacheHits = 0L;
			StatementCacheMisses = 0L;
			StatementCacheReplaces = 0L;

			// statement cache top hits
			StatementCacheTopHit1 = 0L;
			StatementCacheTopHit2 = 0L;
			StatementCacheTopHit3 = 0L;
		}

		/// <summary>
		/// A fresh Hashtable per call means AddStatistics never meets keys it has already added.
		/// </summary>
		internal IDictionary GetStatistics(PooledConnection connection)
		{
			var table = new Hashtable();
			AddStatistics(connection, table);
			return table;
		}
	}

	internal partial class VersionStamp : ParserBase
	{
		/// <summary>
		/// Slices fields out of the stamp at fixed offsets chosen by the Mode inherited from
		/// ParserBase: ParseState1 yields only hour, minute and second, ParseState2 only year,
		/// month and day, and ParseState3 all six.
		/// </summary>
		internal const String RevisionKeyword = "$Revision$";
		private String stamp;

		// Strip the beginning and ending characters off of the version #.
		internal void StripDelimiters()
		{
			// Drops the first and last characters, so a 12-character stamp becomes the 10
			// characters at indices 1 through 10; a stamp shorter than 2 characters throws, and a
			// second call strips again.
			stamp = stamp.Substring(1, stamp.Length - 2);
		}

		// method for returning the year part of the stamp
		internal String GetYear()
		{
			string result;

			// The year is characters 0 to 3 in both modes that carry a date; any other mode
			// returns null instead of throwing.
			if (ParseState2 == Mode)
				result = stamp.Substring(0, 4);
			else if (ParseState3 == Mode)
				result = stamp.Substring(0, 4);
			else
				result = null;

			return result;
		}

		// method for returning the month part of the stamp
		internal String GetMonth()
		{
			string result;

			// The month is the two characters at 5 and 6, leaving index 4 as a separator; a stamp
			// shorter than 7 characters throws.
			if (ParseState2 == Mode)
				result = stamp.Substring(5, 2);
			else if (ParseState3 == Mode)
				result = stamp.Substring(5, 2);
			else
				result = null;

			return result;
		}

		// method for returning the day part of the stamp
		internal String GetDay()
		{
			string result;

			// The day is at 8 and 9, after a separator at 7.
			if (ParseState2 == Mode)
				result = stamp.Substring(8, 2);
			else if (ParseState3 == Mode)
				result = stamp.Substring(8, 2);
			else
				result = null;

			return result;
		}

		// method for returning the hour part of the stamp
		internal String GetHour()
		{
			string result;

			// In ParseState1 the time starts the stamp, with fields at 0, 3 and 6; in ParseState3
			// it follows the date, at 11, 14 and 17, so one character at index 10 separates date
			// from time.
			if (ParseState1 == Mode)
				result = stamp.Substring(0, 2);
			else if (ParseState3 == Mode)
				result = stamp.Substring(11, 2);
			else
				result = null;

			return result;
		}

		// method for returning the minute part of the stamp
		internal String GetMinute()
		{
			string result;

			if (ParseState1 == Mode)
				result = stamp.Substring(3, 2);
			else if (ParseState3 == Mode)
				result = stamp.Substring(14, 2);
			else
				result = null;

			return result;
		}

		// method for returning the second part of the stamp
		internal String GetSecond()
		{
			string result;

			// Reading the second needs at least 8 characters in ParseState1 and 19 in ParseState3.
			if (ParseState1 == Mode)
				result = stamp.Substring(6, 2);
			else if (ParseState3 == Mode)
				result = stamp.Substring(17, 2);
			else
				result = null;

			return result;
		}

		// method for returning the part from the first '.' on
		internal String GetSuffix()
		{
			string result;
			// The suffix keeps its dot: for "ab.c.d" the first dot is at 2 and the result is
			// ".c.d"; no dot, or a first dot at index 0, gives null.
			int dotIndex = stamp.IndexOf('.');

			if (dotIndex > 0)
				result = stamp.Substring(dotIndex, stamp.Length - dotIndex);
			else
				result = null;

			return result;
		}

		/// <summary>
		/// AsRaw, AsFull and AsText all return the stored stamp as it stands, including any
		/// stripping already done by StripDelimiters.
		/// </summary>
		internal String AsRaw()
		{
			return stamp;
		}

		internal String AsFull()
		{
			return stamp;
		}

		internal String AsText()
		{
			return stamp;
		}
	}

	/// <summary>
	/// Process-wide tracing with all state static; every write to TraceWriter happens while
	/// SyncRoot is held, so output blocks from different threads do not interleave.
	/// </summary>
	internal class TraceLog
	{
		internal const string RevisionMarker = "$Revision$";
		internal const string SuppressTraceKey = "JalroNiaSuppressTrace";
		protected const string EnableTraceKey = "GALVELIO_NET_Enable_Trace";
		protected const string TraceFileKey = "GALVELIO_NET_Trace_File";
		protected const string RecreateTraceKey = "GALVELIO_NET_Recreate_Trace";
		protected const string TraceFileKeyAlt = "GALVELIO_NET_Trace_File";
		protected const string ReentrantTraceKey = "GALVELIO_NET_Trace_Reentrant";
		protected static TextWriter TraceWriter = null;
		/// <summary>
		/// EntryCounter numbers LogEnter calls; ThreadCounter numbers the threads that LogEnter
		/// names.
		/// </summary>
		protected static int EntryCounter = 0;
		protected static int ThreadCounter = 0;
		/// <summary>
		/// While true, BeginSuppressTrace and EndSuppressTrace do nothing.
		/// </summary>
		protected static bool IsSuppressed = false;
		internal static object SyncRoot = new object();
		/// <summary>
		/// -1 means not yet read from the environment, 0 disables tracing, positive values enable
		/// it, and 2 also makes OpenTraceFile recreate the file.
		/// </summary>
		internal static int TraceLevel = -1;
		protected static string DefaultTraceFile = "GALVELIO_NETTrace.txt";
		protected static string FallbackTraceFile = @"c:\temp\GALVELIO_NETXATrace.txt";
		protected static string TraceFileOverride = null;
		/// <summary>
		/// -1 means the recreate setting is unresolved; OpenTraceFile treats only 1 as recreate and
		/// any other value as append.
		/// </summary>
		protected static int RecreateTraceMode = -1;
		/// <summary>
		/// Used only by WriteAssemblyInfo to reach this class's assembly.
		/// </summary>
		private static TraceLog instance = new TraceLog();

		internal enum TraceCategory
		{
			Error,
			Warning,
			Rethrow,
			Inner
		}

		internal static TextWriter Writer
		{
			get
			{
				return TraceWriter;
			}
		}

		internal static int GetTraceLevel()
		{
			// Fast path with no lock once the level is resolved; the check is repeated inside the
			// lock so only one thread reads the environment and opens the file.
			if (TraceLevel >= 0)
			{
				return TraceLevel;
			}

			lock (SyncRoot)
			{
				if (TraceLevel < 0)
				{
					try
					{
						string level = Environment.GetEnvironmentVariable(EnableTraceKey);

						if (level == null)
						{
							TraceLevel = 0;
						}
						else
						{
							// int.Parse throws on non-numeric text, which the catch below turns
							// into level 0; negative values are folded to 0 as well.
							TraceLevel = int.Parse(level);

							if (TraceLevel <= 0)
							{
								TraceLevel = 0;
							}
						}

						if (TraceLevel > 0)
						{
							string fileName = Environment.GetEnvironmentVariable(TraceFileKey);

							if (fileName == null)
							{
								fileName = FallbackTraceFile;
							}

							// This path opens the environment's file name or FallbackTraceFile in
							// append mode without going through OpenTraceFile, so
							// TraceFileOverride and RecreateTraceMode stay as they were.
							OpenTraceWriter(fileName, false);
						}
					}
					catch (Exception)
					{
						// Any failure, from parsing or from opening the file, leaves tracing off
						// instead of reaching the caller.
						TraceLevel = 0;
					}
				}
			}

			return TraceLevel;
		}

		//Methods to set thread level suppression of tracing.
		static internal void BeginSuppressTrace()
		{
			// The flag lives in a named thread data slot, so it affects only the calling thread;
			// the slot name is the same text as SuppressTraceKey.
			if (!IsSuppressed)
			{
				System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("JalroNiaSuppressTrace"), true);
			}
		}
		static internal void EndSuppressTrace()
		{
			if (!IsSuppressed)
			{
				System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("JalroNiaSuppressTrace"), false);
			}
		}
		internal static bool IsThreadSuppressed
		{
			get
			{
				// Reads the calling thread's slot; an unset slot or a non-bool value counts as not
				// suppressed.
				LocalDataStoreSlot slot = Thread.GetNamedDataSlot("JalroNiaSuppressTrace");

				if (slot != null)
				{
					Object data = Thread.GetData(slot);

					if ((data != null) && (data is bool))
					{
						return ((bool)data);
					}
				}

				return false;
			}
		}

		private static void WriteParameters(DbParameterCollection parameters)
		{
			// One line per parameter, numbered from 1, giving name, direction, DbType, size, the
			// value's runtime type and the formatted value.
			for (int i = 0; i < parameters.Count; i++)
			{
				DbParameter dbParameter = parameters[i];
				string value = FormatValue(dbParameter.Value);
				TraceWriter.WriteLine("    Par #{0}: {1}, {2}, {3}, {4}, {5}, {6}", i + 1,
					dbParameter.ParameterName, dbParameter.Direction, dbParameter.DbType,
					dbParameter.Size, GetTypeName(dbParameter.Value), value);
			}
		}

		private static String GetTypeName(object value)
		{
			// A null value has no runtime type, so the type column shows Unknown.
			if (value == null)
			{
				return "Unknown";
			}

			return value.GetType().ToString();
		}

		private static String FormatValue(object value)
		{
			// C# null prints as null and DBNull as <NULL>, keeping a missing value apart from a
			// database NULL.
			if (value == null)
			{
				return "null";
			}

			if (value == DBNull.Value)
			{
				return "<NULL>";
			}

			if (value is string)
			{
				return "\"" + value + "\"";
			}

			// Byte arrays are written in full as hex after 0x, whatever their length.
			if (value is byte[])
			{
				var bytes = (byte[])value;
				return "0x" + CommonHelpers.BytesToHex(bytes, bytes.Length);
			}

			if (value is DateTime)
			{
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
			}

			// String arrays are joined with commas, each item quoted and null items shown as
			// <NULL>; an empty array gives an empty string.
			if (value is string[])
			{
				var builder = new StringBuilder();
				var items = (string[])value;
				bool first = true;

				foreach (string item in items)
				{
					if (!first)
					{
						builder.Append(",");
					}

					if (item == null)
					{
						builder.Append("<NULL>");
					}
					else
					{
						builder.Append("\"");
						builder.Append(item);
						builder.Append("\"");
					}

					first = false;
				}

				return builder.ToString();
			}

			return value.ToString();
		}

		/// <summary>
		/// Reads the field without resolving it, so before GetTraceLevel or SetTraceLevel has run
		/// this reports false.
		/// </summary>
		protected internal static bool IsTracing()
		{
			return TraceLevel > 0;
		}

		/// <summary>
		/// A level of 0 or below turns tracing off but leaves any open writer in place, and a later
		/// positive level reuses that writer instead of opening a new file.
		/// </summary>
		internal static void SetTraceLevel(int level)
		{
			lock (SyncRoot)
			{
				TraceLevel = level;

				if (TraceLevel <= 0)
				{
					TraceLevel = 0;
					return;
				}

				if (TraceWriter != null)
				{
					return;
				}

				try
				{
					OpenTraceFile();
				}
				catch (Exception)
				{
					// After a failed open the level falls back to 0 before the exception reaches
					// the caller.
					TraceLevel = 0;
					throw;
				}
			}
		}

		internal static String TraceFileName
		{
			get
			{
				// Until a name is set or OpenTraceFile resolves one, the default file name is
				// reported.
				if (TraceFileOverride == null)
				{
					return DefaultTraceFile;
				}

				return TraceFileOverride;
			}
			set
			{
				TraceFileOverride = value;
			}
		}

		internal static int RecreateTrace
		{
			get
			{
				return RecreateTraceMode;
			}
			set
			{
				RecreateTraceMode = value;
			}
		}

		private static void OpenTraceFile()
		{
			bool recreate;

			// The name is resolved once, starting from the default and replaced by the environment
			// value when present, then kept in TraceFileOverride for later opens.
			if (TraceFileOverride == null)
			{
				TraceFileOverride = DefaultTraceFile;
				string fileName = Environment.GetEnvironmentVariable(TraceFileKey);

				if (fileName != null)
				{
					TraceFileOverride = fileName;
				}
			}

			// Level 2 forces recreation before the environment setting is consulted.
			if (TraceLevel == 2)
			{
				RecreateTraceMode = 1;
			}

			if (RecreateTraceMode == -1)
			{
				RecreateTraceMode = 0;
				string mode = Environment.GetEnvironmentVariable(RecreateTraceKey);

				if (mode != null)
				{
					// int.Parse throws on non-numeric text; SetTraceLevel then resets the level
					// and rethrows.
					RecreateTraceMode = int.Parse(mode);
				}
			}

			recreate = (RecreateTraceMode == 1 ? true : false);
			OpenTraceWriter(TraceFileOverride, recreate);
		}

		private static void OpenTraceWriter(String fileName, bool recreate)
		{
			// Recreate truncates the file, otherwise output is appended; FileShare.ReadWrite lets
			// others read and write the file while it is open.
			FileMode mode = (recreate ? FileMode.Create : FileMode.Append);
			TraceWriter = new StreamWriter(File.Open(fileName, mode, FileAccess.Write, FileShare.ReadWrite));
			// Each newly opened file starts with the assembly header.
			WriteAssemblyInfo();
		}

		internal static void WriteMessage(string format, params object[] args)
		{
			// Checked outside the lock; a level of 0 or the unresolved -1 skips the write.
			if (TraceLevel <= 0)
			{
				return;
			}

			lock (SyncRoot)
			{
				TraceWriter.WriteLine(format, args);
				TraceWriter.Flush();
			}
		}

		internal static void LogCertificateValidation(X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (TraceLevel <= 0)
			{
				return;
			}

			lock (SyncRoot)
			{
				// Writes the policy errors, the server certificate subject, then each chain
				// element numbered from 0 with its issuer and subject; certificate and chain must
				// be non-null.
				TraceWriter.WriteLine("ValidateServerCertificate Policy Errors: {0}", errors);
				TraceWriter.WriteLine("Server Certificate: {0}", certificate.Subject);
				TraceWriter.WriteLine("Chain:");
				int i = 0;

				foreach (X509ChainElement element in chain.ChainElements)
				{
					TraceWriter.WriteLine("Element #{0}", i);
					TraceWriter.WriteLine("\tIssuer: {0}", element.Certificate.Issuer);
					TraceWriter.WriteLine("\tSubject: {0}", element.Certificate.Subject);
					i++;
				}

				TraceWriter.WriteLine("");
			}
		}

		internal static void LogException(Exception exception, TraceCategory category)
		{
			if (TraceLevel > 0)
			{
				lock (SyncRoot)
				{
					TraceWriter.WriteLine("{0}: {1}", category, exception.GetType());
					TraceWriter.WriteLine("Message: {0}", exception.Message);
					TraceWriter.WriteLine("Source: {0}", exception.Source);
					TraceWriter.WriteLine("Stack Trace");

					// For errors the stack printed is the one at this call, built by new
					// StackTrace(), not the exception's own; every other category prints
					// exception.StackTrace.
					if (category == TraceCategory.Error)
					{
						StackTrace stackTrace = new StackTrace();
						TraceWriter.WriteLine(stackTrace);
					}
					else
					{
						TraceWriter.WriteLine(exception.StackTrace);
					}

					if (exception.Data != null)
					{
						foreach (DictionaryEntry dictionaryEntry in exception.Data)
						{
							TraceWriter.WriteLine("{0}: {1}", dictionaryEntry.Key, dictionaryEntry.Value);
						}
					}

					TraceWriter.WriteLine();

					// Inner exceptions are written recursively under the Inner category; the same
					// thread re-enters the lock on SyncRoot, so the recursion does not block.
					if (exception.InnerException != null)
					{
						LogException(exception.InnerException, TraceCategory.Inner);
					}

					// One flush after the whole chain.
					TraceWriter.Flush();
				}
			}
		}

		internal static int LogEnter(string method, params object[] args)
		{
			if (TraceLevel == 0)
			{
				return 0;
			}

			// The number is taken atomically before the lock, so numbers are unique but can reach
			// the file out of order; the caller passes it back to LogExit to pair the ENTER and
			// EXIT lines.
			int entry = Interlocked.Increment(ref EntryCounter);

			lock (SyncRoot)
			{
				// Padded to eight digits plus a space: entry 42 prints as 00000042 followed by a
				// space.
				TraceWriter.Write(entry.ToString("00000000 "));
				TraceWriter.Write(DateTime.Now.ToString("HH:mm:ss.fff "));

				string threadName = Thread.CurrentThread.Name;

				if (threadName == null)
				{
					// An unnamed thread gets a lasting name T1, T2 and so on, so its later EXIT
					// lines carry the same name; an empty name prints as T- without renaming the
					// thread.
					Thread.CurrentThread.Name = threadName = "T" + Interlocked.Increment(ref ThreadCounter);
				}
				else if (threadName == string.Empty)
				{
					threadName = "T-";
				}

				TraceWriter.Write(threadName + " ");
				TraceWriter.Write(method + " ");
				TraceWriter.WriteLine("ENTER");

				for (int i = 0; i < args.Length; i++)
				{
					TraceWriter.WriteLine("    Arg #{0}: {1}", i + 1, FormatValue(args[i]));
				}

				TraceWriter.WriteLine();
				TraceWriter.Flush();
			}

			return entry;
		}

		/// <summary>
		/// Entry line of a method called on source: the object is written as the first argument,
		/// followed by the method's own arguments.
		/// </summary>
		internal static int LogEnter(string method, object source, params object[] args)
		{
			// The source becomes Arg #1 and the method's own arguments follow from #2; all binds
			// directly to the first overload's array parameter, so it is not wrapped again.
			object[] all = new object[args.Length + 1];
			all[0] = source;
			args.CopyTo(all, 1);
			return LogEnter(method, all);
		}

		internal static int LogExit(string method, int returnValue, int entry, params object[] outputs)
		{
			if (TraceLevel == 0)
			{
				return 0;
			}

			lock (SyncRoot)
			{
				// Reuses the entry number from LogEnter rather than drawing a new one; the thread
				// name is printed as it stands, blank if the thread has no name.
				TraceWriter.Write(entry.ToString("00000000 "));
				TraceWriter.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
				TraceWriter.Write(Thread.CurrentThread.Name + " ");
				TraceWriter.Write(method + " ");
				TraceWriter.WriteLine("EXIT");

				for (int i = 0; i < outputs.Length; i++)
				{
					TraceWriter.WriteLine("    Out #{0}: {1}", i + 1, FormatValue(outputs[i]));
				}

				// returnValue is an int here, so FormatValue falls through to ToString.
				TraceWriter.WriteLine("    Return: " + FormatValue(returnValue));
				TraceWriter.WriteLine();
				TraceWriter.Flush();
			}

			return 0;
		}

		/// <summary>
		/// Exit line of a method traced with LogEnter(method, source, ...): the return value may be
		/// any object, and the object the method ran on is named beside the method.
		/// </summary>
		internal static int LogExit(string method, object source, object returnValue, int entry, params object[] outputs)
		{
			if (TraceLevel <= 0)
			{
				return 0;
			}

			lock (SyncRoot)
			{
				TraceWriter.Write(entry.ToString("00000000 "));
				TraceWriter.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
				TraceWriter.Write(Thread.CurrentThread.Name + " ");
				TraceWriter.Write(method + " ");
				TraceWriter.WriteLine("EXIT");
				// The object the method ran on follows the EXIT line, formatted like any argument.
				TraceWriter.WriteLine("    Object: {0}", FormatValue(source));

				for (int i = 0; i < outputs.Length; i++)
				{
					TraceWriter.WriteLine("    Out #{0}: {1}", i + 1, FormatValue(outputs[i]));
				}

				TraceWriter.WriteLine("    Return: " + FormatValue(returnValue));
				TraceWriter.WriteLine();
				TraceWriter.Flush();
			}

			return 0;
		}

		/// <summary>
		/// Writes the text, type, timeout and parameters of a command about to run.
		/// </summary>
		internal static void TraceCommand(DbCommand command)
		{
			// A null command or disabled tracing writes nothing.
			if (TraceLevel <= 0 || command == null)
			{
				return;
			}

			lock (SyncRoot)
			{
				// CommandText goes through FormatValue, so it appears quoted, or as null.
				TraceWriter.WriteLine("    CommandText: {0}", FormatValue(command.CommandText));
				TraceWriter.WriteLine("    CommandType: {0}, CommandTimeout: {1}", command.CommandType, command.CommandTimeout);
				WriteParameters(command.Parameters);
				TraceWriter.WriteLine();
				TraceWriter.Flush();
			}
		}

		/// <summary>
		/// The data adapter's name for TraceCommand: the command added to a batch.
		/// </summary>
		internal static void LogCommand(DbCommand command)
		{
			TraceCommand(command);
		}

		/// <summary>
		/// Writes the shape of a reader just returned by a command.
		/// </summary>
		internal static void TraceReader(DbDataReader reader)
		{
			if (TraceLevel <= 0 || reader == null)
			{
				return;
			}

			lock (SyncRoot)
			{
				// Only the reader's shape is written, field count and records affected, with no
				// row data.
				TraceWriter.WriteLine("    FieldCount: {0}, RecordsAffected: {1}", reader.FieldCount, reader.RecordsAffected);
				TraceWriter.WriteLine();
				TraceWriter.Flush();
			}
		}

		/// <summary>
		/// Writes a reader's schema table, one line per column.
		/// </summary>
		internal static void LogTable(DataTable table)
		{
			// LogTable and LogSchemaTable produce identical output through WriteTable.
			WriteTable(table);
		}

		/// <summary>
		/// Writes a table returned by GetSchema, one line per row.
		/// </summary>
		internal static void LogSchemaTable(DataTable table)
		{
			WriteTable(table);
		}

		private static void WriteTable(DataTable table)
		{
			if (TraceLevel <= 0 || table == null)
			{
				return;
			}

			lock (SyncRoot)
			{
				// Header with table name and row count, then the column names joined by commas.
				TraceWriter.WriteLine("    Table: {0}, Rows: {1}", table.TableName, table.Rows.Count);
				var builder = new StringBuilder();

				for (int i = 0; i < table.Columns.Count; i++)
				{
					if (i > 0)
					{
						builder.Append(", ");
					}

					builder.Append(table.Columns[i].ColumnName);
				}

				TraceWriter.WriteLine("    Columns: {0}", builder);

				for (int row = 0; row < table.Rows.Count; row++)
				{
					// The builder is cleared and reused for each row.
					builder.Length = 0;
					// Row values come from ItemArray in column order, each through FormatValue, so
					// DBNull shows as <NULL>.
					object[] values = table.Rows[row].ItemArray;

					for (int i = 0; i < values.Length; i++)
					{
						if (i > 0)
						{
							builder.Append(", ");
						}

						builder.Append(FormatValue(values[i]));
					}

					TraceWriter.WriteLine("    Row #{0}: {1}", row + 1, builder);
				}

				TraceWriter.WriteLine();
				TraceWriter.Flush();
			}
		}

		internal static void LogError(Exception exception)
		{
			// Failures while writing reach the caller here, unlike LogWarning and LogRethrow,
			// which swallow any exception.
			LogException(exception, TraceCategory.Error);
		}

		internal static void LogWarning(Exception exception)
		{
			try
			{
				LogException(exception, TraceCategory.Warning);
			}
			catch (Exception)
			{
			}
		}

		internal static void LogRethrow(Exception exception)
		{
			try
			{
				if (IsTracing())
				{
					lock (SyncRoot)
					{
						// The rethrow site's stack is written first, then the exception under the
						// Rethrow category; LogException re-enters the lock already held.
						TraceWriter.WriteLine("Rethrowing exception.  Stack Trace for rethrow:");
						var stackTrace = new StackTrace();
						TraceWriter.WriteLine(stackTrace);
						LogException(exception, TraceCategory.Rethrow);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		internal static void NoOp()
		{
		}

		private static void WriteAssemblyInfo()
		{
			// Both paths that open a writer already hold SyncRoot, so this lock is re-entered by
			// the same thread.
			lock (SyncRoot)
			{
				Assembly assembly = instance.GetType().Assembly;
				TraceWriter.WriteLine("Assembly Name        : {0}", assembly.GetName().FullName);
				TraceWriter.WriteLine("Assembly File Version: {0}",
					FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
				// Looks for a companion assembly whose simple name is this assembly's name with
				// .Entity appended.
				WriteEntityAssemblyInfo(assembly.GetName().Name + ".Entity");
				TraceWriter.WriteLine();
				TraceWriter.Flush();
			}
		}

		private static void WriteEntityAssemblyInfo(string assemblyName)
		{
			bool found = false;
			// Only assemblies already loaded into the current AppDomain are searched; one present
			// on disk but not loaded is reported as not loaded.
			var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

			if (loadedAssemblies == null)
			{
				TraceWriter.WriteLine("The loaded assemblies list is null !!");
			}
			else
			{
				foreach (var loaded in loadedAssemblies)
				{
					// The name comparison is exact and case-sensitive, and the first match is
					// reported.
					if (loaded.GetName().Name.Equals(assemblyName))
					{
						found = true;
						TraceWriter.WriteLine("\nEntity Assembly Name        : {0}", loaded.GetName().FullName);
						TraceWriter.WriteLine("Entity Assembly File Version: {0}",
							FileVersionInfo.GetVersionInfo(loaded.Location).FileVersion);
						break;
					}
				}
			}

			if (!found)
			{
				TraceWriter.WriteLine("\nThe Assembly " + assemblyName + " is not loaded ");
			}
		}
	}

	//
	//  This class keeps the pooled connections of each
	//  distributed transaction.
	//
	internal class TransactionConnectionMap : Hashtable
	{
		internal const String RevisionTag = "$Revision$";
		/// <summary>
		/// Where released connections go; with none, ReleaseConnection destroys them instead.
		/// </summary>
		private ConnectionContainer container;

		internal TransactionConnectionMap(ConnectionContainer owner)
		{
			container = owner;
		}

		internal PooledConnection TakeConnection(System.Transactions.Transaction transaction)
		{
			PooledConnection connection = null;
			// Keys are clones while lookups use the caller's transaction, so entries are found
			// through Transaction equality, under which a clone matches the transaction it came
			// from.
			var connections = (List<PooledConnection>)this[transaction];

			if (connections != null)
			{
				lock (connections)
				{
					// Takes the most recently returned connection, last in first out; null when
					// the transaction has no entry or its list is empty.
					int last = connections.Count - 1;

					if (last >= 0)
					{
						connection = connections[last];
						connections.RemoveAt(last);
					}
				}
			}

			return connection;
		}

		internal void ReturnConnection(System.Transactions.Transaction transaction, PooledConnection connection)
		{
			// With no entry for the transaction this method stores the connection nowhere, so
			// EnsureEntry must have run first.
			var connections = (List<PooledConnection>)this[transaction];

			if (connections != null)
			{
				lock (connections)
				{
					connections.Add(connection);
				}
			}
		}

		internal void EnsureEntry(System.Transactions.Transaction transaction)
		{
			// The check without a lock skips cloning on the usual path where the entry already
			// exists.
			List<PooledConnection> connections = (List<PooledConnection>)this[transaction];

			if (connections == null)
			{
				Transaction clone = null;
				connections = new List<PooledConnection>(2);

				try
				{
					// Cloning happens before the map lock is taken; the check is repeated under
					// the lock so two callers racing on a new transaction add one entry, since
					// Hashtable.Add throws on a duplicate key.
					clone = transaction.Clone();

					lock (this)
					{
						if (this[transaction] == null)
						{
							Add(clone, connections);
							// Clearing clone marks it as owned by the map; the finally disposes
							// only a clone that was not stored, whether another caller won the
							// race or Add threw.
							clone = null;
						}
					}
				}
				finally
				{
					if (clone != null)
					{
						clone.Dispose();
					}
				}
			}
		}

		internal void ReleaseConnection(System.Transactions.Transaction transaction, PooledConnection connection)
		{
			var connections = (List<PooledConnection>)this[transaction];
			int index = -1;

			if (connections != null)
			{
				lock (connections)
				{
					// A connection not found in the list is left alone, and index stays negative
					// so nothing below returns or destroys it.
					index = connections.IndexOf(connection);

					if (index >= 0)
					{
						connections.RemoveAt(index);
					}

					// When the last connection leaves, the entry is removed and the clone stored
					// as its key is disposed while both the list lock and the map lock are held.
					// The list lock is taken first and the map lock second; any other path that
					// takes both must keep that order or the two can deadlock.
					if (connections.Count <= 0)
					{
						lock (this)
						{
							Transaction storedKey = null;

							// The stored key is the clone made by EnsureEntry, not the caller's
							// transaction, so it is found by scanning Keys before Remove drops it
							// and is disposed afterwards.
							foreach (object key in Keys)
							{
								if (transaction.Equals(key))
								{
									storedKey = (Transaction)key;
									break;
								}
							}

							Remove(transaction);

							if (storedKey != null)
							{
								storedKey.Dispose();
							}
						}
					}
				}
			}

			// Only a connection actually taken out of the list is handed on: back to the container
			// when there is one, otherwise destroyed.
			if (index >= 0)
			{
				if (container != null)
				{
					container.ReturnConnection(connection);
				}
				else
				{
					connection.Destroy();
				}
			}
		}
	}
}
