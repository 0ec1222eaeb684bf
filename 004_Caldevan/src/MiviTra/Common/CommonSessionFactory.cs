/*
 * Hands out database sessions to callers and takes them back. A session comes from a pool matched
 * by connection options and identity, or is opened fresh when pooling is off. GetSession runs the
 * license and CPU-count checks, captures the ambient transaction when enlisting, resolves the
 * identity, obtains a session and activates it under the session's own lock. ReleaseSession
 * reverses this: it deactivates the session, then returns it to its pool, parks it by transaction
 * if it is still enlisted, or closes it. A ten-second timer runs maintenance on every pool, while
 * the pool list, options cache and static id counter are shared by all calling threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Resources;
using System.Transactions;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Caldevan.Data.Common;
using MiviTra.License;

namespace MiviTra.Common
	{
	/// <summary>
	/// Subclasses supply session creation, options parsing, the metadata factory and the license
	/// provider type; everything else about pooling is handled here.
	/// </summary>
	internal abstract class CommonSessionFactory
		{
		internal const string footprint = "$Revision:   1.18.1.4  $";

		/// <summary>
		/// This class only adds to this list, and the list also serves as the lock for pool lookup,
		/// creation, clearing and the maintenance snapshot.
		/// </summary>
		private List<CommonSessionPool> m_sessionPools;
		private Timer m_timer;
		/// <summary>
		/// Keyed by the exact connection string with ordinal comparison, so strings that differ
		/// only in spacing or key order get separate entries.
		/// </summary>
		private Dictionary<string, CommonConnectionOptions> m_optionsCache;
		private CommonCounters m_counters;
		/// <summary>
		/// Holds the result of the most recent license unlock attempt made by GetSession; it stays
		/// false until such an attempt succeeds.
		/// </summary>
		private bool m_serverLicense;
		private CommonMetaDataFactory m_metaDataFactory;
		private CommonTransactedSessionPool m_unpooledTransactedSessions;
		/// <summary>
		/// Static, so ids are shared by every factory instance; ClearAllPools resets it to zero, so
		/// ids can repeat after a clear.
		/// </summary>
		private static volatile int s_sessionId = 0;

		protected CommonSessionFactory(CommonCounters counters)
			{
			this.m_counters = counters;
			this.m_optionsCache = new Dictionary<string, CommonConnectionOptions>();
			this.m_sessionPools = new List<CommonSessionPool>();
			this.m_unpooledTransactedSessions = new CommonTransactedSessionPool(null);
			// The first callback fires ten seconds after construction and then every ten seconds
			// on a thread-pool thread, so it can run alongside GetSession and ReleaseSession
			// calls.
			this.m_timer = new Timer(this.Maintain, null, TimeSpan.FromSeconds(10F), TimeSpan.FromSeconds(10F));
			}

		protected abstract CommonSession CreateSession(
			CommonConnectionOptions connectionOptions,
			CommonIdentity identity,
			int sessionId);

		internal CommonSession OpenNewSession(CommonConnectionOptions connectionOptions, CommonIdentity identity)
			{
			// The pre-increment means the first session after construction or after ClearAllPools
			// gets id 1, and Open runs before the session reaches any pool.
			CommonSession session = CreateSession(connectionOptions, identity, ++s_sessionId);
			session.Open();

			return session;
			}

		internal abstract CommonConnectionOptions CreateConnectionOptions(string connectionString);

		internal virtual CommonSessionPool CreateSessionPool(
			CommonConnectionOptions connectionOptions,
			CommonIdentity identity)
			{
			CommonSessionPool sessionPool;
			// Example: with CommonWorkArounds 0 and reauthentication enabled the LRU pool is
			// chosen, which can hand a caller a session already bound to the same reauthentication
			// info. With the workaround set to 1, or reauthentication off, the plain list pool is
			// used.
			if (connectionOptions.CommonWorkArounds == 1 || !connectionOptions.ReauthenticationEnabled)
				{
				sessionPool = new CommonSessionLifoPool(connectionOptions, identity, this);
				}
			else
				{
				sessionPool = new CommonSessionLruPool(connectionOptions, identity, this);
				}
			// The hook is called after the pool is built, and the base implementation leaves
			// NativePoolInfo null.
			sessionPool.NativePoolInfo = InitializeNativePoolInfo(connectionOptions);

			return sessionPool;
			}

		internal virtual object InitializeNativePoolInfo(CommonConnectionOptions connectionOptions)
			{
			return null;
			}

		internal void ClearAllPools()
			{
			s_sessionId = 0;
			lock (m_sessionPools)
				{
				foreach (CommonSessionPool sessionPool in m_sessionPools)
					{
					// Each pool dooms its in-use sessions and closes its idle ones, but the pool
					// objects themselves stay in the list for reuse.
					sessionPool.Clear();
					}
				}
			if (CommonTrace.EnableTrace > 0)
				{
				CommonTrace.WriteLine("POOL: ClearAllPools invoked\r\n");
				CommonTrace.WriteLine("POOL: Current status: " + m_sessionPools.Count
					+ " pools, " + ConnectionCount + " connections\r\n");
				}
			}

		internal void ClearPool(CommonConnectionOptions connectionOptions)
			{
			lock (m_sessionPools)
				{
				foreach (CommonSessionPool sessionPool in m_sessionPools)
					{
					// Matching ignores identity, so every pool built from these options is
					// cleared, one per identity.
					if (sessionPool.Match(connectionOptions))
						{
						sessionPool.Clear();
						}
					}
				}
			if (CommonTrace.EnableTrace > 0)
				{
				CommonTrace.WriteLine("POOL: ClearPool invoked for {0}\r\n",
					connectionOptions.UsersConnectionString(true));
				CommonTrace.WriteLine("POOL: Current status: " + m_sessionPools.Count
					+ " pools, " + ConnectionCount + " connections\r\n");
				}
			}

		internal CommonCounters Counters
			{
			get
				{
				return m_counters;
				}
			}

		internal bool ServerLicense
			{
			get
				{
				return m_serverLicense;
				}
			}

		internal CommonTransactedSessionPool UnpooledTransactedSessions
			{
			get
				{
				return m_unpooledTransactedSessions;
				}
			}

		internal virtual CommonMetaDataFactory GetMetaDataFactory(CommonSession session)
			{
			if (m_metaDataFactory == null)
				{
				// The factory is created once, from whichever session asks first, and later calls
				// return that same object whatever session they pass.
				m_metaDataFactory = CreateMetaDataFactory(session);
				}
			return m_metaDataFactory;
			}

		internal abstract CommonMetaDataFactory CreateMetaDataFactory(CommonSession session);

		internal CommonConnectionOptions GetConnectionOptions(string connectionString)
			{
			CommonConnectionOptions options;
			lock (m_optionsCache)
				{
				// Options are parsed outside the lock so a slow parse does not block other
				// lookups; the second lookup below then ensures racing callers all receive the
				// first instance stored.
				if (m_optionsCache.TryGetValue(connectionString, out options))
					{
					return options;
					}
				}

			options = CreateConnectionOptions(connectionString);

			lock (m_optionsCache)
				{
				CommonConnectionOptions foundOptions;
				if (m_optionsCache.TryGetValue(connectionString, out foundOptions))
					{
					// Another thread stored options for this string while we were parsing, so its
					// instance wins and ours is discarded.
					return foundOptions;
					}
				m_optionsCache.Add(connectionString, options);
				}

			return options;
			}

		internal CommonSession GetSession(
			object owningObject,
			CommonConnectionOptions connectionOptions,
			bool skipLicCheck)
			{
			return GetSession(owningObject, connectionOptions, skipLicCheck, null);
			}

		internal CommonSession GetSession(
			object owningObject,
			CommonConnectionOptions connectionOptions,
			bool skipLicCheck,
			CommonReAuthenticationInfo reAuthenticationInfo)
			{
			// An unlock is attempted only when the check isn't skipped and the license is not yet
			// unlocked.
			if (!skipLicCheck && !LicFile.Unlocked)
				{
				m_serverLicense = LicFile.UnlockProvider(
					connectionOptions.LicensePath,
					LicFile.CurrentVersionNumber,
					ProviderType);
				}
			string cpuCountWarning = null;
			// An Error action throws before any session is taken. A Warn action writes the message
			// to both consoles and later sends it to the session as an info message. Any other
			// action ignores the violation.
			if (LicFile.IsCpuViolation)
				{
				LicCpuViolationAction action = LicFile.GetCpuViolationAction(ProviderType);
				switch (action)
					{
					case LicCpuViolationAction.Error:
						throw CEM.CpuCountViolation(
							LicFile.LicensedCpuCount,
							LicFile.ActualCpuCount);
					case LicCpuViolationAction.Warn:
						cpuCountWarning = string.Format(
							CultureInfo.InvariantCulture,
							Caldevan.Data.Common.CommonStrings.CPU_COUNT_WARN,
							LicFile.LicensedCpuCount,
							LicFile.ActualCpuCount);
						// Console failures are swallowed so a warning can't block the connection,
						// unless CEM classifies the exception as unsafe to catch.
						try
							{
							Console.Out.WriteLine(cpuCountWarning);
							Console.Error.WriteLine(cpuCountWarning);
							}
						catch (Exception e)
							{
							// rethrow if this exception type is not safe to catch
							if (!CEM.IsCatchableExceptionType(e))
								{
								throw;
								}
							}
						break;
					default:
						break;
					}
				}

			// The permission is demanded after the license checks but before any session is taken
			// or opened.
			connectionOptions.DemandPermission();

			Transaction enlistedTransaction = null;
			if (connectionOptions.Enlist)
				{
				// Transaction.Current is null when no ambient transaction exists; the session is
				// then activated without one.
				enlistedTransaction = Transaction.Current;
				}

			CommonIdentity identity;
			// The identity is part of the pool key, so with integrated security each current
			// identity gets its own pool.
			if (connectionOptions.IntegratedSecurity)
				{
				identity = CommonIdentity.GetCurrentIdentity();
				}
			else
				{
				identity = CommonIdentity.NoIdentity;
				}

			CommonSession session;
			if (connectionOptions.Pooling)
				{
				CommonSessionPool sessionPool = GetMatchedPool(connectionOptions, identity);
				// The pool may block here, sleeping in 500 ms steps, until a session frees up or
				// the connection timeout runs out.
				session = sessionPool.GetSession(enlistedTransaction, reAuthenticationInfo);
				if (CommonTrace.EnableTrace > 0)
					{
					CommonTrace.WriteLine("POOL: Found a pooled connection\r\n");
					CommonTrace.WriteLine("POOL: Current status: " + m_sessionPools.Count
						+ " pools, " + ConnectionCount + " connections\r\n");
					}
				}
			else
				{
				// An unpooled session has no SessionPool, which makes ReleaseSession close it or
				// park it in the unpooled transacted pool.
				session = OpenNewSession(connectionOptions, identity);
				}

			// FindEmancipatedSession skips sessions it cannot lock, so holding this lock keeps the
			// session from being reclaimed while its owner is set and it is activated.
			lock (session)
				{
				session.Owner = owningObject;
				try
					{
					session.Activate(enlistedTransaction);
					}
				catch (Exception)
					{
					try
						{
						// The session is doomed so that Put closes it and reduces the pool's
						// created count instead of reusing it; an unpooled session is simply
						// closed.
						session.IsDoomed = true;
						session.Owner = session.SessionPool;
						if (session.SessionPool != null)
							{
							session.SessionPool.PutSession(session);
							}
						else
							{
							session.Close();
							}
						}
					catch (Exception e)
						{
						// rethrow if this exception type is not safe to catch
						if (!CEM.IsCatchableExceptionType(e))
							{
							throw;
							}
						// A cleanup failure is traced and dropped so the original activation
						// exception is the one rethrown below.
						CommonTrace.TraceExceptionWithoutRethrow(e);
						}
					throw;
					}
				}

			if (cpuCountWarning != null)
				{
				session.SendEventInfoMessage(cpuCountWarning);
				}

			return session;
			}

		internal void ReleaseSession(CommonSession session)
			{
			lock (session)
				{
				// The order matters: readers close and the session deactivates before the owner
				// becomes the pool, so it is never idle with open readers or a caller still
				// recorded.
				session.CloseOpenReaders();
				session.Deactivate();
				session.Owner = session.SessionPool;
				}
			CommonSessionPool sessionPool = session.SessionPool;
			if (sessionPool != null)
				{
				// PutSession returns false when a doomed session was closed instead of pooled, so
				// only a real return is traced.
				if (sessionPool.PutSession(session)
					&& CommonTrace.EnableTrace > 0)
					{
					CommonTrace.WriteLine("POOL: Added one connection\r\n");
					CommonTrace.WriteLine("POOL: Current status: " + m_sessionPools.Count
						+ " pools, " + ConnectionCount + " connections\r\n");
					}
				}
			else
				{
				lock (session)
					{
					// An unpooled session still in a transaction is kept, keyed by that
					// transaction, rather than closed.
					if (session.EnlistedTransaction != null)
						{
						m_unpooledTransactedSessions.PutTransactedSession(
							session.EnlistedTransaction,
							session);
						}
					else
						{
						session.Close();
						}
					}
				}
			}

		private CommonSessionPool GetMatchedPool(
			CommonConnectionOptions connectionOptions,
			CommonIdentity identity)
			{
			// Lookup and creation share one lock, so two threads can't create duplicate pools for
			// the same options and identity. Fill also runs under it, so opening the minimum
			// sessions holds up every other pool lookup.
			lock (m_sessionPools)
				{
				foreach (CommonSessionPool sessionPool in m_sessionPools)
					{
					if (sessionPool.Match(connectionOptions, identity))
						{
						return sessionPool;
						}
					}
				// Create a new pool.
				CommonSessionPool newPool = CreateSessionPool(connectionOptions, identity);
				m_sessionPools.Add(newPool);
				m_counters.CurrentNumberOfConnectionPools.Increment();
				newPool.Fill();
				return newPool;
				}
			}

		private void Maintain(object state)
			{
			CommonSessionPool[] sessionPools = null;
			int i;

			lock (m_sessionPools)
				{
				// The copy lets each pool's maintenance, which can close sessions, run without
				// holding the list lock that GetSession needs.
				if (m_sessionPools.Count != 0)
					{
					// Get an array of the session pools.
					// Then process the pools without locking up the master
					// list of session pools.
					sessionPools = new CommonSessionPool[m_sessionPools.Count];
					for (i = 0; i < sessionPools.Length; i++)
						{
						sessionPools[i] = m_sessionPools[i];
						}
					}
				}
			if (sessionPools != null)
				{
				for (i = 0; i < sessionPools.Length; i++)
					{
					CommonSessionPool sessionPool = sessionPools[i];
					sessionPool.Maintain();
					}
				}
			}

		protected abstract LicProviderType ProviderType
			{
			get;
			}

		/// <summary>
		/// Only idle sessions are summed, since each pool's Count reports its available list and
		/// not sessions in use.
		/// </summary>
		private int ConnectionCount
			{
			get
				{
				int count = 0;
				foreach (CommonSessionPool sessionPool in m_sessionPools)
					{
					count += sessionPool.Count;
					}
				return count;
				}
			}
		}
	}
