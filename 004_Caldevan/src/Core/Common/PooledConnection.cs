/*
 * Base for a physical connection held by the pool. It records its pool, container, creation time,
 * id and priority, owns a statement cache, and tracks open data readers through weak references,
 * so a collected reader is not kept alive. Subclasses supply activation, deactivation, transaction
 * enlistment and database switching. The owner is also held weakly, so HasOwner turns false once
 * the owning object is collected.
 */
namespace Core.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Security;
	using System.Security.Principal;
	using System.Threading;
	using System.Transactions;

	/// <summary>
	/// Contains all the connection-related information.
	/// </summary>
	internal abstract partial class PooledConnection
	{
		internal const string ConnectionRevision = "$Revision$";

		private readonly ConnectionPool      _pool;
		private          ConnectionContainer _container;
		private          DateTime            _createTime;
		private          bool                _isReserved;
		private          bool                _isDoomed;
		private          Transaction         _enlistedTransaction;

		protected ConnectionOptionsBase poolKey;

		private bool              _isEnlisted;
		private ConnectionStatistics _statistics;
		internal  int             Id;
		internal  ulong           Priority;
		internal readonly StatementCache StatementCache;

		// This collection holds WeakReferences for all open readers.
		private List<WeakReference> _readers;
		private bool _isClosingReaders;
		private WeakReference          _owner;
		private bool _canRemoveReader = true;

		// statics that are set once in initialization
		internal static readonly StateChangeEventArgs OpenedStateChange =
			new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed);

		internal static readonly StateChangeEventArgs ClosedStateChange =
		new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open);

		private ConnectionHandle   _handle;

		protected abstract void Deactivate();

		internal abstract void EnlistTransaction(Transaction transaction);

		internal abstract void Activate();

		protected abstract void Reactivate();

		internal abstract void ChangeDatabase(string value);

		internal abstract string GetDatabase();

		protected PooledConnection(ConnectionPool dbManager, ConnectionOptionsBase provider, int variation) {
			_pool = dbManager;
			_createTime = DateTime.UtcNow;
			poolKey = provider;
			// A short weak reference that starts empty. Setting Owner only retargets it, so the
			// connection never keeps its owner alive.
			_owner = new WeakReference(null, false);
			_readers = new List<WeakReference>();
			// The cache is built while this object is still partly constructed, before any
			// subclass constructor body has run.
			StatementCache = new StatementCache(this);
			Id = variation;
		}

		internal ConnectionContainer Container
		{
			get { return _container; }
			set { _container = value; }
		}

		internal ConnectionOptionsBase PoolKey
		{
			get { return poolKey; }
		}

		internal void AddReader(DbDataReader value) {
			WeakReference reader = new WeakReference(value);
			_readers.Add(reader);
		}

		/// <summary>
		/// Compares by reference and removes only the first live entry holding value. While it
		/// scans, _canRemoveReader is false, and CloseReaders checks that flag before removing its
		/// head entry.
		/// </summary>
		internal void RemoveReader(DbDataReader value) {
			List<WeakReference> readers = _readers;
			Monitor.Enter(readers);
			try {
				_canRemoveReader = false;
				try {
					for (int i = 0; i < _readers.Count; ++i) {
						WeakReference reader = _readers[i];
						if (reader.IsAlive && reader.Target == value) {
							_readers.Remove(reader);
							return;
						}
					}
				} finally {
					_canRemoveReader = true;
				}
			} finally {
				Monitor.Exit(readers);
			}
		}

		internal bool IsClosingReaders
		{
			get { return _isClosingReaders; }
		}

		/// <summary>
		/// Walks from the end so that RemoveAt does not shift entries not yet visited: with [live,
		/// dead, live], index 1 is dropped and 2 is returned.
		/// </summary>
		internal int PurgeDeadReaders() {
			for (int i = _readers.Count; i > 0; --i) {
				if (_readers[i - 1].IsAlive == false) {
					_readers.RemoveAt(i - 1);
				}
			}

			return _readers.Count;
		}

		/// <summary>
		/// Always works on the head entry until the list is empty. A failing Close is logged as a
		/// warning and the loop goes on; IsClosingReaders stays true for the whole run.
		/// </summary>
		internal void CloseReaders() {
			_isClosingReaders = true;
			try {
				while (_readers.Count > 0) {
					WeakReference readerRef = _readers[0];
					if (readerRef.IsAlive) {
						try {
							DbDataReader reader = (DbDataReader)readerRef.Target;
							if (TraceLog.TraceLevel > 0) TraceLog.BeginSuppressTrace();
							reader.Close();
							if (TraceLog.TraceLevel > 0) TraceLog.EndSuppressTrace();
						}
						catch (Exception e) {
							TraceLog.LogWarning(e);
						}
					}
					if (_canRemoveReader) _readers.RemoveAt(0);
				}
			} finally {
				_isClosingReaders = false;
			}
		}

		internal bool HasOwner
		{
			get { return _owner.IsAlive; }
		}

		internal object Owner
		{
			get { return _owner.Target; }
			set { _owner.Target = value; }
		}

		internal DateTime CreateTime
		{
			get { return _createTime; }
		}

		/// <summary>
		/// Both times are in UTC. The cast truncates, so 89.9 seconds reports 89.
		/// </summary>
		internal int AgeInSeconds
		{
			get
			{
				TimeSpan span = DateTime.UtcNow.Subtract(_createTime);
				return ((int)span.TotalSeconds);
			}
		}

		internal bool IsReserved
		{
			get { return _isReserved; }
			set { _isReserved = value; }
		}

		protected bool IsEnlisted
		{
			get { return _isEnlisted; }
		}

		internal DataTable GetSchemaTable(DbConnection outerConnection, string collectionName, string[] restrictions) {
			// The schema comes from the pool's shared factory, which the first such call creates
			// from this connection.
			return _pool.GetFactory(this).GetSchema(collectionName, restrictions, outerConnection, this);
		}

		internal Transaction EnlistedTransaction
		{
			get { return _enlistedTransaction; }
		}

		internal virtual CachedStatement CreateStatement() {
			throw CommonHelper.NewNotSupportedException();
		}

		protected virtual void OnEnlist(Transaction transaction) {}

		/// <summary>
		/// Setting the statistics also points the statement cache at the same object, so
		/// StatementCache.UpdateStatistics writes into it.
		/// </summary>
		internal virtual ConnectionStatistics Statistics
		{
			get { return _statistics; }
			set
			{
				_statistics = value;
				StatementCache.statistics = value;
			}
		}

		internal ConnectionHandle Handle
		{
		  get { return _handle; }
		  set { _handle = value; }
		}
	}
}
