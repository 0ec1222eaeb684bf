using System;
using System.Collections;

namespace MiviTra.Common
{
	/// <summary>
	/// Caches prepared statements keyed by native command text and keeps at most one uncached spare
	/// statement for reuse. A statement is either in the cache, the spare, or checked out, never
	/// two at once.
	/// </summary>
	internal sealed class CommonStatementCache
	{
		private readonly CommonSession m_session;
		private readonly Hashtable m_cache;
		private readonly int m_maxSize;
		private readonly CommonStatementCacheMode m_mode;
		internal readonly CommonStatementCachePriority ExclusionPriority;
		private CommonStatement m_spare;
		private int m_lruCounter;
		private int[] m_priorityCount;
		internal CommonStatistics Statistics;

		internal CommonStatementCache(CommonSession session)
		{
			m_session= session;
			Statistics= m_session.Statistics;
			m_maxSize= session.Options.MaxStatementCacheSize;
			m_mode= session.Options.StatementCacheMode;
			// A zero-size cache excludes only ExplicitWithParams and above, while cache mode Off
			// excludes from ImplicitWithParams upward, so lower priorities still have a slot.
			if (m_maxSize == 0)
				ExclusionPriority= CommonStatementCachePriority.ExplicitWithParams;
			else if (m_mode == CommonStatementCacheMode.Off)
				ExclusionPriority= CommonStatementCachePriority.ImplicitWithParams;
			else
				ExclusionPriority= CommonStatementCachePriority.DoNotCache;
			m_cache= new Hashtable();
			// One counter per cacheable priority; priorities at or above ExclusionPriority are
			// never cached, so they need no slot.
			m_priorityCount= new int[(int) ExclusionPriority];
		}

		internal CommonStatement GetStatement(string nativeCommandText, CommonStatementCachePriority priority)
		{
			CommonStatement returnStatement;
			CommonActivateStatementAction returnAction;
			// Excluded priorities skip the cache entirely and take the spare if there is one,
			// otherwise a new statement.
			if (priority >= ExclusionPriority)
			{
				returnStatement= m_spare;
				if (returnStatement != null)
				{
					m_spare= null;
					returnAction= CommonActivateStatementAction.Spare;
				}
				else
				{
					returnStatement= m_session.CreateStatement();
					returnAction= CommonActivateStatementAction.Create;
				}
			}
			else
			{
				returnStatement= (CommonStatement) m_cache[nativeCommandText];
				if (returnStatement == null)
				{
					if (Statistics != null)
						Statistics.StatementCacheMisses++;
					if (m_spare != null)
					{
						returnStatement= m_spare;
						m_spare= null;
						returnAction= CommonActivateStatementAction.Spare;
					}
					else if (m_cache.Count < m_maxSize)
					{
						returnStatement= m_session.CreateStatement();
						returnAction= CommonActivateStatementAction.Create;
					}
					else
					{
						// A full cache evicts only an entry of equal or greater priority than the
						// one requested; if none exists a fresh statement is created outside the
						// cache.
						returnStatement= this.PickBestToRemove(priority);
						if (returnStatement == null)
						{
							returnStatement= m_session.CreateStatement();
							returnAction= CommonActivateStatementAction.Create;
						}
						else
						{
							if (Statistics != null)
								Statistics.StatementCacheReplaces++;
							returnAction= CommonActivateStatementAction.CacheReplace;
						}
					}
				}
				else
				{
					if (Statistics != null)
						Statistics.StatementCacheHits++;
					returnStatement.HitCount++;
					// A hit removes the entry so a checked-out statement is never also in the
					// cache; ReleaseStatement puts it back.
					m_cache.Remove(nativeCommandText);
					m_priorityCount[(int) returnStatement.CachePriority]--;
					returnAction= CommonActivateStatementAction.CacheHit;
				}
			}
			// Set after any per-priority decrement, because those decrements must use the priority
			// the statement was cached under.
			returnStatement.CachePriority= priority;
			returnStatement.Activate(returnAction);
			return returnStatement;
		}

		internal void ReleaseStatement(CommonStatement statement)
		{
			if (statement.DedicatedPrepare)
			{
				statement.Deactivate(CommonDeactivateStatementAction.ReleaseOfDedicatedPrepare);
				return;
			}

			// Duplicate text already cached cannot be added again, since Hashtable.Add throws on a
			// duplicate key, so such a statement becomes the spare or is closed.
			if (statement.CachePriority >= ExclusionPriority ||
				statement.ExcludeFromCache ||
				m_cache.ContainsKey(statement.NativeCommandText))
			{
				if (m_spare == null)
				{
					statement.Deactivate(CommonDeactivateStatementAction.BecomingTheSpare);
					m_spare= statement;
				}
				else
					statement.Deactivate(CommonDeactivateStatementAction.Closing);
			}
			else
			{
				// A higher LastUseCount means more recent use; PickBestToRemove evicts the lowest
				// within a priority.
				statement.LastUseCount= ++m_lruCounter;
				if (m_cache.Count < m_maxSize)
				{
					statement.Deactivate(CommonDeactivateStatementAction.GoingInToCache);
					m_cache.Add(statement.NativeCommandText, statement);
					m_priorityCount[(int) statement.CachePriority]++;
				}
				else
				{
					CommonStatement returnValue= this.PickBestToRemove(statement.CachePriority);
					if (returnValue == null)
					{
						if (m_spare == null)
						{
							statement.Deactivate(CommonDeactivateStatementAction.BecomingTheSpare);
							m_spare= statement;
						}
						else
							statement.Deactivate(CommonDeactivateStatementAction.Closing);
					}
					else
					{
						// The evicted statement is reused as the spare if the slot is free,
						// otherwise it is closed.
						if (m_spare == null)
							m_spare= returnValue;
						else
							returnValue.Deactivate(CommonDeactivateStatementAction.Closing);
						statement.Deactivate(CommonDeactivateStatementAction.GoingInToCache);
						m_cache.Add(statement.NativeCommandText, statement);
						m_priorityCount[(int) statement.CachePriority]++;
					}
				}
			}
		}

		/// <summary>
		/// Dump all statements out of the cache.
		/// </summary>
		/// <param name="closeStatements">Indicates whether to close the statements on the server or just let them go.</param>
		internal void Purge(bool closeStatements)
		{
			CommonStatement curStatement;
			try
			{
				if (closeStatements)
				{
					if (m_spare != null)
						m_spare.Deactivate(CommonDeactivateStatementAction.Closing);
					foreach (DictionaryEntry kvp in m_cache)
					{
						curStatement= (CommonStatement) kvp.Value;
						curStatement.Deactivate(CommonDeactivateStatementAction.Closing);
					}
				}
			}
			finally
			{
				// Runs even if closing a statement throws, so the cache, spare and counters are
				// always left empty and consistent.
				m_cache.Clear();
				m_spare= null;
				int i= 0;
				while (i < m_priorityCount.Length)
					m_priorityCount[i++]= 0;
			}
		}


		/// <summary>
		/// Indicates whether the statement cache is in a state where it may
		/// store a statement of the given priority.
		/// </summary>
		/// <param name="priority">Priority of the statement in question</param>
		/// <returns>Whether the statement can be stored given current conditions.</returns>
		internal bool IsPriorityCacheEligible(CommonStatementCachePriority priority)
		{
			if (priority >= ExclusionPriority)
				return false;
			if (m_cache.Count < m_maxSize)
				return true;
			// When full, storing is possible only if some cached entry of equal or greater
			// priority could be evicted.
			for (int priorityIndex= (int) priority; priorityIndex < m_priorityCount.Length; priorityIndex++)
				if (m_priorityCount[priorityIndex] != 0)
					return true;
			return false;
		}


		/// <summary>
		/// Picks the best statement in the cache to get rid of.
		/// </summary>
		/// <param name="priority">Priority of the current statement for which we are
		/// needing to evict the old statement.</param>
		/// <returns>Statement in the cache which was removed. (null is returned if nothing
		/// could be removed.)</returns>
		private CommonStatement PickBestToRemove(CommonStatementCachePriority priority)
		{
			// First, check the priorityCounts to see if there is corresponding statements.
			bool found= false;
			int priorityIndex;
			// Counters give a cheap check before scanning the whole table.
			for (priorityIndex= (int) priority; priorityIndex < m_priorityCount.Length; priorityIndex++)
			{
				if (m_priorityCount[priorityIndex] != 0)
				{
					found= true;
					break;
				}
			}
			if (!found)
				return null;		// There is no suitable thing to remove, so just say so.  Do not even waste time doing all the work.

			// Now, look at all the statements to find the best one to remove.
			// The best one to remove is the one that has the highest priority.  
			// If there is a tie on the priority, the least-recently-used one is chosen.
			DictionaryEntry bestKvp= new DictionaryEntry();
			CommonStatement bestValue= null;
			foreach (DictionaryEntry kvp in m_cache)
			{
				if (bestValue == null)
				{
					// First one is best by default.
					bestKvp= kvp;
					bestValue= (CommonStatement) bestKvp.Value;
					continue;
				}

				// Compare the current statement to the previous best to see if it is a better choice to remove
				CommonStatement cur= (CommonStatement) kvp.Value;
				// A larger priority value is the first to evict; ties go to the least recently
				// used entry.
				if (cur.CachePriority > bestValue.CachePriority)
				{
					// Current statement has higher priority, so it is a better choice.
					bestKvp= kvp;
					bestValue= (CommonStatement) bestKvp.Value;
				}
				else if (cur.CachePriority == bestValue.CachePriority && cur.LastUseCount < bestValue.LastUseCount)
				{
					// Same priority, but current statement was used least-recently, so it is a better choice.
					bestKvp= kvp;
					bestValue= (CommonStatement) bestKvp.Value;
				}
			}
			m_cache.Remove(bestKvp.Key);
			m_priorityCount[(int) bestValue.CachePriority]--;
			return bestValue;
		}

		/// <summary>
		/// Update the statistics to indicate the top hit counts in the cache at the current moment.
		/// </summary>
		/// <param name="statistics">CommonStatistics object to update.</param>
		internal void UpdateTopHitCounts(CommonStatistics statistics)
		{
			// Keeps the three largest hit counts in descending order; with hits 5, 9, 7 the result
			// is 9, 7, 5. Missing places stay 0.
			int curIntRow1= 0, curIntRow2= 0, curIntRow3= 0;
			CommonStatement curStmt;
			foreach (DictionaryEntry kvp in m_cache)
			{
				curStmt= (CommonStatement) kvp.Value;
				if (curStmt.HitCount > curIntRow1)
				{
					curIntRow3= curIntRow2;
					curIntRow2= curIntRow1;
					curIntRow1= curStmt.HitCount;
				}
				else if (curStmt.HitCount > curIntRow2)
				{
					curIntRow3= curIntRow2;
					curIntRow2= curStmt.HitCount;
				}
				else if (curStmt.HitCount > curIntRow3)
				{
					curIntRow3= curStmt.HitCount;
				}
			}
			statistics.StatementCacheTopHit1= curIntRow1;
			statistics.StatementCacheTopHit2= curIntRow2;
			statistics.StatementCacheTopHit3= curIntRow3;
		}
	}
}
