/*
 * Base for bulk-copy strategies that move rows from a ValueReader through Execute. The constructor
 * stores the bulk copy object, the session of its connection, a command state and the column list
 * for subclasses to use. Complete runs afterwards to reset the command state's fetch offset.
 */
using System;
using System.Collections.Generic;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
    abstract class BulkCopyOperation
    {
        internal readonly PsqlBulkCopy bulkCopy;

        internal readonly CommandState owner;

        // Session Object 
        internal readonly ServerConnection session;

        // Column information for this copy
        internal readonly System.Collections.Generic.List<ColumnInfo> rows;

        // Array used for BatchSize Feature
        protected int[] bindSizes;

        protected int rowIndex;

        internal abstract void Execute(ValueReader pending);

        protected BulkCopyOperation(PsqlBulkCopy psqlBox, CommandState sqlBulkIO, System.Collections.Generic.List<ColumnInfo> columnMappings)
        {
            this.bulkCopy = psqlBox;

            // The session is read once here, so this instance keeps using it even if the
            // connection's Session later changes.
            session = psqlBox.connection.Session;

            this.owner = sqlBulkIO;

            // Used all through the instance
            this.rows = columnMappings;
        }

        internal virtual void Complete()
        {
            // The command state is optional; without it Complete does nothing.
            if (owner != null)
            {
                owner.ResetFetchOffset();
            }
        }
    }
}
