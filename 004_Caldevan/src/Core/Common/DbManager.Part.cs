namespace Core.Common
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Transactions;

	/// <summary>
	/// Front of the pool: parsed options per connection string, handing connections out and
	/// taking them back, and clearing pools.
	/// </summary>
	internal abstract partial class ConnectionPool
	{
		/// <summary>
		/// Kind of licence the provider is built under.
		/// </summary>
		protected abstract MiviTra.License.LicenseKind License { get; }

		/// <summary>
		/// Returns the parsed options for a connection string. Options without a credential are
		/// parsed once per string and shared, so connections with the same string share one pool;
		/// the key is added to the table locked and released once it is parsed, so a second thread
		/// asking for the same string waits for the parse. A string that fails to parse is not
		/// kept. Options with a credential are parsed for that caller alone.
		/// </summary>
		internal ConnectionOptionsBase CreateConnectionOptions(string connectionString, CommonCredential credential) {
			ConnectionOptionsBase options;
			if (credential != null) {
				options = CreateKey();
				options.ApplyConnectionString(connectionString, credential);
				return options;
			}

			bool isNew = false;
			Dictionary<string,ConnectionOptionsBase> keyedPools = _keyedPools;
			Monitor.Enter(keyedPools);
			try {
				if (!_keyedPools.TryGetValue(connectionString, out options)) {
					AddKeyedPool(connectionString, out options);
					isNew = true;
				}
			} finally {
				Monitor.Exit(keyedPools);
			}

			if (isNew) {
				try {
					options.ApplyConnectionString(connectionString, null);
				}
				catch (Exception) {
					RemoveKeyedPool(connectionString);
					throw;
				}
				finally {
					Monitor.Exit(options);
				}
			}
			else {
				// Waits until the thread that added the key has parsed it.
				Monitor.Enter(options);
				Monitor.Exit(options);
				if (options.ParseError != null) {
					throw options.ParseError;
				}
			}
			return options;
		}

		/// <summary>
		/// Makes the container for a new pool; the pool behavior of the options decides the order
		/// in which idle connections are handed out again.
		/// </summary>
		private ConnectionContainer CreateContainer(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, CommonCredential userCredential) {
			switch (providerForPool.ConnectionPoolBehavior) {
				case CommonConnectionPoolBehavior.MostRecentlyUsed:
				case CommonConnectionPoolBehavior.Lifo:
					return new PrependConnectionList(providerForPool, outerConnection, this, userCredential);
				case CommonConnectionPoolBehavior.MostFrequentlyUsed:
					return new DescendingConnectionList(providerForPool, outerConnection, this, userCredential);
				case CommonConnectionPoolBehavior.LeastFrequentlyUsed:
					return new AscendingConnectionList(providerForPool, outerConnection, this, userCredential);
				default:
					if (providerForPool.GetBoolSetting(ConnectionOptionsBase.KeywordNames.ReauthenticationEnabledKey, ConnectionOptionsBase.DefaultValues.DefaultReauthenticationEnabled)) {
						return new SortedConnectionContainer(providerForPool, outerConnection, this, userCredential);
					}
					return new AppendConnectionList(providerForPool, outerConnection, this, userCredential);
			}
		}

		/// <summary>
		/// Gets a connection for an owner: from the matching pool when pooling is on, otherwise a
		/// newly opened one. The ambient transaction is taken when the options enlist and the
		/// caller does not set isolationNotSupported. The connection is activated for its owner;
		/// if that fails it is doomed and given back, and the error is rethrown.
		/// </summary>
		internal PooledConnection AcquireWithCredential(object serialNumber, ConnectionOptionsBase providerForPool, bool isolationNotSupported, ServerEndpoint outerConnection, CommonCredential userCredential) {
			if (outerConnection == null) {
				outerConnection = ServerEndpoint.None;
			}
			Transaction transaction = null;
			if (!isolationNotSupported && providerForPool.Enlist) {
				transaction = Transaction.Current;
			}

			PooledConnection connection;
			if (providerForPool.Pooling) {
				connection = FindContainer(providerForPool, outerConnection, userCredential).GetConnection(transaction, null);
			}
			else {
				connection = Acquire(providerForPool, outerConnection);
			}

			lock (connection) {
				connection.Owner = serialNumber;
				try {
					connection.Activate();
					if (transaction != null && connection.EnlistedTransaction == null) {
						connection.EnlistTransaction(transaction);
					}
				}
				catch (Exception) {
					try {
						connection.IsDoomed = true;
						ReturnConnection(connection);
					}
					catch (Exception e) {
						if (!CommonHelper.IsRecoverable(e)) {
							throw;
						}
						TraceLog.LogWarning(e);
					}
					throw;
				}
			}
			return connection;
		}

		/// <summary>
		/// Takes a connection back from its owner. A pooled connection goes back to its container
		/// (which closes it when it is doomed); an unpooled one still working in a transaction is
		/// kept for that transaction, any other is closed.
		/// </summary>
		internal void ReturnConnection(PooledConnection connection) {
			lock (connection) {
				connection.Release();
			}
			ConnectionContainer container = connection.Container;
			if (container != null) {
				container.Detach(connection);
			}
			else if (connection.EnlistedTransaction != null && !connection.IsDoomed) {
				_transactionMap.EnsureEntry(connection.EnlistedTransaction);
				_transactionMap.ReturnConnection(connection.EnlistedTransaction, connection);
			}
			else {
				connection.Destroy();
			}
		}

		/// <summary>
		/// Empties every pool: idle connections are closed, handed-out ones are closed when they
		/// come back.
		/// </summary>
		internal void ClearAllPools() {
			ConnectionContainer[] containers;
			lock (_containers) {
				containers = _containers.ToArray();
			}
			foreach (ConnectionContainer container in containers) {
				container.Clear();
			}
		}

		/// <summary>
		/// Empties the pools kept for the given options.
		/// </summary>
		internal void ClearPool(ConnectionOptionsBase providerForPool) {
			ConnectionContainer[] containers;
			lock (_containers) {
				containers = _containers.ToArray();
			}
			foreach (ConnectionContainer container in containers) {
				if (container.MatchesKey(providerForPool)) {
					container.Clear();
				}
			}
		}
	}
}
