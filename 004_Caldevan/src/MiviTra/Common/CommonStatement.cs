using System;

namespace MiviTra.Common
	{
	/*
	 * A statement holder to hold data specific to the connection.
	 */
	internal abstract class CommonStatement
		{
		private CommonStatementCachePriority m_cachePriority;
		private readonly CommonStatementCache m_cache;
		protected string m_nativeCommandText;
		private bool m_dedicatedPrepare;
		private int m_lastUseCount;
		internal int HitCount;

		internal CommonStatement(CommonSession session)
			{
			// The cache is taken from the session given here, so the statement can only be
			// released to that session's cache.
			m_cache = session.StatementCache;
			}

		/*
		 * Activate the statement.
		 */
		internal virtual void Activate(CommonActivateStatementAction action)
			{
			}

		/*
		 * Deactivate the statement.
		 */
		internal abstract void Deactivate(CommonDeactivateStatementAction action);

		/*
		 * Release the statement to the cache.
		 */
		internal void Release()
			{
			// The statement goes back to the cache of the session it was created on.
			m_cache.ReleaseStatement(this);
			}

		/*
		 * Get or Set the rewritten command text.
		 */
		internal string NativeCommandText
			{
			get
				{
				return m_nativeCommandText;
				}
			set
				{
				m_nativeCommandText = value;
				}
			}

		/*
		 * Get or Set whether it is a prepare for a dedicated connection.
		 */
		internal bool DedicatedPrepare
			{
			get
				{
				return m_dedicatedPrepare;
				}
			set
				{
				m_dedicatedPrepare = value;
				}
			}

		/*
		 * Get or Set the cached priority.
		 */
		internal CommonStatementCachePriority CachePriority
			{
			get
				{
				return m_cachePriority;
				}
			set
				{
				m_cachePriority = value;
				}
			}

		/*
		 * Get or Set the last use count.
		 */
		internal int LastUseCount
			{
			get
				{
				return m_lastUseCount;
				}
			set
				{
				m_lastUseCount = value;
				}
			}

		/*
		 * Get whether the statement should be excluded from the cache.
		 */
		internal virtual Boolean ExcludeFromCache
			{
			get
				{
				// A statement whose command text was never rewritten is not cached.
				return m_nativeCommandText == null;
				}
			}
		}
	}
