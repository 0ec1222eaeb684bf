/*
 * Keeps a pool's idle sessions for reauthentication. A sorted list orders them by an affinity
 * expiry tick, and a hashtable groups them by reauthentication info. Selection first reuses a
 * session already bound to the caller's info, then any session whose affinity has run out, then
 * opens a new one, and as a last resort takes the earliest-expiring session. The two collections
 * must be kept in step on every add and remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MiviTra.Common
	{
	/*
	 * Maintain the sessions a sorted list to support re-authentication.
	 */
	internal class CommonSessionLruPool : CommonSessionPool
		{
		/// <summary>
		/// Each key is the return time in ticks plus the session's affinity timeout, bumped until
		/// unique, and the key is stored on the session as Lru.
		/// </summary>
		private readonly SortedList<long, CommonSession> m_sessionList;
		/// <summary>
		/// Maps a cloned reauthentication info to the list of idle sessions carrying equal info;
		/// only sessions with defined info are entered.
		/// </summary>
		private readonly Hashtable m_hashtable;

		internal CommonSessionLruPool(
			CommonConnectionOptions connectionOptions,
			CommonIdentity identity,
			CommonSessionFactory sessionFactory)
			: base (connectionOptions, identity, sessionFactory)
			{
			this.m_sessionList = new SortedList<long, CommonSession>(MaxPoolSize);
			this.m_hashtable = new Hashtable(MaxPoolSize);
			}

		protected override int AvailableListCount()
			{
			return m_sessionList.Count;
			}

		protected override void ClearAvailableList()
			{
			m_hashtable.Clear();
			m_sessionList.Clear();
			}

		protected override void AddToAvailableList(CommonSession session)
			{
			// Example: a timeout of 30000 ms adds 300,000,000 ticks, which is 30 s. If another
			// session already has that key, this one takes the next free tick.
			long lru = CalculateLru(session.ReAuthenticationInfo.CurrentUserAffinityTimeout);
			while (m_sessionList.ContainsKey(lru))
				lru++;
			m_sessionList.Add(lru, session);
			if (session.ReAuthenticationInfo.ReAthenticationInfoDefined)
				{
				HashtableAdd(session);
				}
			// The key is stored so RemoveFromAvailableList and SelectFromAvailableList can remove
			// the sorted entry later.
			session.ReAuthenticationInfo.Lru = lru;
			}

		protected override bool RemoveFromAvailableList(CommonSession session)
			{
			HashtableRemove(session);
			return m_sessionList.Remove(session.ReAuthenticationInfo.Lru);
			}

		protected override int GetAvailableListValues(CommonSession[] sessionValues)
			{
			int index = 0;
			foreach (KeyValuePair<long, CommonSession> keyValuePair in m_sessionList)
				{
				sessionValues[index++] = keyValuePair.Value;
				}
			return index;
			}

		protected override CommonSession SelectFromAvailableList(object criteria)
			{
			CommonReAuthenticationInfo reAuthenticationInfo = (CommonReAuthenticationInfo) criteria;
			CommonSession session;
			// Phase one pops sessions with matching info, also dropping each from the sorted list,
			// and keeps going while the popped session turns out doomed.
			do
				{
				session = HashtablePop(reAuthenticationInfo);
				if (session == null)
					{
					break;
					}
				m_sessionList.Remove(session.ReAuthenticationInfo.Lru);
				} while (!ValidateSessionFromList(session));
			if (session != null)
				{
				return session;
				}
			// Phase two scans from the earliest key and takes sessions whose key is no later than
			// now plus the caller's timeout. Example: a session with key T+60 s asked for at T+10
			// s with timeout 30 s has a limit of T+40 s, so it stays bound and the scan stops.
			while (true)
				{
				SortedList<long, CommonSession>.Enumerator enumerator = m_sessionList.GetEnumerator();
				if (enumerator.MoveNext())
					{
					session = enumerator.Current.Value;
					}
				else
					{
					session = null;
					break;
					}
				if (session.ReAuthenticationInfo.Lru > CalculateLru(reAuthenticationInfo.CurrentUserAffinityTimeout))
					{
					break;
					}
				HashtableRemove(session);
				m_sessionList.RemoveAt(0);
				if (ValidateSessionFromList(session))
					{
					return session;
					}
				}
			// While below MaxPoolSize, a new session is opened rather than taking one whose
			// affinity is still in force.
			if (m_sessionsCreated < MaxPoolSize)
				{
				session = OpenNewSession();
				return session;
				}
			// The pool is full, so the earliest-expiring session found at the break is handed over
			// despite its affinity.
			if (session != null)
				{ // too old
				HashtableRemove(session);
				m_sessionList.RemoveAt(0);
				if (ValidateSessionFromList(session))
					{
					return session;
					}
				session = null;
				}
			return null;
			}

		private CommonSession HashtablePop(CommonReAuthenticationInfo reAuthenticationInfo)
			{
			CommonSession session = null;
			// Lookup relies on the info type's hashing and equality, so a different but equal info
			// object finds the same list.
			List<CommonSession> list = (List<CommonSession>) m_hashtable[reAuthenticationInfo];
			if (list != null && list.Count > 0)
				{
				session = list[0];
				list.RemoveAt(0);
				}
			return session;
			}

		private void HashtableAdd(CommonSession session)
			{
			List<CommonSession> list = (List<CommonSession>)m_hashtable[session.ReAuthenticationInfo];
			if (list == null)
				{
				list = new List<CommonSession>(5);
				// A clone is used as the key so the key object is not the session's own info
				// instance.
				m_hashtable.Add(session.ReAuthenticationInfo.Clone(), list);
				}
			list.Add(session);
			}

		private void HashtableRemove(CommonSession session)
			{
			List<CommonSession> list = (List<CommonSession>)m_hashtable[session.ReAuthenticationInfo];
			if (list != null)
				{
				list.Remove(session);
				}
			}

		private long CalculateLru(int currentUserAffinityTimeout)
			{
			// DateTime ticks are 100 ns, so multiplying milliseconds by 10000 converts the timeout
			// into ticks.
			return DateTime.Now.Ticks + (currentUserAffinityTimeout * 10000L);
			}
		}
	}
