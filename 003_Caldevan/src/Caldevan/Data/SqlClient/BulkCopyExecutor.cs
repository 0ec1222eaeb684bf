/*
 * Runs a bulk copy through one sealed PsqlCommand built on the owner's connection, in batches of
 * the owner's BatchSize. Execute makes its preparation calls, builds the command from commandText,
 * then loops one batch per pass. When UseInternalTransaction is set, each pass runs in its own
 * transaction. ExecuteRows binds a column-major array of values to the command's parameters and
 * executes once per row.
 */
using System;
using System.Collections.Generic;
using DataAccess.Common;
using Sql.Parser;

namespace Caldevan.Data.SqlClient
{
    internal partial class BulkCopyExecutor : BulkCopyBase
    {
        internal readonly PsqlParameterCollection Parameters;
        internal PsqlConnection Connection;

        private PsqlCommand command;
        private string commandText;
        private SqlStatement statement;
        private long rowsCopied;
        private object[][] rows;
        private int notifyAfter;

        internal BulkCopyExecutor(PsqlBulkCopy owner, CommandSession targetSession, List<ColumnInfo> columnList) : base(owner, targetSession, columnList)
        {
            Parameters = new PsqlParameterCollection();
            Connection = owner.connection;
        }

        internal override void Execute(RecordAccessor connectionFootprint)
        {
            try
            {
                a(connectionFootprint);
                b();

                command = new PsqlCommand(commandText, Connection);
                command.isSealed = true;

                a();

                int batchSize = bulkCopy.BatchSize;
                notifyAfter = bulkCopy.NotifyAfter;
                bool hasMore;

                do
                {
                    PsqlTransaction transaction = null;

                    try
                    {
                        // With the option set, each pass commits on its own, so passes that
                        // already committed stay committed if a later pass fails.
                        if (bulkCopy.HasOption(PsqlBulkCopyOptions.UseInternalTransaction))
                            transaction = bulkCopy.connection.BeginTransaction();

                        // This is read after any BeginTransaction above, so the command takes
                        // whatever transaction the connection holds for this pass.
                        command.Transaction = Connection.Transaction;
                        // The loop repeats while this call returns true.
                        hasMore = a(connectionFootprint, batchSize);

                        if (transaction != null)
                        {
                            transaction.Commit();
                            // Cleared so the finally block does not dispose a committed
                            // transaction; if the batch throws, the transaction is still set and
                            // its Dispose runs, reaching the same Dispose(true) that Rollback
                            // uses.
                            transaction = null;
                        }
                    }
                    finally
                    {
                        if (transaction != null)
                            transaction.Dispose();
                    }

                }
                while (hasMore);

            }
            catch (OperationCanceledException oce)
            {
                throw oce;
            }
            catch (System.Exception e)
            {
                // Cancellation is passed on. Every other exception is replaced by a provider
                // error with the original as inner exception.
                throw new InvalidOperationException(DataAccess.Common.ErrorFactory.am().Message, e);
            }
            finally
            {
                // Runs on success, failure and cancellation, but only once a command exists and
                // has a session; each cleanup call has its own null check.
                if (command != null)
                    if (command.Session != null)
                    {
                        if (command.Session.Settings != null)
                            command.Session.Settings.bc();

                        if (command.nativeHandle != null)
                            command.nativeHandle.bc();
                    }
            }
        }

        private void ExecuteRows(int count, object[][] values)
        {
            if (count != 0)
            {
                try
                {
                    for (int row = 0; row < count; row++)
                    {
                        for (int column = 0; column < command.Parameters.Count; column++)
                        {
                            // values is indexed [column][row] over command.Parameters.Count
                            // columns. With count 2 and three parameters, values[0..2][0] are
                            // bound and executed, then values[0..2][1]. A null entry is bound as
                            // DBNull.Value, and a count of 0 executes nothing.
                            if (values[column][row] == null)
                                command.Parameters[column].Value = DBNull.Value;
                            else
                                command.Parameters[column].Value = values[column][row];
                        }

                        command.ExecuteNonQuery();
                    }
                }
                catch (InvalidCastException ice)
                {
                    // Cast and overflow errors are passed to ErrorFactory.b and its result is
                    // thrown; other exceptions propagate unchanged.
                    throw DataAccess.Common.ErrorFactory.b(ice);
                }
                catch (OverflowException oe)
                {
                    throw DataAccess.Common.ErrorFactory.b(oe);
                }
            }
        }
    }
}
