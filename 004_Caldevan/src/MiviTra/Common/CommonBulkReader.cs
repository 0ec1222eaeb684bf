/*
 * Defines the contract every bulk-load reader here fulfils: column metadata, forward-only Read and
 * typed field getters, plus fallback facet values for sources without schema detail. Each subclass
 * adds one to m_rowsRead on every successful Read. HasExceededEvalRowLimit compares that count
 * with LicFile.EvalBulkRowLimit; Read returns false once the limit is passed, and Close then
 * throws, so a load cut short is reported when the reader is closed.
 */
using MiviTra.License;

namespace MiviTra.Common
{
	/// <remarks>Generic implementation of a data reader for bulk load.</remarks>
	internal abstract class CommonBulkReader
	{
		internal const string footprint = "$Revision:   1.5.1.2  $";

		/// <summary>
		/// Subclasses return these when a source gives no precision, scale, length or provider type
		/// for a column.
		/// </summary>
		internal const short DefaultPrecision = 0;
		internal const short DefaultScale = System.Int16.MinValue;
		internal const int DefaultMaxLength = -1;
		internal const int DefaultProviderType = -1;

		protected CommonDataReaderType m_dataReaderType;
		protected int m_rowsRead;

		internal abstract int FieldCount { get; }
		internal abstract System.Type GetFieldType(int ordinal);
		internal abstract bool AllowDBNull(int ordinal);
		internal abstract short GetPrecision(int ordinal);
		internal abstract short GetScale(int ordinal);
		internal abstract int GetMaxLength(int ordinal);
		internal abstract int GetProviderType(int ordinal);
		internal abstract int GetOrdinal(string name);

		internal abstract bool Read();
		internal abstract object GetValue(int ordinal);
		internal abstract string GetString(int ordinal);
		internal abstract bool IsDBNull(int ordinal);
		internal abstract System.Int16 GetInt16(int ordinal);
		internal abstract System.Int32 GetInt32(int ordinal);
		internal abstract System.Int64 GetInt64(int ordinal);
		internal abstract bool GetBoolean(int ordinal);
		internal abstract System.Byte GetByte(int ordinal);
		internal abstract System.Decimal GetDecimal(int ordinal);
		internal abstract System.Double GetDouble(int ordinal);
		internal abstract System.Single GetFloat(int ordinal);
		internal abstract System.DateTime GetDateTime(int ordinal);
		internal abstract char GetChar(int ordinal);
		internal abstract long GetChars(int ordinal, long fieldOffset, char[] buffer, int bufferOffset, int length);
		internal abstract long GetBytes(int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length);

		internal CommonDataReaderType DataReaderType
		{
			get { return this.m_dataReaderType; }
		}

		protected bool HasExceededEvalRowLimit
		{
			get
			{
				// A limit of zero turns the check off. Otherwise the property becomes true only
				// once the count is strictly greater than the limit.
				return LicFile.EvalBulkRowLimit != 0 && this.m_rowsRead > LicFile.EvalBulkRowLimit;
			}
		}

		internal virtual bool IsClosed
		{
			// The IDataReader and DataTable readers override this; the DataRow array reader always
			// reports open.
			get { return false; }
		}

		internal virtual void Close()
		{
			if (this.HasExceededEvalRowLimit)
			{
        throw CEM.BulkCopyEvalRowLimitExceeded();
			}
		}
	}// End CommonBulkReader
}
