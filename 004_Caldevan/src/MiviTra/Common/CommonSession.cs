using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Transactions;

namespace MiviTra.Common {
    /// <summary>
    /// Common source used to build the Session class. Represents a 
    /// client session with the database engine.
    /// </summary>
    internal abstract class CommonSession {
        /// <summary>
        /// Contains the id and date of the last update to the common source.
        /// </summary>
        internal const string footprint = "$Revision:   1.33.1.2  $";

        /// <summary>
        /// The SessionFactory that created this session. This provides
        /// a convenient way for individual sessions to get the factory wide
        /// configuration.
        /// </summary>
        private readonly CommonSessionFactory m_sessionFactory;

        /// <summary>
        /// The pool that hosts the session.
        /// </summary>
        private CommonSessionPool m_sessionPool;

        /// <summary>
        /// Records the time when the session started.
        /// </summary>
        private DateTime m_startTime;

        /// <summary>
        /// True if the session is doomed, false otherwise.
        /// </summary>
        private bool m_isDoomed;

        /// <summary>
        /// Transaction currently associated with this session.
        /// </summary>
        private Transaction m_enlistedTransaction;

        /// <summary>
        /// A copy of the dialect options.
        /// </summary>
        protected CommonConnectionOptions m_options;

        /// <summary>
        /// Track if the session is connecting.
        /// </summary>
        private bool m_connecting;

        /// <summary>
        /// Object to track various MiviTra statistics.
        /// </summary>
        private CommonStatistics m_statistics;

        /// <summary>
        /// A unique id for the session, in general this id is only used for 
        /// diagnostics.
        /// </summary>
        internal int Id;

        /// <summary>
        /// Holds the prepared statements associated with this session.
        /// </summary>
        internal readonly CommonStatementCache StatementCache;

        /// <summary>
        /// A list of weak references to readers opened on this session.
        /// </summary>
        private List<WeakReference> m_readerList;

        /// <summary>
        /// Track of we are closing open readers.
        /// </summary>
        private bool m_closingOpenReaders;

        /// <summary>
        /// Weak reference to the owning object.
        /// </summary>
        private WeakReference m_owningObject;

        /// <summary>
        /// Predefined StateChangeEventArgs for being closed.
        /// </summary>
        internal static readonly StateChangeEventArgs StateChangeClosed =
            new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed);

        /// <summary>
        /// Predefined StateChangeEventArgs for being opened.
        /// </summary>
        internal static readonly StateChangeEventArgs StateChangeOpen =
            new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open);

        /// <summary>
        /// ReAuthentication info
        /// </summary>
        private CommonReAuthenticationInfo m_reAuthenticationInfo;

        /***************************************************************\
         * 
         * Class Methods
         * 
        \***************************************************************/
        /// <summary>
        /// Connects the session and makes it perminnent.
        /// </summary>
        protected abstract void Connect();

        /// <summary>
        /// Activates the session.
        /// </summary>
        internal abstract void Activate(Transaction transaction);

        /// <summary>
        /// Deactivates the session.
        /// </summary>
        internal abstract void Deactivate();

        /// <summary>
        /// Disconnects the session.
        /// </summary>
        protected abstract void Disconnect();

        /// <summary>
        /// Gets the version of the server.
        /// </summary>
        internal abstract string ServerVersion { get; }

        /// <summary>
        /// Gets the normalizedQE version of the server.
        /// </summary>
        internal abstract string ServerVersionNormalized { get; }

        /// <summary>
        /// Sends an event info message from the server.
        /// </summary>
        internal abstract void SendEventInfoMessage(string message);

        /// <summary>
        /// Get the current default schema for the database session.
        /// </summary>
        internal abstract string GetDefaultSchema();

        /// <summary>
        /// Create a session.
        /// </summary>
        /// <param name="sessionFactory">The session factory to use.</param>
        /// <param name="options">The options to use on the session.</param>
        /// <param name="sessionId">The session id to assigne to this 
        /// session.</param>
        protected CommonSession(CommonSessionFactory sessionFactory,
            CommonConnectionOptions options, int sessionId) {

            // The owner starts as a short weak reference to null, and the reader list starts
            // empty. Start time is taken in UTC so Lifetime ignores local clock shifts.
            m_sessionFactory = sessionFactory;
            m_startTime = DateTime.UtcNow;
            m_options = options;
            m_owningObject = new WeakReference(null, false);
            m_readerList = new List<WeakReference>();
            StatementCache = new CommonStatementCache(this);

            Id = sessionId;
        }

        /// <summary>
        /// Gets and sets the session pool.
        /// </summary>
        internal CommonSessionPool SessionPool { 
            get { 
                return m_sessionPool; 
            }
            set {
                m_sessionPool = value;
            }
        }

        /// <summary>
        /// Gets the session options.
        /// </summary>
        internal CommonConnectionOptions Options {
            get { return m_options; }
        }

        /// <summary>
        /// Add a reader the open reader list.
        /// </summary>
        internal void AddReader(DbDataReader reader) {
            // Weak references let a reader dropped without Close be collected; RemoveDeadReaders
            // prunes its entry later.
            WeakReference reference = new WeakReference(reader);
            m_readerList.Add(reference);
        }

        /// <summary>
        /// Remove a reader from the open reader list.
        /// </summary>
        internal void RemoveReader(DbDataReader reader) {
            // Only the first live match is removed. The break is required because the list is
            // modified inside the foreach, and continuing would make the enumerator throw.
            foreach (WeakReference current in m_readerList) {
                if (current.IsAlive && (current.Target == reader)) {
                    m_readerList.Remove(current);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true if we are closing open readers, used to prevent a do
        /// while loop when we close open readers.
        /// </summary>
        internal bool ClosingOpenReaders {
            get {
                return m_closingOpenReaders;
            }
        }

        /// <summary>
        /// Remove dead readers from the open reader list, return length.
        /// </summary>
        internal int RemoveDeadReaders() {
            // Walking backward means RemoveAt never shifts entries that have not been visited yet.
            for (int ii = m_readerList.Count; ii > 0; ii--) {
                WeakReference current = m_readerList[ii - 1];
                if (!current.IsAlive) {
                    m_readerList.RemoveAt(ii - 1);
                }
            }
            return m_readerList.Count;
        }        

        /// <summary>
        /// Go though the open reader list, close each reader that is alive, can
        /// throw if any reader fails to close.
        /// </summary>
        internal void CloseOpenReaders() {
            // ClosingOpenReaders stays true for the whole loop and is reset in finally. Index 0 is
            // always removed, so the loop ends even when a reader is dead or its Close throws.
            m_closingOpenReaders = true;
            try {
                while (m_readerList.Count > 0) {
                    WeakReference reference = m_readerList[0];
                    if (reference.IsAlive) {
                        try {
                            DbDataReader reader = (DbDataReader)reference.Target;
                            // Tracing is suppressed around each Close. Failures are logged and
                            // swallowed so one bad reader does not stop the rest from closing.
                            if (CommonTrace.EnableTrace > 0) {
                                CommonTrace.SuppressTracingForCurrentThread();
                            }
                            reader.Close();
                            if (CommonTrace.EnableTrace > 0) {
                                CommonTrace.ActivateTracingForCurrentThread();
                            }
                        }
                        catch (Exception exception) {
                            CommonTrace.TraceExceptionWithoutRethrow(exception);
                        }
                    }
                    // Always remove the reader, even if it fails to close or if
                    // it's already dead.
                    m_readerList.RemoveAt(0);
                }
            }
            finally {
                m_closingOpenReaders = false;
            }
        }

        /// <summary>
        /// True if the owner reference is alive, false otherwise.
        /// </summary>
        internal bool IsOwnerAlive {
            get {
                // The owner is held weakly so the session does not keep it alive. This is false
                // before any owner is set and once the owner is collected.
                return m_owningObject.IsAlive;
            }
        }

        /// <summary>
        /// Get or set the object that owns the session, held by a weak
        /// reference.
        /// </summary>
        internal object Owner {
            get {
                return m_owningObject.Target;
            }
            set {
                m_owningObject.Target = value;
            }
        }

        /// <summary>
        /// Returns the creation time of the session.
        /// </summary>
        internal DateTime StartTime {
            get {
                return m_startTime;
            }
        }

        /// <summary>
        /// Gets the lifetime of the session.
        /// </summary>
       internal int Lifetime {
            get {
                // Truncated to whole seconds, so 59.9 s elapsed gives 59.
                TimeSpan elapsed = DateTime.UtcNow.Subtract(m_startTime);
                return (int)elapsed.TotalSeconds;
            }
        }

        /// <summary>
        /// Gets or sets the IsDoomed flag.
        /// </summary>
        internal bool IsDoomed { 
            get { 
                return m_isDoomed; 
            }
            set {
                m_isDoomed = value;
            }
        }
        
        /// <summary>
        /// True if the session is connecting.
        /// </summary>
        protected bool IsConnecting {
            get {
                return m_connecting;
            }
        }

        /// <summary>
        /// Will close the session. Used to implemente ADO.Net close.
        /// </summary>
        internal void Close() {
            // Decrement the session counter.
            m_sessionFactory.Counters.CurrentNumberOfConnections.Decrement();

            // Disconnect.
            Disconnect();
        }

        /// <summary>
        /// Will open the session.
        /// </summary>
        internal void Open() {
            // IsConnecting is true only while Connect runs. The connection counter rises only
            // after Connect succeeds, so a failed open leaves it unchanged. Close decrements the
            // counter before Disconnect, so it drops even if Disconnect throws.
            m_connecting = true;
            try {

                // Connect.
                Connect();
            }
            finally {
                m_connecting = false;
            }

            // Increment the session counter.
            m_sessionFactory.Counters.CurrentNumberOfConnections.Increment();
        }

        /// <summary>
        /// Querys the meta-data based on the specified collectionName and 
        /// restrictions.
        /// </summary>
        /// <param name="collectionName">Name of the schema collection to 
        /// retrieve.</param>
        /// <param name="restrictionValues">Filter to apply to the schema collection
        /// query.</param>
        /// <returns>DataTable representing the requested schema data.</returns>
        internal DataTable GetSchema(DbConnection connection, string collectionName,
            string[] restrictionValues) {
            // The factory is fetched from the session factory on every call, passing this session.
            CommonMetaDataFactory metaData = 
                m_sessionFactory.GetMetaDataFactory(this);
            return metaData.GetSchema(collectionName, restrictionValues, 
                connection, this);
        }

        /// <summary>
        /// True if the session has an enlisted transaction, false otherwise.
        /// </summary>
        internal bool HasEnlistedTransaction {
            get {
                return m_enlistedTransaction != null;
            }
        }

        /// <summary>
        /// Gets or sets the enlisted transaction.
        /// </summary>
        internal Transaction EnlistedTransaction {
            get {
                return m_enlistedTransaction;
            }
            set {
                // Acts only when the value really changes. The session stores its own clone, so
                // the caller may dispose its Transaction. Only the swap is locked; registration
                // with the transacted pool and the completion subscription happen afterwards on
                // the stored clone.
                if (m_enlistedTransaction == null && value != null ||
                    m_enlistedTransaction != null && !m_enlistedTransaction.Equals(value)) {
                    Transaction clone = null;
                    Transaction tempTransaction = null;
                    try {
                        if (value != null) {
                            clone = value.Clone();
                        }

                        lock (this) {
                            tempTransaction = m_enlistedTransaction;
                            m_enlistedTransaction = clone;
                            // value now points at the stored clone for the steps below. clone is
                            // cleared so finally does not dispose what was stored.
                            value = clone;
                            clone = null;
                        }
                    }
                    finally {
                        // Disposes the replaced transaction, plus the clone only if it was never
                        // stored.
                        if (tempTransaction != null) {
                            tempTransaction.Dispose();
                        }
                        if (clone != null) {
                            clone.Dispose();
                        }
                    }

                    if (value != null) {
                        TransactedSessions.TransactionEnlisting(value);
                        value.TransactionCompleted += TransactionCompletedEvent;
                    }
                }
            }
        }

        /// <summary>
        /// Process transaction completed events for a session.
        /// </summary>
        private void TransactionCompletedEvent(object sender,
            TransactionEventArgs e) {
            Transaction transaction;

            // Uses the same lock as the setter. The derived-class hook runs before the transacted
            // pool is told the transaction ended.
            lock (this) {
                if (CommonTrace.EnableTrace > 0) {
                    CommonTrace.WriteLine("Recieved transaction completed event");
                }

                transaction = m_enlistedTransaction;
                m_enlistedTransaction = null;

                // Inform stage framework.
                TransactionCompleted(transaction);
                TransactedSessions.TransactionEnded(transaction, this);
            }
        }

        /// <summary>
        /// Get the a session that is dertermined to be transacted, transacted 
        /// sessions can be pooled or non-pooled.
        /// </summary>
        private CommonTransactedSessionPool TransactedSessions {
            get {
                CommonTransactedSessionPool transactedSessions;
                // Pooled sessions report to their pool's transacted set and unpooled ones to the
                // factory-wide set. The choice is made on every access, so changing SessionPool
                // redirects later calls.
                if (m_sessionPool != null) {
                    transactedSessions = m_sessionPool.TransactedSessions;
                }
                else {
                    transactedSessions = m_sessionFactory.UnpooledTransactedSessions;
                }
                return transactedSessions;
            }
        }

        /// <summary>
        /// Creates a statment.
        /// </summary>
        internal virtual CommonStatement CreateStatement() {
            throw CEM.NotSupported();
        }

        /// <summary>
        /// End a transact scope, by default nothing is done by the transaction 
        /// is terminated.
        /// </summary>
        protected virtual void TransactionCompleted(Transaction transaction) {
        }

        /// <summary>
        /// Gets and sets the statistics collector.
        /// </summary>
        internal virtual CommonStatistics Statistics {
            get {
                return m_statistics;
            }

            set {
                m_statistics = value;
                // The statement cache gets the same collector so both record into one object.
                StatementCache.Statistics = value;
            }
        }

        /// <summary>
        /// Gets or sets the reauthentication info property
        /// </summary>
        internal CommonReAuthenticationInfo ReAuthenticationInfo {
            get {
                return m_reAuthenticationInfo;
            }
            set {
                m_reAuthenticationInfo = value;
            }
        }
    }
}
