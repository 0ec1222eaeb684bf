/*
 * Wraps a transaction on a PsqlConnection. The constructor maps the isolation level to a locking
 * flag for the session and records the connection's CloseCount. Commit resets the transaction mode
 * under the session lock, disposes, completes the transaction and closes the session channel.
 * Rollback only checks the connection and disposes. Disposing resets the connection's session and
 * drops the connection reference, so any later IsolationLevel, Commit or Rollback call fails in
 * CheckConnection.
 */
using System;
using System.Data;
using System.Data.Common;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Represents a transaction on a connection.
    /// This class cannot be inherited.
    /// </summary>
    /// <remarks>
    /// <para>The supported isolation levels are <c>ReadCommitted</c> and <c>Serializable</c>.
    /// An unspecified isolation level is treated as <c>ReadCommitted</c>.</para>
    /// </remarks>
    public sealed class PsqlTransaction : DbTransaction
    {
        /// <summary>The revision of the source file.</summary>
        internal const string SourceRevision = "$Revision$";

        private PsqlConnection connection;

        private IsolationLevel isolationLevel;

        /// <summary>
        /// This is a snapshot of the connection's CloseCount; any later change to that count makes
        /// CheckConnection treat the transaction as no longer active.
        /// </summary>
        private int creationCount;

        internal PsqlTransaction(PsqlConnection conn, IsolationLevel level)
        {
            bool bLocking = false;
            connection = conn;
            creationCount = conn.CloseCount;
            // Unspecified is stored as ReadCommitted, so the IsolationLevel property never returns
            // Unspecified.
            if (level == IsolationLevel.Unspecified)
            {
                level = IsolationLevel.ReadCommitted;
            }
            // Serializable sets the locking flag and ReadCommitted leaves it off. Any other level,
            // such as RepeatableRead, throws before the session is told anything.
            switch (level)
            {
                case IsolationLevel.Serializable:
                    bLocking = true;
                    break;

                case IsolationLevel.ReadCommitted:
                    break;

                default:
                    throw ErrorFactory.NewArithmeticException();
            }
            isolationLevel = level;
            // This is done last, so a rejected level leaves the session untouched.
            Session.SetRequestPending(bLocking);
        }

        /// <include file='CDoc.xml' path='CDoc/DbConnection/Property[@name="DbConnection"]/*' />
        protected override DbConnection DbConnection
        {
            get { return connection; }
        }

        /// <summary>
        /// Gets the <c>PsqlConnection</c> object that is associated with the transaction.
        /// </summary>
        public new PsqlConnection Connection
        {
            get { return connection; }
        }

        internal ServerConnection Session
        {
            get { return connection.Session; }
        }

        /// <include file='CDoc.xml' path='CDoc/DbTransaction/Property[@name="IsolationLevel"]/*' />
        public override IsolationLevel IsolationLevel
        {
            get
            {
                // Reading the level after Commit or Rollback throws, because Dispose has cleared
                // the connection.
                CheckConnection();
                return isolationLevel;
            }
        }

        /// <include file='CDoc.xml' path='CDoc/DbTransaction/Method[@name="Commit"]/*' />
        public override void Commit()
        {
            int tid = 0;
            // Tracing is bracketed with the finally block, so the exit is logged even when
            // CheckConnection throws.
            if (TraceLog.TraceLevel > 0)
            {
                tid = TraceLog.LogEnter("Transaction::Commit", this);
            }
            try
            {
                CheckConnection();
                // while holding the session lock, reset the transaction mode
                ServerConnection session = Session;
                ServerConnection lockObject = session;
                // Locking on the session object serialises the mode reset with any other code that
                // locks the same session.
                lock (lockObject)
                {
                    session.ResetTransactionMode();
                }
                Dispose(true);
                session.CompleteTransaction();

                // Clearing the field after closing means later code sees no open channel.
                if (session.sessionChannel != null)
                {
                    session.sessionChannel.Close();
                    session.sessionChannel = null;
                }
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                {
                    TraceLog.LogExit("Transaction::Commit", this, null, tid);
                }
            }
        }

        /// <include file='CDoc.xml' path='CDoc/DbTransaction/Method[@name="Rollback()"]/*' />
        public override void Rollback()
        {
            int tid = 0;
            if (TraceLog.TraceLevel > 0)
            {
                tid = TraceLog.LogEnter("Transaction::Rollback", this);
            }
            try
            {
                CheckConnection();
                // Rollback does its work entirely through Dispose(true), which calls the
                // connection's ResetSession.
                Dispose(true);
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                {
                    TraceLog.LogExit("Transaction::Rollback", this, null, tid);
                }
            }
        }

        /// <include file='CDoc.xml' path='CDoc/DbTransaction/Method[@name="Dispose(bool)"]/*' />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Because the reference is cleared below, a second Dispose call finds null and
                // does nothing.
                if (connection != null)
                {
                    connection.ResetSession();
                }
                connection = null;
            }
        }

        /// <summary>
        /// verify that the Connection is set and still open
        /// </summary>
        private void CheckConnection()
        {
            // For example, if the transaction was created when CloseCount was 3 and the count is
            // now 4, the transaction is rejected even though the connection object still exists.
            if (connection == null || creationCount != connection.CloseCount)
            {
                throw CommonHelper.TransactionNotActive();
            }
        }
    }
}
