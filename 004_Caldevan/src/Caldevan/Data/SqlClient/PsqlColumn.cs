/*
 * Holds one result-set column's metadata and turns it into the .NET type, provider type, sizes and
 * fetch-buffer layout the rest of the provider reads. The constructor switches on the native type
 * code to set these values, then flags computed columns and, for fixed-buffer types, allocates a
 * one-row byte buffer. allocateFetchArrayBuffer later resizes that buffer and the per-row length
 * array for a batch of rows, and CurrentRow selects which slot NativeDataOffset and
 * NativeDataLength address. The typed getters do not read that buffer: they check the define type,
 * fetch value i from the session cache and cast it.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Caldevan.Data.SqlClient.Lna;
using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// This class mirrors the column structure returned by the server.  This needs
	/// to be maintained over time, as the server may add new information
	/// to the column result.
	/// </summary>
	sealed internal class PsqlColumn
	{
		#region Constants
		
		internal const string footprint = "$Revision:   1.32.1.0  $";
		/// <summary>
		/// A column name holding any of these characters, or starting with "EXPR", is treated by
		/// checkForExpression as a computed column.
		/// </summary>
		private static readonly char[] m_expressionChars = { '\'', '|', '(', '+', '-', '/', '*' };
		
		#endregion

		#region Instance Variables

		/// <summary>
		/// Owns the value cache every getter reads, and is the object GetBytes locks.
		/// </summary>
		private PsqlSession m_session;
		/// <summary>
		/// One byte count per fetched row, indexed by m_currentRow; it is null until
		/// allocateFetchArrayBuffer runs, so NativeDataLength throws NullReferenceException before
		/// then.
		/// </summary>
		private int[] m_dataLength;
		/// <summary>
		/// Holds m_defineMaxLength bytes per row, and is created only when m_fixedBuffer is true,
		/// so it stays null for the 64-bit integer, BIT, tiny, short and integer types.
		/// </summary>
		private object m_data;
		/// <summary>
		/// Row slot within the fetch buffer; PsqlColumnCollection.setCurrentRow sets it on all
		/// columns at once, and it must stay below the row count last passed to
		/// allocateFetchArrayBuffer.
		/// </summary>
		private int m_currentRow;
		// PreDefine fields
		private bool m_fixedBuffer;
		private int m_charSetId;
		private int m_charSetForm;
		private PsqlDbType m_providerType;
		private short m_nativeType;
		private bool m_isLob;
		/// <summary>
		/// The same char array is handed to every column by
		/// PsqlColumnCollection.allocateArrayFetchBuffers, so columns share it.
		/// </summary>
		private char[] m_encodingBuffer;	// Convert non unicode to unicode.

		//
		// Define fields
		//
		private short m_defineType;
		private byte m_definePrecision;
		private short m_defineScale;
		/// <summary>
		/// Bytes reserved per row in the fetch buffer; this differs from m_columnSize, which is
		/// what callers see as the column's size.
		/// </summary>
		private int m_defineMaxLength;	// Max length of .NET data type.
		private int m_defineCharSetId;
		private int m_defineCharSetForm;

		//
		// Protected fields
		//
		private System.Type m_exposedType;
		private int m_columnSize;            // Max length for variables column data types.
		private byte m_precision;
		private short m_scale;
		private bool m_allowDBNull;         // nullable
		private bool m_isLong;
		private string m_baseSchemaName;    // Base schema name.
		private string m_baseTableName;     // Base table name.
		private string m_baseColumnName;    // Base column name.
		private bool m_isIdentity;
		private string m_columnName;        // Field name.
		private string m_sNativeTypeName;     // Name of native type.
		private bool m_isRowVersion;
		private bool m_isHidden;
		/// <summary>
		/// These flags keep the enum's default value until set through their properties or by
		/// checkForExpression.
		/// </summary>
		private	CommonTertiary m_isUnique;
		private	CommonTertiary m_isKeyColumn;
		private CommonTertiary m_isExpression;
		private	CommonTertiary m_isReadOnly;

		#endregion
	#region Constructor

		/// <summary>
		/// Some branches ignore maxLength: VARCHAR and CHAR take their length from precision, and
		/// codes -4 and -1 take their size from precision. A code with no case leaves the define
		/// length at 0, the exposed type null and the provider type at its default, so an empty
		/// buffer is allocated. name must not be null, because checkForExpression calls IndexOfAny
		/// on it.
		/// </summary>
		internal PsqlColumn(PsqlSession session, short nativeType, string name, int maxLength, int precision, short scale, bool fNullable, int charSetId, int charSetForm, bool signed) 
		{
			m_session = session; 
			m_fixedBuffer = true;

			if (fNullable == true) 
			{
				m_allowDBNull = true;
			}
			else 
			{
				m_allowDBNull = false;
			}
			
			m_isRowVersion = false;
			m_isIdentity = false;
			m_isHidden = false;
			
			m_columnName = name;
			m_baseColumnName = name;

			m_nativeType = nativeType;
			m_charSetId = charSetId;
			m_charSetForm = charSetForm;

			m_definePrecision = (byte)0;
			m_defineScale = 0;
			m_defineType = nativeType;
			// The define charset comes from the session rather than from charSetId, and its form
			// is fixed at 1.
			m_defineCharSetId = session.CurrentCharset;
			m_defineCharSetForm = 1;
			
			m_isLong = false;
			
			switch(nativeType) 
			{
				case 12:
					m_sNativeTypeName = "VARCHAR";
					m_providerType = PsqlDbType.VarChar;
					m_exposedType = typeof(string);
					
					// The length is taken from precision. A zero length still reserves 1 byte per
					// row, while m_columnSize stays 0.
					maxLength = precision;
					if(maxLength == 0)
						m_defineMaxLength = 1;
					else
						m_defineMaxLength = maxLength;

					// With charset id 2000 and form 2 the reported size is half the byte length: a
					// length of 40 gives a ColumnSize of 20, while 40 bytes stay reserved per row.
					if(charSetId == 2000 && charSetForm == 2)
						m_columnSize = maxLength / 2;
					else
						m_columnSize = maxLength;

					break;

				case 1:
					m_sNativeTypeName = "CHAR";
					m_providerType = PsqlDbType.Char;

					maxLength = precision;
					m_exposedType = typeof(string);
					if(maxLength == 0)
						m_defineMaxLength = 1;
					else
						m_defineMaxLength = maxLength;

					if(charSetId == 2000 && charSetForm == 2)
						m_columnSize = maxLength / 2;
					else
						m_columnSize = maxLength;
					
					// CHAR is read with VARCHAR's define type, so getters that test m_defineType
					// treat both alike; m_nativeType still holds 1.
					m_defineType = 12;
					
					break;
				
				// Codes 6 and 7 both map to Single with provider type Real; ColumnInfo keeps their
				// precision because Real is not in its zeroing list.
				case 6:
				case 7:
					m_sNativeTypeName = "FLOAT";
					m_defineType = 6;
					m_charSetId = 0;
					m_charSetForm = 0;
					m_columnSize = maxLength;
					m_defineMaxLength = maxLength;
					m_precision = (byte)precision;
					m_scale = 0;
					m_exposedType = typeof(System.Single);
					m_providerType = PsqlDbType.Real;
					break;

				case 8:
					m_sNativeTypeName = "DOUBLE";
					m_defineType = 8;
					m_charSetId = 0;
					m_charSetForm = 0;
					m_columnSize = maxLength;
					m_defineMaxLength = maxLength;
					m_precision = (byte)precision;
					m_scale = 0;
					m_exposedType = typeof(System.Double);
					m_providerType = PsqlDbType.Double;
					break;

				case 3:
					if (scale != 0) 
					{
						m_sNativeTypeName = "DECIMAL";
						m_defineType = 3;
						m_charSetId = 0;
						m_charSetForm = 0;
						m_columnSize = 17;
						m_defineMaxLength = 17;
						m_precision = (byte)precision;
						m_scale = scale;
						m_exposedType = typeof(System.Decimal);
						m_providerType = PsqlDbType.Decimal;

					    // This replaces the 17 set above, working from precision and the low bit
					    // of scale: precision 10 with scale 2 gives (10+1+0)/2+2 = 7, and with
					    // scale 3 gives (10+1+1)/2+2 = 8.
					    m_defineMaxLength = ((precision + 1 + (scale &1)) / 2) + 2;
					}
					else 
					{
						// With a zero scale the column becomes a 64-bit integer, and the sign flag
						// picks Int64 or UInt64; both turn off the fixed buffer.
						if (signed == true) 
						{
							m_fixedBuffer = false;
							m_sNativeTypeName = "BIGINT";
							m_defineType = -5;
							m_charSetId = 0;
							m_charSetForm = 0;
							// Signed DECIMAL reports one less than maxLength, so 20 gives 19,
							// while 17 bytes are reserved per row.
							m_columnSize = maxLength - 1;
							m_defineMaxLength = 17;
							m_precision = (byte)precision;
							m_scale = scale;
							m_exposedType = typeof(System.Int64);
							m_providerType = PsqlDbType.BigInt;
						} 
						else 
						{
							m_sNativeTypeName = "UBIGINT";
							m_defineType = -5;
							m_charSetId = 0;
							m_charSetForm = 0;
							m_fixedBuffer = false;
							// Unsigned DECIMAL derives size, define length and precision from
							// maxLength: 20 gives ColumnSize 18, 18 reserved bytes and precision
							// 16, and the precision argument is not used.
							m_columnSize = maxLength - 2;
							m_defineMaxLength = maxLength - 2;
							m_precision = (byte)(maxLength - 4);
							m_scale = scale;
							m_exposedType = typeof(System.UInt64);
							m_providerType = PsqlDbType.UBigInt;
						}

					}
					break;
				case 2:
					if (scale != 0) 
					{
						m_sNativeTypeName = "NUMBER";
						m_defineType = 2;
						m_charSetId = 0;
						m_charSetForm = 0;
						m_columnSize = 17;

						m_defineMaxLength = 17;
						m_precision = (byte)precision;
						m_scale = scale;
						m_exposedType = typeof(System.Decimal);
						m_providerType = PsqlDbType.Numeric;

					    // Same sizing as the DECIMAL branch, replacing the 17 set just above.
					    m_defineMaxLength = ((precision + 1 + (scale &1)) / 2) + 2;
					}
					else 
					{
						if (signed == true) 
						{
							m_fixedBuffer = false;
							m_sNativeTypeName = "BIGINT";
							m_defineType = -5;
							m_charSetId = 0;
							m_charSetForm = 0;
							// Unlike the DECIMAL branch, NUMBER with zero scale keeps maxLength
							// unchanged and leaves m_precision at 0.
							m_columnSize = maxLength;
							m_defineMaxLength = 17;
							m_scale = scale;
							m_exposedType = typeof(System.Int64);
							m_providerType = PsqlDbType.BigInt;
						} 
						else 
						{
							m_sNativeTypeName = "UBIGINT";
							m_defineType = -5;
							m_charSetId = 0;
							m_charSetForm = 0;
							m_fixedBuffer = false;
							m_columnSize = maxLength;
							m_defineMaxLength = maxLength;
							m_scale = scale;
							m_exposedType = typeof(System.UInt64);
							m_providerType = PsqlDbType.UBigInt;
						}
					}
					break;
				case 9:
					m_sNativeTypeName = "DATE";
					m_precision = 19;
					m_scale = 0;
					m_exposedType = typeof(System.DateTime);
					m_providerType = PsqlDbType.Date;
					m_defineMaxLength = 7;
					m_columnSize = maxLength;
					break;
				case 10:
				case 14:
					m_sNativeTypeName = "TIME";
					// Precision counts 19 characters, plus one more and the scale digits when
					// scale is positive: scale 3 gives 23, scale 0 gives 19.
					m_precision = (byte)(19 + ((scale > 0) ? 1 : 0) + scale);
					m_scale = scale;

					// A TimeType of 0 exposes TimeSpan, and any other value exposes DateTime.
					if (m_session.TimeType == 0)
						m_exposedType = typeof(System.TimeSpan);
					else
						m_exposedType = typeof(System.DateTime);

					m_providerType = PsqlDbType.Time;
					m_defineMaxLength = 7;
					m_columnSize = maxLength;
					break;
				case -11:
					m_sNativeTypeName = "UNIQUEIDENTIFIER";
					m_precision = 0;
					m_scale = 0;
					m_exposedType = typeof(System.Guid);
					m_providerType = PsqlDbType.Guid;
					m_defineMaxLength = 16;
					m_columnSize = 16;
					break;
				case 11:
				case 13:
				{
					m_sNativeTypeName = "TIMESTAMP";
					m_precision = (byte)(19 + ((scale > 0) ? 1 : 0) + scale);
					m_scale = scale;

					// Only a ts_as_string value of 1 exposes timestamps as strings; any other
					// value yields DateTime.
					if (m_session.ts_as_string == 1) {
						m_exposedType = typeof(string);
					} else {
						m_exposedType = typeof(DateTime);
					}
					m_providerType = PsqlDbType.Timestamp;
					m_defineMaxLength = 11;
					m_columnSize = maxLength;
					break;
				}
				case -7:
					m_sNativeTypeName = "BIT";
					m_exposedType = typeof(bool);
					m_providerType = PsqlDbType.Bit;
					m_columnSize = precision;
					m_defineMaxLength = 1;
					m_fixedBuffer = false;
					m_precision = (byte)precision;
					break;
				// Both variants reserve 32767 bytes with no fixed buffer, so that length only
				// feeds offsets and PsqlColumnCollection.getRowSize.
				case -6:
					if (signed == true) 
					{
						m_sNativeTypeName = "TINYINT";
						m_exposedType = typeof(sbyte);
						m_providerType = PsqlDbType.TinyInt;
						m_columnSize = 32767;
						m_defineMaxLength = 32767;
						m_fixedBuffer = false;
					} 
					else 
					{
						m_sNativeTypeName = "UTINYINT";
						m_exposedType = typeof(byte);
						m_providerType = PsqlDbType.UTinyInt;
						m_columnSize = 1;
						m_defineMaxLength = 32767;
						m_fixedBuffer = false;
						m_precision = (byte)precision;
					}
					break;

				case 5:
					if (signed == true) 
					{
						m_sNativeTypeName = "SHORT";
						m_exposedType = typeof(System.Int16);
						m_providerType = PsqlDbType.SmallInt;
						m_columnSize = maxLength;
						m_defineMaxLength = maxLength;
						m_fixedBuffer = false;
						m_definePrecision = (byte)precision;
						m_precision = (byte)precision;
					} 
					else 
					{
						m_sNativeTypeName = "USHORT";
						m_exposedType = typeof(System.UInt16);
						m_providerType = PsqlDbType.USmallInt;
						m_columnSize = int.MaxValue;
						m_defineMaxLength = int.MaxValue;
						m_fixedBuffer = false;
						m_definePrecision = (byte)precision;
					}
					break;

				case 4:
					if (signed == true) 
					{
						m_sNativeTypeName = "INTEGER";
						m_exposedType = typeof(int);
						m_providerType = PsqlDbType.Integer;
						m_columnSize = maxLength;
						m_defineMaxLength = maxLength;
						m_precision = (byte)precision;
						m_fixedBuffer = false;
					} 
					else 
					{
						m_sNativeTypeName = "INTEGER";
						m_exposedType = typeof(System.UInt32);
						m_providerType = PsqlDbType.UInteger;
						m_columnSize = maxLength;
						m_defineMaxLength = int.MaxValue;
						m_fixedBuffer = false;
					}
					break;

				// The size comes from precision, while the per-row define length is a fixed 86
				// bytes whatever the column's size.
				case -4:
					m_sNativeTypeName = "BCLOB";
					m_providerType = PsqlDbType.LongVarBinary;
					m_exposedType = typeof(byte[]);
					m_columnSize = precision; // Maximum length of column data in bytes...
					m_defineMaxLength = 86;
					m_isLong = true;
					m_isLob = true;
					break;
				
				// Codes -2 and -3 take their size from maxLength and report provider type Binary,
				// so PsqlColumnCollection.isLongDataInResult does not count them as long, although
				// m_isLong is set.
				case -2:
				case -3:
					m_sNativeTypeName = "BCLOB";
					m_providerType = PsqlDbType.Binary;
					m_exposedType = typeof(byte[]);
					m_columnSize = maxLength; // Maximum length of column data in bytes...
					m_defineMaxLength = 86;
					m_isLong = true;
					m_isLob = true;
					m_precision = (byte)precision;
					break;
				
				// A fixed 500000 bytes are reserved per row; ColumnSize is the precision argument.
				case -1:
					m_sNativeTypeName = "LONGVARCHAR";
					m_exposedType = typeof(string);
					m_providerType = PsqlDbType.LongVarChar;
					m_columnSize = precision; // Maximum length of column data in characters...
					m_defineMaxLength = 500000;
					m_isLong = true;
					m_isLob = true;
					break;				
			}

			// This runs after the name and type are set; for a computed column it clears both
			// names and marks the column read-only.
			checkForExpression();

			// One-row buffer; allocateFetchArrayBuffer replaces it once the row count is known.
			if(m_fixedBuffer)
				m_data = new byte[m_defineMaxLength];
		}
		#endregion

			#region Properties
		/// <summary>
		/// Builds a new PsqlColumnInfo on every call. MaxLength is the define length, not the
		/// length passed to the constructor, and precision and scale are reported as 0 for Float,
		/// Double, BigInt and UBigInt.
		/// </summary>
		internal PsqlColumnInfo ColumnInfo
		{
			get
			{
				PsqlColumnInfo ci = new PsqlColumnInfo();
				ci.ColumnName = m_columnName;
				ci.NativeType = m_nativeType;
				ci.MaxLength = m_defineMaxLength;
				ci.CharSetForm = m_charSetForm;
				ci.CharSetId = m_charSetId;

				byte precision = m_precision;
				short scale = m_scale;

				switch (m_providerType)
				{
					case PsqlDbType.Float:
					case PsqlDbType.Double:
					case PsqlDbType.BigInt:
					case PsqlDbType.UBigInt:
						precision = 0;
						scale = 0;
						break;
				}


				ci.Precision = precision;
				ci.Scale = scale;
				ci.Nullable = m_allowDBNull;

				return ci;
			}
		}

		internal string BaseSchemaName 
		{
			get { return m_baseSchemaName; }
			set { m_baseSchemaName = value; }
		}

		internal string BaseTableName 
		{
			get { return m_baseTableName; }
			set { m_baseTableName = value; }
		}

		internal string ColumnName
		{
			get { return m_columnName; }
		}
		internal int NativeDataOffset
		{
			// Byte offset of the current row's slot in m_data: row 3 with a define length of 7
			// starts at 21.
			get { return m_currentRow * m_defineMaxLength;}
		}

		internal int NativeDataLength
		{
			get { return m_dataLength[m_currentRow]; }
			set { m_dataLength[m_currentRow] = value; }
		}
		internal int CurrentRow
		{
			get {return m_currentRow;}
			set {m_currentRow = value;}
		}
		internal bool FixedBuffer
		{
			get {return m_fixedBuffer;}
		}
		internal int CharSetId
		{
			get {return m_charSetId;}
			set {m_charSetId = value;}
		}
		internal int CharSetForm
		{
			get {return m_charSetForm;}
			set {m_charSetForm = value;}
		}
		internal short DefineType
		{
			get {return m_defineType;}
		}
		internal byte DefinePrecision
		{
			get {return m_definePrecision;}
		}
		internal short DefineScale
		{
			get {return m_defineScale;}
		}
		internal int DefineMaxLength
		{
			get {return m_defineMaxLength;}
		}
		internal int DefineCharSetId
		{
			get {return m_defineCharSetId;}
		}
		internal int DefineCharSetForm
		{
			get {return m_defineCharSetForm;}
		}
		internal PsqlDbType ProviderType
		{
			get {return m_providerType;}
		}
		internal bool IsLob
		{
			get {return m_isLob;}
		}
		internal char[] EncodingBuffer
		{
			get {return m_encodingBuffer;}
			set {m_encodingBuffer = value;}
		}
		internal string NativeTypeName 
		{
			get {return m_sNativeTypeName;}
		}
		internal bool IsRowVersion
		{
			get {return m_isRowVersion;}
		}
		internal bool IsHidden
		{
			get {return m_isHidden;}
			set {m_isHidden = value;}
		}
		internal CommonTertiary IsReadOnly
		{
			get {return m_isReadOnly;}
			set {m_isReadOnly = value;}
		}
		/// <summary>
		/// Only Char and VarChar need conversion room, sized to ColumnSize; every other type
		/// returns 0.
		/// </summary>
		internal int MaxCharsNeededForEncoding
		{
			get 
			{
				switch (m_providerType)
				{
					case PsqlDbType.Char:
					case PsqlDbType.VarChar:
						return m_columnSize;
				}
				return 0;
			}
		}
	#endregion

			#region Public methods

		/// <summary>
		/// Reads value i from the session's cache, not from this column's buffer; m_currentRow
		/// plays no part here.
		/// </summary>
		internal object getData( int i ) 
		{
			return m_session.m_cache.GetObject( i );
		}
		
		internal bool isNull( int i ) 
		{
			// Compares the value in the session cache with DBNull.Value.
			return ( getData( i ) == System.DBNull.Value );
		}

		/// <summary>
		/// Returns the copied length, or the full length when the buffer is null.
		/// </summary>
		internal long getChars( int i, long fieldOffset, char[] buffer, int bufferOffset, int length )
		{
			// For a long column whose cached data type is -1 the text is read as a string, and
			// length is capped first at the string length and then at what follows fieldOffset: 10
			// chars from offset 4 with length 8 copies 6.
			object retVal = getData( i );
			if( retVal is LongDataReader )
			{
				
				if( m_session.m_cache.ColInfoSet.GetItem( i ).m_sqlDataType != -1 )
				{
					retVal = ( (LongDataReader) retVal ).GetBytes();
				}
				else
				{
					string myStr = ( (LongDataReader) retVal ).GetString();
					char[] myData = myStr.ToCharArray( ); 
					if (myData.Length < length)
						length = myData.Length;
					if ((myData.Length - fieldOffset) < length)
						length = (myData.Length - ((int)fieldOffset));
					if (buffer != null)
						Array.Copy( myData, fieldOffset, buffer, bufferOffset, length );
					else 
						return myData.Length;
					return length;
				}
			}
			else
			{
				// Other values are copied from their ToString text; length is capped at what
				// follows fieldOffset only when a buffer is given.
				char[] myData = retVal.ToString().ToCharArray();
				if (buffer != null)
				{
					if ((myData.Length - fieldOffset) < length)
						length = (myData.Length - ((int)fieldOffset));
					Array.Copy( myData, fieldOffset, buffer, bufferOffset, length );
					return length;
				}
				return myData.Length;
			}

			return 0;
		}

		internal long GetBytes( int i, long fieldOffset, byte[] buffer, int bufferOffset, int length )
		{

			long bytes = 0;
			// The session stays locked for the whole read and is released in finally, even when
			// the copy throws.
			System.Threading.Monitor.Enter(m_session);
			try
			{
				switch (m_providerType) 
				{
					case PsqlDbType.LongVarBinary:
					case PsqlDbType.LongVarChar:
						break;
					default:
					{
						byte[] tempbuffer = null;

						tempbuffer = (byte[]) getData( i );
						
						// A null buffer returns the total byte count without copying.
						if (buffer == null)
							return tempbuffer.Length;
						
						// An offset equal to the length passes and copies 0 bytes; only a larger
						// offset throws.
						if (fieldOffset > tempbuffer.Length)
							throw new System.ArgumentException("Field offset is greater than length");
							

						// Copy length is capped at what follows fieldOffset: a 16-byte value read
						// from offset 10 with length 8 copies 6 bytes.
						if ((length) > tempbuffer.Length - (int)fieldOffset)
							length = tempbuffer.Length - (int) fieldOffset;

						Array.Copy(tempbuffer, (int)( fieldOffset), buffer, bufferOffset, length );

						return (long) length;
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(m_session);
			}

			return bytes;
		}

		internal int getProviderType()
		{
			return (int)m_providerType;
		}

		internal Decimal getDecimal( int i )
		{
			// Only define types 3 and 2 pass, so zero-scale NUMBER or DECIMAL columns, defined as
			// -5, throw. Unboxing needs the exact stored type, so a cached value of another
			// numeric type still throws InvalidCastException.
			if(m_defineType != 3 && m_defineType != 2)
				throw  CEM.InvalidCast();
			Decimal retValue = (Decimal)getData( i );
			return retValue;
		}

		internal double getDouble( int i )
		{
			if(m_defineType != 3 && m_defineType != 8)
				throw  CEM.InvalidCast();
			double retValue = (double)getData( i );
			return retValue;
		}

		internal float getFloat( int i )
		{
			if(m_defineType != 3 && m_defineType != 6)
				throw  CEM.InvalidCast();
			float retValue = (float)getData( i );
			return retValue;
		}

		internal Int64 getInt64( int i )
		{
			// A boxed Int64 or UInt64 is returned; any other cached object, DBNull included,
			// yields 0.
			if (m_defineType != -5 && m_defineType != 3 && m_defineType != -18) 
			{
				throw  CEM.InvalidCast();
			}

			Int64 retValue = 0;
			UInt64 retValue64 = 0;
			object o = getData(i);

			if (o is System.Int64)
			{
				retValue = (Int64)o;

				return retValue;
			}
			else if (o is System.UInt64)
			{
				retValue64 = (UInt64)o;

				return (Int64)retValue64;
			}

			return retValue;
		}

		internal Int32 getInt32( int i )
		{

			// Only define types 3 and 4 pass, so SHORT and CHAR columns throw. Int32, UInt32 and
			// Decimal values are converted, and anything else returns 0.
			if( m_defineType != 3 && m_defineType != 4)
				throw  CEM.InvalidCast();
			
			Int32	retValue = 0;
			UInt32	retValue32 = 0;
			object	o = getData(i);

			if (o is System.Int32)
			{
				retValue = (Int32)getData(i);
				return retValue;
			}
			else if (o is System.UInt32)
			{
				retValue32 = (UInt32)getData(i);
				return (Int32)retValue32;
			}
			else if (o is System.Decimal)
			{
				// Decimal.ToInt32 drops the fraction, so 12.9 becomes 12, and throws
				// OverflowException outside the Int32 range.
				return Decimal.ToInt32((Decimal)o);
			}

			return retValue;
		}

		internal Int16 getInt16( int i )
		{
			if ( m_defineType != 5)
				throw  CEM.InvalidCast();
			Int16 retValue = (Int16)getData( i );
			return retValue;
		}

		/// <summary>
		/// Unlike the other getters this checks no define type; any cached object that is not a
		/// string, DBNull included, makes the cast throw InvalidCastException.
		/// </summary>
		internal string getString( int i )
		{
			object retVal  = m_session.m_cache.GetObject( i );
			return (string)retVal;
		}

		private string getString2( int i )
		{
			string retString;
			object retVal = getData( i );

			System.Console.Out.WriteLine(retVal.GetType().ToString());
			if( retVal is String )
			{
				retString = (string) retVal;
			}
			else if( retVal is byte[] )
			{
				byte[] binBuffer = (byte[]) retVal;
				retString = "0x" + CommonUtility.BytesToString( binBuffer, binBuffer.Length );
			}
			else  if( retVal is DBNull )
			{
				throw CEM.InvalidCast();
			}
			else
			{
				System.Console.Out.WriteLine("else");
				retString = retVal.ToString();
			}
			return retString;
		}

		internal bool getBoolean( int i )
		{
			// No define-type check; unboxing throws InvalidCastException for any cached object
			// that is not a bool.
			bool retValue = (bool)getData( i );
			return retValue;
		}

		internal byte getByte( int i )
		{
			// A boxed byte is returned directly; anything else goes through Convert.ToByte, which
			// throws OverflowException outside 0 to 255 and InvalidCastException for DBNull.
			object retValue = getData( i );
			if (retValue is byte)
				return (byte)retValue;
			return Convert.ToByte(retValue);
		}

		internal char getChar( int i )
		{
			char retValue = (char)getData( i );
			return retValue;
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// PsqlColumnCollection.allocateArrayFetchBuffers calls this on each column when the row
		/// count changes. Fixed-buffer columns get the define length times the row count, so 7
		/// bytes for 100 rows is 700; each call makes new arrays and drops earlier data and
		/// lengths.
		/// </summary>
		internal void allocateFetchArrayBuffer(int fetchArrayRows, char[] encodingBuffer)
		{
			if(m_fixedBuffer)
				m_data = new byte[m_defineMaxLength * fetchArrayRows];
			m_dataLength = new int[fetchArrayRows];

			m_encodingBuffer = encodingBuffer;
		}

			#endregion
		internal void checkForExpression()
		{
			// One quote, bar, bracket, plus, hyphen, slash or star anywhere in the name is enough,
			// so "PRICE*QTY" and "A-B" both count.
			if(m_columnName.IndexOfAny(m_expressionChars) >= 0 || m_columnName.StartsWith("EXPR"))
			{
				m_isExpression = CommonTertiary.TRUE;
				// If this is an expression, then it is automatically READ_ONLY
				m_isReadOnly = CommonTertiary.TRUE;
				// With both names blanked, ColumnName returns an empty string and
				// PsqlColumnCollection.IndexOf no longer finds the column by its original name.
				m_baseColumnName	= "";
				m_columnName		= "";
			}
		}
		internal bool IsIdentity 
		{
			set { m_isIdentity = value; }
		}

		internal string BaseColumnName
		{
			get {
				// Computed columns return null; others return m_columnName.
				if (m_isExpression == CommonTertiary.TRUE)	// we don't have a basecolumn
					return null;
				else
					return m_columnName;
			}
		}

		internal CommonTertiary IsExpression
		{
			get { return m_isExpression; }
			set { m_isExpression = value; }
		}

		internal bool AllowDBNull
		{
			get { return m_allowDBNull; }
		}

		internal int ColumnSize
		{
			get { return m_columnSize; }
			set { m_columnSize = value; }
		}

		internal byte Precision
		{
			get { return m_precision; }
		}

		internal short Scale
		{
			get { return m_scale; }
		}

		internal System.Type ExposedType
		{
			get { return m_exposedType; }
		}
		internal bool IsLong
		{
			get { return m_isLong; }
		}
		internal CommonTertiary IsKeyColumn
		{
			get { return m_isKeyColumn; }
			set { m_isKeyColumn = value; }
		}
		internal CommonTertiary IsUnique
		{
			get { return m_isUnique; }
			set { m_isUnique = value; }
		}
	}
}
