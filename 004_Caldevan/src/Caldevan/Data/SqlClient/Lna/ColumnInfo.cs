namespace Caldevan.Data.SqlClient.Lna
{
	using System;
	using IO = System.IO;
	using StringBuilder = System.Text.StringBuilder;
	using Encoding = System.Text.Encoding;
	
	/// <summary> 
	/// Class used to represent a column in a QRS or External File table.
	/// </summary>
	internal class ColumnInfo:ParamDesc
	{
		/// <summary>
		/// Returns the display size of the column.  The display
		/// size is the number of characters required to display
		/// the column value as a string.
		/// </summary>
		/// <remarks>
		/// <p><b>Note:</b> for certain data types that are already
		/// returned as strings, the display size is the same as
		/// the length value (which, for these data types, is the
		/// size of the string representation of the data).
		/// </remarks>
		virtual internal int DisplaySize
		{
			get
			{
				return m_displaySize;
			}
			
		}
		/// <summary>
		/// Returns the length of column values in bytes. 
		/// </summary>
		virtual internal int Length
		{
			get
			{
				return m_length;
			}
			
		}
		/// <summary>Returns data attributes </summary>
		virtual internal int Attributes
		{
			get
			{
				return m_attributes;
			}
			
		}
		/// <summary>Returns/sets the label assigned to a column. </summary>
		virtual internal System.String ColumnLabel
		{
			get
			{
				return m_columnLabel;
			}
			
			set
			{
				m_columnLabel = value;
			}
			
		}
		/// <summary>
		/// Returns/sets the name of a column, or if the name is NULL,
		/// an empty string.
		/// </summary>
		virtual internal System.String ColumnName
		{
			get
			{
				return m_columnName;
			}
			
			set
			{
				m_columnName = value;
			}
			
		}
		/// <summary>Sets the column name and label. </summary>
		virtual internal System.String ColumnTags
		{
			set
			{
				m_columnName = value;
				m_columnLabel = value;
			}
			
		}
		/// <summary>Returns the name of the table containing the column.  </summary>
		virtual internal System.String TableName
		{
			get
			{
				return m_tableName;
			}
			
		}
		/// <summary>Returns the name of the owner of the column. </summary>
		virtual internal System.String OwnerName
		{
			get
			{
				return m_ownerName;
			}
			
		}
		/// <summary>
		/// Returns the name of the qualifier that contains the column.
		/// If the column is contained by a Btrieve file, the qualifier name is
		/// the name of the schema.
		/// </summary>
		virtual internal System.String QualifierName
		{
			get
			{
				return m_qualifierName;
			}
			
		}
		
		private int m_displaySize;
		private int m_length;
		private int m_attributes;
		private System.String m_columnLabel;
		private System.String m_columnName;
		private System.String m_tableName;
		private System.String m_ownerName;
		private System.String m_qualifierName;
		
		internal ColumnInfo()
		{
		}
		
		/// <summary>
		/// Builds a column from known metadata without reading the wire. The C binding and buffer
		/// size are not chosen here, so they stay as the ParamDesc defaults until selectBinding
		/// runs.
		/// </summary>
		internal ColumnInfo(short sqlType, int precision, short scale, short nullable, int displaySize, int length, int attr, System.String columnLabel, System.String columnName, System.String tableName, System.String ownerName, System.String qualifierName)
		{
			m_sqlDataType = sqlType;
			m_precision = precision;
			m_scale = scale;
			m_nullable = nullable;
			
			m_displaySize = displaySize;
			m_length = length;
			m_attributes = attr;
			m_columnLabel = columnLabel;
			m_columnName = columnName;
			m_tableName = tableName;
			m_ownerName = ownerName;
			m_qualifierName = qualifierName;
		}
		
		/// <summary>
		/// Reads one column descriptor. The field order must match the server's layout exactly:
		/// three Int32 sizes and attributes, the Int16 SQL type, the Int32 precision, two Int16
		/// values, then five strings in the response encoding.
		/// </summary>
		public override void  ReadFrom(LnaResponse res)
		{
			m_displaySize = res.ReadInt32();
			m_length = res.ReadInt32();
			m_attributes = res.ReadInt32();
			m_sqlDataType = res.ReadInt16();
			m_precision = res.ReadInt32();
			m_scale = res.ReadInt16();
			m_nullable = res.ReadInt16();
			m_columnLabel = res.ReadString(res.Encoding);
			m_columnName = res.ReadString(res.Encoding);
			m_tableName = res.ReadString(res.Encoding);
			m_ownerName = res.ReadString(res.Encoding);
			m_qualifierName = res.ReadString(res.Encoding);
			// The binding depends on both the SQL type and the attribute flags, so it can only be
			// chosen after every field above has been read.
			selectBinding();
		}
		
		/// <summary>
		/// Writes this column's binding: the C type as Int16, the Int32 buffer size, then an Int16
		/// flag that is 1 only when the size is 0. That flag pairs with HasLongData.
		/// </summary>
		public void  WriteBindingTo(LnaRequest req)
		{
			req.Write((System.Int16) m_cDataType);
			req.Write(m_maxSize);
			req.Write((System.Int16) ((m_maxSize == 0)?1:0));
		}
		
		public System.Object ReadValueFrom(LnaResponse res)
		{
			// A column with no buffer never has a length prefix in the row, so nothing is read
			// from the stream. Reading here would shift every following column out of step.
			if (m_maxSize <= 0)
			{
				// Short circuit for zero length columns
				return null;
			}
			// Every bound value starts with an Int32 byte count. The null and unbound markers
			// carry no payload after them.
			int sz = res.ReadInt32();
			if ((sz == LnaConstants.SQL_NULL_DATA) || (sz == LnaConstants.LNA_NO_BIND))
			{
				return null;
			}
			switch (System.Convert.ToInt32(m_cDataType))
			{
				
				
				case LnaConstants.SQL_C_CHAR: 
					return res.Encoding.GetString(res.ReadBytes(sz));
				
				case LnaConstants.SQL_C_LONG: 
					// Integer columns may arrive as 2 or 4 bytes. The sz prefix decides the read
					// width, so a 2-byte value is boxed as Int16, not Int32.
					return ((sz == 2) ? res.ReadInt16() : res.ReadInt32());
				
				case LnaConstants.SQL_C_ULONG: 
					return ((sz == 2) ? res.ReadInt16() : res.ReadInt32());
				
				case LnaConstants.SQL_C_ULONG_BINARY: 
					// The signed read is cast to an unsigned type, so the bit pattern is kept. For
					// example, a 4-byte -1 becomes 4294967295.
					return (System.UInt32) ((sz == 2) ? res.ReadInt16() : res.ReadInt32());
				
				case LnaConstants.SQL_C_SHORT: 
					return res.ReadInt16();
				
				case LnaConstants.SQL_C_USHORT: 
					return res.ReadInt16();
				
				case LnaConstants.SQL_C_USHORT_BINARY: 
					// A 2-byte -1 cast to UInt16 becomes 65535.
					return (System.UInt16) ((sz == 2) ? res.ReadInt16() : res.ReadInt32());
				
				case LnaConstants.SQL_C_FLOAT: 
					return (System.Single) res.ReadSingle();
				
				case LnaConstants.SQL_C_DOUBLE: 
					return (System.Double) res.ReadDouble();
				
				case LnaConstants.SQL_C_DATE: 
					{
						return res.ReadDate(); // DateTime object
					}
				
				case LnaConstants.SQL_C_TIME: 
					{
						// A time C type is returned as a TimeSpan only for true SQL_TIME columns.
						// Other SQL types with this binding get a DateTime instead.
						if (m_sqlDataType == LnaConstants.SQL_TIME)
						{
							return res.ReadTime(); // TimeSpan object
						}
						else
						{
							// arbitrary date for date-time
							return res.ReadTimeAsDateTime();
						}
					}
				
				case LnaConstants.SQL_C_GUID: 
					return res.ReadGuid(); // Guid object
				
				case LnaConstants.SQL_C_TIMESTAMP: 
					{
						// SQL_DATETIME timestamps are handed back as strings. All other timestamp
						// columns become DateTime values.
						if (m_sqlDataType == LnaConstants.SQL_DATETIME)
						{
							return res.ReadTimestampAsString();
						}
						else
						{
							return res.ReadTimestamp(); // DateTime object
						}
					}
				
				case LnaConstants.SQL_C_BINARY: 
					return res.ReadBytes(sz); // byte[] object
				
				case LnaConstants.SQL_C_BIT: 
					// Any non-zero Int16 reads as true.
					return ((res.ReadInt16() == 0)?false:true);
				
				case LnaConstants.SQL_C_UTINYINT: 
					// Both tiny-integer bindings read a signed byte and cast it to Byte, so -1
					// becomes 255.
					return (System.Byte) res.ReadSByte();
				
				case LnaConstants.SQL_C_TINYINT: 
					return (System.Byte) res.ReadSByte();
				
				case LnaConstants.Btr7_SQL_C_TINYINTSIGN: 
					return (System.Int16) res.ReadSByte();
				}
			
			// Reached only when the bound C type has no case above.
			throw PsqlException.create(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
		}
		
		/// <summary>
		/// Writes one parameter value as a length prefix followed by the payload, or as a special
		/// marker.
		/// </summary>
		public void  WriteValueTo(LnaRequest req, System.Object value_Renamed)
		{
			// values for numeric columns are sent as strings,
			// booleans are turned into their character equivalents 1 or 0
			if (value_Renamed != null)
			{
				// For numeric, decimal and bigint columns, non-null values are converted to text
				// here, before the C-type switch. A true value becomes "1" and a decimal 12.5
				// becomes "12.5".
				if ((m_sqlDataType == LnaConstants.SQL_NUMERIC) || (m_sqlDataType == LnaConstants.SQL_DECIMAL) || (m_sqlDataType == LnaConstants.SQL_BIGINT))
				{
					if (value_Renamed is System.Boolean)
					{
						value_Renamed = (System.Boolean) value_Renamed == true?"1":"0";
					}
					else
					{
						value_Renamed = value_Renamed.ToString();
					}
				}
			}
			// Null is checked after the numeric conversion. ToString on a non-null value gives a
			// string, so only a null input reaches this branch.
			if (value_Renamed == null)
			{
				req.Write(LnaConstants.SQL_NULL_DATA);
				return ;
			}
			// Long columns (size 0) send only a data-at-exec marker built from 8192. The value
			// itself is not written here.
			if (m_maxSize <= 0)
			{
				// Short circuit for zero length columns
				req.Write((System.Int32) LnaConstants.SQL_LEN_DATA_AT_EXEC(8192));
				return ;
			}
			int bytesWritten = 0;
			switch (System.Convert.ToInt32(m_cDataType))
			{
				
				case LnaConstants.SQL_C_CHAR: 
				{
					if (value_Renamed is System.Boolean)
					{
						value_Renamed = (System.Boolean) value_Renamed == true?"1":"0";
					}
					if (value_Renamed is System.String)
					{
						bytesWritten = ((System.String) value_Renamed).Length;
						// An empty string returns before anything is written, so no length or
						// marker goes out for this column.
						if (bytesWritten <= 0)
						{
							return ;
						}
						// truncate, leaving room for NULL character
						if (bytesWritten >= m_maxSize)
						{
							value_Renamed = req.ResizeStringToFit((System.String) value_Renamed, m_maxSize - 1);
						}
						req.WriteString((System.String) value_Renamed);
					}
					else
					{
						// Values that are not strings (and not booleans) are deferred with a
						// data-at-exec marker.
						req.Write((System.Int32) LnaConstants.SQL_DATA_AT_EXEC);
					}
					return ;
				}
				
				case LnaConstants.SQL_C_ULONG_BINARY: 
				case LnaConstants.SQL_C_ULONG: 
				case LnaConstants.SQL_C_LONG: 
				{
					// Fixed-width types write their byte length first. This prefix must match the
					// width of the payload that follows.
					req.Write((System.Int32) 4);
					if (value_Renamed is System.Boolean)
					{
						req.Write((System.Boolean) value_Renamed == true?(System.Int32) 1:(System.Int32) 0);
						return ; // boolean is special case for the fixed column types    
					}
					// Convert.ToInt32 throws for values outside the Int32 range or for non-numeric
					// text.
					req.Write(System.Convert.ToInt32(value_Renamed));
					return ;
				}
				
				case LnaConstants.SQL_C_USHORT_BINARY: 
				case LnaConstants.SQL_C_USHORT: 
				case LnaConstants.SQL_C_SHORT: 
				{
					req.Write((System.Int32) 2);
					if (value_Renamed is System.Boolean)
					{
						req.Write((System.Boolean) value_Renamed == true?(System.Int16) 1:(System.Int16) 0);
						return ; // boolean is special case for the fixed column types    
					}
					req.Write(System.Convert.ToInt16(value_Renamed));
					return ;
				}
				
				case LnaConstants.SQL_C_FLOAT: 
				{
					req.Write((System.Int32) 4);
					if (value_Renamed is System.Boolean)
					{
						req.Write((System.Boolean) value_Renamed == true?(System.Single) 1:(System.Single) 0);
						return ; // boolean is special case for the fixed column types    
					}
					req.Write(System.Convert.ToSingle(value_Renamed));
					return ;
				}
				
				
				case LnaConstants.SQL_C_DOUBLE: 
				{
					req.Write((System.Int32) 8);
					if (value_Renamed is System.Boolean)
					{
						req.Write((System.Boolean) value_Renamed == true?(System.Double) 1:(System.Double) 0);
						return ; // boolean is special case for the fixed column types    
					}
					req.Write(System.Convert.ToDouble(value_Renamed));
					return ;
				}
				
				
				case LnaConstants.SQL_C_DATE: 
				{
					// Date, time and timestamp prefixes are written as Int16, while the other
					// length prefixes in this method are Int32.
					req.Write((System.Int16) 6);
					// value_Renamed is a dateTime object
					req.WriteDate((DateTime) value_Renamed);
					return ;
				}
				
				case LnaConstants.SQL_C_TIME: 
				{
					req.Write((System.Int16) 6);
					// value_Renamed is a timespan object
					req.WriteTime((TimeSpan) value_Renamed);
					return ;
				}
				
				case LnaConstants.SQL_C_TIME_DATETIME: 
				{
					req.Write((System.Int16) 6);
					// value_Renamed is a datetime object
					req.WriteTimeAsDateTime((DateTime) value_Renamed);
					return ;
				}
				
				case LnaConstants.SQL_C_TIMESTAMP: 
				{
					req.Write((System.Int16) 16);
					// value_Renamed is a dateTime object
					req.WriteTimestamp((DateTime) value_Renamed);
					return ;
				}
				
				case LnaConstants.SQL_C_TIMESTAMP_DATETIME: 
				{
					req.Write((System.Int16) 16);
					// value_Renamed is a string
					req.WriteTimestampAsString((System.String) value_Renamed);
					return ;
				}
				
				case LnaConstants.SQL_C_GUID: 
				{
					req.Write((System.Int32) 16);
					// value_Renamed is Guid object
					req.WriteGuid((Guid) value_Renamed);
					return ;
				}
				
				case LnaConstants.SQL_C_BINARY: 
				{
					if (value_Renamed is System.Byte[])
					{
						bytesWritten = ((System.Byte[]) value_Renamed).Length;
						// An empty array returns with nothing written, in the same way as an empty
						// string.
						if (!(bytesWritten > 0))
						{
							return ;
						}
						// truncate
						if (bytesWritten >= m_maxSize)
						{
							req.WriteBytes((System.Byte[]) value_Renamed, m_maxSize);
						}
						else
						{
							req.WriteBytes((System.Byte[]) value_Renamed);
						}
					}
					else
					{
						req.Write((System.Int32) LnaConstants.SQL_DATA_AT_EXEC);
					}
					return ;
				}
				
				case LnaConstants.SQL_C_BIT: 
				{
					req.Write((System.Int32) 2);
					// Only a Boolean is accepted here. Any other type throws on the cast.
					req.Write((System.Int16) (((System.Boolean) value_Renamed == true)?1:0));
					return ;
				}
				
				case LnaConstants.SQL_C_TINYINT: 
				case LnaConstants.SQL_C_UTINYINT: 
				case LnaConstants.Btr7_SQL_C_TINYINTSIGN: 
				{
					req.Write((System.Int32) 1);
					System.IO.BinaryWriter tempBinaryWriter;
					// This goes through the BinaryWriter reference so that exactly one raw byte is
					// written. Convert.ToByte throws outside 0..255.
					tempBinaryWriter = req;
					tempBinaryWriter.Write(System.Convert.ToByte(value_Renamed));
					return ;
				}
				}
			
			throw PsqlException.create(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
		}

        /// <summary>
        /// True when the column has no buffer. Such columns are sent as data-at-exec and skipped
        /// when rows are read.
        /// </summary>
        public bool HasLongData()
        {
            return m_maxSize == 0;
        }
		
		public bool IsSigned()
		{
			if ((m_attributes & LnaConstants.SQL_COLUMN_UNSIGNED) != 0)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Columns with the unsigned attribute flag keep the base binding. Tiny, small and integer
		/// columns without the flag are rebound to the unsigned-binary C types with fixed 2- or
		/// 4-byte buffers.
		/// </summary>
		override protected internal void  selectBinding()
		{
			if ((m_attributes & LnaConstants.SQL_COLUMN_UNSIGNED) != 0)
			{
				base.selectBinding();
				return ;
			}
			
			switch (m_sqlDataType)
			{
				
				case LnaConstants.SQL_TINYINT: 
				case LnaConstants.SQL_SMALLINT: 
				{
					m_cDataType = LnaConstants.SQL_C_USHORT_BINARY;
					m_maxSize = 2;
					break;
				}
				
				case LnaConstants.SQL_INTEGER: 
				{
					m_cDataType = LnaConstants.SQL_C_ULONG_BINARY;
					m_maxSize = 4;
					break;
				}
				
				default: 
				{
					base.selectBinding();
					return ;
				}
				
			}
		}
	}
}
