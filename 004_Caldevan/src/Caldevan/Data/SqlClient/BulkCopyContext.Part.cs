using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Rest of BulkCopyContext: the batch of PsqlDataAdapter.Update. Each added command is kept as
    /// a snapshot of its text and parameter values and run when the adapter executes the batch.
    /// </summary>
    sealed partial class BulkCopyContext
    {
        /// <summary>
        /// Returns the command identifier the adapter later passes to GetBatchedParameter: the
        /// snapshot's position in the batch.
        /// </summary>
        internal int Append(PsqlCommand command)
        {
            CommandSnapshot snapshot = new CommandSnapshot(command, command.CommandText, false, null, 0, command.ParameterMode);
            snapshots.Add(snapshot);
            count = snapshots.Count;
            return count - 1;
        }

        internal void Clear()
        {
            snapshots.Clear();
            cache.Clear();
            count = 0;
        }

        /// <summary>
        /// The snapshot's copy of the parameter, which holds the output values after Execute.
        /// </summary>
        internal DbParameter GetBatchedParameter(int commandIdentifier, int parameterIndex)
        {
            return snapshots[commandIdentifier].ParameterSnapshot[parameterIndex];
        }

        /// <summary>
        /// Runs the batched commands in order on the context's connection, each in the transaction
        /// of the command it was taken from, and returns the sum of the rows they affected.
        /// </summary>
        internal int Execute()
        {
            int total = 0;
            foreach (CommandSnapshot snapshot in snapshots)
            {
                PsqlCommand command = new PsqlCommand(snapshot.CommandText, connection, snapshot.Command.Transaction);
                try
                {
                    command.CommandTimeout = commandTimeout;
                    command.CommandType = snapshot.Command.CommandType;
                    foreach (PsqlParameter parameter in snapshot.ParameterSnapshot)
                    {
                        command.Parameters.Add(parameter);
                    }
                    snapshot.RowsAffected = command.ExecuteNonQuery();
                    // The snapshot keeps its parameters for GetBatchedParameter.
                    command.Parameters.Clear();
                }
                finally
                {
                    // PsqlCommand.Dispose frees the statement handle of the command.
                    command.Dispose();
                }
                total += snapshot.RowsAffected;
            }
            return total;
        }

        internal int GetRowsAffected(int commandIdentifier)
        {
            return snapshots[commandIdentifier].RowsAffected;
        }
    }
}
