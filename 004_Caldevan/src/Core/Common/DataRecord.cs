using System;
using System.Data;
using System.Data.Common;

namespace Core.Common {
	/// <summary> Contract for reading column values and column information from a source of rows. </summary>
	abstract partial class ValueReader {
		/// <summary>
		/// Scale and precision fall back to these values when the source gives no numeric details.
		/// </summary>
		internal const string RevisionTag = "$Revision$";
		internal const short ZeroScale = 0;
		/// <summary>
		/// Returned as the scale when none is known, so callers can tell an unknown scale from a
		/// real scale of zero.
		/// </summary>
		internal const short MinPrecision = -32768;
		/// <summary>
		/// Reported as the column size when the source gives none.
		/// </summary>
		internal const int UnknownColumnSize = -1;
		internal const int UnknownProviderType = -1;

		/// <value> The kind of source the values are read from. </value>
		internal DataReaderKind UnderlyingRecord { get { return Source; } }

		/// <value> The kind of source the values are read from. </value>
		protected DataReaderKind Source;

		/// <value> The number of rows read so far. </value>
		protected int RowsRead;

		internal abstract Type GetFieldType(int i);
		internal abstract bool IsNullable(int i);
		internal abstract short GetPrecision(int i);
		internal abstract short GetScale(int i);
		internal abstract int GetColumnSize(int i);
		internal abstract int GetProviderType(int i);
		internal abstract int GetOrdinal(string s);
		internal abstract bool Advance();
		internal virtual bool IsClosed { get { return false; } }
		internal abstract object GetValue(int i);
		internal abstract string GetString(int i);
		internal abstract bool IsDBNull(int i);
		internal abstract short GetInt16(int i);
		internal abstract int GetInt32(int i);
		internal abstract long GetInt64(int i);
		internal abstract bool GetBoolean(int i);
		internal abstract byte GetByte(int i);
		internal abstract decimal GetDecimal(int i);
		internal abstract double GetDouble(int i);
		internal abstract float GetFloat(int i);
		internal abstract DateTime GetDateTime(int i);
		internal abstract char GetChar(int i);

		/// <summary>
		/// Like the IDataReader methods of the same shape: column ordinal, offset within the value,
		/// buffer, buffer offset and maximum length.
		/// </summary>
		internal abstract long GetChars(int i, long l, char[] a, int i2, int i3);
		internal abstract long GetBytes(int i, long l, byte[] a, int i2, int i3);
	}

	/// <summary> Reads values from an underlying data reader. </summary>
	sealed partial class DataReaderValues : ValueReader {
		IDataReader xReader;
		DataTable SchemaTable;

		/// <summary>
		/// The kind is kept so callers can ask which sort of source the values come from; the other
		/// constructor passes DataReaderKind.Unknown.
		/// </summary>
		internal DataReaderValues(IDataReader xreader, DataReaderKind kind)
		{
			Source = kind;
			xReader = xreader;
		}

		/// <summary> Default constructor. </summary>
		/// <param name="xreader"> The underlying DbDataReader. </param>
		internal DataReaderValues(IDataReader xreader) : this(xreader, DataReaderKind.Unknown)
		{
		}

		/// <summary> To fetch the total number of columns in the underlying reader. </summary>
		/// <returns> The total number of columns. </returns>
		internal override int FieldCount {
			get { return xReader.FieldCount; }
		}

		/// <summary> To determine the system type of the i'th column. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The system type. </returns>
		internal override Type GetFieldType(int index)
		{
			return xReader.GetFieldType(index);
		}

		/// <summary> Obtains the value of a given column, called by other methods. </summary>
		/// <param name="i"> The column ordinal. </param>
		/// <param name="s"> The value name. </param>
		/// <returns> The obtained value, or null if there is none. </returns>
		private object GetSchemaTableColumnValue(int i, string s)
		{
			// The schema table is fetched once and cached; if the reader has none, every schema
			// lookup yields null and callers fall back to their defaults.
			if (SchemaTable == null) {
				SchemaTable = xReader.GetSchemaTable();
				if (SchemaTable == null) return null;
			}
			DataRow row = SchemaTable.Rows[i];
			// A schema without this column is treated like a missing value rather than an error.
			DataColumn column = SchemaTable.Columns[s];
			if (column == null) return null;
			object ret = row[column];
			// DBNull is turned into null so the typed overloads need only one check before using
			// their default.
			return ret == null || ret == DBNull.Value ? null : ret;
		}

		/// <summary> Obtains the value of a given column, called by other methods. </summary>
		/// <param name="i"> The column ordinal. </param>
		/// <param name="s"> The value name. </param>
		/// <param name="optional"> The default value to return if the indicated column has no such a value. </param>
		/// <returns> The obtained value. </returns>
		private bool GetSchemaTableColumnValue(int i, string s, bool optional)
		{
			object ret = GetSchemaTableColumnValue(i, s);
			if (ret == null) return optional;
			// The cast assumes the schema stores this entry as a boolean; another type throws
			// InvalidCastException.
			return (bool)ret;
		}

		/// <summary> To determine if the i'th column allows DBNull values. </summary>
		/// <param name="i"> The column ordinal. </param>
		/// <returns> True if the column allows DBNull values. </returns>
		internal override bool IsNullable(int i)
		{
			// A column with no AllowDBNull entry is treated as nullable.
			return GetSchemaTableColumnValue(i, SchemaTableColumn.AllowDBNull, true);
		}

		/// <summary> To determine the size of the value in the i'th column. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The size. </returns>
		internal override int GetColumnSize(int index)
		{
			return GetSchemaTableColumnValue(index, SchemaTableColumn.ColumnSize, UnknownColumnSize);
		}

		/// <summary> Obtains the value of a given column, called by other methods. </summary>
		/// <param name="i"> The column ordinal. </param>
		/// <param name="s"> The value name. </param>
		/// <param name="optional"> The default value to return if the indicated column has no such a value. </param>
		/// <returns> The obtained value. </returns>
		private int GetSchemaTableColumnValue(int i, string s, int optional)
		{
			object ret = GetSchemaTableColumnValue(i, s);
			if (ret == null) return optional;
			// Unboxing needs the exact boxed type, so a schema that stores this entry as another
			// integer type would throw here.
			return (int)ret;
		}

		/// <summary> Obtains the value of a given column, called by other methods. </summary>
		/// <param name="i"> The column ordinal. </param>
		/// <param name="s"> The value name. </param>
		/// <param name="optional"> The default value to return if the indicated column has no such a value. </param>
		/// <returns> The obtained value. </returns>
		private short GetSchemaTableColumnValue(int i, string s, short optional)
		{
			object ret = GetSchemaTableColumnValue(i, s);
			if (ret == null) return optional;
			// As with the int overload, the boxed value must be a short for this unboxing to
			// succeed.
			return (short)ret;
		}

		/// <summary> To get the precision of the value in the i'th column. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The precision. </returns>
		internal override short GetPrecision(int index)
		{
			// The (short) cast picks the short overload; a bare 0 would pick the int overload and
			// return an int.
			return GetSchemaTableColumnValue(index, SchemaTableColumn.NumericPrecision, (short)0);
		}

		/// <summary> To get the scale of the value in the i'th column. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The scale. </returns>
		internal override short GetScale(int index)
		{
			// Reads the NumericScale entry, falling back to MinPrecision when the schema has
			// none.
			return GetSchemaTableColumnValue(index, SchemaTableColumn.NumericScale, MinPrecision);
		}

		/// <summary> To get the provider type of the i'th column. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The provider type. </returns>
		internal override int GetProviderType(int index)
		{
			return GetSchemaTableColumnValue(index, SchemaTableColumn.ProviderType, UnknownProviderType);
		}

		/// <summary> To determine if the underlying reader is closed. </summary>
		internal override bool IsClosed {
			get { return xReader.IsClosed; }
		}

		internal override void Reset()
		{
			base.Reset();
		}

		/// <summary> Fetches the ordinal of a column. </summary>
		/// <param name="cnname"> The name of the column. </param>
		/// <returns> The ordinal of the column. </returns>
		internal override int GetOrdinal(string cnname)
		{
			// The reader signals an unknown name with IndexOutOfRangeException, which is turned
			// into the provider's own column-not-found error keeping the original as cause.
			try {
				return xReader.GetOrdinal(cnname);
			}
			catch (IndexOutOfRangeException zex) {
				throw CommonHelper.BulkSourceColumnNotFound(cnname, zex);
			}
		}

		/// <summary> To get the value of the i'th column. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value. </returns>
		internal override object GetValue(int index)
		{
			return xReader.GetValue(index);
		}

		/// <summary> To determine if the i'th column has a DBNull value. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> If the column has not a value available (DBNull). </returns>
		internal override bool IsDBNull(int index)
		{
			return xReader.IsDBNull(index);
		}

		/// <summary> To fetch the value of the i'th column in a fixed precission decimal operand. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override decimal GetDecimal(int index)
		{
			return xReader.GetDecimal(index);
		}

		/// <summary> To fetch the value of the i'th column, boolean. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override bool GetBoolean(int index)
		{
			return xReader.GetBoolean(index);
		}

		/// <summary> To fetch the value of the i'th column, byte. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override byte GetByte(int index)
		{
			return xReader.GetByte(index);
		}

		/// <summary> To fetch the value of the i'th column in a short integer. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override short GetInt16(int index)
		{
			return xReader.GetInt16(index);
		}

		/// <summary> To fetch the value of the i'th column in an integer. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override int GetInt32(int index)
		{
			return xReader.GetInt32(index);
		}

		/// <summary> To fetch the value of the i'th column in a double integer. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override long GetInt64(int index)
		{
			return xReader.GetInt64(index);
		}

		/// <summary> To fetch the value of the i'th column in a string value. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override string GetString(int index)
		{
			return xReader.GetString(index);
		}

		/// <summary> To fetch the value of the i'th column in a DateTime object. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override DateTime GetDateTime(int index)
		{
			return xReader.GetDateTime(index);
		}

		/// <summary> To fetch the value of the i'th column in a double precission floating operand. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override double GetDouble(int index)
		{
			return xReader.GetDouble(index);
		}

		/// <summary> To fetch the value of the i'th column in a single precission floating operand. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override float GetFloat(int index)
		{
			return xReader.GetFloat(index);
		}

		/// <summary> To fetch the value of the i'th column as a simple character. </summary>
		/// <param name="index"> The column ordinal. </param>
		/// <returns> The value of the column. </returns>
		internal override char GetChar(int index)
		{
			return xReader.GetChar(index);
		}

		/// <summary>
		/// Reads a stream of bytes from the specified column offset into the buffer as an array, starting at the given buffer
		/// offset.
		/// </summary>
		/// <param name="index">The zero-based column ordinal.</param>
		/// <param name="pos">The index within the row from where to start the read operation.</param>
		/// <param name="buf">The buffer into which to copy the data. </param>
		/// <param name="bufpos">The index with the buffer to which the data will be copied. </param>
		/// <param name="len"> The maximum length to copy into the buffer. </param>
		/// <returns>The number of bytes read.</returns>
		internal override long GetBytes(int index, long pos, byte[] buf, int bufpos, int len)
		{
			return xReader.GetBytes(index, pos, buf, bufpos, len);
		}

		/// <summary>
		/// Reads a stream of characters from the specified column offset into the buffer as an array, starting at the given
		/// buffer offset.
		/// </summary>
		/// <param name="index">The zero-based column ordinal. </param>
		/// <param name="pos">The index within the row from where to start the read operation. </param>
		/// <param name="buf">The buffer into which to copy the data. </param>
		/// <param name="bufpos">The index with the buffer to which the data will be copied. </param>
		/// <param name="len"> The maximum length to copy into the buffer. </param>
		/// <returns>The actual number of characters read.</returns>
		internal override long GetChars(int index, long pos, char[] buf, int bufpos, int len)
		{
			return xReader.GetChars(index, pos, buf, bufpos, len);
		}
	}
}
