namespace Core.Common
{
	using System;
	using System.Collections;

	/// <summary>
	/// Keeps the statements of one connection by command text, with at most one uncached spare.
	/// Order ranks a statement: the lower, the more worth keeping; limit is the first rank that
	/// is never cached, and hitCounts counts the cached statements per rank.
	/// </summary>
	sealed internal partial class StatementCache
	{
		internal StatementCache(PooledConnection connection) {
			_connection = connection;
			statistics = connection.Statistics;
			ConnectionOptionsBase options = connection.PoolKey;
			capacity = (options != null) ? options.MaxStatementCacheSize : 0;
			mode = (options != null) ? options.StatementCacheMode : CommonStatementCacheMode.ExplicitOnly;
			// With no room nothing is cached; with explicit-only caching the implicit ranks are
			// left out.
			if (capacity == 0) {
				limit = SortOrder.ByName;
			}
			else if (mode == CommonStatementCacheMode.ExplicitOnly) {
				limit = SortOrder.BySize;
			}
			else {
				limit = SortOrder.ByType;
			}
			decoratorTable = new Hashtable();
			hitCounts = new int[(int)limit];
		}

		/// <summary>
		/// Takes a statement back. One that may not be cached, or whose text is cached already,
		/// becomes the spare or is closed; otherwise it goes into the cache, pushing out the
		/// worst-ranked, least recently used statement when the cache is full.
		/// </summary>
		internal void Return(CachedStatement statement) {
			if (statement.Order >= limit || statement.CommandText == null || decoratorTable.ContainsKey(statement.CommandText)) {
				KeepAsSpareOrClose(statement);
				return;
			}
			statement.StatementId = ++activeCount;
			if (decoratorTable.Count < capacity) {
				AddToCache(statement);
				return;
			}
			CachedStatement removed = RemoveWorst(statement.Order);
			if (removed == null) {
				KeepAsSpareOrClose(statement);
				return;
			}
			if (statistics != null) {
				statistics.StatementCacheReplaces++;
			}
			KeepAsSpareOrClose(removed);
			AddToCache(statement);
		}

		/// <summary>
		/// Writes the three highest use counts of the cached statements into the statistics.
		/// </summary>
		internal void FillTopHits(ConnectionStatistics counters) {
			UpdateStatistics(counters);
		}

		private void AddToCache(CachedStatement statement) {
			statement.Reset(BindStyle.Input);
			decoratorTable.Add(statement.CommandText, statement);
			hitCounts[(int)statement.Order]++;
		}

		private void KeepAsSpareOrClose(CachedStatement statement) {
			if (current == null) {
				statement.Reset(BindStyle.Output);
				current = statement;
			}
			else {
				statement.Reset(BindStyle.ReturnValue);
			}
		}

		/// <summary>
		/// Removes the cached statement of the worst rank at or above the given one, the least
		/// recently used among equals; null when there is none.
		/// </summary>
		private CachedStatement RemoveWorst(SortOrder order) {
			bool found = false;
			for (int i = (int)order; i < hitCounts.Length; i++) {
				if (hitCounts[i] != 0) {
					found = true;
					break;
				}
			}
			if (!found) {
				return null;
			}
			CachedStatement worst = null;
			foreach (DictionaryEntry de in decoratorTable) {
				CachedStatement s = (CachedStatement)de.Value;
				if (worst == null || s.Order > worst.Order || (s.Order == worst.Order && s.StatementId < worst.StatementId)) {
					worst = s;
				}
			}
			decoratorTable.Remove(worst.CommandText);
			hitCounts[(int)worst.Order]--;
			return worst;
		}
	}
}
