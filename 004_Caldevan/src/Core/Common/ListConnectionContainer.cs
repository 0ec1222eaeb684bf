namespace Core.Common
{
  using System;
  using System.Collections.Generic;
  using System.Transactions;

	/// <summary>
	/// A connection pool for developer defined queuing policy.
	/// </summary>
	/// <internalonly/>
	// A basic queue for holding the pool container.
    internal abstract class ListConnectionContainer : ConnectionContainer {
		protected readonly List<PooledConnection> connectionList;

		// Insert a new connection into the list.
		protected abstract int GetInsertIndex(PooledConnection connection);

		public ListConnectionContainer(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, ConnectionPool dbFactory, CommonCredential userCredential) : base(providerForPool, outerConnection, dbFactory, userCredential) {
			connectionList = new List<PooledConnection>();
		}

		protected override int GetCount() {
			return connectionList.Count;
		}

		protected override void ClearConnections() {
            connectionList.Clear();
            return;
		}

		protected override void InsertConnection(PooledConnection connection) {
			connectionList.Insert(GetInsertIndex(connection), connection);
		}

		protected override bool RemoveConnection(PooledConnection connection) {
			return connectionList.Remove(connection);
		}

		protected override PooledConnection TakeConnection(object sspiSN) {
			PooledConnection fc = null;
			// Invalid connections are taken from the head and dropped until a valid one is found
			// or the list runs out, so a single call can empty the list.
			while(true) {
				if(connectionList.Count == 0)
					break;

				fc = connectionList[0];
				connectionList.Remove(fc);		// This loop only holds the top of the list, so it doesn't try and pull conns from the middle of the queue
				// We have a connection, check to see if it is still valid.
				if( IsValid(fc)) {
					return fc;
				}
				fc = null;
			}

			return null;	// no active connection could fit, report as much
		}

		/// <summary>
		/// The array must hold at least Count entries, or CopyTo throws.
		/// </summary>
		protected override int CopyConnections(PooledConnection[] tmp) {
			connectionList.CopyTo(tmp);
			return connectionList.Count;
		}

	}
}
