/*
 * Adapts an IDataReader to the CommonBulkReader contract. Field values and typed getters pass
 * straight through to the wrapped reader. Column facets such as nullability, size, precision,
 * scale and provider type come from the reader's schema table, which is loaded on first use and
 * cached; the base-class defaults are returned whenever that table, the facet column or the value
 * is missing. Read also counts rows into m_rowsRead so the base class can apply its row limit.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;

namespace MiviTra.Common
{
	/// <remarks>Implementation of the CommonBulkReader just wrapping an IDataReader.</remarks>
	internal sealed class CommonBulkDataReaderReader : CommonBulkReader
	{
		private IDataReader m_reader;
		/// <summary>
		/// Filled lazily by GetSchemaTableValue. It stays null while GetSchemaTable returns null,
		/// so each later lookup asks the reader again.
		/// </summary>
		private DataTable m_schemaTable;

		internal CommonBulkDataReaderReader(System.Data.IDataReader reader, CommonDataReaderType dataReaderType)
		{
			this.m_dataReaderType = dataReaderType;
			this.m_reader = reader;
		}

		/// <summary>
		/// DataReaderType then yields CommonDataReaderType.Unknown.
		/// </summary>
		internal CommonBulkDataReaderReader(System.Data.IDataReader reader) : this(reader, CommonDataReaderType.Unknown )
		{
		}

		internal override int FieldCount
		{
			get { return this.m_reader.FieldCount; }
		}

		internal override System.Type GetFieldType(int ordinal)
		{
			return this.m_reader.GetFieldType(ordinal);
		}

		/// <summary>Retrieve specific data from the data reader's schema table.</summary>
		/// <param name="rowOrdinal">ordinal of the row (column) in the schema table.</param>
		/// <param name="facetName">name of the column in the schema table.</param>
		/// <returns>The value, or null if the information is not available.</returns>
		private object GetSchemaTableValue(int rowOrdinal, string facetName)
		{
			if (this.m_schemaTable == null)
			{ // Retrieve the schema table on first time through, store it in the instance.
				this.m_schemaTable = this.m_reader.GetSchemaTable();
				if (this.m_schemaTable == null)
				{ // Null implies schema not available, nothing more to do.
					return null;
				}
			}

			// The schema table has one row per result column, so rowOrdinal is the field ordinal.
			// An ordinal past the row count makes the DataRowCollection indexer throw rather than
			// return null.
			DataRow facetRow = this.m_schemaTable.Rows[rowOrdinal];
			// The DataColumnCollection string indexer gives null for an unknown name. A provider
			// whose schema table lacks the facet therefore gets the caller's default instead of an
			// exception.
			DataColumn facetColumn = this.m_schemaTable.Columns[facetName];
			if (facetColumn == null)
			{
				return null;
			}
			object valueObj = facetRow[facetColumn];

			// Null and DBNull are folded into null, so the typed helpers below have one absent
			// case to map to their default.
			if (valueObj == null || valueObj == System.DBNull.Value)
			{
				return null;
			}
			return valueObj;
		}

		private bool GetSchemaTableValueAsBool(int rowOrdinal, string facetName, bool defaultValue)
		{
			object valueObj = this.GetSchemaTableValue(rowOrdinal, facetName);
			if (valueObj == null)
			{
				return defaultValue;
			}
			// The unboxing cast needs the stored value to be boxed as exactly this type, or it
			// throws InvalidCastException; the Int32 and Int16 helpers follow the same rule.
			bool value = (bool)valueObj;
			return value;
		}

		private int GetSchemaTableValueAsInt32(int rowOrdinal, string facetName, int defaultValue)
		{
			object valueObj = this.GetSchemaTableValue(rowOrdinal, facetName);
			if (valueObj == null)
			{
				return defaultValue;
			}
			int value = (int)valueObj;
			return value;
		}

		private System.Int16 GetSchemaTableValueAsInt16(int rowOrdinal, string facetName, System.Int16 defaultValue)
		{
			object valueObj = this.GetSchemaTableValue(rowOrdinal, facetName);
			if (valueObj == null)
			{
				return defaultValue;
			}
			System.Int16 value = (System.Int16)valueObj;
			return value;
		}

		internal override bool AllowDBNull(int ordinal)
		{
			// With no schema information a column is reported as nullable.
			return this.GetSchemaTableValueAsBool(ordinal, SchemaTableColumn.AllowDBNull, true);
		}

		internal override int GetMaxLength(int ordinal)
		{
			// Example: if a schema row has ColumnSize 50, this returns 50; if ColumnSize is
			// DBNull, it returns DefaultMaxLength, -1.
			return this.GetSchemaTableValueAsInt32(ordinal, SchemaTableColumn.ColumnSize, DefaultMaxLength);
		}

		internal override System.Int16 GetPrecision(int ordinal)
		{
			return this.GetSchemaTableValueAsInt16(ordinal, SchemaTableColumn.NumericPrecision, DefaultPrecision);
		}

		internal override System.Int16 GetScale(int ordinal)
		{
			return this.GetSchemaTableValueAsInt16(ordinal, SchemaTableColumn.NumericScale, DefaultScale);
		}

		internal override int GetProviderType(int ordinal)
		{
			return this.GetSchemaTableValueAsInt32(ordinal, SchemaTableColumn.ProviderType, DefaultProviderType);
		}

		internal override bool IsClosed
		{
			get { return this.m_reader.IsClosed; }
		}

		/// <summary>
		/// Only the base row-limit check runs; this method does not close the wrapped reader.
		/// </summary>
		internal override void Close()
		{
			base.Close();
		}

		internal override int GetOrdinal(string name)
		{
			try
			{
				return this.m_reader.GetOrdinal(name);
			}
			catch (System.IndexOutOfRangeException exception)
			{
        // The wrapped reader reports an unknown name as IndexOutOfRangeException. It is turned
        // into the bulk-copy column error, which receives the name and the caught exception.
        throw CEM.BulkSourceColumnNotFound(name, exception);
			}
		}

		internal override bool Read()
		{
			// The limit is checked before reading, so once m_rowsRead has passed it no more rows
			// are pulled from the wrapped reader.
			if (this.HasExceededEvalRowLimit)
			{
				return false;
			}
			else
			{
				if (this.m_reader.Read())
				{
					// Only successful reads are counted; HasExceededEvalRowLimit and Close compare
					// this count with the limit.
					this.m_rowsRead++;
					return true;
				}
				return false;
			}
		}

		internal override object GetValue(int ordinal)
		{
			return this.m_reader.GetValue(ordinal);
		}

		internal override bool IsDBNull(int ordinal)
		{
			return this.m_reader.IsDBNull(ordinal);
		}

		internal override decimal GetDecimal(int ordinal)
		{
			return this.m_reader.GetDecimal(ordinal);
		}

		internal override bool GetBoolean(int ordinal)
		{
			return this.m_reader.GetBoolean(ordinal);
		}

		internal override System.Byte GetByte(int ordinal)
		{
			return this.m_reader.GetByte(ordinal);
		}

		internal override System.Int16 GetInt16(int ordinal)
		{
			return this.m_reader.GetInt16(ordinal);
		}

		internal override System.Int32 GetInt32(int ordinal)
		{
			return this.m_reader.GetInt32(ordinal);
		}

		internal override System.Int64 GetInt64(int ordinal)
		{
			return this.m_reader.GetInt64(ordinal);
		}

		internal override string GetString(int ordinal)
		{
			return this.m_reader.GetString(ordinal);
		}

		internal override System.DateTime GetDateTime(int ordinal)
		{
			return this.m_reader.GetDateTime(ordinal);
		}

		internal override System.Double GetDouble(int ordinal)
		{
			return this.m_reader.GetDouble(ordinal);
		}

		internal override System.Single GetFloat(int ordinal)
		{
			return this.m_reader.GetFloat(ordinal);
		}

		internal override char GetChar(int ordinal)
		{
			return this.m_reader.GetChar(ordinal);
		}

		internal override long GetBytes(int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			return this.m_reader.GetBytes(ordinal, fieldOffset, buffer, bufferOffset, length);
		}

		internal override long GetChars(int ordinal, long fieldOffset, char[] buffer, int bufferOffset, int length)
		{
			return this.m_reader.GetChars(ordinal, fieldOffset, buffer, bufferOffset, length);
		}
	}
}
