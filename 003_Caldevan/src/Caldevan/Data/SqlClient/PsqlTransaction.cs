/*
 * A transaction tied to one PsqlConnection, valid only while that connection keeps the close count
 * it had at creation. The constructor maps the isolation level and passes whether it is
 * Serializable to the session's SendAutoCommit. Commit and Rollback both check validity and then
 * call Dispose(true), which flushes the connection's session and drops the connection. After that,
 * every Commit, Rollback or IsolationLevel read throws.
 */
using System;
using System.Data;
using System.Data.Common;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Represents a Caldevan PSQL transaction. Transactions are managed by the PsqlConnection class.
    /// </summary>
    public sealed class PsqlTransaction : DbTransaction
    {
        internal const string Revision = "$Revision$";

        private PsqlConnection connection = null;
        private IsolationLevel isolationLevel;
        private int closeCount;

        internal PsqlTransaction(PsqlConnection owner, IsolationLevel level)
        {
            bool isSerializable = false;

            connection = owner;
            // Snapshot of the owner's CloseCount, which EnsureNotClosed compares against.
            closeCount = owner.CloseCount;

            // Only three levels are accepted: Unspecified becomes ReadCommitted, Serializable sets
            // the flag, and any other level, such as Snapshot, throws before the session is
            // touched.
            switch (level)
            {
                case IsolationLevel.Unspecified:
                    level = IsolationLevel.ReadCommitted;
                    break;
                case IsolationLevel.ReadCommitted:
                    break;
                case IsolationLevel.Serializable:
                    isSerializable = true;
                    break;
                default:
                    throw ErrorFactory.c();
            }

            isolationLevel = level;
            // This needs connection to be set first, because Session reads it.
            Session.SendAutoCommit(isSerializable);
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
        }

        /// <summary>
        /// Gets the PsqlConnection object for this transaction.
        /// </summary>
        new public PsqlConnection Connection
        {
            get { return connection; }
        }

        internal ServerConnection Session
        {
            get { return connection.Session; }
        }

        /// <summary>
        /// Gets the isolation level for this transaction.
        /// </summary>
        public override IsolationLevel IsolationLevel
        {
            get
            {
                EnsureNotClosed();

                return (isolationLevel);
            }
        }

        /// <summary>
        /// Commits this transaction.
        /// </summary>
        public override void Commit()
        {
            int footprint = 0;
            ServerConnection session;

            if (DiagnosticTrace.TraceLevel > 0)
                footprint = DiagnosticTrace.TraceEnter("Transaction::Commit", this);

            try
            {
                EnsureNotClosed();
                // The session is kept in a local because Dispose(true) below sets connection to
                // null, after which the Session property would fail.
                session = Session;

                lock (session)
                {
                    session.BeginTransactionRequest();
                }

                // Disposing before the session calls below means the transaction is already closed
                // if those calls throw.
                this.Dispose(true);
                session.a5();

                if (session.Settings != null)
                {
                    session.Settings.bc();
                    session.Settings = null;
                }
            }
            finally
            {
                // footprint is 0 unless tracing was on at entry; the exit is logged even when the
                // commit throws.
                if (DiagnosticTrace.TraceLevel > 0)
                    DiagnosticTrace.TraceExit("Transaction::Commit", this, null, footprint);
            }
        }

        /// <summary>
        /// Rolls back changes made in this transaction.
        /// </summary>
        public override void Rollback()
        {
            int footprint = 0;

            if (DiagnosticTrace.TraceLevel > 0)
                footprint = DiagnosticTrace.TraceEnter("Transaction::Rollback", this);

            try
            {
                EnsureNotClosed();
                // Rollback sends nothing itself. Its only effect on the session is the
                // FlushSession call inside Dispose(true).
                this.Dispose(true);
            }
            finally
            {
                if (DiagnosticTrace.TraceLevel > 0)
                    DiagnosticTrace.TraceExit("Transaction::Rollback", this, null, footprint);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Dispose(false) does nothing. A second Dispose(true) skips FlushSession because
            // connection is already null.
            if (disposing)
            {
                if (connection != null)
                    connection.FlushSession();
                connection = null;
            }
        }

        private void EnsureNotClosed()
        {
            // Throws once the transaction has finished (connection is null), or when the
            // connection's CloseCount has moved since construction, for example 2 at creation and
            // 3 now.
            if (connection == null || closeCount != connection.CloseCount)
                throw DataAccess.Common.ErrorFactory.ai();
        }
    }
}
