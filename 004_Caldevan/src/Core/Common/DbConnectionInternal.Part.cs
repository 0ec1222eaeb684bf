namespace Core.Common
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Transactions;

	/// <summary>
	/// Pool work of a container: it opens connections up to the pool size, hands idle ones out,
	/// takes them back, and closes those that are doomed or have lived too long.
	/// pendingCount counts the connections this container has opened and not yet closed, wherever
	/// they are; isReleasing is set while a caller waits for a connection to come back.
	/// </summary>
	internal abstract partial class ConnectionContainer
	{
		protected ConnectionContainer(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, ConnectionPool dbFactory, CommonCredential userCredential) {
			key = providerForPool;
			identity = outerConnection;
			pool = dbFactory;
			counters = dbFactory.Counters;
			credential = userCredential;
			transactionMap = new TransactionConnectionMap(this);
			activeConnections = new List<PooledConnection>();
		}

		/// <summary>
		/// Opens the minimum number of connections the options ask for and pools them.
		/// </summary>
		internal void Start() {
			lock (this) {
				for (int i = 0; i < key.MinPoolSize; i++) {
					PooledConnection connection = pool.Acquire(key, identity);
					pendingCount++;
					ReturnConnection(connection);
				}
			}
		}

		/// <summary>
		/// Gives the caller a connection: first one already working in the caller's transaction,
		/// then an idle one, else a new one while the pool has room. A full pool is waited on in
		/// steps of half a second, up to the connection timeout (0 waits without end).
		/// </summary>
		internal PooledConnection GetConnection(Transaction transaction, object criteria) {
			PooledConnection connection = null;
			int waited = 0;
			int timeout = key.ConnectionTimeout * 1000;

			while (connection == null) {
				lock (this) {
					isReleasing = false;
					if (transaction != null) {
						connection = transactionMap.TakeConnection(transaction);
						if (connection != null) {
							counters.PooledConnectionCounter.DecrementCounter();
						}
					}
					if (connection == null) {
						connection = TakeConnection(criteria);
					}
					if (connection == null
						&& (pendingCount < key.MaxPoolSize || key.MaxPoolSizeBehavior == CommonMaxPoolSizeBehavior.SoftCap)) {
						connection = pool.Acquire(key, identity);
						pendingCount++;
					}
					if (connection == null) {
						if (timeout > 0 && waited >= timeout) {
							throw CommonHelper.ConnectionPoolTimeout();
						}
						isReleasing = true;
					}
					else {
						connection.Container = this;
						connection.Priority++;
						activeConnections.Add(connection);
					}
				}

				if (connection == null) {
					// A connection whose owner was collected is taken back at once; otherwise
					// the caller sleeps and looks again.
					if (!RefreshConnections()) {
						Thread.Sleep(500);
						waited += 500;
					}
				}
			}
			return connection;
		}

		/// <summary>
		/// Must be called while holding the container lock. A connection still working in a
		/// transaction is kept for that transaction; a doomed one is closed and not pooled.
		/// </summary>
		private bool AddToPool(PooledConnection connection) {
			connection.Container = this;
			if (connection.EnlistedTransaction != null) {
				transactionMap.EnsureEntry(connection.EnlistedTransaction);
				transactionMap.ReturnConnection(connection.EnlistedTransaction, connection);
				return true;
			}
			if (connection.IsDoomed) {
				DestroyConnection(connection);
				return false;
			}
			InsertConnection(connection);
			return true;
		}

		/// <summary>
		/// Must be called while holding the container lock. Finds a handed-out connection whose
		/// owner was collected without closing it, and takes it off the active list. A connection
		/// locked by another thread is left alone.
		/// </summary>
		private PooledConnection TakeIdleConnection() {
			PooledConnection found = null;
			foreach (PooledConnection connection in activeConnections) {
				bool locked = false;
				try {
					locked = Monitor.TryEnter(connection);
					if (locked && !connection.HasOwner) {
						found = connection;
						break;
					}
				}
				finally {
					if (locked) {
						Monitor.Exit(connection);
					}
				}
			}
			if (found != null) {
				activeConnections.Remove(found);
			}
			return found;
		}

		/// <summary>
		/// Checks a connection just taken from the idle list: it no longer counts as pooled, and a
		/// doomed one is closed and reported invalid.
		/// </summary>
		protected bool IsValid(PooledConnection connection) {
			counters.PooledConnectionCounter.DecrementCounter();
			if (connection.IsDoomed) {
				DestroyConnection(connection);
				return false;
			}
			return true;
		}

		private void DestroyConnection(PooledConnection connection) {
			pendingCount--;
			try {
				connection.Destroy();
			}
			catch (Exception e) {
				TraceLog.LogWarning(e);
			}
		}

		/// <summary>
		/// Run by the pool's timer: connections whose owner was collected are taken back, then,
		/// when a load balance timeout is set and nobody is waiting, idle connections that are
		/// doomed or older than that timeout are closed down to the minimum pool size.
		/// </summary>
		internal void CheckConnections() {
			RefreshConnections();

			int lifetime = key.LoadBalanceTimeout;
			if (lifetime == 0 || isReleasing) {
				return;
			}
			if (Monitor.TryEnter(this)) {
				try {
					while (pendingCount > key.MinPoolSize) {
						PooledConnection expired = null;
						int count = SnapshotConnections();
						for (int i = 0; i < count; i++) {
							if (buffer[i].IsDoomed || buffer[i].AgeInSeconds >= lifetime) {
								expired = buffer[i];
								break;
							}
						}
						if (expired == null) {
							break;
						}
						RemoveConnection(expired);
						counters.PooledConnectionCounter.DecrementCounter();
						DestroyConnection(expired);
					}
				}
				finally {
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Closes every idle connection and dooms the handed-out ones, so they are closed when they
		/// come back.
		/// </summary>
		internal void Clear() {
			PooledConnection[] idle;
			int count;
			lock (this) {
				foreach (PooledConnection connection in activeConnections) {
					connection.IsDoomed = true;
				}
				idle = new PooledConnection[GetCount()];
				count = CopyConnections(idle);
				ClearConnections();
			}
			for (int i = 0; i < count; i++) {
				counters.PooledConnectionCounter.DecrementCounter();
				DestroyConnection(idle[i]);
			}
			RefreshConnections();
		}

		/// <summary>
		/// Copies the idle connections into the scratch buffer, grown when needed, and returns
		/// how many there are.
		/// </summary>
		private int SnapshotConnections() {
			int count = GetCount();
			if (buffer == null || buffer.Length < count) {
				buffer = new PooledConnection[count];
			}
			return CopyConnections(buffer);
		}
	}
}
