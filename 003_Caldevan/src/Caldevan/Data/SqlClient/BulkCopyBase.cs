/*
 * Abstract base for bulk-copy workers: the constructor keeps the owner, the owner connection's
 * Session, the target CommandSession and the column list, and each subclass supplies Execute to
 * copy rows from a RecordAccessor.
 */
using System.Collections.Generic;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    internal abstract class BulkCopyBase
    {
        internal readonly PsqlBulkCopy bulkCopy;
        internal readonly CommandSession target;
        internal readonly ServerConnection session;
        internal readonly List<ColumnInfo> columns;
        protected int[] columnOrdinals;
        protected int position;

        internal abstract void Execute(RecordAccessor source);

        protected BulkCopyBase(PsqlBulkCopy owner, CommandSession targetSession, List<ColumnInfo> columnList)
        {
            bulkCopy = owner;
            session = owner.connection.Session;
            target = targetSession;
            columns = columnList;
        }

        /// <summary>
        /// Does nothing when there is no target; otherwise the target's cursor id is reset.
        /// </summary>
        internal virtual void Flush()
        {
            if (target != null)
            {
                target.ResetCursorId();
            }
        }
    }
}
