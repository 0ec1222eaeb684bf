/*
 * Gathers per-session counters for socket traffic, the draining of unread rows, statement kinds
 * and the statement cache, and reports them as a name-to-value hashtable. Socket timing relies on
 * callers bracketing each read or write with the matching Pre and Post call: the stopwatches run
 * only between those pairs, so their ElapsedTicks sum I/O time alone, and each Post call derives
 * the latest operation's duration from a saved tick snapshot. Row-disposal counters are fed by
 * PostSocketRead while the flag set by PreDisposeRows is on. GetStatistics snapshots everything
 * through the virtual LoadHashTable, and Reset returns every field to zero.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Collections;
using MiviTra.Parser;

namespace MiviTra.Common
{
	internal class CommonStatistics 
	{
		/// <summary>
		/// Started and stopped around each read and never reset between reads, so ElapsedTicks is
		/// the running total of time spent inside socket reads.
		/// </summary>
		private Stopwatch m_socketReadTime= new Stopwatch();
		/// <summary>
		/// ElapsedTicks as of the end of the previous read; subtracting it from the current total
		/// isolates the duration of the latest read.
		/// </summary>
		private long m_socketReadTimeBeginTicks;
		private long m_maxSocketReadTicks;
		private long m_socketReads;
		private long m_bytesReceived;
		private long m_maxBytesPerSocketRead;

		private Stopwatch m_socketWriteTime= new Stopwatch();
		private long m_socketWriteTimeBeginTicks;
		private long m_maxSocketWriteTicks;
		private long m_socketWrites;
		private long m_bytesSent;
		private long m_maxBytesPerSocketWrite;

		/// <summary>
		/// Runs only between PreDisposeRows and PostDisposeRows, summing the time of every drain of
		/// unread rows.
		/// </summary>
		private Stopwatch m_timeToDisposeOfUnreadRows= new Stopwatch();
		private long m_socketReadsToDisposeOfUnreadRows;
		private long m_bytesReceivedToDisposeOfUnreadRows;
		/// <summary>
		/// While true, PostSocketRead also charges each read and its bytes to the two disposal
		/// counters above.
		/// </summary>
		private bool m_disposingRows= false;

		/// <summary>
		/// Plain counters that other code increments directly; for example the statement cache
		/// bumps the hits, misses and replaces counters below.
		/// </summary>
		internal long IDUCount;
		internal long SelectCount;
		internal long StoredProcedureCount;
		internal long DDLCount;
		internal long PacketsReceived;
		internal long PacketsSent;
		internal long ServerRoundTrips;
		internal long SelectRowsRead;
		internal long StatementCacheHits;
		internal long StatementCacheMisses;
		internal long StatementCacheReplaces;
		/// <summary>
		/// Not accumulated; LoadHashTable overwrites these three each time it runs.
		/// </summary>
		internal long StatementCacheTopHit1;
		internal long StatementCacheTopHit2;
		internal long StatementCacheTopHit3;

		/// <summary>
		/// Must be paired with PostSocketRead; starting a Stopwatch that is already running has no
		/// effect, so a skipped Post call leaves idle time counted as read time.
		/// </summary>
		internal void PreSocketRead()
		{
			m_socketReadTime.Start();
		}
		internal void PostSocketRead(int byteCount)
		{
			m_socketReadTime.Stop();
			m_socketReads++;
			m_bytesReceived+= byteCount;
			if (byteCount > m_maxBytesPerSocketRead)
				m_maxBytesPerSocketRead= byteCount;
			// Example: if the total was 900 ticks before this read and 1,200 after, the read took
			// 300 ticks, which replaces the maximum only if it is larger.
			long latestReadTicks= m_socketReadTime.ElapsedTicks - m_socketReadTimeBeginTicks;
			if (latestReadTicks > m_maxSocketReadTicks)
				m_maxSocketReadTicks= latestReadTicks;
			// Snapshot the new total so the next read measures only its own span.
			m_socketReadTimeBeginTicks= m_socketReadTime.ElapsedTicks;
			// Reads made while unread rows are drained count both in the general totals above and
			// in the disposal totals.
			if (m_disposingRows)
			{
				m_socketReadsToDisposeOfUnreadRows++;
				m_bytesReceivedToDisposeOfUnreadRows+= byteCount;
			}
		}
		internal void PreSocketWrite()
		{
			m_socketWriteTime.Start();
		}
		/// <summary>
		/// Same bookkeeping as PostSocketRead, applied to the write stopwatch and write counters,
		/// with no disposal tracking.
		/// </summary>
		internal void PostSocketWrite(int byteCount)
		{
			m_socketWriteTime.Stop();
			m_socketWrites++;
			m_bytesSent+= byteCount;
			if (byteCount > m_maxBytesPerSocketWrite)
				m_maxBytesPerSocketWrite= byteCount;
			long latestWriteTicks= m_socketWriteTime.ElapsedTicks - m_socketWriteTimeBeginTicks;
			if (latestWriteTicks > m_maxSocketWriteTicks)
				m_maxSocketWriteTicks= latestWriteTicks;
			m_socketWriteTimeBeginTicks= m_socketWriteTime.ElapsedTicks;
		}

		/// <summary>
		/// Call before draining unread rows and PostDisposeRows afterwards; only reads between the
		/// two are attributed to disposal.
		/// </summary>
		internal void PreDisposeRows()
		{
			m_disposingRows= true;
			m_timeToDisposeOfUnreadRows.Start();
		}

		internal void PostDisposeRows()
		{
			m_timeToDisposeOfUnreadRows.Stop();
			m_disposingRows= false;
		}

		/// <summary>
		/// TableDirect commands count as selects and stored procedures get their own counter; the
		/// parser is consulted only for other command types.
		/// </summary>
		internal void UpdateStatementCount(System.Data.CommandType commandType, BaseSQL parser)
		{
			if (commandType == CommandType.TableDirect)
				SelectCount++;
			else if (commandType== CommandType.StoredProcedure)
				StoredProcedureCount++;
			else
			{
				// Codes 1, then 4 to 6, then 2 or 7 feed SelectCount, IDUCount and DDLCount; any
				// other code is counted nowhere.
				switch (parser.getType())
				{
					case 1:
						SelectCount++;
						break;
					case 4:
					case 5:
					case 6:
						IDUCount++;
						break;
					case 2:
					case 7:
						DDLCount++;
						break;
				}
			}
		}

		/// <summary>
		/// Uses Hashtable.Add, which throws on a duplicate key, so the table must not already hold
		/// these names and overrides adding entries must pick other keys. Times become seconds by
		/// dividing ticks by Stopwatch.Frequency, e.g. 5,000,000 ticks at a frequency of 10,000,000
		/// gives 0.5.
		/// </summary>
		internal virtual void LoadHashTable(CommonSession session, Hashtable table)
		{
			// A negative value is reported as Int64.MaxValue instead of a negative figure; the
			// same pattern repeats for every counter below.
			if (m_socketReadTime.ElapsedTicks < 0)
				table.Add("SocketReadTime", (double) Int64.MaxValue);
			else
				table.Add("SocketReadTime", (double) m_socketReadTime.ElapsedTicks / Stopwatch.Frequency);
			if (m_maxSocketReadTicks < 0)
				table.Add("MaxSocketReadTime", (double) Int64.MaxValue);
			else
				table.Add("MaxSocketReadTime", (double) m_maxSocketReadTicks / Stopwatch.Frequency);
			if (m_socketReads < 0)
				table.Add("SocketReads", Int64.MaxValue);
			else
				table.Add("SocketReads", m_socketReads);
			if (m_bytesReceived < 0)
				table.Add("BytesReceived", Int64.MaxValue);
			else
				table.Add("BytesReceived", m_bytesReceived);
			if (m_maxBytesPerSocketRead < 0)
				table.Add("MaxBytesPerSocketRead", Int64.MaxValue);
			else
				table.Add("MaxBytesPerSocketRead", m_maxBytesPerSocketRead);

			if (m_socketWriteTime.ElapsedTicks < 0)
				table.Add("SocketWriteTime", (double) Int64.MaxValue);
			else
				table.Add("SocketWriteTime", (double) m_socketWriteTime.ElapsedTicks / Stopwatch.Frequency);
			if (m_maxSocketWriteTicks < 0)
				table.Add("MaxSocketWriteTime", (double) Int64.MaxValue);
			else
				table.Add("MaxSocketWriteTime", (double) m_maxSocketWriteTicks / Stopwatch.Frequency);
			if (m_socketWrites < 0)
				table.Add("SocketWrites", Int64.MaxValue);
			else
				table.Add("SocketWrites", m_socketWrites);
			if (m_bytesSent < 0)
				table.Add("BytesSent", Int64.MaxValue);
			else
				table.Add("BytesSent", m_bytesSent);
			if (m_maxBytesPerSocketWrite < 0)
				table.Add("MaxBytesPerSocketWrite", Int64.MaxValue);
			else
				table.Add("MaxBytesPerSocketWrite", m_maxBytesPerSocketWrite);

			if (m_timeToDisposeOfUnreadRows.ElapsedTicks < 0)
				table.Add("TimeToDisposeOfUnreadRows", (double) Int64.MaxValue);
			else
				table.Add("TimeToDisposeOfUnreadRows", (double) m_timeToDisposeOfUnreadRows.ElapsedTicks / Stopwatch.Frequency);
			if (m_socketReadsToDisposeOfUnreadRows < 0)
				table.Add("SocketReadsToDisposeOfUnreadRows", Int64.MaxValue);
			else
				table.Add("SocketReadsToDisposeOfUnreadRows", m_socketReadsToDisposeOfUnreadRows);
			if (m_bytesReceivedToDisposeOfUnreadRows < 0)
				table.Add("BytesReceivedToDisposeOfUnreadRows", Int64.MaxValue);
			else
				table.Add("BytesReceivedToDisposeOfUnreadRows", m_bytesReceivedToDisposeOfUnreadRows);

			if (IDUCount < 0)
				table.Add("IDUCount", Int64.MaxValue);
			else
				table.Add("IDUCount", IDUCount);
			if (SelectCount < 0)
				table.Add("SelectCount", Int64.MaxValue);
			else
				table.Add("SelectCount", SelectCount);
			if (StoredProcedureCount < 0)
				table.Add("StoredProcedureCount", Int64.MaxValue);
			else
				table.Add("StoredProcedureCount", StoredProcedureCount);
			if (DDLCount < 0)
				table.Add("DDLCount", Int64.MaxValue);
			else
				table.Add("DDLCount", DDLCount);
			if (PacketsReceived < 0)
				table.Add("PacketsReceived", Int64.MaxValue);
			else
				table.Add("PacketsReceived", PacketsReceived);
			if (PacketsSent < 0)
				table.Add("PacketsSent", Int64.MaxValue);
			else
				table.Add("PacketsSent", PacketsSent);
			if (ServerRoundTrips < 0)
				table.Add("ServerRoundTrips", Int64.MaxValue);
			else
				table.Add("ServerRoundTrips", ServerRoundTrips);
			if (SelectRowsRead < 0)
				table.Add("SelectRowsRead", Int64.MaxValue);
			else
				table.Add("SelectRowsRead", SelectRowsRead);

			if (StatementCacheHits < 0)
				table.Add("StatementCacheHits", Int64.MaxValue);
			else
				table.Add("StatementCacheHits", StatementCacheHits);
			if (StatementCacheMisses < 0)
				table.Add("StatementCacheMisses", Int64.MaxValue);
			else
				table.Add("StatementCacheMisses", StatementCacheMisses);
			if (StatementCacheReplaces < 0)
				table.Add("StatementCacheReplaces", Int64.MaxValue);
			else
				table.Add("StatementCacheReplaces", StatementCacheReplaces);
			// With a session, its statement cache fills the three TopHit fields from the current
			// entries; without one they are set to Int64.MaxValue, which the checks below then
			// report unchanged.
			if (session != null)
				session.StatementCache.UpdateTopHitCounts(this);
			else
			{
				StatementCacheTopHit1= Int64.MaxValue;
				StatementCacheTopHit2= Int64.MaxValue;
				StatementCacheTopHit3= Int64.MaxValue;
			}
			// Values above Int32.MaxValue are reported as Int64.MaxValue.
			if (StatementCacheTopHit1 > Int32.MaxValue)
				table.Add("StatementCacheTopHit1", Int64.MaxValue);
			else
				table.Add("StatementCacheTopHit1", StatementCacheTopHit1);
			if (StatementCacheTopHit2 > Int32.MaxValue)
				table.Add("StatementCacheTopHit2", Int64.MaxValue);
			else
				table.Add("StatementCacheTopHit2", StatementCacheTopHit2);
			if (StatementCacheTopHit3 > Int32.MaxValue)
				table.Add("StatementCacheTopHit3", Int64.MaxValue);
			else
				table.Add("StatementCacheTopHit3", StatementCacheTopHit3);

			// Averages with a zero divisor are reported as 0, stored as a boxed int, while the
			// other branch stores a double; e.g. 10 reads delivering 4,000 bytes give 400.0 bytes
			// per read.
			if (m_socketReads == 0)
			{
				table.Add("PacketsReceivedPerSocketRead", 0);
				table.Add("BytesReceivedPerSocketRead", 0);
			}
			else
			{
				table.Add("PacketsReceivedPerSocketRead", (double) PacketsReceived / m_socketReads);
				table.Add("BytesReceivedPerSocketRead", (double) m_bytesReceived / m_socketReads);
			}
			if (m_socketWrites == 0)
			{
				table.Add("PacketsSentPerSocketWrite", 0);
				table.Add("BytesSentPerSocketWrite", 0);
			}
			else
			{
				table.Add("PacketsSentPerSocketWrite", (double) PacketsSent / m_socketWrites);
				table.Add("BytesSentPerSocketWrite", (double) m_bytesSent / m_socketWrites);
			}
			if (ServerRoundTrips == 0)
			{
				table.Add("PacketsSentPerRoundTrip", 0);
				table.Add("PacketsReceivedPerRoundTrip", 0);
				table.Add("BytesSentPerRoundTrip", 0);
				table.Add("BytesReceivedPerRoundTrip", 0);
			}
			else
			{
				table.Add("PacketsSentPerRoundTrip", (double) PacketsSent / (double) ServerRoundTrips);
				table.Add("PacketsReceivedPerRoundTrip", (double) PacketsReceived / (double) ServerRoundTrips);
				table.Add("BytesSentPerRoundTrip", (double) m_bytesSent / (double) ServerRoundTrips);
				table.Add("BytesReceivedPerRoundTrip", (double) m_bytesReceived / (double) ServerRoundTrips);
			}
		}
		/// <summary>
		/// Stopwatches and their tick snapshots are zeroed together; a stale snapshot after
		/// resetting its stopwatch would make the next measured duration negative. The disposal
		/// flag is cleared as well.
		/// </summary>
		internal virtual void Reset()
		{
			m_socketReadTime.Reset();
			m_socketReadTimeBeginTicks= 0;
			m_maxSocketReadTicks= 0;
			m_socketReads= 0;
			m_bytesReceived= 0;
			m_maxBytesPerSocketRead= 0;
			
			m_socketWriteTime.Reset();
			m_socketWriteTimeBeginTicks= 0;
			m_maxSocketWriteTicks= 0;
			m_socketWrites= 0;
			m_bytesSent= 0;
			m_maxBytesPerSocketWrite= 0;

			m_timeToDisposeOfUnreadRows.Reset();
			m_socketReadsToDisposeOfUnreadRows= 0;
			m_bytesReceivedToDisposeOfUnreadRows= 0;
			m_disposingRows= false;

			IDUCount= 0;
			SelectCount= 0;
			StoredProcedureCount= 0;
			DDLCount= 0;
			PacketsReceived= 0;
			PacketsSent= 0;
			ServerRoundTrips= 0;
			SelectRowsRead= 0;

			StatementCacheHits= 0;
			StatementCacheMisses= 0;
			StatementCacheReplaces= 0;
			StatementCacheTopHit1= 0;
			StatementCacheTopHit2= 0;
			StatementCacheTopHit3= 0;
		}
		/// <summary>
		/// Builds a new table on each call, so the caller owns it and repeated calls never hit
		/// duplicate keys.
		/// </summary>
		internal IDictionary GetStatistics(CommonSession session)
		{
			Hashtable returnTable= new Hashtable();
			this.LoadHashTable(session, returnTable);
			return returnTable;
		}
	}
}
