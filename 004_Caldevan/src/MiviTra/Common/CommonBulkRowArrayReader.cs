/*
 * Bulk reader over a DataRow array: it walks the array in order and takes all column metadata from
 * the first row's table.
 */
using System.Data;

namespace MiviTra.Common
{
	/// <remarks>BulkReader implementation that wraps an array of DataRows.</remarks>
	internal sealed class CommonBulkRowArrayReader : CommonBulkDataRowReader
	{
		private readonly System.Data.DataRow[] m_rows;

		/// <summary>
		/// An empty array gets a new empty DataTable, so FieldCount is 0 and the first Read returns
		/// false.
		/// </summary>
		internal CommonBulkRowArrayReader(System.Data.DataRow[] rows) : base(rows.Length > 0 ? rows[0].Table : new DataTable())
		{
			this.m_rows = rows;
			this.m_dataReaderType = CommonDataReaderType.DataRows;
		}

		internal override bool Read()
		{
			if (this.HasExceededEvalRowLimit)
			{
				return false;
			}
			this.m_currentRowIndex++;
			if (this.m_currentRowIndex >= this.m_rows.Length)
			{ // Beyond EOF.
				this.m_currentRow = null;
				return false;
			}
			this.m_currentRow = this.m_rows[this.m_currentRowIndex];
			this.m_rowsRead++;
			return true;
		}

		internal override void Close()
		{
			base.Close();
		}
	}
}
