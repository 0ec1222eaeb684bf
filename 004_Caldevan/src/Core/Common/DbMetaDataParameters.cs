/*
 * Defines a statement that a pooled connection keeps for reuse, and the per-connection cache that
 * holds such statements in a hashtable next to a single current statement and hit counters indexed
 * by SortOrder. The cache decides whether a statement may be stored, clears its contents, and
 * writes the three highest use counts into the connection's statistics.
 */
namespace Core.Common
{
	using System;
	using System.Collections;
	using System.Data.Common;

	/// <summary>
	/// A statement held in the statement cache of a pooled connection.
	/// </summary>
	internal abstract class CachedStatement
	{
		private SortOrder _order;
		private readonly StatementCache _cache;
		protected string commandText;
		private bool _isPrepared;
		private int _statementId;
		internal int useCount;

		internal abstract void Reset(BindStyle style);

		/// <summary>
		/// The cache is taken from the connection at construction, so the connection's
		/// StatementCache must already exist, and ReturnToCache always goes back to that same
		/// cache.
		/// </summary>
		internal CachedStatement(PooledConnection connection) {
			_cache = connection.StatementCache;
		}

		internal string CommandText {
			get { return commandText; }
			set { commandText = value; }
		}

		internal bool IsPrepared {
			get { return _isPrepared; }
			set { _isPrepared = value; }
		}

		internal SortOrder Order {
			get { return _order; }
			set { _order = value; }
		}

		internal int StatementId {
			get { return _statementId; }
			set { _statementId = value; }
		}

		internal virtual void Prepare(ParseMode mode) {
		}

		internal void ReturnToCache() {
			_cache.Return(this);
		}

		internal virtual bool IsEmpty {
			get { return commandText == null; }
		}
	}

	sealed internal partial class StatementCache {
		private readonly PooledConnection _connection;
		private readonly Hashtable decoratorTable;
		readonly private int capacity;
		readonly private CommonStatementCacheMode mode;
		internal readonly SortOrder limit;
		private CachedStatement current;
		private int activeCount;
		private int[] hitCounts;
		internal ConnectionStatistics statistics;

		/// <summary>
		/// Clearing runs in finally, so the table, the current statement and the hit counts are
		/// emptied even when a statement's Reset throws. When closeStatements is false, statements
		/// are dropped without being reset.
		/// </summary>
		internal void Reset(bool closeStatements) {
			try {
				if( closeStatements ) {
					if( current != null) {
						current.Reset(BindStyle.ReturnValue);
					}
					foreach( DictionaryEntry de in decoratorTable ) {
						((CachedStatement)de.Value).Reset(BindStyle.ReturnValue);
					}
				}
			} finally {
				decoratorTable.Clear();
				current = null;
				for( int i=0; i<hitCounts.Length; i++ ) {
					hitCounts[i] = 0;
				}
			}
		}

		/// <summary>
		/// A burden at or above limit is never cached. Below it, a free slot is enough; with a full
		/// table, caching is allowed only if some hit count at index burden or higher is nonzero.
		/// </summary>
		internal bool CanCache(SortOrder burden) {
            if (burden >= limit) { return false; }
            if (decoratorTable.Count < capacity) {
               return true;
            }

            for (int i = (int)burden; i < hitCounts.Length; ++i) {
                if (hitCounts[i] != 0) { return true; }
            }
            return false;
        }

		/// <summary>
		/// Keeps the three largest useCount values in one pass, shifting lower ones down: counts 4,
		/// 9, 2, 7 give 9, 7, 4. With fewer than three statements, the missing ranks stay 0.
		/// </summary>
		internal void UpdateStatistics(ConnectionStatistics counters) {
			int msgCounter = 0;
			int msgRecords = 0;
			int msgNumbers = 0;
			foreach( DictionaryEntry de in decoratorTable ) {
				CachedStatement s = (CachedStatement)de.Value;
				if( s.useCount > msgCounter) {
					msgNumbers = msgRecords;
					msgRecords = msgCounter;
					msgCounter = s.useCount;
				} else if( s.useCount > msgRecords ) {
					msgNumbers = msgRecords;
					msgRecords = s.useCount;
				} else if( s.useCount > msgNumbers ) {
					msgNumbers = s.useCount;
				}
			}
			counters.StatementCacheTopHit1 = msgCounter;
			counters.StatementCacheTopHit2 = msgRecords;
			counters.StatementCacheTopHit3 = msgNumbers;
		}
	}
}
