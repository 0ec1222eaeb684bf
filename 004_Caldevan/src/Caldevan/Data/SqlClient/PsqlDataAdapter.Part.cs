/*
 * Runs the commands collected in Batch and, per command identifier, reads each one's affected-row
 * count back from that same Batch object.
 */
using System;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Rest of PsqlDataAdapter (MSADO.cs): running the batch that AddToBatch fills.
    /// </summary>
    public sealed partial class PsqlDataAdapter
    {
        /// <override></override>
        override protected int ExecuteBatch()
        {
            int rowsAffected = 0;
            int traceValue = 0;
            if (TraceLog.TraceLevel > 0)
                traceValue = TraceLog.LogEnter("DataAdapter::ExecuteBatch", this, new object[0]);
            try
            {
                rowsAffected = Batch.Execute();
            }
            finally
            {
                // The exit is logged only when LogEnter ran and returned a nonzero value. Being in
                // finally, it is logged even when Execute throws, and then reports 0 rows.
                if (traceValue != 0)
                    TraceLog.LogExit("DataAdapter::ExecuteBatch", this, rowsAffected, traceValue, new object[0]);
            }
            return rowsAffected;
        }

        /// <override></override>
        override protected bool GetBatchedRecordsAffected(int commandIdentifier, out int recordsAffected, out Exception error)
        {
            recordsAffected = Batch.GetRowsAffected(commandIdentifier);
            // No per-command error is ever reported, and the method always returns true.
            error = null;
            return true;
        }
    }
}
