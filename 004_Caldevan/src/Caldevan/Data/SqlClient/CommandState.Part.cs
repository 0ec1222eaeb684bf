using System;
using System.Data;
using Caldevan.Data.SqlClient.Connector;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Rest of CommandState (MSADO.cs): running the statement text on the command's statement
    /// handle and turning the server's column descriptions into the reader's fields.
    /// </summary>
    internal sealed partial class CommandState
    {
        /// <summary>
        /// Called by the statement cache when its statements are closed: the state lets go of the
        /// statement handle (the command that allocated it frees it) and drops the cached result
        /// description.
        /// </summary>
        internal override void Reset(BindStyle style)
        {
            this.lnaRequest = null;
            this.lnaResult = null;
            this.fields = null;
            this.sql = null;
            ResetFetchOffset();
        }

        internal int RowsRead
        {
            get { return rowsRead; }
        }

        /// <summary>
        /// Runs CommandText on the command's statement handle, which is allocated on first use
        /// and kept for the next run. The rows affected go to RowCount; a statement that returns
        /// rows leaves its result cursor in the command's nativeStatement and gets its fields,
        /// any other statement gives null. The result cursor only moves forward, whatever
        /// forwardOnly says.
        /// </summary>
        private FieldCollection ExecuteQuery(DeletionSet deletions, bool forwardOnly, PsqlCommand cmd)
        {
            if (cmd.lnaCursor == null)
            {
                cmd.lnaCursor = connection.Protocol.AllocateCursor();
            }
            SetLnaRequest(cmd.lnaCursor);

            // The result of an earlier run on this command is closed before the new one starts.
            if (cmd.nativeStatement != null)
            {
                cmd.nativeStatement.Close();
                cmd.nativeStatement = null;
            }

            // Reads wait as long as the command's timeout, or the connection's Initial Command
            // Timeout when the command set none.
            connection.SetReceiveTimeout(cmd.mCommandTimeoutSet ? cmd.CommandTimeout : connection.ConnectionOptions.InitialCommandTimeout);

            // A catalog command (IsLNASP) names its catalog call, such as RPC_ColumnsSP1, and
            // passes the call's arguments as its parameters.
            ResultSetCursor result = cmd.IsLNASP
                ? lnaRequest.ExecuteCatalog(this.CommandText, cmd.Parameters, deletions)
                : lnaRequest.Execute(this.CommandText, cmd.Parameters.ParameterValues, deletions);
            this.rowCount = lnaRequest.RowsAffected;
            return OpenResult(result, cmd);
        }

        /// <summary>
        /// Moves to the next result of the statement last run; null when there is none.
        /// </summary>
        internal FieldCollection NextResult(DeletionSet deletions, PsqlCommand cmd)
        {
            if (lnaRequest == null)
            {
                return null;
            }
            // The current result is left without closing it: closing frees the statement's open
            // results on the server, the next one included. Its finalizer must not do so later
            // either.
            if (cmd.nativeStatement != null)
            {
                GC.SuppressFinalize(cmd.nativeStatement);
                cmd.nativeStatement = null;
            }
            fields = null;
            return OpenResult(lnaRequest.NextResult(deletions), cmd);
        }

        private FieldCollection OpenResult(ResultSetCursor result, PsqlCommand cmd)
        {
            cmd.nativeStatement = result;
            if (result == null)
            {
                fields = null;
                return null;
            }
            // Fetches the first rows; a cursor that is already open is left as it is.
            result.Open();

            // The cursor's column descriptions; the label (the name after AS) is the column name
            // when the server gives one.
            DeletionSet descriptions = result.ContextInfo;
            ColumnInfo[] columns = new ColumnInfo[descriptions.Count];
            for (int i = 0; i < columns.Length; i++)
            {
                RowRecord field = descriptions.GetItem(i);
                string name = string.IsNullOrEmpty(field.RecordName) ? field.ColumnName : field.RecordName;
                columns[i] = new ColumnInfo(name, field.DataType, field.Length, (byte)field.Scale, field.Precision, field.Nullable != 0, false);
            }
            // A new result always gets new fields, even for the same text.
            fields = null;
            IssueNewQuery(this.CommandText, this.IsPrepared, cmd.CommandType, null, this.commandBehavior, false, columns);
            for (int i = 0; i < columns.Length; i++)
            {
                fields[i].BaseTableName = descriptions.GetItem(i).TableName;
            }
            return fields;
        }
    }
}
