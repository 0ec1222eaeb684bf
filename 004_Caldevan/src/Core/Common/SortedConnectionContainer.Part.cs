namespace Core.Common
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Idle connections are kept in order of expiry, so the one idle longest is handed out first;
	/// a connection with a handle is also filed under it, and a request for that handle gets one
	/// of those first.
	/// </summary>
	internal partial class SortedConnectionContainer
	{
		internal SortedConnectionContainer(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, ConnectionPool dbFactory, CommonCredential userCredential) : base(providerForPool, outerConnection, dbFactory, userCredential) {
			_sortedConnections = new SortedList<long, PooledConnection>();
			_connectionsByHandle = new Hashtable();
		}

		/// <summary>
		/// Keys must be unique, so a clash moves the key up one tick at a time.
		/// </summary>
		protected override void InsertConnection(PooledConnection connection) {
			long expiration = GetExpirationTicks(key.LoadBalanceTimeout * 1000);
			while (_sortedConnections.ContainsKey(expiration)) {
				expiration++;
			}
			_sortedConnections.Add(expiration, connection);

			if (connection.Handle != null) {
				List<PooledConnection> connections = (List<PooledConnection>)_connectionsByHandle[connection.Handle];
				if (connections == null) {
					connections = new List<PooledConnection>(5);
					_connectionsByHandle.Add(connection.Handle, connections);
				}
				connections.Add(connection);
			}
		}

		protected override bool RemoveConnection(PooledConnection connection) {
			RemoveFromHandle(connection);
			int index = _sortedConnections.IndexOfValue(connection);
			if (index < 0) {
				return false;
			}
			_sortedConnections.RemoveAt(index);
			return true;
		}

		/// <summary>
		/// With a handle, a connection filed under it comes first; otherwise (or when there is
		/// none) the connection that expires first. Invalid connections are dropped on the way.
		/// </summary>
		protected override PooledConnection TakeConnection(object sspiSN) {
			PooledConnection connection;
			ConnectionHandle handle = sspiSN as ConnectionHandle;
			if (handle != null) {
				while ((connection = TakeByHandle(handle)) != null) {
					int index = _sortedConnections.IndexOfValue(connection);
					if (index >= 0) {
						_sortedConnections.RemoveAt(index);
					}
					if (IsValid(connection)) {
						return connection;
					}
				}
			}
			while (_sortedConnections.Count > 0) {
				connection = _sortedConnections.Values[0];
				_sortedConnections.RemoveAt(0);
				RemoveFromHandle(connection);
				if (IsValid(connection)) {
					return connection;
				}
			}
			return null;
		}

		private void RemoveFromHandle(PooledConnection connection) {
			if (connection.Handle == null) {
				return;
			}
			List<PooledConnection> connections = (List<PooledConnection>)_connectionsByHandle[connection.Handle];
			if (connections != null) {
				connections.Remove(connection);
			}
		}
	}
}
