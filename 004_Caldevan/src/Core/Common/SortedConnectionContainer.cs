/*
 * Keeps idle connections in a list sorted by expiration ticks, next to a table that maps a
 * connection handle to a list of connections with that handle, so a connection can be found by
 * handle or by expiry.
 */
namespace Core.Common
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Transactions;

	/// <summary>
	/// A connection pool for a particular set of credentials
	/// </summary>
	/// <internalonly/>
  internal partial class SortedConnectionContainer : ConnectionContainer {
		private readonly SortedList<long, PooledConnection>   _sortedConnections; // list of connections, first to expire (or expired), last to expire

		private readonly Hashtable _connectionsByHandle;

		protected override int GetCount() {
			return _sortedConnections.Count;
		}

		protected override void ClearConnections() {
			 _connectionsByHandle.Clear();
			 _sortedConnections.Clear();
		}

		protected override int CopyConnections(PooledConnection[] tmp) {
			int index=0;
			foreach (KeyValuePair<long, PooledConnection> element in _sortedConnections) {
				tmp[index++]=element.Value;
			}
			return index;
		}

        /// <summary>
        /// Returns and removes the first connection listed for the handle, or returns null when the
        /// handle is absent or its list is empty. The sorted list is not touched.
        /// </summary>
        private PooledConnection TakeByHandle(ConnectionHandle handle) {
           PooledConnection foundConnection = null;
           List<PooledConnection> connections=(List<PooledConnection>)_connectionsByHandle[handle];
           if(connections != null && connections.Count > 0) {
              foundConnection = connections[0];
              connections.RemoveAt(0);
           }
           return foundConnection;
        }

        /// <summary>
        /// Adds the timeout to local time in 100-ns ticks: a timeout of 5000 ms adds 50,000,000
        /// ticks.
        /// </summary>
        private long GetExpirationTicks(int connectionTimeout) {
           return DateTime.Now.Ticks + ((long)connectionTimeout*TimeSpan.TicksPerMillisecond);
        }
	}
}
