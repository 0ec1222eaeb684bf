using System;
using System.Collections.Generic;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
    // Copies rows into a destination table by executing a
    // parameterised insert command once for each row.
    partial class BulkCopyRunner : BulkCopyOperation
    {

        /// <summary>
        /// Parameter collection. One for each column in the current table.
        /// </summary>
        internal readonly PsqlParameterCollection Parameters = new PsqlParameterCollection();

        /// <summary>
        /// Internal Psql connection object.
        /// </summary>
        internal PsqlConnection Connection;

        /// <summary> Query being used to insert rows </summary>
        private PsqlCommand command;

        /// <summary> Text of the insert command</summary>
        private string insertText;

        /// <summary> Parsed statement </summary>
        private MiviTra.Parser.SqlStatement statement;


        /// <summary> Number of rows in the batch</summary>
        private long batchCount;


        /// <summary> Column values of the rows to transfer</summary>
        private object[][] columnData;


        /// <summary> Number of rows prior to raise a notification event to the user</summary>
        private int notifyAfter;

        /// <summary> Constructor that takes the PsqlBulkCopy object </summary>
        /// <param name="psqlbox">Limited PsqlBulkCopy interface</param>
        internal BulkCopyRunner(PsqlBulkCopy psqlbox, CommandState sqlBulkIO, List<ColumnInfo> jmappings) : base(psqlbox, sqlBulkIO, jmappings)
        {
            // The runner uses the same connection as the PsqlBulkCopy that created it.
            Connection = psqlbox.connection;
        }

        // Copies all rows of the given source to the destination table,
        // batch by batch, optionally inside an internal transaction per batch.
        //
        // Exceptions:
        //   System.OperationCanceledException:
        //     The execution was cancelled.
        //
        //   System.InvalidOperationException:
        //     Any other failure during the copy.
        internal override void Execute(ValueReader reader)
        {
            try
            {
                PairColumns(reader);
                BuildInsertText();
                command = new PsqlCommand(insertText, Connection);
                // Cache use is switched off for this command.
                command.suppressCache = true;
                CopyParameters();

                var batchSize = bulkCopy.BatchSize;
                notifyAfter = bulkCopy.NotifyAfter;
                // Execute the transactions
                bool bJustMore;
                // One pass per batch; the loop ends when the batch reader reports there are no
                // more rows.
                do
                {
                    PsqlTransaction trans = null;
                    try
                    {
                        // With UseInternalTransaction each batch gets its own transaction, so a
                        // failure rolls back only the current batch and earlier batches stay
                        // committed.
                        if ((bulkCopy.HasOption(PsqlBulkCopyOptions.UseInternalTransaction)))
                        {
                            trans = bulkCopy.connection.BeginTransaction();
                        }

                        // Associate command with transaction if needed
                        command.Transaction = Connection.Transaction;

                        //loop until we are out of rows
                        bJustMore = CopyBatch(reader, batchSize);
                        if (trans != null)
                        {
                            trans.Commit();
                            // Cleared after commit so the finally block does not dispose a
                            // committed transaction.
                            trans = null;
                        }
                    }
                    finally
                    {
                        if (trans != null)
                        {
                            // Reached only when the batch failed before its commit; disposing
                            // resets the session.
                            trans.Dispose();
                        }
                    }
                } while (bJustMore);
            }
            catch (OperationCanceledException oce)
            {
                // Cancellation is rethrown unwrapped so callers can tell it apart from other
                // failures.
                throw oce; // Dont wrap this exception
            }
            catch (Exception e)
            {
                // Every other failure, including the conversion errors raised while copying rows,
                // is replaced by one InvalidOperationException with the original as inner
                // exception.
                throw new InvalidOperationException(CommonHelper.NewInvalidOperationException().Message, e);
            }
            finally
            {
                // Runs on success and on failure alike, so the channel and cursor of the insert
                // command are released either way.
                if (command != null && command.Session != null)
                {
                    if (command.Session.sessionChannel != null)
                    {
                        command.Session.sessionChannel.Close();
                    }
                    if (command.lnaCursor != null)
                    {
                        command.lnaCursor.Close();
                    }
                }
            }
        }

        // Copy the data to the server, one insert per row
        private void CopyRows(int changes, object[][] array)
        {
            // A batch of zero rows sends nothing to the server.
            if (changes != 0)
            {
                try
                {
                    for (int row = 0; row < changes; row++)
                    {
                        // Data is stored column first: array[col][row], so each inner array holds
                        // one column and needs at least changes entries.
                        for (int col = 0; col < command.Parameters.Count; col++)
                        {
                            if (array[col][row] == null)
                            {
                                // Null source values are sent as DBNull so the parameter is bound
                                // as SQL NULL rather than left unset.
                                command.Parameters[col].Value = System.DBNull.Value;
                            }
                            else
                            {
                                command.Parameters[col].Value = array[col][row];
                            }
                        }
                        // One round trip per row; a failure stops the batch, leaving earlier rows
                        // of it executed.
                        command.ExecuteNonQuery();
                    }
                }
                catch (System.InvalidCastException e)
                {
                    // Cast and overflow failures are turned into a bulk copy conversion error;
                    // other exceptions pass through unchanged.
                    throw CommonHelper.BulkCopyConversionFailed(e);
                }
                catch (System.OverflowException e)
                {
                    throw CommonHelper.BulkCopyConversionFailed(e);
                }
            }
        }
    }
}
