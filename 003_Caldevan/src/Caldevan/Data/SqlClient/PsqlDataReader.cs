using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Caldevan.Data.SqlClient.Protocol;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// A Psql DataReader.
	/// </summary>
	public sealed partial class PsqlDataReader : DbDataReader
	{

		internal const string RevisionTag = "$Revision$";

		PsqlConnection m_conn;
		ServerConnection m_sess;
		PsqlCommand m_cmd;
		ColumnCollection m_dr;
		System.Data.DataTable m_schemaTable;
		CommandBehavior m_behavior;


		/// <summary>
		/// SortOrder is used as a three-state flag. Ascending means not yet checked, Unsorted means
		/// rows exist, and Descending means no rows.
		/// </summary>
		DataAccess.Common.SortOrder m_hasRows = DataAccess.Common.SortOrder.Ascending;
		int m_pos;
		bool m_bDataFound;
		CommandSession m_cursor;
		internal int AffectedRows;
		bool m_cancel = false;

		const int chunkSize = 8192;
		internal readonly int Capacity;
		private static int s_objectTypeCount;
		/// <summary>
		/// This holds the connection's CloseCount at the time the reader opened. Any difference
		/// means the connection has been closed since then.
		/// </summary>
		int m_closeCount;
		public int current_row;
		bool m_isOpen;
		/// <summary>
		/// Destructs a Data Reader object
		/// </summary>
		~PsqlDataReader() {
			Close();
		}

		/// <summary>
		/// If the cancel method has been called, throw and do not get rows from the 
		/// cursor anymore.
		/// </summary>
		private bool FetchNext() {
			// A pending cancel is used up here. It is reported once as error 1013, and the call
			// after that goes on normally.
			if (m_cancel) {
				m_cancel = false;
				throw PsqlException.a(1013, PsqlFieldType.Bit7);
			}
			// A negative current_row means there is no row limit. Otherwise the post-increment
			// stops after AffectedRows rows. For example, with AffectedRows 3, the calls with 0, 1
			// and 2 fetch a row and the fourth call returns false.
			if (current_row < 0) {
				if (m_cmd.activeCursor != null)
					return m_cmd.activeCursor.az(1, true);
				else
					return false;
			} else if (current_row++ < AffectedRows) {
				if (m_cmd.activeCursor != null)
					return m_cmd.activeCursor.az(1, true);
				else
					return false;
			} else
				return false;
		}

		/// <summary>
		/// ADO.NET 2.0 Data Reader method.
		/// </summary>
		public override bool IsClosed {
			get {
				if (m_conn != null) {
					// A null connection, or a changed close count, counts as closed; m_isOpen is
					// not consulted here.
					if (m_closeCount == m_conn.CloseCount) {
						return false;
					}
				}
				return true;
			}
		}

		public override int RecordsAffected {
			get { return AffectedRows; }
		}

		/// <summary>
		/// ADO.NET 2.0 Data Reader method.
		/// </summary>
		public override bool HasRows {
			get {
				bool bHasRows = false;

				int logcookie = 0;
				if (DiagnosticTrace.TraceLevel > 0)
					logcookie = DiagnosticTrace.TraceEnter("DataReader::HasRows", this);

				try {
					CheckClosed();
					if (m_cancel) {
						m_cancel = false;
						throw ErrorFactory.e();
					}

					// The answer is worked out once and then cached. SchemaOnly reports no rows
					// without touching the cursor.
					if (m_hasRows == DataAccess.Common.SortOrder.Ascending) {
						if (IsCommandBehavior(CommandBehavior.SchemaOnly)) {
							m_hasRows = DataAccess.Common.SortOrder.Descending;
						} else {
							// Locking the session serializes this cursor call with other users of
							// the same session. Cancel is checked again after the lock is taken,
							// because it can be set while waiting for the lock.
							lock (m_sess) {
								if (m_cancel) {
									m_cancel = false;
									throw PsqlException.a(1013, PsqlFieldType.Bit7);
								}
								if (m_cmd.activeCursor != null) {
									if(m_cmd.activeCursor.ay())
										m_hasRows = DataAccess.Common.SortOrder.Unsorted;
									else
										m_hasRows = DataAccess.Common.SortOrder.Descending;
								}
								else {
									m_hasRows = DataAccess.Common.SortOrder.Descending;
								}
							}
						}
					}
					bHasRows = (m_hasRows == DataAccess.Common.SortOrder.Unsorted);
				} finally {
					if (DiagnosticTrace.TraceLevel > 0) 
						DiagnosticTrace.TraceExit("DataReader::HasRows", this, bHasRows, logcookie);
				}
				return bHasRows;
			}
		}

		public override DataTable GetSchemaTable() {
			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) 
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetSchemaTable", this);
			try {
				// The schema table is built once and then reused. When there are no fields, it
				// stays null, null is returned, and the build is tried again on the next call.
				if (m_schemaTable == null) {
					CheckClosed();
					int fields = FieldCount;
					if (0 < fields) {
						DataTable schemaTable = CommonUtilities.CreateSchemaTable(fields);
						FillSchemaTable(schemaTable);
						m_schemaTable = schemaTable;
					}
				}
			} finally {
				if (DiagnosticTrace.TraceLevel > 0) {
					DiagnosticTrace.TraceExit("DataReader::GetSchemaTable", this, m_schemaTable, logcookie);
					DiagnosticTrace.a(m_schemaTable);
				}
			}
			return m_schemaTable;
		}

		public override int Depth {
			get {
				CheckClosed();
				// Results are never nested, so the depth is always 0.
				return 0;
			}
		}

		override public IEnumerator GetEnumerator() {
			// The enumerator closes the reader at the end of enumeration only when CloseConnection
			// was requested.
			return new DbEnumerator(this, IsCommandBehavior(CommandBehavior.CloseConnection));
		}

		override public int GetOrdinal(string name) {
			CheckClosed();
			ReaderInfo();
			int ord = m_dr.b(name);
			// A lookup result of -1 means no column has that name, and it is reported as an
			// exception rather than returned.
			if (ord == -1) {
				throw DataAccess.Common.ErrorFactory.y();
			}
			return ord;
		}

		/// <summary>
		/// Get the value from the specified column of the row.
		/// </summary>
		/// <param name="i">The column number.</param>
		public override object this[int i] {
			get {
				return GetValue(i);
			} // this[int i]
		} // this[]


		/// <summary>
		/// Get the value from the specified column of the row.
		/// </summary>
		/// <param name="name">The column name.</param>
		public override object this[string name] {
			get {
				return GetValue(GetOrdinal(name));
			}
		} // this[string name]


		/// <summary>
		/// ADO.NET 2.0 Data Reader method.
		/// </summary>
		/// <param name="i">The 0-based column ordinal.</param>
		public override bool GetBoolean(int i) {
			bool bGetBoolean = false;

			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) 
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetBoolean", this, i);

			try {
				CheckClosed();
				bGetBoolean = m_dr[i].GetBoolean(i);

				return bGetBoolean;
			} finally {
				if (DiagnosticTrace.TraceLevel > 0) 
					DiagnosticTrace.TraceExit("DataReader::GetBoolean", this, bGetBoolean, logcookie);
			}
		}

		/// <summary>
		/// Gets the 8-bit unsigned int value of the specifiec column.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override byte GetByte(int i) {
			byte values = 0;

			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) {
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetByte", this, i);
			}

			try {
				CheckClosed();
				values = m_dr[i].GetByte(i);
				return values;
			} finally {
				if (DiagnosticTrace.TraceLevel > 0) 
					DiagnosticTrace.TraceExit("DataReader::GetByte", this, values, logcookie);
			}
		}

		/// <summary>
		/// Gets the bytes starting from the specified column. 
		/// the specified offset in the field to the specified offset in the buffer for the specified number of bytes.
		/// </summary>
		/// <param name="i">The zero-based position of the column desired.</param>
		/// <param name="fieldOffset">The index within the field from which to begin the read operation..</param>
		/// <param name="buffer">The array of bytes to which to which to copy the field to.</param>
		/// <param name="bufferOffset">The starting position within buffer to place the data.</param>
		/// <param name="length">The maximum length of data to copy.</param>
		/// <returns>the number of bytes copied, or the field length when no buffer is given.</returns>
		public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length) {
			long values = 0;
			int logcookie = 0;
			byte[] tmp = null;
			if (DiagnosticTrace.TraceLevel > 0) {
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetBytes", this, i, fieldOffset, buffer, bufferOffset, length);
			}

			try {
				CheckClosed();
				CheckRow();

				// Binary values arrive either as a byte array or as a ChunkReader, which is read
				// in full on every call. Any other type is rejected.
				Object tmpObj = m_cmd.activeCursor.a7(i);
				if (tmpObj is byte[]) {
					tmp = (byte[])tmpObj;
				} else {
					if (!(tmpObj is ChunkReader)) {
						throw DataAccess.Common.ErrorFactory.an();
					}
					tmp = ((ChunkReader)tmpObj).ReadBytes();
				}

				// With no buffer, only the total field length is returned, or 0 when the value is
				// null.
				if (buffer == null) {
					if (tmp == null) {
						length = 0;
						return length;
					} else {
						length = tmp.Length;
						return length;
					}
				}

				// The length is clamped to the bytes left after fieldOffset. For example, a
				// 10-byte field read from offset 4 with length 8 copies 6 bytes. An offset past
				// the end makes the length negative, which is rejected below.
				if (tmp.Length - fieldOffset < length)
					length = tmp.Length - (int)fieldOffset;

				if (length < 0) {
					throw DataAccess.Common.ErrorFactory.al();
				}
				if (length > buffer.Length || bufferOffset > buffer.Length || bufferOffset < 0
					|| fieldOffset < 0) {
					throw DataAccess.Common.ErrorFactory.al();
				}
				Array.Copy(tmp, (int)fieldOffset, buffer, bufferOffset, length);
				return length;
			} finally {
				if (DiagnosticTrace.TraceLevel > 0)
					DiagnosticTrace.TraceExit("DataReader::GetBytes", this, values, logcookie);
			}
		}

		/// <summary>
		/// Gets the character value of the specified column.
		/// The first character of the column value is returned.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override char GetChar(int i) {
			char values = '\0';

			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) 
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetChar", this, i);

			try {
				CheckClosed();

				// Only the first character of the value's string form is returned. An empty string
				// has no first character, so it throws IndexOutOfRangeException.
				Object result = m_dr[i].GetRawValue(i);
				char[] values1 = result.ToString().ToCharArray();
				return values1[0];
			} finally {
				if (DiagnosticTrace.TraceLevel > 0) 
					DiagnosticTrace.TraceExit("DataReader::GetChar", this, values, logcookie);
			}
		}

		/// <summary>
		/// Gets the globally unique identifier (GUID) value of the specified column.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override Guid GetGuid(int i) {
			Guid values = Guid.Empty;

			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) 
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetGuid", this, i);

			try {
				CheckClosed();
				// The value's string form must be in a format the Guid string constructor accepts.
				values = new Guid(m_dr[i].GetRawValue(i).ToString());
			} finally {
				if (DiagnosticTrace.TraceLevel > 0) 
					DiagnosticTrace.TraceExit("DataReader::GetGuid", this, values, logcookie);
			}
			return values;
		}

		/// <summary>
		/// Gets the 16-bit signed int value of the specified column.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override short GetInt16(int i) {
			short values = 0;
			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) {
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetInt16", this, i);
			}

			try {
				CheckClosed();
				CheckRow();

				// Values that are not short go through Convert.ToInt16. That throws
				// OverflowException outside the short range and turns null into 0.
				Object tmpObj = m_cmd.activeCursor.a7(i);
				if (tmpObj is short) {
					values = (short)tmpObj;
				} else {
					values = Convert.ToInt16(tmpObj);
				}
			} finally {
				if (DiagnosticTrace.TraceLevel > 0) 
					DiagnosticTrace.TraceExit("DataReader::GetInt16", this, values, logcookie);
			}
			return values;
		}

		/// <summary>
		/// Gets the 32-bit signed int value of the specified column.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override int GetInt32(int i) {
			int values = 0;
			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) {
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetInt32", this, i);
			}

			try {
				// On the no-row path, a missing cursor is reported before the closed-state check
				// runs. When a row is present, the value is read without CheckClosed.
				if (!m_bDataFound) {
					if (m_cursor == null) {
						throw DataAccess.Common.ErrorFactory.am();
					}
					CheckClosed();
					throw DataAccess.Common.ErrorFactory.t();
				}

				Object tmpObj = m_cmd.activeCursor.a7(i);
				if (tmpObj is int) {
					values = (int)tmpObj;
				} else {
					values = Convert.ToInt32(tmpObj);
				}
			} finally {
				if (logcookie != 0) 
					DiagnosticTrace.TraceExit("DataReader::GetInt32", this, values, logcookie);
			}
			return values;
		}

		/// <summary>
		/// Gets the 64-bit signed int value of the specified column.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override long GetInt64(int i) {
			long values = 0;
			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) {
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetInt64", this, i);
			}

			try {
				if (!m_bDataFound) {
					if (m_cursor == null) {
						throw DataAccess.Common.ErrorFactory.am();
					}
					CheckClosed();
					throw DataAccess.Common.ErrorFactory.t();
				}
				Object tmpObj = m_cmd.activeCursor.a7(i);
				if (tmpObj is long) {
					values = (long)tmpObj;
				} else {
					values = Convert.ToInt64(tmpObj);
				}

			} finally {
				if (logcookie != 0) 
					DiagnosticTrace.TraceExit("DataReader::GetInt64", this, values, logcookie);
			}
			return values;
		}
		
		/// <summary>
		/// Gets the single-precision floating point number of the specified column.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override float GetFloat(int i) {
			float values = 0;

			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) 
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetFloat", this, i);

			try {
				if (!m_bDataFound) {
					if (m_cursor == null) {
						throw DataAccess.Common.ErrorFactory.am();
					}
					CheckClosed();
					throw DataAccess.Common.ErrorFactory.t();
				}

				values = m_dr[i].GetFloat(i);
			} finally {
				if (logcookie != 0) 
					DiagnosticTrace.TraceExit("DataReader::GetFloat", this, values, logcookie);
			}
			return values;
		}

		/// <summary>
		/// Gets the double-precision floating point number of the specified column.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override double GetDouble(int i) {
			double values = 0;

			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) 
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetDouble", this, i);

			try {
				if (!m_bDataFound) {
					if (m_cursor == null) {
						throw DataAccess.Common.ErrorFactory.am();
					}
					CheckClosed();
					throw DataAccess.Common.ErrorFactory.t();
				}

				values = m_dr[i].GetDouble(i);
			} finally {
				if (logcookie != 0) 
					DiagnosticTrace.TraceExit("DataReader::GetDouble", this, values, logcookie);
			}
			return values;
		}

		/// <summary>
		/// Gets the fixed-position numeric value of the specified column.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override decimal GetDecimal(int i) {
			decimal values = default(decimal);
			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) {
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetDecimal", this, i);
			}

			try {
				if (!m_bDataFound) {
					if (m_cursor == null) {
						throw DataAccess.Common.ErrorFactory.am();
					}
					CheckClosed();
					throw DataAccess.Common.ErrorFactory.t();
				}
				values = m_dr[i].GetDecimal(i);
			} finally {
				if (logcookie != 0) 
					DiagnosticTrace.TraceExit("DataReader::GetDecimal", this, values, logcookie);
			}
			return values;

		}

		/// <summary>
		/// Gets the datetime value of the specified column.
		/// String values are parsed into a System.DateTime.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		public override DateTime GetDateTime(int i) {
			DateTime values = DateTime.MinValue;

			int logcookie = 0;
			if (DiagnosticTrace.TraceLevel > 0) 
				logcookie = DiagnosticTrace.TraceEnter("DataReader::GetDateTime", this, i);

			try {
				if (!m_bDataFound) {
					if (m_cursor == null) {
						throw DataAccess.Common.ErrorFactory.am();
					}
					CheckClosed();
					throw DataAccess.Common.ErrorFactory.t();
				}

				Object tmpObj = m_dr[i].GetRawValue(i);
				Type type = tmpObj.GetType();

				// Strings are parsed by DateTime.Parse using the current culture. Any other type
				// is cast directly, so a non-DateTime value throws InvalidCastException.
				if (type == typeof(string)) {
					values = DateTime.Parse(tmpObj.ToString());
				} else {
					values = (DateTime)tmpObj;
				}
			} finally {
				if (logcookie != 0) 
					DiagnosticTrace.TraceExit("DataReader::GetDateTime", this, values, logcookie);
			}
			return values;
		}

		/// <summary>
		/// Helper private method to store a tri-state flag as a boolean in a data row.
		/// </summary>
		/// <param name="row">added column schema table</param>
		/// <param name="columnname">name of the added column</param>
		/// <param name="value">flag to evaluate</param>
		private static void SetBooleanColumn(DataRow row, string columnname, DataAccess.Common.SortOrder value) {
			// Ascending means "unknown", so the column is left at its default value.
			if (DataAccess.Common.SortOrder.Ascending != value) {
				row[columnname] = ((DataAccess.Common.SortOrder.Unsorted == value) ? true : false);
			}
		}
		internal bool UserRequestCancel {
			get {return m_cancel;} 
			set {m_cancel = value;}
		}
		internal ServerConnection Session {
			get { return m_sess;}
		}

		/// <summary>
		/// Checks to see if the connection is closed. If the connection was closed since
		/// the reader was opened, it is closed. If the connection
		/// object exists and is open the read is valid.
		/// </summary>
		private void CheckClosed() {
			// If the connection was closed after this reader opened, it is closed here too, so
			// that its state matches before the checks below. A reader that is not open is
			// reported first, then a connection that is missing or not open.
			if (m_conn != null && m_closeCount != m_conn.CloseCount) {
				m_isOpen = false;
			}

			if (!m_isOpen) {
				throw DataAccess.Common.ErrorFactory.am();
			}

			if ((m_conn == null) || (m_conn.State != ConnectionState.Open)) {
				throw DataAccess.Common.ErrorFactory.aj();
			}
		}

		/// <summary>
		/// Checks to see if the reader is positioned on a row of data.
		/// </summary>
		private void CheckRow() {
			if (!m_bDataFound) {
				throw DataAccess.Common.ErrorFactory.t();
			}
		}

		private CommandSession CurrentCursor {
			get {
				// Every read of this property makes the same cursor call that FetchNext uses for
				// each row.
				m_cmd.activeCursor.az(1, true);
				return m_cursor;
			}
		}
		private bool IsCommandBehavior(CommandBehavior condition) {
			// All bits of condition must be set. For example, SchemaOnly | KeyInfo matches only
			// when both flags are present.
			return (condition == (condition & m_behavior));
		}

	}
}
