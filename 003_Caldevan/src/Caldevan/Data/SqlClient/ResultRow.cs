/*
 * Holds one result column's metadata (type codes, precision, scale, ordinal, flags and sort
 * orders) together with buffers for per-row lengths and values. The typed getters read values
 * through the owning command's activeCursor by the position passed in. Most of them first check
 * sqlType against the codes they accept and throw InvalidCast otherwise. Initialize must run
 * before CurrentLength is used, because it allocates the lengths array that currentRow indexes.
 * GetBytes copies part of a byte-array value while holding a lock on the server connection.
 */
using System;

using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
	internal sealed class ResultRow
	{
            internal const string RevisionTag = "$Revision$";

            private ServerConnection serverConnection;
            private PsqlCommand command;
            private int[] lengths;
            private object value;
            private int currentRow;
            private bool isLob;
            private PsqlDbType dbType;
            private short displaySize;
            private bool isFixedString;
            private char[] valueBuffer;
            private short sqlType;
            private byte precision;
            private short scale;
            private int bufferSize;
            private System.Type netType;
            private int ordinal;
            private byte bulkCopyType;
            private short size;
            private bool isKey;
            private bool isAutoIncrement;
            private string sourceName;
            private string tableName;
            private string expression;
            private bool isHidden;
            private string columnName;
            private string baseTableName;
            private bool isUpdatable;
            private bool updatable;
            private SortOrder primaryOrder;
            private SortOrder secondaryOrder;
            private SortOrder defaultValueOrder;
            private SortOrder defaultOrder;

            internal string SourceName
            {
                get { return sourceName; }
                set { sourceName = value; }
            }

            internal int ColLength
            {
                get
                {
                    // The byte offset of the current row's slot: for example, row 3 with
                    // bufferSize 256 gives 768.
                    return (currentRow * bufferSize);
                }
            }

            internal int CurrentLength
            {
                // Needs lengths from Initialize, and currentRow must be below the row count given
                // there.
                get { return lengths[currentRow]; }
                set { lengths[currentRow] = value; }
            }

            internal bool IsLob
            {
                get { return isLob; }
            }

            internal short SqlType
            {
                get { return sqlType; }
            }

            internal byte Precision
            {
                get { return precision; }
            }

            internal short Scale
            {
                get { return scale; }
            }

            internal PsqlDbType DbType
            {
                get { return dbType; }
            }

            internal bool IsString
            {
                // Reflects only the fixed-string flag.
                get { return (isFixedString); }
            }

            internal char[] ValueBuffer
            {
                get { return valueBuffer; }
                set { valueBuffer = value; }
            }

            internal bool IsUpdatable
            {
                get { return isUpdatable; }
            }

            internal bool Updatable
            {
                get { return updatable; }
                set { updatable = value; }
            }

            internal SortOrder DefaultOrder
            {
                get { return defaultOrder; }
                set { defaultOrder = value; }
            }

            internal object GetRawValue(int i)
            {
                // Reads from the cursor at position i, not at this column's own ordinal; every
                // typed getter passes its argument through here.
                return command.activeCursor.GetValue(i);
            }

            internal bool IsDbNull()
            {
                // Tests the stored value field, not the cursor's current value.
                return value == System.DBNull.Value;
            }

            /// <summary>
            /// Only types other than LongVarBinary and LongVarChar are read, and those two return
            /// 0. The cursor value must be a byte array. A null buffer returns the full length. A
            /// dataIndex past the end throws, and one equal to the length copies nothing. For
            /// example, with 10 bytes, dataIndex 6 and length 8, the length is clamped to 4 and 4
            /// is returned.
            /// </summary>
            internal long GetBytes(long dataIndex, byte[] buffer, int bufferIndex, int length)
            {
                long ret = 0;
                lock (serverConnection)
                {
                    if (dbType != PsqlDbType.LongVarBinary && dbType != PsqlDbType.LongVarChar)
                    {
                        byte[] b = null;
                        b = (byte[])GetRawValue(ordinal);
                        if (buffer == null)
                        {
                            return b.Length;
                        }
                        if(dataIndex > b.Length)
                        {
                            throw new ArgumentException("Field offset is greater than length");
                        }
                        if (length > b.Length - dataIndex)
                        {
                            length = b.Length - (int)dataIndex;
                        }
                        Array.Copy(b, (int)dataIndex, buffer, (int)bufferIndex, length);
                        return length;
                    }
                }
                return ret;
	        }

            internal int GetDbTypeCode()
            {
                return (int)dbType;
            }

            internal decimal GetDecimal(int i)
            {
                // Accepts type codes 2 and 3. Unboxing requires a boxed decimal exactly, and any
                // other boxed type throws InvalidCastException.
                if ((sqlType != 2) && (sqlType != 3))
                    throw ErrorFactory.InvalidCast();

		        decimal retVal = ((decimal)GetRawValue(i));
		        return (decimal)(retVal);
	        }

            internal double GetDouble(int i)
            {
                // Accepts type codes 3 and 8, and the value must be a boxed double.
                if ((sqlType != 3) && (sqlType != 8))
			        throw ErrorFactory.InvalidCast();

                double retVal = ((double)GetRawValue(i));
                return (double)(retVal);
            }

            internal float GetFloat(int i)
            {
                // Accepts type codes 3 and 6, and the value must be a boxed float.
                if ((sqlType != 3) && (sqlType != 6))
                    throw ErrorFactory.InvalidCast();

                float aFloat = (float)(GetRawValue(i));
        	    return (float)(aFloat);
	        }

            internal long GetInt64(int i)
            {
                // Accepts codes -5, 3 and -18. A boxed long is returned as is. A UInt64 is cast to
                // long, so in unchecked arithmetic ulong.MaxValue becomes -1. Any other boxed type
                // returns 0.
                if ((sqlType != -5) && (sqlType != 3) && (sqlType != -18))
                    throw ErrorFactory.InvalidCast();

                long retVal = 0;
                UInt64 valu = 0;
                object value = GetRawValue(i);
                if((value as long?) != null)
                    retVal = (long)GetRawValue(i);
                else if((value as UInt64?) != null)
                {
                    valu = (UInt64)GetRawValue(i);
                    retVal = (long)valu;
                }
	
                return (long)(retVal);
            }

            internal int GetInt32(int i)
            {
                // Accepts codes 3 and 4. A boxed UInt32 is cast to int, so under unchecked
                // arithmetic 4294967295 becomes -1, and other boxed types give 0.
                if ((sqlType != 3) && (sqlType != 4))
			        throw ErrorFactory.InvalidCast();

		        int retVal = 0;
                UInt32 valu = 0;
                object value = GetRawValue(i);
                if((value as int?) != null)
                    retVal = (int)GetRawValue(i);
                else if((value as UInt32?) != null)
                {
                    valu = (UInt32)GetRawValue(i);
                    retVal = (int)valu;
                }
                return (int)(retVal);
            }

            internal Int16 GetInt16(int i)
            {
                // Only code 5 is accepted, and the value must be a boxed Int16.
                if (sqlType != 5)
        		    throw ErrorFactory.InvalidCast();

                Int16 retVal = (Int16)GetRawValue(i);
                return retVal;
            }

	        internal string GetString(int i)
	        {
                // No type check: a value that is not a string, DBNull included, throws
                // InvalidCastException.
                object anobject = GetRawValue(i);
		        return (string)anobject;
	        }

	        private string GetValueAsString(int i)
	        {
                string result;

                object value = GetRawValue(i);
		
                Console.Out.WriteLine(value.GetType().ToString());
                // Strings come back as they are, byte arrays as "0x" followed by their hex, and
                // DBNull throws InvalidCast. Anything else uses ToString.
                if (value is String)
                {
                    result = (String)value;
                }
                else if (value is Byte[])
                {
                    Byte[] b = (Byte[])value;
                    result = "0x" + CommonUtilities.BytesToHex(b, b.Length);
                }
                else if (value is System.DBNull)
                {
                    throw ErrorFactory.InvalidCast();
                }

                else
                {
                    Console.Out.WriteLine("else");
                    result = value.ToString();
                }	

		        return (result);
	        }

	        internal bool GetBoolean(int i)
	        {
                Boolean retVal = (Boolean)GetRawValue(i);

		        return (Boolean)(retVal);
	        }

	        internal byte GetByte(int i)
	        {
                object value = GetRawValue(i);

                // A boxed byte is returned directly. Other values go through Convert.ToByte, which
                // throws OverflowException outside 0 to 255, for example for 300.
                if (value is byte)
                {
                    return (byte)value;
		        }
                else return Convert.ToByte (value);
	        }

	        internal char GetChar(int i)
	        {
				Char retVal =  (Char)GetRawValue(i);

				return (Char)(retVal);
        	}

        	/// <summary>
        	/// Replaces the buffers for a batch of rows. A LOB column gets bufferSize times rows
        	/// bytes in value, for example 100 times 50 gives 5000. lengths gets one entry per row,
        	/// and the caller's valueBuffer array is kept by reference.
        	/// </summary>
        	internal void Initialize(int rows, char[] valueBuffer)
        	{
        		if(isLob)
        		{
        			value = new byte[bufferSize * rows];
        		}
        		lengths = new int[rows];

        		this.valueBuffer = valueBuffer;
        	}

	        /// <exclude/>
	        internal void ResolveExpression()
	        {
                // A column named with the EXPR prefix is cleared: its name and expression become
                // empty and both sort orders become Unsorted.
                if (columnName.StartsWith("EXPR"))
		        {
			        defaultValueOrder = SortOrder.Unsorted;
			        defaultOrder = SortOrder.Unsorted;
			        expression = "";
			        columnName = "";
		        }
	        }

            internal byte BulkCopyType
            {
                get { return bulkCopyType; }
            }

            internal short Size
            {
                get { return size; }
            }

            internal System.Type NetType
            {
                get { return netType; }
            }
        }
}
