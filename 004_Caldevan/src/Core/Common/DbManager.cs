/*
 * Keeps the provider's connection containers, one per key, endpoint and credential, and creates a
 * container on first request. Every 10 seconds a timer asks each container to check its
 * connections. New connections get increasing ids from a static counter and are initialized before
 * use. The four list-based containers differ only in where a connection is inserted; since taking
 * always starts at the list head, that choice sets FIFO, LIFO or priority order.
 */
namespace Core.Common
{
  using System;
  using System.Threading;
  using System.Collections.Generic;

	/// <remarks>
	/// Holds the connection containers of a provider and checks them periodically.
	/// </remarks>
	/// <internalonly/>
	internal abstract partial class ConnectionPool
	{
		internal const string PoolRevision = "$Revision$";
		private List<ConnectionContainer> _containers;
		private System.Threading.Timer _timer;
		private Dictionary<string,ConnectionOptionsBase> _keyedPools;
		private CommonCounters _counters;
        private bool      _isClosed;
        private ResultBase        _factory;
		private TransactionConnectionMap     _transactionMap = new TransactionConnectionMap(null);
		private static volatile int _connectionId;
		abstract protected PooledConnection CreateConnection(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, int variation);
		internal abstract ConnectionOptionsBase CreateKey();
		internal abstract ResultBase CreateState(PooledConnection outerConnection);

		protected ConnectionPool(CommonCounters counters) {
			_counters       = counters;
			_keyedPools = new Dictionary<string,ConnectionOptionsBase>();
			_containers          = new List<ConnectionContainer>();
			// The timer first fires 10 seconds after construction and then every 10 seconds on a
			// thread-pool thread, so TimeOut can run at the same time as FindContainer.
			_timer         = new System.Threading.Timer(new TimerCallback(this.TimeOut), null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
		}
		internal PooledConnection Acquire(ConnectionOptionsBase modelConnection, ServerEndpoint outerConnection) {
			// The id counter is static and shared by every pool; the first connection created in
			// the process gets id 1.
			PooledConnection inner = CreateConnection(modelConnection, outerConnection, ++_connectionId);
			inner.Initialize();
			return inner;
		}

		internal virtual object GetGroupKey(ConnectionOptionsBase defaultProvider) {
			return null;
		}

		internal CommonCounters Counters
		{
			get { return _counters; }
		}
		internal bool IsClosed
		{
			get { return this._isClosed; }
		}
		internal TransactionConnectionMap TransactionMap
		{
			get { return _transactionMap; }
		}
		/// <summary>
		/// The factory is created from the first connection that asks for it, then reused for every
		/// later connection of this pool.
		/// </summary>
		internal virtual ResultBase GetFactory(PooledConnection outerConnection) {
           if(_factory == null) {
              _factory = CreateState(outerConnection);
           }
           return _factory;
		}

		/// <summary>
		/// Adds a new key under the given characteristics and returns with the calling thread
		/// holding the key's monitor, so the caller must call Monitor.Exit on it. Dictionary.Add
		/// throws ArgumentException when the characteristics string is already present.
		/// </summary>
		private void AddKeyedPool(string connectionCharacteristics, out ConnectionOptionsBase providerForPool) {
			providerForPool = CreateKey();
			_keyedPools.Add(connectionCharacteristics, providerForPool);
			Monitor.Enter(providerForPool);
		}

		internal void RemoveKeyedPool(string connectionCharacteristics) {
			Dictionary<string,ConnectionOptionsBase> connectionCharactersticsTable = _keyedPools;
			Monitor.Enter(connectionCharactersticsTable);
				try {
					_keyedPools.Remove(connectionCharacteristics);
				} finally {
					Monitor.Exit(connectionCharactersticsTable);
				}
		}

		internal PooledConnection AcquireWithCredential(object serialNumber, ConnectionOptionsBase providerForPool, bool isolationNotSupported, CommonCredential userCredential) {
			return AcquireWithCredential(serialNumber, providerForPool, isolationNotSupported, null, userCredential);
		}

		/// <summary>
		/// The search and the creation run under one lock on the list, so two threads asking for
		/// the same key, endpoint and credential get the same container. A new container is counted
		/// and started before it is returned.
		/// </summary>
		private ConnectionContainer FindContainer(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, CommonCredential userCredential) {
			List<ConnectionContainer> connections = _containers;
			Monitor.Enter(connections);
			try {
				foreach(ConnectionContainer connectionPool in _containers) {
					if( connectionPool.Matches(providerForPool, outerConnection, userCredential) ) {
						return connectionPool;
					}
				}
				ConnectionContainer connectionPool2 = CreateContainer(providerForPool, outerConnection, userCredential);
				_containers.Add(connectionPool2);
				_counters.PoolCountCounter.IncrementCounter();
				connectionPool2.Start();
				return connectionPool2;
			} finally {
				Monitor.Exit(connections);
			}
		}

		/// <summary>
		/// Copies the containers under the lock and calls CheckConnections after releasing it. A
		/// container added after the copy is checked on the next tick.
		/// </summary>
		private void TimeOut(Object shouldBeValidationParam) {
			ConnectionContainer[] pools=null;	// using reference to prevent long term lock

			List<ConnectionContainer> connections = _containers;
			Monitor.Enter(connections);
			try {
				if(_containers.Count>0) {
					pools=new ConnectionContainer[_containers.Count];
					for( int i=0; i<pools.Length; i++ ) {
						pools[i]=_containers[i];
					}
				}
			} finally {
				Monitor.Exit(connections);
			}

			if(pools != null) {
                for(int i=0; i<pools.Length;i++) {
					pools[i].CheckConnections();
				}
			}
		}
	}
	/// <internalonly/>
	internal class AscendingConnectionList : ListConnectionContainer
	{
		internal AscendingConnectionList(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, ConnectionPool dbFactory, CommonCredential userCredential) : base(providerForPool, outerConnection, dbFactory, userCredential) {}

		// Find a place to put it in the sorted list.
		protected override  int GetInsertIndex(PooledConnection connection) {
			// Inserts before the first connection with a larger Priority, so equal priorities keep
			// their arrival order: with priorities 1,3,3,5, a new 3 goes to index 3, ahead of the
			// 5.
			int i=0;
			for( i=0; i<connectionList.Count; i++) {
				if(connection.Priority < connectionList[i].Priority ) {
					break;
				}
			}
			return i;
		}
	}

	/// <internalonly/>
	internal class AppendConnectionList : ListConnectionContainer
	{
		internal AppendConnectionList(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, ConnectionPool dbFactory, CommonCredential userCredential) : base(providerForPool, outerConnection, dbFactory, userCredential) {}

		// Use FIFO order
		protected override  int GetInsertIndex(PooledConnection connection) {
			// TakeConnection removes from index 0, so appending here means the connection that has
			// waited longest is reused first.
			return connectionList.Count;
		}
	}

	/// <internalonly/>
	internal class DescendingConnectionList : ListConnectionContainer
	{
		internal DescendingConnectionList(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, ConnectionPool dbFactory, CommonCredential userCredential) : base(providerForPool, outerConnection, dbFactory, userCredential) {}

		protected override  int GetInsertIndex(PooledConnection connection) {
			// Inserts before the first connection with a smaller Priority: with 5,3,1, a new 3
			// goes to index 2, after the existing 3, so the highest priority is taken first.
			int i=0;
			for( i=0; i<connectionList.Count; i++) {
				if(connection.Priority > connectionList[i].Priority ) {
					break;
				}
			}
			return i;
		}
	}

	/// <internalonly/>
	internal class PrependConnectionList : ListConnectionContainer
	{
		internal PrependConnectionList(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, ConnectionPool dbFactory, CommonCredential userCredential) : base(providerForPool, outerConnection, dbFactory, userCredential) {}

		// Use LIFO order
		protected override  int GetInsertIndex(PooledConnection connection) {
			// Inserting at index 0 makes the most recently returned connection the next one that
			// TakeConnection hands out.
			return 0;
		}
	}
}
