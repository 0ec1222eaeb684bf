using System.Data;

namespace MiviTra.Common
{
	/// <remarks>Basic implementation of the CommonBulkReader that wraps a DataTable.</remarks>
	internal sealed class CommonBulkDataTableReader : CommonBulkDataRowReader
	{
		private DataRowState m_rowState;
		private bool m_isClosed;

		internal CommonBulkDataTableReader(System.Data.DataTable table, System.Data.DataRowState rowState) : base(table)
		{
			// Deleted rows are removed from the requested mask. A remaining mask of zero means
			// every non-deleted row qualifies.
			this.m_rowState = rowState & (~System.Data.DataRowState.Deleted); // Mask off Deleted, we always want to ignore them.
			// Clearing the table invalidates the indexes, so the reader marks itself closed.
			this.m_table.TableCleared += new DataTableClearEventHandler(OnTableCleared);
			this.m_dataReaderType = CommonDataReaderType.DataTable;
		}

		internal override bool Read()
		{
			// The limit check comes before the closed check, so a reader that is over the limit
			// returns false even after closing.
			if (this.HasExceededEvalRowLimit)
			{
				return false;
			}
			if (this.m_isClosed)
			{
				throw CEM.InvalidOperation();
			}
			// The index is kept at the last returned row and advanced before each read.
			if (this.m_currentRowIndex == -1)
			{
				this.m_currentRowIndex = 0;
			}
			else
			{
				this.m_currentRowIndex++;
			}
			if (this.m_currentRowIndex >= this.m_table.Rows.Count)
			{ // Beyond EOF.
				this.m_currentRow = null;
				return false;
			}
			this.m_currentRow = this.m_table.Rows[this.m_currentRowIndex];
			while (this.IsRowFiltered(this.m_currentRow))
			{ // Skip forward to next non-filtered row, stop at EOF.
				this.m_currentRowIndex++;
				if (this.m_currentRowIndex >= this.m_table.Rows.Count)
				{ // Beyond EOF.
					this.m_currentRow = null;
					return false;
				}
				this.m_currentRow = this.m_table.Rows[this.m_currentRowIndex];
			}
			this.m_rowsRead++;
			return true;
		}

		internal override bool IsClosed
		{
			get	{ return this.m_isClosed;	}
		}

		private bool IsRowFiltered(System.Data.DataRow row)
		{
			// Deleted rows are always skipped, even if the caller's mask included Deleted.
			return (row.RowState & DataRowState.Deleted) != 0  // Always and unconditionally filter out deleted rows.
				|| (this.m_rowState != 0) && (row.RowState & this.m_rowState) == 0;
		}

		private void OnTableCleared(object sender, DataTableClearEventArgs args)
		{
			this.m_isClosed = true;
		}

		internal override void Close()
		{
			this.m_isClosed = true;
			base.Close();
		}
	}
}
