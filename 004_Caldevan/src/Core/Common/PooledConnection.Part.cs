namespace Core.Common
{
	using System;
	using System.Transactions;

	/// <summary>
	/// Pool side of a connection: set up when it is made, handed back and forth between the pool
	/// and its owner, and closed for good when the pool drops it.
	/// </summary>
	internal abstract partial class PooledConnection
	{
		/// <summary>
		/// Version text the server reported when the connection was opened.
		/// </summary>
		internal abstract string ServerVersion { get; }

		/// <summary>
		/// Name of the server the connection is open to.
		/// </summary>
		internal abstract string DataSource { get; }

		/// <summary>
		/// A doomed connection is closed instead of being pooled again.
		/// </summary>
		internal bool IsDoomed
		{
			get { return _isDoomed; }
			set { _isDoomed = value; }
		}

		internal ConnectionPool Pool
		{
			get { return _pool; }
		}

		/// <summary>
		/// Runs once on a newly made connection before the pool hands it out: the connection is
		/// neither reserved nor doomed, starts unused, and is counted among the open connections.
		/// </summary>
		internal void Initialize() {
			_isReserved = false;
			_isDoomed = false;
			Priority = 0;
			_pool.Counters.AllConnectionCounter.IncrementCounter();
		}

		/// <summary>
		/// Hands the connection back from its owner: open readers are closed, the connection drops
		/// what belonged to the owner, and it has no owner any more.
		/// </summary>
		internal void Release() {
			CloseReaders();
			Deactivate();
			Owner = null;
		}

		/// <summary>
		/// Closes the connection for good. The cached statements are let go, the server session is
		/// closed, and the connection no longer counts as open, even when closing fails.
		/// </summary>
		internal void Destroy() {
			_isDoomed = true;
			try {
				StatementCache.Reset(false);
				Reactivate();
			}
			finally {
				_pool.Counters.AllConnectionCounter.DecrementCounter();
			}
		}

		/// <summary>
		/// Records the transaction the connection now works in; null ends the enlistment.
		/// </summary>
		protected void SetEnlistedTransaction(Transaction transaction) {
			_enlistedTransaction = transaction;
			_isEnlisted = (transaction != null);
			if (transaction != null) {
				OnEnlist(transaction);
			}
		}
	}
}
