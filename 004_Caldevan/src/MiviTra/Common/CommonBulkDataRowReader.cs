/*
 * Base for bulk readers backed by DataRows: column metadata comes from a DataTable, and values
 * come from whatever row a subclass's Read placed in m_currentRow. DataColumn keeps no precision,
 * scale or provider type, so the base-class defaults are returned for those. The typed getters
 * unbox the cell directly, while GetBytes and GetChars copy slices out of a byte array or a
 * string.
 */
using System.Data;

namespace MiviTra.Common
{
	/// <remarks>Common captures the implementation of a CommonBulkReader that is backed by some collection
	/// of DataRows.</remarks>
	internal abstract class CommonBulkDataRowReader : CommonBulkReader
	{
		protected readonly System.Data.DataTable m_table;
		protected System.Data.DataRow m_currentRow;
		/// <summary>
		/// -1 means the reader sits before the first row. Subclass Read methods advance it, and
		/// Close resets it.
		/// </summary>
		protected int m_currentRowIndex = -1;

		internal CommonBulkDataRowReader(System.Data.DataTable table)
		{
			this.m_table = table;
		}

		internal override int FieldCount
		{
			// Metadata reads go to m_table and so work before the first Read. The value getters
			// need m_currentRow, which only a successful Read sets.
			get { return this.m_table.Columns.Count; }
		}

		internal override System.Type GetFieldType(int ordinal)
		{
			return this.m_table.Columns[ordinal].DataType;
		}

		internal override bool AllowDBNull(int ordinal)
		{
			return this.m_table.Columns[ordinal].AllowDBNull;
		}

		internal override int GetMaxLength(int ordinal)
		{
			return this.m_table.Columns[ordinal].MaxLength;
		}

		internal override System.Int16 GetPrecision(int ordinal)
		{
			return DefaultPrecision;
		}

		internal override System.Int16 GetScale(int ordinal)
		{
			return DefaultScale;
		}

		internal override int GetProviderType(int ordinal)
		{
			return DefaultProviderType;
		}

		internal override int GetOrdinal(string name)
		{
			int result = this.m_table.Columns.IndexOf(name);
      // DataColumnCollection.IndexOf returns -1 for a name it cannot find.
      if (result == -1)
      {
        throw CEM.BulkSourceColumnNotFound(name);
      }
			return result;
		}

		internal override object GetValue(int ordinal)
		{
			return this.m_currentRow[ordinal];
		}

		internal override bool IsDBNull(int ordinal)
		{
			return this.m_currentRow.IsNull(ordinal);
		}

		internal override decimal GetDecimal(int ordinal)
		{
			// Each typed getter is a plain unboxing cast, so the cell must already hold exactly
			// that type. A null field (DBNull) throws InvalidCastException, so check IsDBNull
			// first.
			return (decimal)this.m_currentRow[ordinal];
		}

		internal override bool GetBoolean(int ordinal)
		{
			return (bool)this.m_currentRow[ordinal];
		}

		internal override System.Byte GetByte(int ordinal)
		{
			return (System.Byte)this.m_currentRow[ordinal];
		}

		internal override System.Int16 GetInt16(int ordinal)
		{
			return (System.Int16)this.m_currentRow[ordinal];
		}

		internal override System.Int32 GetInt32(int ordinal)
		{
			return (System.Int32)this.m_currentRow[ordinal];
		}

		internal override System.Int64 GetInt64(int ordinal)
		{
			return (System.Int64)this.m_currentRow[ordinal];
		}

		internal override string GetString(int ordinal)
		{
			return (string)this.m_currentRow[ordinal];
		}

		internal override System.DateTime GetDateTime(int ordinal)
		{
			return (System.DateTime)this.m_currentRow[ordinal];
		}

		internal override System.Double GetDouble(int ordinal)
		{
			return (System.Double)this.m_currentRow[ordinal];
		}

		internal override System.Single GetFloat(int ordinal)
		{
			return (System.Single)this.m_currentRow[ordinal];
		}

		internal override char GetChar(int ordinal)
		{
			return (char)this.m_currentRow[ordinal];
		}

		internal override long GetBytes(int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			byte[] inputBuffer = (byte[])this.m_currentRow[ordinal];
			if (buffer == null)
			{
				// A null buffer only asks for the total length; nothing is copied.
				return inputBuffer.Length;
			}
			else
			{
				if (fieldOffset > inputBuffer.Length)
				{
					throw CEM.BadFieldOffset();
				}
				// Example: for a 10-byte value with fieldOffset 4 and length 8, length is clamped
				// to 6, bytes 4 to 9 are copied to bufferOffset, and 6 is returned. With
				// fieldOffset 10 nothing is copied and 0 is returned; with 11 it throws. GetChars
				// below applies the same rules to a string.
				if (length > (inputBuffer.Length - fieldOffset))
				{
					length = (int)(inputBuffer.Length - fieldOffset);
				}
				System.Array.Copy(inputBuffer,(int)fieldOffset,buffer,bufferOffset,length);
				return length;
			}
		}

		internal override long GetChars(int ordinal, long fieldOffset, char[] buffer, int bufferOffset, int length)
		{
			string input = (string)this.m_currentRow[ordinal];
			if (buffer == null)
			{
				length = input.Length;
			}
			else
			{
				if (fieldOffset > input.Length)
				{
					throw CEM.BadFieldOffset();
				}
				if (length > (input.Length - fieldOffset))
				{
					length = (int)(input.Length - fieldOffset);
				}
				input.CopyTo((int)fieldOffset,buffer,bufferOffset,length);
			}
			return length;
		}

		internal override void Close()
		{
			// State is reset before base.Close, which can throw on the row limit, so the reader is
			// rewound even then.
			this.m_currentRowIndex = -1;
			this.m_currentRow = null;
			base.Close();
		}
	}// End CommonBulkDataRowReader
}
