using System;
using System.Data;

namespace Core.Common {
	/// <summary> Rest of ValueReader (DataRecord.cs): the column count and the reset. </summary>
	abstract partial class ValueReader {
		/// <value> The number of columns of the source. </value>
		internal abstract int FieldCount { get; }

		/// <summary> Starts the count of rows read again. </summary>
		internal virtual void Reset()
		{
			RowsRead = 0;
		}
	}

	/// <summary> Rest of DataReaderValues (DataRecord.cs): moving to the next row. </summary>
	sealed partial class DataReaderValues {
		/// <summary> Moves the underlying reader to its next row. </summary>
		/// <returns> False when the reader has no more rows. </returns>
		internal override bool Advance()
		{
			if (!xReader.Read())
				return false;
			RowsRead++;
			return true;
		}
	}
}
