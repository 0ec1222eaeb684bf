namespace Caldevan.Data.SqlClient.Connector
{
    using System;
    using Core.Common;

    internal partial class ResultSetCursor
    {
        /// <summary>
        /// A closed cursor over the result described by context; Open fetches the first rowset.
        /// </summary>
        internal ResultSetCursor(Cursor link, DeletionSet context)
        {
            DriverLink = link;
            Context = context;
            IsClosed = true;
            Limit = link.State.RowSetSize;
            RowIndex = Limit;
        }

        /// <summary>
        /// The forward-only cursor has one source of values; the flag changes nothing.
        /// </summary>
        public virtual object GetValueOrDefault(int index, bool flag)
        {
            return GetColumnValue(index);
        }

        /// <summary>
        /// Reads a fetch reply: row count, two ignored Int32, then (when rows and columns exist)
        /// one status per row of the rowset (RowIndex of them) and the values of every row whose
        /// status is not 3 (no row).
        /// </summary>
        public virtual void Send(PacketReader reader)
        {
            RowCount = 0;
            CurrentIndex = 0;
            int columns = Context.Count;
            int rows = reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            if (rows == 0 || columns == 0)
            {
                return;
            }
            if (Lengths == null || Lengths.Length != RowIndex)
            {
                Lengths = new short[RowIndex];
            }
            Buffer = new object[rows][];
            for (int i = 0; i < rows; i++)
            {
                Buffer[i] = new object[columns];
            }
            for (int i = 0; i < RowIndex; i++)
            {
                Lengths[i] = reader.ReadInt16();
            }
            for (int i = 0; i < rows; i++)
            {
                if (Lengths[i] != 3)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        Buffer[i][j] = Context.GetItem(j).ReadValue(reader);
                    }
                    RowCount++;
                }
            }
            Limit = RowIndex;
        }

        /// <summary>
        /// Value of a column of the current row. Long columns come back as a LongDataReader
        /// positioned on the row; decimals, unsigned integers, bits and tiny integers are
        /// converted from their bound form.
        /// </summary>
        private object ReadColumn(int index)
        {
            if (index < 0 || index >= Context.Count)
            {
                throw CommonHelper.ColumnIndexOutOfRange();
            }
            CleanUp();
            object value = Buffer[CurrentIndex][index];
            RowRecord column = Context.GetItem(index);
            if (value == null)
            {
                if (column.HasLongData())
                {
                    RequestCode = CurrentIndex + 1;
                    value = Closer = new LongDataReader(DriverLink, (short)index, column.BindType);
                }
            }
            else if (column.DataType == 3 || column.DataType == 2)
            {
                if (column.OctetLength == 0)
                {
                    value = null;
                }
                else if (column.Scale != 0)
                {
                    value = Convert.ToDecimal(value, culture);
                }
                else if (column.IsSigned())
                {
                    value = Convert.ToInt64(value);
                }
                else
                {
                    value = Convert.ToUInt64(value);
                }
            }
            else if (column.DataType == 4 && !column.IsSigned())
            {
                value = Convert.ToUInt32(value);
            }
            else if (column.DataType == -7)
            {
                value = Convert.ToBoolean(value);
            }
            else if (column.DataType == -6)
            {
                if (column.OctetLength == 0)
                {
                    value = null;
                }
                else if (column.IsSigned())
                {
                    value = Convert.ToSByte(value);
                }
                else
                {
                    value = Convert.ToByte(value);
                }
            }
            return value;
        }
    }
}
