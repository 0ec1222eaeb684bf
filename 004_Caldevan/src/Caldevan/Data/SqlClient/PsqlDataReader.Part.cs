using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Caldevan.Data.SqlClient.Connector;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Rest of PsqlDataReader (MSADO.cs): construction by the command, the column description
    /// members, the untyped getters, row and result movement, and Close.
    /// </summary>
    public sealed partial class PsqlDataReader
    {
        /// <summary>
        /// The result cursor this reader was opened on; Close releases only this one, so a reader
        /// left over from an earlier statement does not close the command's current result.
        /// </summary>
        ILnaStatement statement;

        /// <summary>
        /// fields is null for a statement that returns no rows; RecordsAffected then holds the
        /// server's count, and -1 otherwise.
        /// </summary>
        internal PsqlDataReader(PsqlCommand command, CommandState cursor, CommandBehavior behavior, FieldCollection fields)
        {
            this.command = command;
            this.connection = command.Connection;
            this.session = command.Session;
            this.cursor = cursor;
            this.fields = fields;
            this.commandBehavior = behavior;
            this.statement = command.nativeStatement;
            this.recordsAffected = (fields == null) ? cursor.RowCount : -1;
            this.connectionCloseCount = connection.CloseCount;
            // A negative position lets the native fetch alone decide whether another row exists.
            this.current_row = -1;
            this.rowState = ErrorSeverity.Info;
            this.isOpen = true;
        }

        /// <summary>
        /// Gets the number of columns in the current row.
        /// </summary>
        override public int FieldCount
        {
            get
            {
                CheckState();
                return (fields == null) ? 0 : fields.Count;
            }
        }

        /// <summary>
        /// Advances the reader to the next row.
        /// </summary>
        override public bool Read()
        {
            bool returnValue = false;
            int traceValue = 0;
            if (TraceLog.TraceLevel > 0)
            {
                traceValue = TraceLog.LogEnter("DataReader::Read", this, new object[0]);
            }
            try
            {
                CheckState();
                // SchemaOnly gives no rows, and SingleRow stops after the first one.
                if (fields == null || HasBehavior(CommandBehavior.SchemaOnly) ||
                    (HasBehavior(CommandBehavior.SingleRow) && cursor.RowsRead > 0))
                {
                    hasRows = false;
                }
                else
                {
                    hasRows = cursor.TryAdvanceRow() && IndeedRead();
                }
                return returnValue = hasRows;
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                {
                    TraceLog.LogExit("DataReader::Read", this, returnValue, traceValue, new object[0]);
                }
            }
        }

        /// <summary>
        /// Advances the reader to the next result of a batch.
        /// </summary>
        override public bool NextResult()
        {
            bool returnValue = false;
            int traceValue = 0;
            if (TraceLog.TraceLevel > 0)
            {
                traceValue = TraceLog.LogEnter("DataReader::NextResult", this, new object[0]);
            }
            try
            {
                CheckState();
                hasRows = false;
                tableSchema = null;
                rowState = ErrorSeverity.Info;
                fields = cursor.NextResult(new DeletionSet(), command);
                statement = command.nativeStatement;
                return returnValue = (fields != null);
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                {
                    TraceLog.LogExit("DataReader::NextResult", this, returnValue, traceValue, new object[0]);
                }
            }
        }

        /// <summary>
        /// Closes the reader and its result cursor; with CommandBehavior.CloseConnection the
        /// connection is closed too. A second call does nothing.
        /// </summary>
        override public void Close()
        {
            if (!isOpen)
            {
                return;
            }
            isOpen = false;
            hasRows = false;
            if (statement != null)
            {
                if (command.nativeStatement == statement)
                {
                    command.nativeStatement = null;
                }
                statement.Close();
                statement = null;
            }
            if (command.OpenReader == this)
            {
                command.OpenReader = null;
            }
            PsqlConnection owner = connection;
            connection = null;
            if (owner != null && HasBehavior(CommandBehavior.CloseConnection))
            {
                owner.Close();
            }
        }

        override public string GetName(int i)
        {
            CheckState();
            CheckMetaData();
            return fields.GetName(i);
        }

        /// <summary>
        /// The native type name of the column, such as VARCHAR, CHAR, DATE, TIME or BCLOB.
        /// </summary>
        override public string GetDataTypeName(int i)
        {
            CheckState();
            CheckMetaData();
            return fields[i].TypeName;
        }

        override public Type GetFieldType(int i)
        {
            CheckState();
            CheckMetaData();
            return fields[i].FieldType;
        }

        /// <summary>
        /// Gets the value of the column in its exposed type; a null value gives DBNull.Value and a
        /// long value is read in full.
        /// </summary>
        override public object GetValue(int i)
        {
            object returnValue = null;
            int traceValue = 0;
            if (TraceLog.TraceLevel > 0)
            {
                traceValue = TraceLog.LogEnter("DataReader::GetValue", this, new object[] { i });
            }
            try
            {
                CheckState();
                CheckMetaData();
                CheckCursor();
                return returnValue = ReadColumn(i);
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                {
                    TraceLog.LogExit("DataReader::GetValue", this, returnValue, traceValue, new object[0]);
                }
            }
        }

        override public int GetValues(object[] values)
        {
            if (values == null)
            {
                throw CommonHelper.NewArgumentNullException("values");
            }
            CheckState();
            CheckMetaData();
            CheckCursor();
            int count = Math.Min(values.Length, fields.Count);
            for (int i = 0; i < count; i++)
            {
                values[i] = ReadColumn(i);
            }
            return count;
        }

        override public string GetString(int i)
        {
            object value = GetValue(i);
            if (value is string)
            {
                return (string)value;
            }
            if (value == DBNull.Value)
            {
                throw CommonHelper.NewInvalidCastException();
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Works like GetBytes: a null buffer asks for the length of the value, and the count is
        /// clamped to the characters left after fieldOffset.
        /// </summary>
        override public long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length)
        {
            string value = GetString(i);
            if (null == buffer)
            {
                return value.Length;
            }
            if (value.Length - fieldOffset < length)
            {
                length = (int)(value.Length - fieldOffset);
            }
            if (length < 0 || fieldOffset < 0 || bufferOffset < 0 || bufferOffset + length > buffer.Length)
            {
                throw CommonHelper.NewIndexOutOfRangeException();
            }
            value.CopyTo((int)fieldOffset, buffer, bufferOffset, length);
            return length;
        }

        override public bool IsDBNull(int i)
        {
            CheckState();
            CheckCursor();
            // Through ReadColumn: a long column's value is a LongDataReader until it is read.
            return ReadColumn(i) == DBNull.Value;
        }

        /// <summary>
        /// Fills the schema table made by GetSchemaTable with one row a column.
        /// </summary>
        internal void PopulateSchema(DataTable schema)
        {
            // With KeyInfo the key columns of the result's table are asked of the server when all
            // columns come from one table.
            List<string> keys = null;
            if (HasBehavior(CommandBehavior.KeyInfo) && fields.Count > 0)
            {
                string table = fields[0].BaseTableName;
                for (int i = 1; i < fields.Count && table != null; i++)
                {
                    if (!string.Equals(table, fields[i].BaseTableName, StringComparison.OrdinalIgnoreCase))
                        table = null;
                }
                if (!string.IsNullOrEmpty(table))
                    keys = GetKeyColumns(table);
            }

            for (int i = 0; i < fields.Count; i++)
            {
                FieldValueReader field = fields[i];
                DataRow row = schema.NewRow();
                row[SchemaTableColumn.ColumnName] = (object)field.Name ?? DBNull.Value;
                row[SchemaTableColumn.ColumnOrdinal] = i;
                row[SchemaTableColumn.ColumnSize] = (int)field.ColumnSize;
                row[SchemaTableColumn.NumericPrecision] = field.Precision;
                row[SchemaTableColumn.NumericScale] = (short)field.Scale;
                row[SchemaTableColumn.DataType] = field.FieldType;
                row[SchemaTableColumn.ProviderType] = field.GetDbTypeCode();
                row[SchemaTableColumn.IsLong] = field.IsLong;
                row[SchemaTableColumn.AllowDBNull] = field.IsNullable;
                row[SchemaTableColumn.BaseColumnName] = (object)field.BaseColumnName ?? DBNull.Value;
                row[SchemaTableColumn.BaseTableName] = (object)field.BaseTableName ?? DBNull.Value;
                if (keys != null)
                    row[SchemaTableColumn.IsKey] = keys.Exists(key => string.Equals(key, field.BaseColumnName, StringComparison.OrdinalIgnoreCase));
                schema.Rows.Add(row);
            }
        }

        /// <summary>
        /// The key column names of table, from the server's primary-key catalog call (the column
        /// name is column 3 of its rows).
        /// </summary>
        List<string> GetKeyColumns(string table)
        {
            List<string> names = new List<string>();
            DeletionSet columns = new DeletionSet();
            Cursor keys = session.Protocol.OpenDatabase(columns, null, null, table);
            ResultSetCursor rows = new ResultSetCursor(keys, columns);
            try
            {
                rows.Open();
                while (rows.Fetch(1, true))
                    names.Add(Convert.ToString(rows.GetColumnValue(3)));
            }
            finally
            {
                rows.Close();
                keys.Flush();
            }
            return names;
        }

        /// <summary>
        /// Column information exists only while the reader is on a result that returns rows.
        /// </summary>
        void CheckMetaData()
        {
            if (fields == null)
            {
                throw CommonHelper.DataReaderNoData();
            }
        }

        object ReadColumn(int i)
        {
            object value = command.nativeStatement.GetColumnValue(i);
            if (value == null)
            {
                return DBNull.Value;
            }
            LongDataReader longData = value as LongDataReader;
            if (longData != null)
            {
                byte[] bytes = longData.ReadBytes();
                if (bytes == null)
                {
                    return DBNull.Value;
                }
                if (fields[i].FieldType == typeof(string))
                {
                    return longData.Encoding.GetString(bytes);
                }
                return bytes;
            }
            // A TIME value is exposed as the column's type: a TimeSpan when the command asks for
            // TimeSpan, otherwise today's date at that time (as the reference client reads it).
            if (value is DateTime && fields[i].FieldType == typeof(TimeSpan))
            {
                return ((DateTime)value).TimeOfDay;
            }
            if (value is TimeSpan && fields[i].FieldType == typeof(DateTime))
            {
                return DateTime.Today.Add((TimeSpan)value);
            }
            return value;
        }
    }
}
