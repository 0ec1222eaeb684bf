/*
 * Wraps a PsqlTransaction for a PsqlConnectionImpl and ends it on commit or rollback. Both follow
 * one order: close the connection's cache and statement if present, call Transact, mark the
 * transaction inactive, then leave manual transaction mode.
 */
using MiviTra.Common;
using System.Data;

namespace Caldevan.Data.SqlClient
{
    internal class PsqlTransactionImpl: CommonTransactionImpl
    {
        internal const string footprint = "$Revision:   1.3  $";

        private PsqlTransaction m_transaction;

        internal PsqlTransactionImpl(PsqlTransaction transaction, PsqlConnectionImpl connectionImpl, IsolationLevel level) : base(connectionImpl, level)
        {
            m_transaction = transaction;
            m_connectionImpl = connectionImpl;
        }
        protected override void doCommit()
        {
            // Either the cache or the statement may be null, and a null one is simply skipped.
            if (ConnectionImpl.m_cache != null)
                ConnectionImpl.m_cache.Close();
            if (ConnectionImpl.m_stmt != null)
                ConnectionImpl.m_stmt.Close();
            ConnectionImpl.m_conn.Transact(0);
            m_fActive = false;
            ConnectionImpl.stopManualTransactionMode();
        }
        protected override void doRollback()
        {
           if (ConnectionImpl.m_cache != null)
                ConnectionImpl.m_cache.Close();
            if (ConnectionImpl.m_stmt != null)
                ConnectionImpl.m_stmt.Close();
            // Rollback passes 1 where commit passes 0; every other step matches doCommit.
            ConnectionImpl.m_conn.Transact(1);
            m_fActive = false;
            ConnectionImpl.stopManualTransactionMode();
        }


        internal PsqlTransaction Transaction
        {
            get
            {
                return m_transaction;
            }
        }
        internal PsqlConnectionImpl ConnectionImpl
        {
            get
            {
                // The constructor hands the base a PsqlConnectionImpl, which this cast recovers.
                return (PsqlConnectionImpl)base.ConnectionImpl;
            }
        }
    }

}
