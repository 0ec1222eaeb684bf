/*
 * Keeps a pool's idle sessions in a plain list; the factory uses it when reauthentication is off
 * or the workaround flag is 1. Returned sessions are appended and selection takes from the front,
 * so the session idle longest is handed out first.
 */
using System;
using System.Collections.Generic;

namespace MiviTra.Common
	{
	internal class CommonSessionLifoPool : CommonSessionPool
		{
		private readonly List<CommonSession> m_sessionList;

		internal CommonSessionLifoPool(
			CommonConnectionOptions connectionOptions,
			CommonIdentity identity,
			CommonSessionFactory sessionFactory)
			: base(connectionOptions, identity, sessionFactory)
			{
			// The list starts with room for MaxPoolSize sessions.
			this.m_sessionList = new List<CommonSession>(MaxPoolSize);
			}

		protected override int AvailableListCount()
			{
			return this.m_sessionList.Count;
			}

		protected override void ClearAvailableList()
			{
			this.m_sessionList.Clear();
			}

		protected override void AddToAvailableList(CommonSession session)
			{
			this.m_sessionList.Add(session);
			}

		protected override bool RemoveFromAvailableList(CommonSession session)
			{
			return this.m_sessionList.Remove(session);
			}

		/// <summary>
		/// The criteria is ignored. Doomed sessions at the front are discarded;
		/// ValidateSessionFromList closes them and lowers the counts. When the list empties and
		/// fewer than MaxPoolSize exist, a new session is opened. A null result makes the base pool
		/// wait.
		/// </summary>
		protected override CommonSession SelectFromAvailableList(object criteria)
			{
			CommonSession session = null;
			while (this.m_sessionList.Count > 0)
				{
				session = this.m_sessionList[0];
				this.m_sessionList.Remove(session);
				if (ValidateSessionFromList(session))
					{
					return session;
					}
				session = null;
				}

			if (this.m_sessionsCreated < MaxPoolSize)
				{
				return OpenNewSession();
				}

			return null;
			}

		protected override int GetAvailableListValues(CommonSession[] sessionValues)
			{
			// CopyTo needs an array at least Count long; the base pool's buffer holds MaxPoolSize
			// entries.
			this.m_sessionList.CopyTo(sessionValues);
			return this.m_sessionList.Count;
			}
		}
	}
