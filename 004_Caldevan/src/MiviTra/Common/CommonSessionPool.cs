/*
 * Base for one pool of sessions that share connection options and identity; subclasses decide how
 * idle sessions are stored and chosen. GetSession tries the transacted pool, then the idle list,
 * then sleeps and retries. Returned sessions pass through Put, which parks enlisted sessions by
 * transaction, closes doomed ones or adds them to the idle list. An in-use list lets dead owners'
 * sessions be reclaimed, and Maintain trims idle sessions past the load-balance age down to
 * MinPoolSize. Shared state is changed under lock(this).
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Caldevan.Data.Common;
using System.Collections.Generic;
using System.Transactions;

namespace MiviTra.Common
	{
	/*
	 * An object representing a pool of sessions.
	 */
	internal abstract class CommonSessionPool
		{
		/// <summary>
		/// Counts sessions belonging to this pool, idle or in use; it goes up when one is opened,
		/// down when one is closed, and is checked against MaxPoolSize and MinPoolSize.
		/// </summary>
		protected int m_sessionsCreated;
		/// <summary>
		/// Set when a GetSession attempt found nothing and cleared at the start of each attempt;
		/// Maintain reads it to skip trimming while callers wait.
		/// </summary>
		protected bool m_waiting;
		protected readonly CommonConnectionOptions m_connectionOptions;
		protected readonly CommonIdentity m_identity;
		protected readonly CommonSessionFactory m_sessionFactory;
		protected readonly CommonCounters m_counters;
		private readonly CommonTransactedSessionPool m_transactedSessionPool;
		private readonly List<CommonSession> m_inUseList;
		/// <summary>
		/// A scratch buffer that Maintain and Clear fill under the lock; its MaxPoolSize length
		/// must cover the idle count.
		/// </summary>
		private CommonSession[] m_enumeratedSessionValues;
		/// <summary>
		/// The factory fills this in after construction.
		/// </summary>
		internal object NativePoolInfo;

		internal CommonSessionPool(
			CommonConnectionOptions connectionOptions,
			CommonIdentity identity,
			CommonSessionFactory sessionFactory)
			{
			this.m_connectionOptions = connectionOptions;
			this.m_identity = identity;
			this.m_sessionFactory = sessionFactory;
			this.m_counters = sessionFactory.Counters;
			this.m_transactedSessionPool = new CommonTransactedSessionPool(this);
			this.m_inUseList = new List<CommonSession>(MaxPoolSize);
			this.m_enumeratedSessionValues = new CommonSession[MaxPoolSize];
			}

		internal void Maintain()
			{
			// Reclaim any in-use sessions whose owner is no longer alive.
			ReclaimSessionsWithDeadOwners();

			// A zero timeout turns off age-based trimming, though dead-owner reclaim above still
			// runs.
			if (LoadBalanceTimeout == 0)
				{
				return;
				}

			// When a thread is waiting to get a connection from the pool, stop
			// processing this pool.  This defers the maintenance until there
			// is a natural slow down in the usage of the pool or the MIN
			// connections are exhausted.
			if (m_waiting)
				{
				return;
				}

			// Prevent other threads from using this pool.  If someone else has
			// a lock just leave.
			if (Monitor.TryEnter(this))
				{
				try
					{
					// Each pass rescans and removes at most one session, so the loop ends when
					// nothing qualifies or the count reaches MinPoolSize, leaving any doomed idle
					// sessions below that level in place.
					while (true)
						{
						// If we are down to MIN connections, we are done with
						// this pool.
						if (m_sessionsCreated <= MinPoolSize)
							{
							break;
							}

						CommonSession session = null;
						// Look for an available session that is either doomed or
						// too old.
						int length = GetAvailableListValues(m_enumeratedSessionValues);
						for (int i = 0; i < length; i++)
							{
							CommonSession s = m_enumeratedSessionValues[i];

							if (s.IsDoomed)
								{
								session = s;
								break;
								}

							if (s.Lifetime >= LoadBalanceTimeout)
								{
								session = s;
								break;
								}
							}

						if (session == null)
							{
							// Nope nothing is doomed or too old.  So leave.
							break;
							}

						RemoveFromAvailableList(session);
						// Both the created count and the pooled counter drop, since the session
						// leaves the idle list for good.
						m_sessionsCreated--;
						m_counters.CurrentNumberOfPooledConnections.Decrement();

						try
							{
							session.Close();
							}
						catch (Exception)
							{
							// Just keep going and clean up the rest of the
							// connections.
							}
						}
					}
				finally
					{
					Monitor.Exit(this);
					}
				}
			}

		protected abstract int AvailableListCount();

		protected abstract void ClearAvailableList();
		protected abstract void AddToAvailableList(CommonSession session);
		protected abstract bool RemoveFromAvailableList(CommonSession session);
		protected abstract CommonSession SelectFromAvailableList(object criteria);
		protected abstract int GetAvailableListValues(CommonSession[] sessionValues);

		internal bool Match(CommonConnectionOptions connectionOptions, CommonIdentity identity)
			{
			// Options are compared with == and identity with Equals; the factory-side ClearPool
			// uses the options-only overload.
			if (this.m_connectionOptions == connectionOptions
				&& identity.Equals(this.m_identity))
				{
				return true;
				}
			return false;
			}

		internal bool Match(CommonConnectionOptions connectionOptions)
			{
			if (this.m_connectionOptions == connectionOptions)
				{
				return true;
				}
			return false;
			}

		internal CommonSession GetSession(Transaction transaction)
			{
			return GetSession(transaction, null);
			}

		internal CommonSession GetSession(
			Transaction transaction,
			CommonReAuthenticationInfo reAuthenticationInfo)
			{
			CommonSession session = null;
			int time = 0;
			// ConnectionTimeout is in seconds. Example: 15 gives 15000 ms, about 30 sleeps of 500
			// ms; with 0 the check below never fires, so the wait has no limit.
			int timeout = ConnectionTimeout * 1000;

			while (session == null)
				{
				lock (this)
					{
					m_waiting = false;
					if (transaction != null)
						{
						// A session already enlisted in this transaction is reused first; the
						// counter drops because the session was counted as pooled when parked.
						session = m_transactedSessionPool.GetTransactedSession(transaction);
						if (session != null)
							{
							m_counters.CurrentNumberOfPooledConnections.Decrement();
							}
						}

					if (session == null)
						{
						session = SelectFromAvailableList(reAuthenticationInfo);
						}

					if (session == null)
						{
						// Only sleep time is added to time, so time spent reclaiming or waiting
						// for the lock does not count toward the timeout.
						if (timeout > 0 && time >= timeout)
							{
							// Throw Error
							throw CEM.ConnectionPoolTimeout();
							}
						m_waiting = true;
						}

					if (session != null)
						{
						// The pool is the owner until the factory sets the caller's object, and
						// the in-use list lets the session be reclaimed later.
						session.Owner = this;
						m_inUseList.Add(session);
						}
					}

				if (session == null)
					{
					// When reclaiming freed a session, the loop retries at once without sleeping.
					if (!ReclaimSessionsWithDeadOwners())
						{
						Thread.Sleep(500);
						time += 500;
						}
					}
				}
			return session;
			}

		internal bool PutSession(CommonSession session)
			{
			bool result;
			lock (this)
				{
				// Only PutSession removes from the in-use list; PutSessionInternal serves sessions
				// already removed by FindEmancipatedSession or never listed, as in Fill.
				m_inUseList.Remove(session);
				result = Put(session);
				}
			if (result)
				{
				m_counters.CurrentNumberOfPooledConnections.Increment();
				m_counters.PeakNumberOfPooledConnections.SetPeak(m_counters.CurrentNumberOfPooledConnections);
				}
			return result;
			}

		internal void PutSessionInternal(CommonSession session)
			{
			bool result;
			lock (this)
				{
				result = Put(session);
				}
			if (result)
				{
				m_counters.CurrentNumberOfPooledConnections.Increment();
				m_counters.PeakNumberOfPooledConnections.SetPeak(m_counters.CurrentNumberOfPooledConnections);
				}
			}

		internal CommonTransactedSessionPool TransactedSessions
			{
			get
				{
				return m_transactedSessionPool;
				}
			}

		internal void Clear()
			{
			int sessionCount;
			CommonSession[] sessionsToClose;
			lock (this)
				{
				// In-use sessions are only doomed, so they close when returned through Put or when
				// they are next validated.
				foreach (CommonSession session in m_inUseList)
					{
					session.IsDoomed = true;
					}

				sessionCount = GetAvailableListValues(m_enumeratedSessionValues);
				ClearAvailableList();
				sessionsToClose = new CommonSession[sessionCount];
				Array.Copy(m_enumeratedSessionValues, sessionsToClose, sessionCount);
				// Idle sessions leave the count under the lock but are closed outside it, so slow
				// closes don't block callers.
				m_sessionsCreated -= sessionCount;
				}

			for (int i = 0; i < sessionCount; i++)
				{
				m_counters.CurrentNumberOfPooledConnections.Decrement();
				sessionsToClose[i].Close();
				}

			ReclaimSessionsWithDeadOwners();
			}

		private bool ReclaimSessionsWithDeadOwners()
			{
			bool result = false;

			CommonSession session;
			// Repeats until no reclaimable session remains and returns true if at least one was
			// found.
			do
				{
				session = null;
				lock (this)
					{
					session = FindEmancipatedSession();
					}
				if (session != null)
					{
					try
						{
						// If deactivation or the put fails, the session is closed and no longer
						// counted, and all errors are ignored.
						session.Deactivate();
						PutSessionInternal(session);
						}
					catch (Exception)
						{
						// Ignore as we don't care if we can't reclaim the session.
						// The session cannot be reused, so it is closed and no longer counted.
						lock (this)
							{
							m_sessionsCreated--;
							}
						try
							{
							session.Close();
							}
						catch (Exception)
							{
							}
						}
					result = true;
					}
				} while (session != null);

			return result;
			}

		private CommonSession FindEmancipatedSession()
			{
			CommonSession session = null;
			foreach (CommonSession s in m_inUseList)
				{
				Boolean locked = false;
				try
					{
					// TryEnter skips a session another thread holds, such as one the factory is
					// activating or releasing, so a session in mid-handoff is never reclaimed.
					// Removing inside the foreach is followed at once by break.
					locked = Monitor.TryEnter(s);
					if (locked && !s.IsOwnerAlive)
						{
						// The connection's owner is no longer alive, pull it!
						session = s;
						m_inUseList.Remove(s);
						break;
						}
					}
				finally
					{
					if (locked)
						{
						Monitor.Exit(s);
						}
					}
				}
			return session;
			}

		private bool Put(CommonSession session)
			{
			if (session.EnlistedTransaction != null)
				{
				// An enlisted session is parked by its transaction instead of going to the idle
				// list.
				m_transactedSessionPool.PutTransactedSession(session.EnlistedTransaction, session);
				}
			else
				{
				if (session.IsDoomed)
					{
					session.Close();
					m_sessionsCreated--;
					return false;
					}
				AddToAvailableList(session);
				}

			// Every successful put records this pool on the session.
			session.SessionPool = this;
			return true;
			}

		internal void Fill()
			{
			lock (this)
				{
				// Opens MinPoolSize sessions one by one; an open failure propagates, leaving those
				// already opened in the pool. PutSessionInternal locks this again, which is
				// allowed because the monitor is re-entrant.
				for (int i = 0; i < MinPoolSize; i++)
					{
					CommonSession session = m_sessionFactory.OpenNewSession(m_connectionOptions, m_identity);
					this.m_sessionsCreated++;
					PutSessionInternal(session);
					}
				}
			}

		internal int Count
			{
			get
				{
				return AvailableListCount();
				}
			}

		protected int LoadBalanceTimeout
			{
			get
				{
				return m_connectionOptions.LoadBalanceTimeout;
				}
			}

		protected int MaxPoolSize
			{
			get
				{
				return m_connectionOptions.MaxPoolSize;
				}
			}

		protected int MinPoolSize
			{
			get
				{
				return m_connectionOptions.MinPoolSize;
				}
			}

		protected int ConnectionTimeout
			{
			get
				{
				return m_connectionOptions.ConnectionTimeout;
				}
			}

		protected CommonSession OpenNewSession()
			{
			// The new session skips the idle list; GetSession adds it to the in-use list directly.
			CommonSession session = this.m_sessionFactory.OpenNewSession(this.m_connectionOptions, this.m_identity);
			session.SessionPool = this;
			this.m_sessionsCreated++;
			return session;
			}

		protected bool ValidateSessionFromList(CommonSession session)
			{
			// The counter drops because the session is leaving the idle list, where it was counted
			// when put; a doomed session is then closed and removed from the created count.
			m_counters.CurrentNumberOfPooledConnections.Decrement();
			if (session.IsDoomed)
				{
				session.Close();
				this.m_sessionsCreated--;
				return false;
				}
			return true;
			}
		}
	}
