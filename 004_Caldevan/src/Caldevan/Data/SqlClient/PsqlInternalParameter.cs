using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Caldevan.Data.SqlClient {
	/// <summary>
	/// This class represents a protocol level bind variable
	/// <para>This is the "hidden" class that is used under the covers to support both the 
	/// real parameters as well as the array bind parameters</para>
	/// </summary>
	internal class PsqlInternalParameter {
		/// <summary>
		/// Source Control Version
		/// </summary>
		internal const string footprint = "$Revision:   1.23.1.2  $";

		/// <summary>
		/// Default LOB Length
		/// </summary>
		private const int c_maxLOBLength = 4000;

		/// <summary>
		/// ParameterName
		/// </summary>
		private String m_sParamName = null;

		/// <summary>
		/// Source Column Name (used for updates)
		/// </summary>
		private String m_sSourceColumn = null;

		/// <summary>
		/// is this the cursor parameter if this is a Stored Procedure call
		/// </summary>
		private bool m_fCursor = false;

		/// <summary>
		/// parameter direction (see ParameterDirection)
		/// </summary>
		private ParameterDirection m_direction = ParameterDirection.Input;

		/// <summary>
		/// parameter data length
		/// </summary>
		private int[] m_dataInLength = null;

		/// <summary>
		/// parameter data (IN)
		/// </summary>
		private byte[] m_dataIn = null;

		/// <summary>
		/// parameter data length
		/// </summary>
		private int[] m_dataOutLength = null;

		/// <summary>
		/// parameter data (OUT)
		/// </summary>
		private byte[] m_dataOut = null;

		/// <summary>
		/// current Index row position
		/// </summary>
		private int m_currentRow = 0;

		/// <summary>
		/// // Input Array Bind = 2; Output Array Bind = 4
		/// </summary>
		private int m_spflag = 0;

		/// <summary>
		/// number of output array bind elements
		/// </summary>
		private int m_outputArrayCount = 0;

		/// <summary>
		/// bind descriptor precision value
		/// </summary>
		private byte m_bindPrecision = 0;

		/// <summary>
		/// bind descriptor scale value
		/// </summary>
		private sbyte m_bindScale = 0;

		/// <summary>
		/// bind descriptor max length
		/// </summary>
		private int m_bindMaxLength = 8000;   // default

		/// <summary>
		/// bind descriptor bind type
		/// </summary>
		private short m_bindType = 12;   // default for strings - most params are strings

		/// <summary>
		/// bind descriptor character set id
		/// </summary>
		private int m_bindCharSetId = 0;

		/// <summary>
		/// bind descriptor character set form
		/// </summary>
		private int m_bindCharSetForm = 0;

		/// <summary>
		/// corresponding parameter in parameters collection - ordinal position
		/// <para>-1 if it is hidden from user - like extra cursor OUT parameter</para>
		/// </summary>
		private int m_userParamOrdinal = int.MaxValue;   // default

		/// <summary>
		/// standard US culture used for bind conversions
		/// </summary>
		internal static CultureInfo s_usCultureInfo = new CultureInfo("en-US");

		/// <summary>
		/// constructor
		/// </summary>
		internal PsqlInternalParameter() {
		}  // constructor

		/// <summary>
		/// constructor for the parameter.
		/// <para>This is just for cursors</para>
		/// </summary>
		/// <param name="direction">parameter direction</param>
		/// <param name="name">parameter name</param>
		internal PsqlInternalParameter(ParameterDirection direction, String name) {

			// Cursor-only constructor: the parameter is marked as a cursor so copyBackOutputParams
			// never copies it into a user parameter.
			this.m_direction = direction;
			this.m_sParamName = name;

			this.m_fCursor = true;

			// allocate output buffer for cursor id
			this.m_bindMaxLength = 1;
			// A one-byte input slot holding zero, with length 1, so the cursor id goes out as a
			// real value and not as null.
			this.m_dataIn = new byte[1];
			this.m_dataIn[0] = 0;
			this.m_dataInLength = new int[1];
			this.m_dataInLength[0] = 1;

			this.m_dataOut = new byte[1];
			this.m_dataOutLength = new int[1];
			// Int32.MaxValue in a length slot is the null indicator, so IsOutNull reads true until
			// the call fills in a real length.
			this.m_dataOutLength[0] = System.Int32.MaxValue;

		}  // constructor

		/// <summary>
		/// constructor that binds a member of the user parameter collection
		/// </summary>
		/// <param name="parameter">user parameter</param>
		/// <param name="session">session handle</param>
		/// <param name="userParamOrdinal">ordinal of the user parameter</param>
		/// <param name="sqlType">type of the sql statement</param>
		/// <param name="arrayBindCount">number of Array Bind members (otherwise zero)</param>
		internal PsqlInternalParameter(PsqlParameter parameter, 
			PsqlSession   session,
			int           userParamOrdinal,
			int           sqlType,
			int           arrayBindCount) {

			// Binds one user parameter. Order matters: validate the array-bind and output-array
			// flags, settle the meta type, size the buffers in setBindInfo, then encode the input
			// values into those buffers.
			this.m_direction = parameter.Direction;
			this.m_sSourceColumn = parameter.SourceColumn;

			this.m_userParamOrdinal = userParamOrdinal;

			// set array descriptor flags
			this.m_spflag = parameter.SPFlag;
			// Input array bind is only allowed for input parameters on statements that are not
			// stored-procedure calls (sqlType 3).
			if (arrayBindCount != 0) {

				// No SP parameters with Array bind
				if (sqlType == 3) {
					throw PsqlException.create(PsqlExceptionReason.CANNOT_USE_SP_WITH_ARRAY_BIND);
				}

				// No output parameters with Array bind
				if (this.m_direction != ParameterDirection.Input) {
					throw PsqlException.create(PsqlExceptionReason.CANNOT_USE_OUT_PARMS_WITH_ARRAY_BIND);
				}
			}

			// make sure array output bind has correct flags
			if (this.m_spflag != 0) {

				// input parameters not supported with array output bind
				if ((this.m_direction == ParameterDirection.Input) ||
					(this.m_direction == ParameterDirection.InputOutput)) {

					// An output array bind (nonzero SPFlag) must be an Output or ReturnValue
					// parameter on a stored-procedure call.
					throw PsqlException.create(PsqlExceptionReason.OUTPUT_ARRAY_BIND_NOT_OK_WITH_INPUT);
				}

				// output arrays only supported for stored procedure calls
				if (sqlType != 3) {
					throw PsqlException.create(PsqlExceptionReason.OUTPUT_ARRAY_BIND_ONLY_FOR_SP);
				}
			}


			// get the meta data information corresponding to this type
			PsqlMetaType caldevanMetaType = parameter.GetMetaType();

			// If necessary, compute more accurate type information for the parameter
			bool isNull = parameter.IsNull(-1);
			// A type inferred from a non-null value replaces the declared meta type, except for
			// character types, which keep the declared meta type.
			if (isNull == false && parameter.IsTypeInferred() == false) {

				PsqlDbType psqlType = parameter.getInferredPsqlType(arrayBindCount);

				// If possible, get more detailed type information from the value
				String typeName = psqlType.ToString();
				if (typeName.Contains("Char") == false) {
					PsqlMetaType newCaldevanMetaType = PsqlMetaType.GetMetaTypeForType(psqlType);
					if (newCaldevanMetaType != caldevanMetaType) {
						caldevanMetaType = newCaldevanMetaType;
					}
				}
			}

			// set bind parameter attributes based on the CLR type of the parameter
			this.setBindInfo(parameter, session, sqlType, caldevanMetaType, arrayBindCount);

			// allocate input and output buffers
			int elementCount = arrayBindCount;
			// With no array bind, one slot is used, so the offset arithmetic still works with row
			// 0.
			if (elementCount == 0) {
				elementCount = 1;     // only need one element for normal use
			}

			if ((parameter.Direction == ParameterDirection.Input)
				|| (parameter.Direction == ParameterDirection.InputOutput)) {
				Debug.Assert(this.m_bindMaxLength > 0);
				// Int32.MaxValue as a max length means no fixed input buffer is allocated.
				// Otherwise every row gets a slot of m_bindMaxLength bytes, e.g. 8000 bytes times
				// 3 rows is 24000 bytes.
				if (this.m_bindMaxLength != Int32.MaxValue) {
					this.m_dataIn = new byte[this.m_bindMaxLength * elementCount];
				}
				this.m_dataInLength = new int[elementCount];
			}

			// A plain output parameter gets one output slot here. Output arrays get theirs later,
			// through the OutputArrayCount setter.
			if ((parameter.Direction != ParameterDirection.Input) && (this.m_spflag == 0)) {
				// SP output only (arrays output were allocated after sql execute)
				this.m_dataOut = new byte[this.m_bindMaxLength];
				this.m_dataOutLength = new int[1];
			}

			// copy input bind data
			if ((parameter.Direction == ParameterDirection.Input) || (parameter.Direction == ParameterDirection.InputOutput)) {

				// bindValue writes through NativeDataInOffset and NativeDataInLength, which both
				// depend on m_currentRow, so the row must be set before each call.
				if (arrayBindCount == 0) {

					// store value in input buffer
					this.m_currentRow = 0;
					this.bindValue(parameter, session, caldevanMetaType, -1);
				}
				else {

					// store value in input buffer (array)
					this.m_currentRow = 0;
					while (this.m_currentRow < arrayBindCount) {
						this.bindValue(parameter, session, caldevanMetaType, this.m_currentRow);
						this.m_currentRow++;
					}
					// Reset to row 0 so later readers of the offset and length start at the first
					// row.
					this.m_currentRow = 0;
				}
			}
		}  // constructor


		internal ParameterDirection Direction {
			get { return m_direction; }
			set { this.m_direction = value; }
		}

		internal String ParameterName {
			get { return m_sParamName; }
			set { this.m_sParamName = value; }
		}

		internal String SourceColumn {
			get { return m_sSourceColumn; }
			set { this.m_sSourceColumn = value; }
		}

		internal byte[] NativeDataIn {
			get { return m_dataIn; }
			set { this.m_dataIn = value; }
		}

		internal Boolean IsInNull {
			get {
				// An input length of Int32.MaxValue is the null indicator set by bindValue.
				if (this.NativeDataInLength == System.Int32.MaxValue) {
					return true;
				}
				return false;
			}
		}

		internal int NativeDataInOffset {
			// Each row owns a fixed slot of m_bindMaxLength bytes. For example, row 2 with an
			// 8000-byte slot starts at offset 16000.
			get { return this.m_currentRow * m_bindMaxLength; }
		}

		internal int NativeDataInLength {
			// Reads and writes the length for the current row only, so set CurrentRow first.
			get { return this.m_dataInLength[this.m_currentRow]; }
			set { this.m_dataInLength[this.m_currentRow] = value; }
		}

		internal byte[] NativeDataOut {
			get { return m_dataOut; }
			set { this.m_dataOut = value; }
		}

		internal Boolean IsOutNull {
			get {
				if (this.NativeDataOutLength == System.Int32.MaxValue) {
					return true;
				}
				return false;
			}
		}

		internal int NativeDataOutOffset {
			// Uses the same fixed slot layout as the input buffer, so output row n starts at n *
			// m_bindMaxLength.
			get { return this.m_currentRow * m_bindMaxLength; }
		}

		internal int NativeDataOutLength {
			get { return this.m_dataOutLength[this.m_currentRow]; }
			set { this.m_dataOutLength[this.m_currentRow] = value; }
		}

		internal int CurrentRow {
			get { return m_currentRow; }
			set { this.m_currentRow = value; }
		}

		internal bool IsCursor {
			get { return m_fCursor; }
			set { this.m_fCursor = value; }
		}

		internal short BindType {
			get { return m_bindType; }
			set { this.m_bindType = value; }
		}

		internal byte BindPrecision {
			get { return m_bindPrecision; }
			set { m_bindPrecision = value; }
		}

		internal sbyte BindScale {
			get { return m_bindScale; }
			set { m_bindScale = value; }
		}

		internal int BindMaxLength {
			get { return m_bindMaxLength; }
			set { this.m_bindMaxLength = value; }
		}

		internal int BindCharSetId {
			get { return m_bindCharSetId; }
			set { this.m_bindCharSetId = value; }
		}

		internal int BindCharSetForm {
			get { return m_bindCharSetForm; }
			set { this.m_bindCharSetForm = value; }
		}

		internal int SPFlag {
			get { return m_spflag; }
		}

		/// <summary>
		/// output array count (only for OUTPUT parameters)
		/// </summary>
		internal int OutputArrayCount {
			get { return m_outputArrayCount; }
			set {
				// Replaces both output buffers with fresh ones of m_bindMaxLength * value bytes
				// and value lengths. Any output already held is discarded, so set this before the
				// results are fetched into them.
				m_outputArrayCount = value;

				// reallocate the output buffers for the array elements
				m_dataOut = new byte[m_bindMaxLength * m_outputArrayCount];
				m_dataOutLength = new int[m_outputArrayCount];
			}
		}

		internal int UserParamOrdinal {
			get { return m_userParamOrdinal; }
			set { m_userParamOrdinal = value; }
		}

		/// <summary>
		/// Store the results of an output parameter into a user Parameter
		/// </summary>
		/// <param name="parameter">user parameter that gets the results</param>
		/// <param name="session">session handle</param>
		internal void StoreOutputValues(PsqlParameter parameter, PsqlSession session) {

			// A single output is stored with row -1. An output array creates one typed array per
			// call and fills it element by element.
			PsqlDbType psqlType = parameter.getInferredPsqlType(0);

			// no arrays output parameters
			if (this.SPFlag == 0) {
				this.storeOutputValue(parameter, session, psqlType, -1);
			}

			else {
				// array output for stored procedure

				parameter.ArrayBindStatus = new PsqlParameterStatus[this.OutputArrayCount];
				// Types not listed below leave valueArray null.
				Object valueArray = null;

				// create array of values for parameter value
				switch (psqlType) {


					case PsqlDbType.Char:
					case PsqlDbType.VarChar:
						valueArray = new String[this.OutputArrayCount];
						break;

					case PsqlDbType.Binary:
					case PsqlDbType.LongVarBinary:
					case PsqlDbType.LongVarChar:
						valueArray = new byte[this.OutputArrayCount][];
						break;

					case PsqlDbType.Bit:
					case PsqlDbType.TinyInt:
					case PsqlDbType.UTinyInt:
						valueArray = new byte[this.OutputArrayCount];
						break;

					case PsqlDbType.Date:
					case PsqlDbType.DateTime:
					case PsqlDbType.Time:
					case PsqlDbType.Timestamp:
						valueArray = new DateTime[this.OutputArrayCount];
						break;

					case PsqlDbType.BFloat8:
					case PsqlDbType.Double:
					case PsqlDbType.Float:
						valueArray = new double[this.OutputArrayCount];
						break;

					case PsqlDbType.BFloat4:
						valueArray = new float[this.OutputArrayCount];
						break;

					case PsqlDbType.SmallIdentity:
					case PsqlDbType.SmallInt:
						valueArray = new short[this.OutputArrayCount];
						break;

					case PsqlDbType.Identity:
					case PsqlDbType.Integer:
						valueArray = new int[this.OutputArrayCount];
						break;

					case PsqlDbType.BigInt:
						valueArray = new long[this.OutputArrayCount];
						break;

					case PsqlDbType.USmallInt:
						valueArray = new ushort[this.OutputArrayCount];
						break;

					case PsqlDbType.UInteger:
						valueArray = new uint[this.OutputArrayCount];
						break;

					case PsqlDbType.UBigInt:
						valueArray = new ulong[this.OutputArrayCount];
						break;

					case PsqlDbType.Currency:
					case PsqlDbType.Decimal:
					case PsqlDbType.Money:
					case PsqlDbType.Numeric:
					case PsqlDbType.NumericSA:
					case PsqlDbType.NumericSTS:
						valueArray = new decimal[this.OutputArrayCount];
						break;


				}  // switch valueArray Type

				// This "hacky" way of setting the value will not call the ListChanged event so UI
				// controls databound to parameters won't get notified of the change.  
				parameter.Value = valueArray;

				// populate array values in parameter in the user's collection
				this.CurrentRow = 0;
				// storeOutputValue reads through the current row's offset and length, so
				// CurrentRow moves with each element and is reset to 0 afterwards.
				while (this.CurrentRow < this.OutputArrayCount) {
					this.storeOutputValue(parameter, session, psqlType, this.CurrentRow);
					this.CurrentRow++;
				}
				this.CurrentRow = 0;
			}

		}  // StoreOutputValues

		/// <summary>
		/// Store the results of an output parameter into a user Parameter
		/// </summary>
		/// <param name="parameter">user parameter that gets the results</param>
		/// <param name="session">session handle</param>
		/// <param name="PsqlType">type of the output parameter</param>
		/// <param name="row">row into the parameters ArrayBind collection</param>
		private void storeOutputValue(PsqlParameter parameter, PsqlSession session, PsqlDbType PsqlType, int row) {

			// check for null output indicator
			if (this.IsOutNull) {
				// A null indicator sets the target row to null, and no bytes are read.
				parameter.SetNull(row);
				return;
			}

			switch (PsqlType) {

				case PsqlDbType.Char: {
						String value = session.Encoding.GetString(this.NativeDataOut, this.NativeDataOutOffset, this.NativeDataOutLength);

						// pad this type up to the given declared size
						if (parameter.Size > value.Length) {
							// Char values shorter than the declared Size are padded with spaces
							// only while under 2000 characters. Longer values are returned
							// unpadded.
							if (value.Length < 2000) {
								value = value.PadRight(parameter.Size);
							}
						}

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // char

				case PsqlDbType.VarChar: {
						String value = session.Encoding.GetString(this.NativeDataOut, this.NativeDataOutOffset, this.NativeDataOutLength);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // varchar
				case PsqlDbType.Guid:
				case PsqlDbType.LongVarBinary:
				case PsqlDbType.LongVarChar:
				case PsqlDbType.Binary: {

						// The copy is exactly NativeDataOutLength bytes from the row's slot, so
						// the stored array never shares the bind buffer.
						byte[] value = new byte[this.NativeDataOutLength];
						Array.Copy(this.NativeDataOut, this.NativeDataOutOffset, value, 0, this.NativeDataOutLength);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // binary

				case PsqlDbType.TinyInt:
				case PsqlDbType.Bit:
				case PsqlDbType.UTinyInt: {
						byte value = this.NativeDataOut[this.NativeDataOutOffset];

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // byte

				case PsqlDbType.BFloat8:
				case PsqlDbType.Float:
				case PsqlDbType.Double: {
						double value = BitConverter.ToDouble(this.NativeDataOut, this.NativeDataOutOffset);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // double

				case PsqlDbType.BFloat4: {
						float value = BitConverter.ToSingle(this.NativeDataOut, this.NativeDataOutOffset);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // float

				case PsqlDbType.SmallIdentity:
				case PsqlDbType.SmallInt: {
						short value = BitConverter.ToInt16(this.NativeDataOut, this.NativeDataOutOffset);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // short

				case PsqlDbType.Identity:
				case PsqlDbType.Integer: {
						int value = BitConverter.ToInt32(this.NativeDataOut, this.NativeDataOutOffset);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // int

				case PsqlDbType.BigInt: {
						long value = Int64.Parse(session.Encoding.GetString(this.NativeDataOut, this.NativeDataOutOffset, this.NativeDataOutLength), s_usCultureInfo);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // long

				case PsqlDbType.Currency:
				case PsqlDbType.Decimal:
				case PsqlDbType.Money:
				case PsqlDbType.Numeric:
				case PsqlDbType.NumericSA:
				case PsqlDbType.NumericSTS: {
						decimal value = Decimal.Parse(session.Encoding.GetString(this.NativeDataOut, this.NativeDataOutOffset, this.NativeDataOutLength), s_usCultureInfo);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // decimal


				case PsqlDbType.USmallInt: {
						ushort value = (ushort)BitConverter.ToInt32(this.NativeDataOut, this.NativeDataOutOffset);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // USmallInt

				case PsqlDbType.UInteger: {
						uint value = UInt32.Parse(session.Encoding.GetString(this.NativeDataOut, this.NativeDataOutOffset, this.NativeDataOutLength), s_usCultureInfo);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // uint

				case PsqlDbType.UBigInt: {
						ulong value = UInt64.Parse(session.Encoding.GetString(this.NativeDataOut, this.NativeDataOutOffset, this.NativeDataOutLength), s_usCultureInfo);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // ulong


				case PsqlDbType.Date: {

						DateTime value = Convert.ToDateTime(this.NativeDataOut);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // Date

				case PsqlDbType.DateTime:
				case PsqlDbType.Time:
				case PsqlDbType.Timestamp: {

						DateTime value = Convert.ToDateTime(this.NativeDataOut);

						// store value in specified row
						parameter.StoreValue(value, row);

						break;
					}  // Date
			}
		}

		/// <summary>
		/// Bind the specified value as the type across the network
		/// </summary>
		/// <param name="parameter">user parameter that gets the results</param>
		/// <param name="session">session handle</param>
		/// <param name="caldevanMetaType">the meta type information for this parameter</param>
		/// <param name="row">row into the parameters ArrayBind collection</param>
		private void bindValue(PsqlParameter parameter,
							  PsqlSession session,
							  PsqlMetaType caldevanMetaType,
							  int row) {

			// check for null input indicator
			bool isNull = parameter.IsNull(row);
			if (isNull) {
				// A null value is sent as the Int32.MaxValue length indicator, and for a single
				// value the user parameter's Value is set to null as well.
				this.NativeDataInLength = System.Int32.MaxValue;
				if (row < 0) {
					parameter.Value = null;
				}
				return;
			}

			switch (caldevanMetaType.PsqlDbType) {


				// Fixed-point and 64-bit integer types travel as text, the same as character data.
				// Encoding.GetBytes writes into this row's slot and throws if the bytes do not fit
				// in the rest of the buffer.
				case PsqlDbType.Char:
				case PsqlDbType.NumericSTS:
				case PsqlDbType.NumericSA:
				case PsqlDbType.Numeric:
				case PsqlDbType.Money:
				case PsqlDbType.Decimal:
				case PsqlDbType.Currency:
				case PsqlDbType.BigInt:
				case PsqlDbType.UBigInt:
				case PsqlDbType.UInteger:
				case PsqlDbType.VarChar: {

						String str = (String)parameter.coerceValue(typeof(String));
						this.NativeDataInLength = session.Encoding.GetBytes(str, 0, str.Length, this.NativeDataIn, this.NativeDataInOffset);

						break;
					}  // Char (and the fixed point types)

				case PsqlDbType.Binary: {

						byte[] o;
						// For an array bind, Value is an array and each row takes its own element.
						// Row -1 means Value is the byte array itself.
						if (row >= 0) {
							Array array = (Array)parameter.Value;
							o = (byte[])array.GetValue(row);
						}
						else {
							o = (byte[])parameter.Value;
						}

						// Input longer than the bind length is truncated to m_bindMaxLength bytes,
						// so the copy never spills into the next row's slot.
						int numBytesToCopy = Math.Min(o.Length, this.m_bindMaxLength);
						Array.Copy(o, 0, this.NativeDataIn, this.NativeDataInOffset, numBytesToCopy);
						this.NativeDataInLength = numBytesToCopy;

						break;
					}  // Binary

				case PsqlDbType.Guid: {

						// just attempt the conversion to validate it can be a guid
						Guid guid = (Guid)parameter.coerceValue(typeof(Guid));

						// else assume the value's length is 16 bytes
						this.NativeDataInLength = 16;

						break;
					}  // Guid

				case PsqlDbType.TinyInt:
				case PsqlDbType.Bit: {

						// The conversion validates the value; the re-boxed sbyte replaces Value so
						// that the later conversion succeeds.
						sbyte i8 = (sbyte)parameter.coerceValue(typeof(sbyte));
						this.NativeDataInLength = 1;

						// re-box the value so it will successfully be converted on the server
						parameter.Value = i8;

						break;
					}  // Bit

				case PsqlDbType.SmallIdentity:
				case PsqlDbType.SmallInt:
				case PsqlDbType.UTinyInt: {

						short i16 = (Int16)parameter.coerceValue(typeof(Int16));
						this.NativeDataInLength = 2;

						break;
					}  // SmallInt - 2 bytes

				case PsqlDbType.Identity:
				case PsqlDbType.Integer:
				case PsqlDbType.USmallInt: {

						int i32 = (int)parameter.coerceValue(typeof(int));
						this.NativeDataInLength = 4;
						break;
					}  // Integer - 4 bytes

				case PsqlDbType.BFloat4:
				case PsqlDbType.Real: {

						float f = (float)parameter.coerceValue(typeof(float));
						this.NativeDataInLength = 4;
						break;
					}  // Real - 4 bytes

				case PsqlDbType.BFloat8:
				case PsqlDbType.Double:
				case PsqlDbType.Float: {

						double d = (double)parameter.coerceValue(typeof(double));
						this.NativeDataInLength = 8;
						break;
					}  // double

				case PsqlDbType.Date: {

						DateTime dateTime = (DateTime)parameter.coerceValue(typeof(DateTime));
						this.NativeDataInLength = 7;
						break;
					}  // Date

				// Server major version 8 binds as a 7-byte Date. Otherwise ts_as_string 0 binds an
				// 11-byte timestamp, and any other setting falls through to the Time case.
				case PsqlDbType.Timestamp:
				case PsqlDbType.DateTime: {

						// recognize this is for newer servers not Btrieve
						if (session.ServerMajorVersionNumber == 8) {
							//handle pre date/time datatype - use Date (7 byte)
							goto case PsqlDbType.Date;
						}
						else if (session.ts_as_string == 0) {
							DateTime dateTime
								= (DateTime)parameter.coerceValue(typeof(DateTime));
							this.NativeDataInLength = 11;
							break;     // (11 byte)
						}
						else
						{
							//handle Timestamp as string - use Time	
							goto case PsqlDbType.Time;
						}
					}  // Timestamp

				case PsqlDbType.Time: {
						break;
					}  // Time


				// Use LONGVARCHAR to handle text
				case PsqlDbType.LongVarChar:
				case PsqlDbType.LongVarBinary: {

						// Long data is only encoded here when setBindInfo left the bind type at
						// 12. Other bind types leave the input length untouched.
						switch (this.m_bindType) {

							case 12:   // send data as a varchar string
										// extract data to correctly size byte array
								{
									String str = (String)parameter.coerceValue(typeof(String));

									this.NativeDataInLength = session.Encoding.GetBytes(str, 0, str.Length, this.NativeDataIn, this.NativeDataInOffset);
									break;
								}

							default: {
									break;
								}
						}

						break;
					}  // LongVarBinary


				default: {
						break;
					}
			}
		}  // bindValue

		/// <summary>
		/// Picks the C type code from the runtime type of the value. Null and any unlisted type map
		/// to 1, the character type.
		/// </summary>
		private short getctypeforvalue(Object o) {

			if (o == null) {
				return (short)1; // SQL_C_CHAR
			}
			else {
				Type c = o.GetType();
				if (o is String) {
					return (short)1; // SQL_C_CHAR
				}
				else if (o is DateTime) {
					return (short)9; // SQL_C_TYPE_TYPESTAMP
				}
				else if (o is int) {
					return (short)4; //sqlSLONG Specifies C type of int. 
				}
				else if (o is short) {
					return (short)5; //sqlSSHORT Specifies C type of short int. 
				}
				else if (o is byte[]) {
					return (short)-2; // SQL_C_BINARY Specifies C type of byte[]. 
				}
				else if (o is bool) {
					return (short)-7; // SQL_C_BIT Specifies C type of bool
				}
				else
					return (short)1; // SQL_C_CHAR
			}
		}

		/// <summary>
		/// setBindInfo - based on a parameter object and a type code, create a bind descriptor
		/// </summary> 
		private void setBindInfo(PsqlParameter parameter,
							   PsqlSession   session,
							   int           sqlType,
							   PsqlMetaType  caldevanMetaType,
							   int           arrayBindCount) {

			// Reset to the string defaults first, so a reused instance never keeps the type,
			// length, precision or scale of an earlier bind.
			this.m_bindMaxLength = 8000;
			this.m_bindType = 12;
			this.m_bindPrecision = 0;
			this.m_bindScale = 0;
			parameter.parm.sqlDataType = (short)PsqlType.SQL_CHAR;
			this.m_bindType = (short)PsqlType.SQL_CHAR;
			parameter.parm.m_cDataType = m_bindType;

			switch (caldevanMetaType.PsqlDbType) {

				case PsqlDbType.Char:
				case PsqlDbType.VarChar: {
						this.m_bindType = (short)PsqlType.SQL_CHAR;
						parameter.parm.sqlDataType = (short)this.m_bindType;
						parameter.parm.m_cDataType = (short)this.m_bindType;
						this.m_bindMaxLength = 8000;
						break;
					}

				case PsqlDbType.TinyInt:
				case PsqlDbType.Bit: {
						this.m_bindType = (short)PsqlType.SQL_TINYINT;
						this.m_bindMaxLength = 17;
						this.m_bindPrecision = 0;
						this.m_bindScale = 0;
						parameter.parm.sqlDataType = (short)PsqlType.SQL_TINYINT;
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}

				case PsqlDbType.SmallIdentity:
				case PsqlDbType.SmallInt:
				case PsqlDbType.UTinyInt: {
						this.m_bindType = (short)PsqlType.SQL_SMALLINT;
						this.m_bindMaxLength = 2000;
						this.m_bindPrecision = 0;
						this.m_bindScale = 0;
						parameter.parm.sqlDataType = (short)PsqlType.SQL_SMALLINT;
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}

				case PsqlDbType.Identity:
				case PsqlDbType.Integer:
				case PsqlDbType.USmallInt: {
						this.m_bindType = (short)PsqlType.SQL_INTEGER;
						parameter.parm.sqlDataType = (short)PsqlType.SQL_INTEGER;
						this.m_bindMaxLength = 2000;
						this.m_bindPrecision = 0;
						this.m_bindScale = 0;
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}
				case PsqlDbType.BigInt:
				case PsqlDbType.UBigInt:
				case PsqlDbType.UInteger:
					{
						// 64-bit and unsigned integers are bound with SQL type 3 and a character C
						// type, with a 38-byte bind length.
						this.m_bindType = (short)3;
						this.m_bindMaxLength = 38;
						this.m_bindPrecision = 0;
						this.m_bindScale = 0;
						parameter.parm.m_scale = 0;
						parameter.parm.m_maxSize = parameter.parm.m_precision + 3;
						parameter.parm.m_cDataType = (short)PsqlType.SQL_C_CHAR;
						parameter.parm.sqlDataType = (short)3; 
						break;
					}

				case PsqlDbType.BFloat4:
				case PsqlDbType.Real: {
						this.m_bindType = (short)PsqlType.SQL_REAL;
						this.m_bindMaxLength = 17;
						this.m_bindPrecision = 6;
						this.m_bindScale = 6;
						parameter.parm.sqlDataType = (short)PsqlType.SQL_REAL;													
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}

				case PsqlDbType.Currency:
				case PsqlDbType.Decimal:
				case PsqlDbType.Money:
				case PsqlDbType.Numeric:
				case PsqlDbType.NumericSA:
				case PsqlDbType.NumericSTS:
					{
						this.m_bindType = (short)PsqlType.SQL_CHAR;
						this.m_bindMaxLength = 2000;
						this.m_bindPrecision = 7;
						this.m_bindScale = 3;
						parameter.parm.m_scale = 3;
						parameter.parm.m_precision = 7;
						parameter.parm.m_maxSize = parameter.parm.m_precision + 3;
						parameter.parm.m_cDataType = (short)PsqlType.SQL_C_CHAR;
						parameter.parm.sqlDataType = (short)3;
						break;
					}

				case PsqlDbType.BFloat8:
				case PsqlDbType.Double:
				case PsqlDbType.Float: {
						this.m_bindType = (short)PsqlType.SQL_DOUBLE;
						this.m_bindMaxLength = 2000;
						this.m_bindPrecision = 6;
						this.m_bindScale = 4;
						parameter.parm.sqlDataType = (short)PsqlType.SQL_DOUBLE;
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}

				case PsqlDbType.Date: {
						this.m_bindType = (short)PsqlType.SQL_DATE;
						this.m_bindMaxLength = 7;
						parameter.parm.sqlDataType = (short)PsqlType.SQL_DATE;
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}

				case PsqlDbType.DateTime:
				case PsqlDbType.Timestamp: {

						// recognize this is for newer servers not Btrieve

						if (session.ServerMajorVersionNumber == 8) {
							//handle pre date/time datatype - use Date break;
							goto case PsqlDbType.Date;
						}
						else if (session.ts_as_string == 1) {
							//handle Timestamp as string
							this.m_bindType = (short)13;
							parameter.parm.sqlDataType = (short)13;
						}
						else { //handle Timestamp properly
							this.m_bindType = (short)PsqlType.SQL_TIMESTAMP;
							parameter.parm.sqlDataType = (short)PsqlType.SQL_TIMESTAMP;
						}

						// Timestamps use an 11-byte slot whether they are sent as type 13 or as
						// SQL_TIMESTAMP.
						this.m_bindMaxLength = 11;		// size of datetime no matter what
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}

				case PsqlDbType.Time: {
						this.m_bindType = (short)PsqlType.SQL_TIME;
						this.m_bindMaxLength = 7;

						// The choice between SQL_TIME and type 14 only affects m_bindType. The
						// line after the if/else always sets sqlDataType to SQL_TIME.
						if (session.TimeType == default(TimeType)) {
							this.m_bindType = (short)PsqlType.SQL_TIME;
							parameter.parm.sqlDataType = (short)PsqlType.SQL_TIME;
						}
						else {
							this.m_bindType = (short)14;
							parameter.parm.sqlDataType = (short)14;
						}
						parameter.parm.sqlDataType = (short)PsqlType.SQL_TIME;
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}

				case PsqlDbType.Guid: {
						this.m_bindType = (short)PsqlType.SQL_GUID;
						this.m_bindMaxLength = 16;
						parameter.parm.sqlDataType = (short)PsqlType.SQL_GUID;
						parameter.parm.m_cDataType = this.m_bindType;
						break;
					}

				// Use LONGVARBINARY to handle Image
				case PsqlDbType.Binary:
				case PsqlDbType.LongVarBinary: {

						// Long binary is the starting type. Null values and byte arrays of at most
						// c_maxLOBLength (4000) bytes are switched to SQL_BINARY below.
						this.m_bindType = (short)-4;
						this.m_bindMaxLength = 86;
						parameter.parm.sqlDataType = this.m_bindType;
						parameter.parm.m_cDataType = (short)PsqlType.SQL_BINARY;

						// a null blob value
						if (parameter.Value == null || parameter.Value.Equals(System.DBNull.Value)) {
							this.m_bindType = (short)PsqlType.SQL_BINARY;
							parameter.parm.sqlDataType = (short)PsqlType.SQL_BINARY;
							// A null or DBNull value gets a zero-length bind.
							this.m_bindMaxLength = 0;
							parameter.parm.m_cDataType = this.m_bindType;
						}

						// a byte array (blob values keep the long binary type)
						else if (!(parameter.Value is TextReader) &&
								 !(parameter.Value is Stream) &&
								 !(parameter.Value is Stream)) {
							int valueLength = (arrayBindCount > 0) ? maxArrayElementLength((Array)parameter.Value) : ((byte[])parameter.Value).Length;

							// a byte array small enough to fit into the packet
							if (valueLength <= c_maxLOBLength) {
								this.m_bindType = (short)PsqlType.SQL_BINARY;
								parameter.parm.sqlDataType = (short)PsqlType.SQL_BINARY;

								//set the length of the binary
								this.m_bindMaxLength = valueLength;
								parameter.parm.m_cDataType = this.m_bindType;
							}
						}

						break;
					}

				// Use LONGVARCHAR to handle text
				case PsqlDbType.LongVarChar: {

						// a blob value
						this.m_bindType = (short)PsqlType.SQL_LONGVARCHAR;
						// A TextReader or Stream value keeps the long-varchar type with the
						// default length. A string sets the bind length to its character count.
						if (parameter.Value is TextReader ||
							parameter.Value is Stream ||
							parameter.Value is Stream) {
							parameter.parm.sqlDataType = (short)PsqlType.SQL_LONGVARCHAR;
							parameter.parm.m_cDataType = (short)PsqlType.SQL_CHAR;
						}

						// a string value
						else {
							String value = parameter.IsNull(-1) ? null : (string)parameter.Value;

							this.m_bindType = (short)PsqlType.SQL_LONGVARCHAR;
							if (value != null) {
								this.m_bindMaxLength = value.Length;
							}
							parameter.parm.sqlDataType = (short)PsqlType.SQL_LONGVARCHAR;
							parameter.parm.m_cDataType = (short)PsqlType.SQL_CHAR;
						}

						break;
					}

				default: {
						break;
					}

			}

			// A remaining character C type is refined from the runtime value, e.g. an int value
			// gives code 4.
			if (parameter.parm.m_cDataType
				== (short)PsqlType.SQL_C_CHAR) {
				parameter.parm.m_cDataType = getctypeforvalue(parameter.Value);
			}

		}  // setBindInfo

		/// <summary>
		/// Length of the longest byte array element in an array bind value
		/// </summary>
		private static int maxArrayElementLength(Array array) {
			int max = 0;
			foreach (Object o in array) {
				byte[] b = o as byte[];
				if (b != null && b.Length > max) {
					max = b.Length;
				}
			}
			return max;
		}


		/// <summary>
		/// Compute the length of the destination region to hold the string parameter (per
		/// the specified character set)
		/// </summary>
		/// <param name="parameter">the user parameter</param>
		/// <param name="charSet">descriptor-specified character set</param>
		/// <param name="maxSize">default valid descriptor-specified size</param>
		/// <param name="arrayBindCount">number of Array Bind member (otherwise zero)</param>
		/// <returns>size</returns>
		private static int ComputeStringBindLength(PsqlParameter parameter, int charSet, int maxSize, int arrayBindCount, System.Text.Encoding encoding) {

			// Computes a string bind size in bytes. Array binds and non-input parameters reserve
			// the largest size; plain input uses the encoded length of the value.
			int size;

			// For array bind and output parameter, use maximum size possible
			if ((arrayBindCount > 0) || (parameter.Direction != ParameterDirection.Input)) {
				size = parameter.Size;

				// Size = 0 means infinite, so it must be the maximum 
				if (size == 0) {
					// Size 0 means unbounded, so the descriptor maximum is used.
					size = maxSize;
				}
				else {
					// Characters are scaled by the widest byte count of the character set and
					// capped, e.g. Size 10 at 3 bytes per character gives 30 bytes, capped at
					// maxSize.
					size = Math.Min(maxSize, (size * PsqlUtility.MaxBytesPerChar(charSet)));
				}
			}

			// For input parameter, bind to the minimum possible size
			else {

				// Handle empty strings
				bool isNull = parameter.IsNull(-1);
				if (isNull == true) {
					// A null value needs only a 1-byte slot, since it is sent as an indicator.
					size = 1;
				}
				else {
					String str = (string)parameter.coerceValue(typeof(string));
					size = encoding.GetByteCount(str);
				}
			}

			// cannot compute the length - use a minimal size
			if (size == 0) {
				// An empty string would encode to 0 bytes, so 2 is used to keep a valid buffer
				// size.
				size = 2;
			}

			return size;
		}  // ComputeStringBindLength
	}
}
