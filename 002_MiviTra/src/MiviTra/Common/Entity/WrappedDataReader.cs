using System;
using System.Data;
using System.Data.Common;
using System.Collections;

namespace MiviTra.Common.Entity
{
	internal abstract partial class WrappedDataReader : System.Data.Common.DbDataReader
	{
		protected DbDataReader InnerReader;
		protected ProxyDbCommand Command;
		protected EntityColumn[] ColumnInfos;

		//
		// Constructors.
		//
		internal WrappedDataReader(ProxyDbCommand command, DbDataReader reader, EntityColumn[] columns)
			: base()
		{
			this.Command = command;
			InnerReader = reader;
			ColumnInfos = columns;
		}
		//
		//  Dispose - provides custom cleanup in this class
		//
		protected override void Dispose(Boolean disposing)
		{
		    // Finalization is suppressed whether or not disposing is true.
		    GC.SuppressFinalize(this);
			if (disposing)
			{
				// Disposing this wrapper also disposes the inner reader, so the inner reader must
				// not be used afterwards.
				InnerReader.Dispose();
			}
			base.Dispose(disposing);
		}

		
		/// <summary>
		/// Gets a value indicating the depth of nesting for the current row.
		/// </summary>
		public override Int32 Depth
		{
			get { return InnerReader.Depth; }
		}

		
		/// <summary>
		/// Gets the number of columns in the current row.
		/// </summary>
		public override Int32 FieldCount
		{
			get { return InnerReader.FieldCount; }
		}

		
		/// <summary>
		/// Gets a boolean value that indicates whether the DbDataReader contains one or more rows.
		/// </summary>
		public override Boolean HasRows
		{
			get { return InnerReader.HasRows; }
		}

		
		/// <summary>
		/// Gets a value indicating whether the DbDataReader is closed.
		/// </summary>
		public override Boolean IsClosed
		{
			get { return InnerReader.IsClosed; }
		}

		
		/// <summary>
		/// Gets the number of rows changed, inserted, or deleted by execution of the SQL statement.
		/// </summary>
		public override Int32 RecordsAffected
		{
			get { return InnerReader.RecordsAffected; }
		}

		
		/// <summary>
		/// Gets the value of a column in its native format given the column name.
		/// </summary>
		public override Object this[string name]
		{
			// Looks up the ordinal on the inner reader and then reads the value through this
			// class's GetValue, so any override of GetValue also applies to name-based access.
			get { return GetValue(GetOrdinal(name)); }
		}

		
		/// <summary>
		/// Gets the value of a column in its native format given the column ordinal.
		/// </summary>
		public override Object this[Int32 ordinal]
		{
			get { return GetValue(ordinal); }
		}

		
		/// <summary>
		/// Closes the IDataReader/DbDataReader Object.
		/// </summary>
		public override void Close()
		{
			try
			{
			    // Finalization is suppressed even if closing the inner reader then throws.
			    GC.SuppressFinalize(this);
				InnerReader.Close();
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}

		public override System.Runtime.Remoting.ObjRef CreateObjRef(System.Type requestedType)
		{
			return InnerReader.CreateObjRef(requestedType);
		}


		
		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if both readers wrap equal readers.</returns>
		public override Boolean Equals(Object obj)
		{
			// Compare using the underlying Object's Equals.
			WrappedDataReader other = obj as WrappedDataReader;
			// Two wrappers are equal when they wrap equal inner readers; GetHashCode also uses the
			// inner reader, so the two stay consistent.
			return other != null && InnerReader.Equals(other.InnerReader);
		}

		
		/// <summary>
		/// Gets the value of the specified column as a Boolean.
		/// </summary>
		/// <param name="ordinal">The column to be retrieved.</param>
		/// <returns>The value of the specified column.</returns>
		public override Boolean GetBoolean(Int32 ordinal)
		{
			// These typed getters unbox the result of GetValue with no conversion, so a value
			// whose runtime type differs, or DBNull, throws InvalidCastException.
			return (Boolean)(GetValue(ordinal));
		}

		
		/// <summary>
		/// Gets the value of the specified column as a byte.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override Byte GetByte(Int32 ordinal)
		{
			return (Byte)(GetValue(ordinal));
		}

		
		/// <summary>
		/// Reads a stream of bytes from the specified column offset into the buffer an array starting at the given buffer offset.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <param name="dataOffset">The index with the field to start the read operation.</param>
		/// <param name="buffer">The buffer into which to read the stream of bytes.</param>
		/// <param name="bufferOffset">The index for buffer to start the read operation.</param>
		/// <param name="length">The number of bytes to read.</param>
		/// <returns>The actual number of bytes read.</returns>
		public override Int64 GetBytes(Int32 ordinal, Int64 dataOffset, Byte[] buffer, Int32 bufferOffset, Int32 length)
		{
			try
			{
				return InnerReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}


		
		/// <summary>
		/// Gets the value of the specified column as a single character.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override Char GetChar(Int32 ordinal)
		{
			return (Char)(GetValue(ordinal));
		}

		
		/// <summary>
		/// Reads a stream of characters from the specified column offset into the buffer as an array starting at the given buffer offset.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <param name="dataOffset">The index within the row from which to begin the read operation.</param>
		/// <param name="buffer">The buffer into which to copy data.</param>
		/// <param name="bufferOffset">The index within the buffer where the write operation is to start.</param>
		/// <param name="length">The number of chars to read.</param>
		/// <returns>The actual number of chars read.</returns>
		public override Int64 GetChars(Int32 ordinal, Int64 dataOffset, Char[] buffer, Int32 bufferOffset, Int32 length)
		{
			try
			{
				return InnerReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}

		
		/// <summary>
		/// Gets the value of the specified column as a DateTime object.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override DateTime GetDateTime(Int32 ordinal)
		{
			try
			{
				Object v = GetValue(ordinal);
				// A DateTimeOffset is converted to local time, which drops its offset; any other
				// value has to already be a DateTime.
				if (v is DateTimeOffset )
					return ((DateTimeOffset)v).LocalDateTime;
				else
					return (DateTime)v;
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}

		
		/// <summary>
		/// Gets the value of the specified column as a Decimal object.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override Decimal GetDecimal(Int32 ordinal)
		{
			return (Decimal)GetValue(ordinal);
		}

		
		/// <summary>
		/// Gets the value of the specified column as a double-precision floating point number.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override Double GetDouble(Int32 ordinal)
		{
			return (Double)GetValue(ordinal);
		}

		
		/// <summary>
		/// Returns an enumerator over the rows of the inner reader.
		/// </summary>
		/// <returns>The enumerator of the inner reader.</returns>
		public override System.Collections.IEnumerator GetEnumerator()
		{
			// Enumerates the inner reader directly, so values read this way bypass this class's
			// GetValue.
			return InnerReader.GetEnumerator();
		}

		
		/// <summary>
		/// Gets the value of the specified column as a single-precision floating point number.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override float GetFloat(Int32 ordinal)
		{
			return (float)GetValue(ordinal);
		}

		
		/// <summary>
		/// Gets the value of the specified column as a globally-unique identifier (GUID).
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override System.Guid GetGuid(Int32 ordinal)
		{
			return (System.Guid)GetValue(ordinal);
		}

		
		/// <summary>
		/// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>A hash code for the current Object.</returns>
		public override Int32 GetHashCode()
		{
			return InnerReader.GetHashCode();
		}

		
		/// <summary>
		/// Gets the value of the specified column as a 16-bit signed integer.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override Int16 GetInt16(Int32 ordinal)
		{
			return (Int16)GetValue(ordinal);
		}

		
		/// <summary>
		/// Gets the value of the specified column as a 32-bit signed integer.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override Int32 GetInt32(Int32 ordinal)
		{
			return (Int32)GetValue(ordinal);
		}

		
		/// <summary>
		/// Gets the value of the specified column as a 64-bit signed integer.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override Int64 GetInt64(Int32 ordinal)
		{
			return (Int64)GetValue(ordinal);
		}

		
		/// <summary>
		/// Gets the name of the specified column.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The name of the specified column.</returns>
		public override string GetName(Int32 ordinal)
		{
			return InnerReader.GetName(ordinal);
		}

		
		/// <summary>
		/// Gets the column ordinal, given the name of the column.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <returns>The zero-based column ordinal.</returns>
		public override Int32 GetOrdinal(string name)
		{
			return InnerReader.GetOrdinal(name);
		}

		
		/// <summary>
		/// Returns a DataTable that describes the column metadata of the DbDataReader.
		/// </summary>
		/// <returns>A DataTable that describes the column metadata.</returns>
		public override DataTable GetSchemaTable()
		{
			return InnerReader.GetSchemaTable();
		}

		
		/// <summary>
		/// Gets the value of the specified column as an instance of String.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>The value of the specified column.</returns>
		public override string GetString(Int32 ordinal)
		{
			return (string)(GetValue(ordinal));
		}


		/// <summary>
		/// Expects fixed positions: yyyy?MM?dd?hh?mm?ss?fff, then a space, then an optional sign
		/// and hh?mm. Each digit is taken as its low four bits, so the text is not checked for
		/// format.
		/// </summary>
		private DateTimeOffset ParseDateString(string dt)
		{
			int yr = ((dt[0] & 0xF) * 1000) +
					 ((dt[1] & 0xF) * 100) +
					 ((dt[2] & 0xF) * 10) +
					 (dt[3] & 0xF);

			int mt = ((dt[5] & 0xF) * 10) +
					 (dt[6] & 0xF);

			int dy = ((dt[8] & 0xF) * 10) +
					 (dt[9] & 0xF);

			int hr = ((dt[11] & 0xF) * 10) +
					 (dt[12] & 0xF);

			int mn = ((dt[14] & 0xF) * 10) +
					 (dt[15] & 0xF);

			int ss = ((dt[17] & 0xF) * 10) +
					 (dt[18] & 0xF);

			int ms = ((dt[20] & 0xF) * 100) +
					 ((dt[21] & 0xF) * 10) +
					 (dt[22] & 0xF);

			// the time zone offset follows the last space
			int n = dt.LastIndexOf(' ');

			bool isNeg = false;

			// A sign character after the last space is skipped; only '-' negates the offset, and a
			// '+' or any other non-digit leaves it positive.
			if (dt[n + 1] < '0' || dt[n + 1] > '9')
			{
				isNeg = dt[n + 1] == '-';
				n++;
			}
			int tzh = ((dt[n + 1] & 0xF) * 10) +
					 (dt[n + 2] & 0xF);

			int tzm = ((dt[n + 4] & 0xF) * 10) +
					 (dt[n + 5] & 0xF);

			// Both hours and minutes are negated. For -05:30, tzh is -5 and tzm is -30, which gives a
			// TimeSpan of -5:30.
			if (isNeg) { tzh = -tzh; tzm = -tzm; }

			// The DateTimeOffset constructor throws if a field is out of range or the offset is
			// not a whole number of minutes within ±14 hours.
			return new DateTimeOffset(yr, mt, dy, hr, mn, ss, ms, new TimeSpan(tzh, tzm, 0));
			
		}
	
		
		/// <summary>
		/// Populate an array of objects with the column values of the current row.
		/// </summary>
		/// <param name="values">
		/// An array of objects into which to copy the attribute columns.
		/// </param>
		/// <returns>
		/// The number of instances of Object in the array.
		/// </returns>
		public override Int32 GetValues(Object[] values)
		{
			// Copies no more than the array can hold; a shorter array gets only its first
			// values.Length columns.
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; (i < count); i++)
			{
				values[i] = GetValue(i);
			}
			return count;
		}

		
		/// <summary>
		/// Gets a value indicating whether the column contains non-existent or missing values.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>True if the specified column is equivalent to DBNull, otherwise false.</returns>
		public override Boolean IsDBNull(Int32 ordinal)
		{
			return InnerReader.IsDBNull(ordinal);
		}

		
		/// <summary>
		/// Advances the data reader to the next result, when reading the results of batch statements.
		/// </summary>
		/// <returns>true if there are more result sets; otherwise false.</returns>
		public override Boolean NextResult()
		{
			try
			{
				return InnerReader.NextResult();
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}

		
		/// <summary>
		/// Advances the IDataReader to the next record.
		/// </summary>
		/// <returns>true if there are more rows; otherwise false.</returns>
		public override Boolean Read()
		{
			try
			{
				return InnerReader.Read();
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}
	} // Close class WrappedDataReader.


} // Close namespace MiviTra.Common.Entity
