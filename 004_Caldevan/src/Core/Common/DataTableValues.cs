/*
 * Exposes in-memory DataTable rows through the ValueReader contract. DataTableValues answers
 * schema questions from the table's columns and reads values from CurrentRow. The two subclasses
 * set CurrentRow in Advance: DataTableRows walks the table's rows and filters them by row state,
 * while DataRowArrayValues walks a given row array. RowIndex starts at -1, so Advance must be
 * called before any value getter.
 */
using System;
using System.Data;

namespace Core.Common {
	abstract class DataTableValues : ValueReader {
		protected readonly DataTable Table;
		protected DataRow CurrentRow;
		/// <summary>
		/// -1 means no row is positioned yet; Reset returns to this state.
		/// </summary>
		protected int RowIndex = -1;

		internal DataTableValues(DataTable table)
		{
			Table = table;
		}

		internal override int FieldCount {
			get { return Table.Columns.Count; }
		}

		internal override Type GetFieldType(int colIndex)
		{
			return Table.Columns[colIndex].DataType;
		}

		internal override bool IsNullable(int i)
		{
			return Table.Columns[i].AllowDBNull;
		}

		internal override int GetColumnSize(int i)
		{
			return Table.Columns[i].MaxLength;
		}

		/// <summary>
		/// The table keeps no precision or scale, so fixed values are returned.
		/// </summary>
		internal override short GetPrecision(int i)
		{
			return 0;
		}

		internal override short GetScale(int i)
		{
			return MinPrecision;
		}

		internal override int GetProviderType(int i)
		{
			return UnknownProviderType;
		}

		internal override int GetOrdinal(string name)
		{
			int ordinal = Table.Columns.IndexOf(name);
			if (ordinal == -1)
				throw CommonHelper.BulkSourceColumnNotFound(name);
			return ordinal;
		}

		internal override object GetValue(int index)
		{
			return CurrentRow[index];
		}

		internal override bool IsDBNull(int index)
		{
			return CurrentRow.IsNull(index);
		}

		/// <summary>
		/// Each typed getter unboxes the stored value, which must be exactly that type; for
		/// example, GetInt64 on an int column throws InvalidCastException.
		/// </summary>
		internal override decimal GetDecimal(int index)
		{
			return (decimal)CurrentRow[index];
		}

		internal override bool GetBoolean(int index)
		{
			return (bool)CurrentRow[index];
		}

		internal override byte GetByte(int index)
		{
			return (byte)CurrentRow[index];
		}

		internal override short GetInt16(int index)
		{
			return (short)CurrentRow[index];
		}

		internal override int GetInt32(int index)
		{
			return (int)CurrentRow[index];
		}

		internal override long GetInt64(int index)
		{
			return (long)CurrentRow[index];
		}

		internal override string GetString(int index)
		{
			return (string)CurrentRow[index];
		}

		internal override DateTime GetDateTime(int index)
		{
			return (DateTime)CurrentRow[index];
		}

		internal override double GetDouble(int index)
		{
			return (double)CurrentRow[index];
		}

		internal override float GetFloat(int index)
		{
			return (float)CurrentRow[index];
		}

		internal override char GetChar(int index)
		{
			return (char)CurrentRow[index];
		}

		internal override long GetBytes(int index, long pos, byte[] buf, int bufpos, int len)
		{
			byte[] bytes = (byte[])CurrentRow[index];

			// A null buffer asks only for the total length, so the whole array length is returned.
			if (buf == null)
				return bytes.Length;

			if (pos > bytes.Length)
				throw CommonHelper.BadFieldOffset();

			// Clamps len to the bytes left after pos: with 10 bytes, pos 4 and len 8, only 6 bytes
			// are copied and 6 is returned.
			if (len > bytes.Length - (int)pos)
				len = bytes.Length - (int)pos;

			Array.Copy(bytes, (int)pos, buf, bufpos, len);

			return len;
		}

		internal override long GetChars(int index, long pos, char[] buf, int bufpos, int len)
		{
			string str = (string)CurrentRow[index];

			if (buf == null) {
				// As in GetBytes, a null buffer returns the full string length.
				len = str.Length;
			} else {
				if (pos > str.Length)
					throw CommonHelper.BadFieldOffset();

				if (len > str.Length - (int)pos)
					len = str.Length - (int)pos;

				str.CopyTo((int)pos, buf, bufpos, len);
			}

			return len;
		}

		internal override void Reset()
		{
			RowIndex = -1;
			CurrentRow = null;
			base.Reset();
		}
	}

	sealed class DataTableRows : DataTableValues {
		DataRowState include;
		bool Closed;

		internal DataTableRows(DataTable table, DataRowState with): base(table)
		{
			// Deleted is masked out because ShouldSkip always drops deleted rows anyway.
			include = with & ~DataRowState.Deleted;
			// Clearing the table sets Closed, so a later Advance returns false.
			Table.TableCleared += new DataTableClearEventHandler(OnTableCleared);
			Source = DataReaderKind.Unsupported;
		}

		internal override bool Advance()
		{
			if (IsClosed)
				return false;

			if (Closed) throw CommonHelper.NewInvalidOperationException();

			if (RowIndex == -1)
				RowIndex = 0;
			else
				RowIndex++;

			if (RowIndex >= Table.Rows.Count) {
				CurrentRow = null;
				return false;
			}

			CurrentRow = Table.Rows[RowIndex];
			// Skips rows whose state is not wanted; if the end is reached while skipping, the row
			// is cleared and false is returned.
			while (ShouldSkip(CurrentRow)) {
				RowIndex++;
				if (RowIndex >= Table.Rows.Count) {
					CurrentRow = null;
					return false;
				}
				CurrentRow = Table.Rows[RowIndex];
			}

			RowsRead++;
			return true;
		}

		internal override bool IsClosed {
			get { return Closed; }
		}

		bool ShouldSkip(DataRow row)
		{
			// An include of zero accepts every row that is not deleted; with include =
			// Added|Modified, an Unchanged row is skipped.
			return ((row.RowState & DataRowState.Deleted) != 0 || (include != 0 && ((row.RowState & include) == 0)));
		}

		void OnTableCleared(object sender, DataTableClearEventArgs e)
		{
			Closed = true;
		}

		internal override void Reset()
		{
			// After Reset, IsClosed is true, so Advance returns false.
			Closed = true;
			base.Reset();
		}
	}

	sealed class DataRowArrayValues : DataTableValues {
		readonly DataRow[] rows;

		/// <summary>
		/// An empty array gets a new, column-less DataTable, so FieldCount is 0.
		/// </summary>
		internal DataRowArrayValues(DataRow[] rows) : base ((rows.Length != 0) ? rows[0].Table : new DataTable())
		{
			this.rows = rows;
			Source = DataReaderKind.Generic;
		}

		internal override bool Advance()
		{
			if (IsClosed)
				return false;

			RowIndex++;

			if (RowIndex >= rows.Length) {
				CurrentRow = null;
				return false;
			}

			CurrentRow = rows[RowIndex];
			RowsRead++;
			return true;
		}

		internal override void Reset()
		{
			base.Reset();
		}
	}
}
