using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>Provides parameter inforamtion for the <see cref="PsqlParameter">PsqlParameterCollection</see> class.</summary>
	public sealed class PsqlParameter : DbParameter, IDbDataParameter, ICloneable
	{
		internal const string RevisionMarker = "$Revision$";
		#region Fields

		private bool sourceColumnNullMapping;
		private object coercedValue = null;
		private object pendingValue = null;
		private PsqlDbType psqlDbType = PsqlDbType.VarChar;
		private bool inferType = true;
		private DbType dbType = DbType.String;
		private bool propertyChanged = true;
		private ParameterDirection direction = ParameterDirection.Input;
		private bool isNullable = false;
		private string parameterName = String.Empty;
		private string sourceColumn = String.Empty;
		private DataRowVersion sourceVersion = DataRowVersion.Current;
		private object paramValue = null;
		private byte precision = 0;
		private byte scale = 0;
		private int size = 0;
		private bool dbTypeSet = false;
		private PsqlParameterStatus[] arrayBindStatus = null;
		private int spFlag = 0;
		internal Caldevan.Data.SqlClient.Protocol.ColumnDescriptor nativeBinder = new Protocol.ColumnDescriptor();
		private const int MaxBinaryLength = 4000;
		internal int reservedValue;
		private PsqlTypeInfo typeInfo = null;

		#endregion Fields

		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="PsqlParameter">PsqlParameter</see> class.</summary>
		public PsqlParameter() : base()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="PsqlParameter">PsqlParameter</see> class with the parameter name (String) and the data type.</summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="type">One of the PsqlDbType values.</param>
		public PsqlParameter( string parameterName, PsqlDbType type)
		{
			ParameterName = parameterName;
			PsqlDbType = type;
		}
		/// <summary>Initializes a new instance of the <see cref="PsqlParameter">PsqlParameter</see> class with the parameter name (String) and a value of the new <see cref="PsqlParameter">PsqlParameter</see>.</summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="value">An Object that is the value of the <see cref="PsqlParameter">PsqlParameter</see>.</param>
		public PsqlParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}
		/// <summary>Initializes a new instance of the <see cref="PsqlParameter">PsqlParameter</see> class with the parameter name (String) and the data type.</summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="dbType">One of the PsqlDbType values.</param>
		/// <param name="size">The length of the paramter.</param>
		public PsqlParameter(string parameterName, PsqlDbType dbType, int size)
		{
			ParameterName = parameterName;
			PsqlDbType = dbType;
			Size = size;
		}

		/// <summary>Initializes a new instance of the <see cref="PsqlParameter">PsqlParameter</see> class with the parameter name (String) and the data type.</summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="dbType">One of the PsqlDbType values.</param>
		/// <param name="size">The length of the paramter.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		public PsqlParameter(string parameterName, PsqlDbType dbType, int size, string sourceColumn)
		{
			ParameterName = parameterName;
			PsqlDbType = dbType;
			Size = size;
			SourceColumn = sourceColumn;
		}


		/// <summary>Initializes a new instance of the <see cref="PsqlParameter">PsqlParameter</see> class with the parameter name (String), the data type, the column length, a <see cref="ParameterDirection">ParameterDirection</see>, the precision of the parameter, the scale of the parameter, the source column, a <see cref="DataRowVersion">DataRowVersion</see> to use, and the value of the parameter.</summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="dbType">One of the PsqlDbType values.</param>
		/// <param name="size">The length of the paramter.</param>
		/// <param name="direction">One of the ParameterDirection values.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <param name="sourceVersion">One of the DataRowVersion values.</param>
		/// <param name="sourceColumnNullMapping">True(nonzero) or False(0) value that denotes if the column is allowed to null.</param>
		/// <param name="paramValue">An Object that is the value of the parameter.</param>
		public PsqlParameter(string parameterName, PsqlDbType dbType, int size,
							 ParameterDirection direction, string sourceColumn,
							 DataRowVersion sourceVersion,
							 bool sourceColumnNullMapping, object paramValue)
		{
			ParameterName = parameterName;
			PsqlDbType = dbType;
			Size = size;
			Direction = direction;
			SourceColumn = sourceColumn;
			SourceVersion = sourceVersion;
			SourceColumnNullMapping = sourceColumnNullMapping;
			Value = paramValue;
		}
		
		/// <summary>Initializes a new instance of the <see cref="PsqlParameter">PsqlParameter</see> class with the parameter name (String), the data type, the column length, a <see cref="ParameterDirection">ParameterDirection</see>, the precision of the parameter, the scale of the parameter, the source column, a <see cref="DataRowVersion">DataRowVersion</see> to use, and the value of the parameter.</summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="dbType">One of the PsqlDbType values.</param>
		/// <param name="size">The length of the paramter.</param>
		/// <param name="direction">One of the ParameterDirection values.</param>
		/// <param name="IsNullable">True(nonzero) or False(0) value that denotes if the column is allowed to null.</param>
		/// <param name="precision">The total number of digits to the left and right of the decimal point to which Value is resolved.</param>
		/// <param name="scale">The total number of decimal places to which Value is resolved.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <param name="sourceVersion">One of the <see cref="DataRowVersion"/> values.</param>
		/// <param name="paramValue">An Object that is the value of the parameter.</param>
		public PsqlParameter(string parameterName, PsqlDbType dbType, int size,
							 ParameterDirection direction, bool isNullable,
							 byte precision, byte scale,
							 string sourceColumn, DataRowVersion sourceVersion,
							 object paramValue)
		{
			ParameterName = parameterName;
			PsqlDbType = dbType;
			Size = size;
			Direction = direction;
			IsNullable = isNullable;
			Precision = precision;
			Scale = scale;
			SourceColumn = sourceColumn;
			SourceVersion = sourceVersion;
			Value = paramValue;
		}

		/// <summary>Initializes a new instance of the <see cref="PsqlParameter">PsqlParameter</see> class from the description of a procedure parameter.</summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="sqlType">The numeric SQL type code of the parameter.</param>
		/// <param name="typeName">The name of the SQL type.</param>
		/// <param name="length">The length of the parameter.</param>
		/// <param name="precision">The precision of the parameter.</param>
		/// <param name="scale">The scale of the parameter.</param>
		/// <param name="direction">One of the ParameterDirection values.</param>
		/// <param name="spFlag">The procedure flag of the parameter.</param>
		internal PsqlParameter(string parameterName, int sqlType, string typeName, int length,
							   int precision, int scale, ParameterDirection direction, int spFlag)
		{
			this.parameterName = parameterName;
			this.direction = direction;
			this.spFlag = spFlag;

			// Maps the numeric SQL type code from the procedure description to a server type.
			// Codes that reach no case, or the listed codes with an empty body, keep the field
			// default of VarChar with size 0.
			switch (sqlType)
			{
				case 5:
					psqlDbType = PsqlDbType.Integer;
					size = length;
					break;
				case -6:
					psqlDbType = PsqlDbType.SmallInt;
					size = length;
					break;
				case 1:
					psqlDbType = PsqlDbType.Char;
					size = length;
					break;
				case -8:
					psqlDbType = PsqlDbType.NChar;
					size = length;
					break;
				case 12:
					psqlDbType = PsqlDbType.VarChar;
					// Goes through the Size property, unlike the other cases, so a negative length
					// throws here instead of being stored.
					Size = length;
					break;
				case -9:
					psqlDbType = PsqlDbType.NVarChar;
					Size = length;
					break;
				case 3:
					psqlDbType = PsqlDbType.Decimal;
					// Decimal and Numeric always get size 17 whatever length was reported; only
					// precision and scale come from the description.
					size = 17;
					// Casting to byte keeps only the low 8 bits, so a precision or scale above 255
					// wraps.
					this.precision = (byte)precision;
					this.scale = (byte)scale;
					break;
				case 2:
					psqlDbType = PsqlDbType.Numeric;
					size = 17;
					this.precision = (byte)precision;
					this.scale = (byte)scale;
					break;
				case 7:
					psqlDbType = PsqlDbType.Real;
					break;
				case 8:
					psqlDbType = PsqlDbType.Double;
					break;
				case 4:
					psqlDbType = PsqlDbType.UInteger;
					size = 4;
					this.precision = 10;
					break;
				case -5:
					psqlDbType = PsqlDbType.BigInt;
					size = 8;
					this.precision = 19;
					break;
				case 9:
					psqlDbType = PsqlDbType.Date;
					size = length;
					break;
				case 11:
				case 13:
					psqlDbType = PsqlDbType.Timestamp;
					size = length;
					// Timestamp display width: 19 characters for the whole-second form, plus one
					// for the decimal point when there are fractional digits, plus those digits.
					// With precision 3 this gives 19 + 1 + 3 = 23 and scale 3; with precision 0 it
					// gives 19 and scale 0. The incoming precision is the count of
					// fractional-second digits, so it becomes the scale.
					this.precision = (byte)(19 + (precision > 0 ? 1 : 0) + precision);
					this.scale = (byte)precision;
					break;
				case -11:
					psqlDbType = PsqlDbType.Guid;
					size = 16;
					break;
				case -2:
					psqlDbType = PsqlDbType.Binary;
					size = length;
					break;
				case -4:
					psqlDbType = PsqlDbType.LongVarBinary;
					size = int.MaxValue;
					break;
				case -1:
					psqlDbType = PsqlDbType.LongVarChar;
					size = int.MaxValue;
					break;
				case -10:
					psqlDbType = PsqlDbType.NLongVarChar;
					size = int.MaxValue;
					break;
				case -7:
					psqlDbType = PsqlDbType.Bit;
					size = length;
					break;
				case 92:
					psqlDbType = PsqlDbType.Time;
					size = length;
					break;
				case -3:
				case 0:
				case 6:
				case 10:
					break;
			}
			// A procedure-described parameter has a fixed type, so later binding never infers the
			// type from the value.
			inferType = false;
			// Type information is computed now, so the GetOrCreateBinding cache is already filled
			// and the value is never examined for it.
			typeInfo = PsqlTypeInfo.FromPsqlType(psqlDbType);
		}


		#endregion Constructors

		#region Methods

		// Public Methods

		/// <summary>Determines if the <see cref="PsqlDbType"/> is inferred from a value.</summary>
		/// <returns>True if the <see cref="PsqlDbType"/> type is inferred, false otherwise.</returns>
		public bool IsTypeInferred()
		{
			return inferType;
		}
		/// <summary>Sets or gets the DbType of the parameter.</summary>
		/// <value>The DbType of the parameter.</value>
		public override DbType DbType
		{
			get
			{
				if(dbTypeSet)
					return dbType;
				else
					return this.InferDbTypeFromPsqlType();
			}
			set
			{
				// Accepts only DbType values in the AnsiString through StringFixedLength range;
				// anything outside throws before any state changes.
				if( value < DbType.AnsiString || value > DbType.StringFixedLength)
					throw DataAccess.Common.ErrorFactory.InvalidDbType();

				dbType = value;
				// Maps to a server type and clears inferType for every DbType except those that
				// fall to the default case. dbTypeSet is set afterwards, so while inferType is
				// still true the PsqlDbType getter resolves the type from the DbType.
				InferPsqlTypeFromDbType();
				// Drops any coerced value, because it was produced for the previous type.
				ResetCoercion();

				dbTypeSet = true;
			}
		}
		/// <summary>Sets or gets the <see cref="PsqlDbType"/> of the parameter.</summary>
		/// <value>The <see cref="PsqlDbType"/> of the parameter.</value>
		[DbProviderSpecificTypePropertyAttribute(true)]
		[DefaultValue(PsqlDbType.VarChar)]
		public PsqlDbType PsqlDbType
		{
			get
			{
				// With type inference still on and a DbType assigned, the server type follows the
				// DbType mapping; -1 selects neither the scalar nor the array value branch.
				if (inferType && dbTypeSet)
					return ResolvePsqlDbType(-1);
				return psqlDbType;
			}
			set
			{
				// Relies on Bit and VarChar being the first and last members of PsqlDbType; adding
				// a member outside that span would make it rejected here.
				if (value < PsqlDbType.Bit || value > PsqlDbType.VarChar)
					throw PsqlException.Create(PsqlFieldType.Bit6);

				inferType = false;
				psqlDbType = value;
				// An explicit server type outranks any DbType set before it, so the DbType getter
				// now derives its value from this type.
				dbTypeSet = false;

				ResetCoercion();
			}
		}
		/// <summary>Gets/sets the Precision of the cparameter</summary>
		/// <value>The total number of digits to the left and right of the decimal point to which Value is resolved</value>
		public byte Precision
		{
			get
			{
				return precision;
			}
			set
			{
				precision = value;
			}
		}

		/// <summary>Gets/sets the Scale of the parameter</summary>
		public byte Scale
		{
			get
			{
				return scale;
			}
			set
			{
				// Scale takes part in the coerced representation, so a change marks the parameter
				// as modified. Precision does not do this.
				MarkPropertyChanged();
				scale = value;
			}
		}

		/// <summary>Gets/Sets the Size of the parameter</summary>
		public override int Size
		{
			get
			{
				return size;
			}
			set
			{
				// Zero is allowed; only a negative size throws.
				if (value < 0)
					throw DataAccess.Common.ErrorFactory.InvalidSize(value);
				size = value;
			}
		}
		/// <summary>Gets/Sets whether the parameter is input,output or return value</summary>
		public override ParameterDirection Direction
		{
			get
			{
				return direction;
			}
			set
			{
				switch (value)
				{
				case ParameterDirection.ReturnValue:
				case ParameterDirection.Output :
				case ParameterDirection.Input :
				case ParameterDirection.InputOutput :
					direction = value;
					return;
				default:
					throw DataAccess.Common.ErrorFactory.InvalidParameterDirection(value);

				}
			}
		}

		/// <summary>Sets or gets the isNullable flag of the parameter</summary>
		/// <value>True if the value can be null; false otherwise</value>
		public override bool IsNullable
		{
			get
			{
				return isNullable;
			}
			set
			{
				isNullable = value;
			}
		}
		/// <summary>Set/Gets the name of the parameter</summary>
		public override string ParameterName
		{
			get
			{
				return parameterName;
			}
			set
			{
				// Null is stored as an empty string, so ParameterName never returns null.
				if( value == null)
				{
					parameterName = String.Empty;
				}
				else
				{
					parameterName = value;
				}
			}
		}

		/// <summary>Sets or gets the column to which the parameter maps</summary>
		public override string SourceColumn
		{
			get
			{
				return sourceColumn;
			}
			set
			{
				// Null is stored as an empty string, so the IsEquivalentTo comparison of source
				// columns never sees null.
				if( value == null)
				{
					sourceColumn = String.Empty;
				} 
				else
					sourceColumn = value;
			}
		}

		/// <summary>Sets or gets the isNullMapping for the source column</summary>
		public override bool SourceColumnNullMapping
		{
			get
			{
				return sourceColumnNullMapping;
			}
			set
			{
				sourceColumnNullMapping = value;
			}
		}
		/// <summary>Gets/Sets the <see cref="DataRowVersion"/> of the parameter</summary>
		public override DataRowVersion SourceVersion
		{
			get
			{
				return sourceVersion;
			}
			set
			{
				switch (value)
				{
				case DataRowVersion.Original :
				case DataRowVersion.Current :
				case DataRowVersion.Proposed :
				case DataRowVersion.Default :
					sourceVersion = value;
					break;
				default:
					throw DataAccess.Common.ErrorFactory.InvalidDataRowVersion(value);
				}
			}
		}
		/// <summary>Gets/Sets the value of the class</summary>
		public override object Value
		{
			get
			{
				return paramValue;
			}
			set
			{
				// Only the value is stored. A cached typeInfo or coerced value is not cleared, so
				// a binding built for an earlier value stays until ResetPsqlDbType or a type
				// setter runs.
				paramValue = value;
			}
		}
		/// <summary>Returns the name of the parameter</summary>
		/// <returns></returns>
		public override string ToString()
		{
			return parameterName == null ? "" : parameterName;
		}

		/// <summary>Gets or sets the status of individual parameters used for the callback function in ArrayBinding.</summary>
		/// <value>An array of <see cref="PsqlParameterStatus"/></value>
		public PsqlParameterStatus[] ArrayBindStatus
		{
			get
			{
				return arrayBindStatus;
			}
			set
			{
				arrayBindStatus = value;
			}
		}


		// Internal Methods

		internal int SPFlag
		{
			get
			{
				return spFlag;
			}
			set
			{
				spFlag = value;
			}
		}


#region Tracker 43679 Overridden From DbParameter

		/// <summary>Resets this object to its default state</summary>
		/// <remarks>Added this in the interest of Tracker 43679</remarks>
		/// <include file='Summaries.xml' path='SPECIAL/Member[@name="Overridden_DbParameter_ResetDbType"]'/>
		public override void ResetDbType()
		{
			// Tracker 43679 Overridden From DbParameter
			this.ResetPsqlDbType();
		}

		/// <summary>Discards the cached type information of the parameter</summary>
		/// <remarks>Added this in the interest of Tracker 43679</remarks>
		/// <include file='Summaries.xml' path='SPECIAL/Member[@name="Overridden_DbParameter_ResetPsqlDbType"]'/>
		public void ResetPsqlDbType()
		{
			// Tracker 43679 Overridden From DbParameter
			if (typeInfo != null)
			{
				// Resets only the cached binding; explicitly set type fields stay as they are. The
				// reset happens only when a binding was cached, so on a fresh parameter it does
				// nothing.
				typeInfo = null;
				ResetCoercion();
			}
		}

		///<summary>Tracker customization - we implemented the interface System.ICloneable so we need to implement its single member Clone() </summary>
		/// <summary>Creates a new instance of the .NET Data Provider PsqlParameter with the same Value</summary>
		object System.ICloneable.Clone()
		{
			// Copies the settings field by field. Array-bind status, the procedure flag, typeInfo
			// and the coerced or pending values are not carried over, so the copy builds its own
			// binding on first use.
			PsqlParameter newParam = new PsqlParameter();

			newParam.dbType = this.dbType;
			newParam.direction = this.direction;
			newParam.dbTypeSet = this.dbTypeSet;
			newParam.isNullable = this.isNullable;

			newParam.precision = this.precision;
			newParam.scale = this.scale;
			newParam.size = this.size;
			newParam.sourceVersion = this.sourceVersion;

			newParam.parameterName = this.parameterName;
			newParam.sourceColumn = this.sourceColumn;
			newParam.sourceColumnNullMapping = this.sourceColumnNullMapping;
			// A value that implements ICloneable, such as an array, is cloned so that element
			// writes through SetValueAt on one parameter cannot change the other. Any other
			// reference type is shared.
			if (this.paramValue is System.ICloneable)
			{
				newParam.paramValue = ((System.ICloneable)(this.paramValue)).Clone();
			}
			else
			{
				newParam.paramValue = this.paramValue;
			}

			// vars from PsqlParameter
			newParam.psqlDbType = this.psqlDbType;
			newParam.inferType = this.inferType;

			return newParam;
		}

#endregion

		internal bool InferType
		{
			get
			{
				return inferType;
			}
		}

		internal void InferPsqlTypeFromDbType()
		{
			switch (dbType)
			{
				case DbType.AnsiStringFixedLength:
					psqlDbType = PsqlDbType.Char;
					break;
				case DbType.StringFixedLength:
					psqlDbType = PsqlDbType.NChar;
					break;
				case DbType.Binary:
					// Values up to 4000 bytes map to Binary; any larger declared size needs the
					// long binary type.
					if (size > MaxBinaryLength)
						psqlDbType = PsqlDbType.LongVarBinary;
					else
						psqlDbType = PsqlDbType.Binary;
					break;
				case DbType.Byte:
					psqlDbType = PsqlDbType.Integer;
					break;
				case DbType.Int16:
					psqlDbType = PsqlDbType.SmallInt;
					break;
				case DbType.Int32:
					psqlDbType = PsqlDbType.Integer;
					break;
				case DbType.Int64:
					psqlDbType = PsqlDbType.BigInt;
					break;
				case DbType.SByte:
					psqlDbType = PsqlDbType.Integer;
					break;
				case DbType.UInt16:
					psqlDbType = PsqlDbType.USmallInt;
					break;
				case DbType.UInt32:
					psqlDbType = PsqlDbType.UInteger;
					break;
				case DbType.UInt64:
					psqlDbType = PsqlDbType.UBigInt;
					break;
				case DbType.Currency:
					psqlDbType = PsqlDbType.Currency;
					break;
				case DbType.Boolean:
				case DbType.Decimal:
				case DbType.VarNumeric:
					psqlDbType = PsqlDbType.Decimal;
					break;
				case DbType.Double:
					psqlDbType = PsqlDbType.Double;
					break;
				case DbType.Single:
					psqlDbType = PsqlDbType.BFloat4;
					break;
				case DbType.Date:
					psqlDbType = PsqlDbType.Date;
					break;
				case DbType.Time:
					psqlDbType = PsqlDbType.Time;
					break;
				case DbType.DateTime:
					psqlDbType = PsqlDbType.Timestamp;
					break;
				case DbType.Guid:
					psqlDbType = PsqlDbType.Guid;
					break;
				case DbType.String:
					// Unicode strings switch to the long form above 4000, while ANSI strings
					// switch above 8000.
					if (size > MaxBinaryLength)
						psqlDbType = PsqlDbType.NLongVarChar;
					else
						psqlDbType = PsqlDbType.NVarChar;
					break;
				case DbType.AnsiString:
					if (size > 8000)
						psqlDbType = PsqlDbType.LongVarChar;
					else
						psqlDbType = PsqlDbType.VarChar;
					break;
				default:
					// Unmapped DbTypes return early, so inferType stays true and PsqlDbType keeps
					// resolving through ResolvePsqlDbType.
					psqlDbType = PsqlDbType.VarChar;
					return;
			}
			inferType = false;
		}

		internal PsqlDbType ResolvePsqlDbType(int type)
		{
			if (!inferType)
				return psqlDbType;

			//it's only inferred, we'll have to work harder to determine the type
			PsqlDbType natype = PsqlDbType.VarChar;
			//first use the DbType

			if (dbTypeSet)
			{
				switch (dbType)
				{
					case DbType.AnsiStringFixedLength:
						natype = PsqlDbType.Char;
						break;
					case DbType.StringFixedLength:
						// Unlike InferPsqlTypeFromDbType, this maps StringFixedLength to Char
						// rather than NChar, and maps String to VarChar or LongVarChar using the
						// 8000 limit.
						natype = PsqlDbType.Char;
						break;
					case DbType.Binary:
						if (size > PsqlParameter.MaxBinaryLength)
							natype = PsqlDbType.LongVarBinary;
						else
							natype = PsqlDbType.Binary;
						break;
					case DbType.Byte:
						natype = PsqlDbType.Integer;
						break;
					case DbType.Int16:
						natype = PsqlDbType.SmallInt;
						break;
					case DbType.Int32:
						natype = PsqlDbType.Integer;
						break;
					case DbType.Int64:
						natype = PsqlDbType.BigInt;
						break;
					case DbType.SByte:
						natype = PsqlDbType.Integer;
						break;
					case DbType.UInt16:
						natype = PsqlDbType.USmallInt;
						break;
					case DbType.UInt32:
						natype = PsqlDbType.UInteger;
						break;
					case DbType.UInt64:
						natype = PsqlDbType.UBigInt;
						break;
					case DbType.Currency:
						natype = PsqlDbType.Currency;
						break;
					case DbType.Boolean:
					case DbType.Decimal:
					case DbType.VarNumeric:
						natype = PsqlDbType.Decimal;
						break;
					case DbType.Double:
						natype = PsqlDbType.Double;
						break;
					case DbType.Single:
						natype = PsqlDbType.BFloat4;
						break;
					case DbType.Date:
						natype = PsqlDbType.Date;
						break;
					case DbType.Time:
						natype = PsqlDbType.Time;
						break;
					case DbType.DateTime:
						natype = PsqlDbType.Timestamp;
						break;
					case DbType.Guid:
						natype = PsqlDbType.Guid;
						break;
					case DbType.AnsiString:
					case DbType.String:
						if (size > 8000)
							natype = PsqlDbType.LongVarChar;
						else
							natype = PsqlDbType.VarChar;
						break;
					default:
						natype = PsqlDbType.VarChar;
						break;
				}
			}
			else if (paramValue != null && paramValue != System.DBNull.Value)
			{
				Type t = paramValue.GetType();

				// A type of 0 means a single value, and any other value means the parameter holds
				// an array of bound values. For example, an int[] value with type 1 resolves to
				// UInteger.
				if (type == 0)
				{
					/* try the actual Value type */
					if (t == typeof(string))
					{
						// Strings longer than 8000 characters need the long variable-length type.
						// The check uses the actual length, not Size.
						if (((string)paramValue).Length > 8000)
							natype = PsqlDbType.LongVarChar;
						else
							natype = PsqlDbType.VarChar;
					}
					else if (t == typeof(byte))
						natype = PsqlDbType.Integer;
					else if (t == typeof(short))
						natype = PsqlDbType.SmallInt;
					else if (t == typeof(ushort))
						natype = PsqlDbType.USmallInt;
					else if (t == typeof(int))
						natype = PsqlDbType.Integer;
					else if (t == typeof(uint))
						natype = PsqlDbType.UInteger;
					else if (t == typeof(long))
						natype = PsqlDbType.BigInt;
					else if (t == typeof(ulong))
						natype = PsqlDbType.UBigInt;
					else if (t == typeof(decimal) || t == typeof(Boolean))
						natype = PsqlDbType.Decimal;
					else if (t == typeof(byte[]))
						natype = PsqlDbType.Binary;
					else if (t == typeof(DateTime))
						natype = PsqlDbType.Timestamp;
					else if (t == typeof(float))
						natype = PsqlDbType.BFloat4;
					else if (t == typeof(double))
						natype = PsqlDbType.Double;
					else if (t == typeof(System.Guid))
						natype = PsqlDbType.Guid;

					else
						natype = PsqlDbType.VarChar;
				}
				else
				{
					if (t == typeof(string[]))
						natype = PsqlDbType.VarChar;
					else if (t == typeof(byte[]))
						natype = PsqlDbType.Integer;
					else if (t == typeof(short[]))
						natype = PsqlDbType.USmallInt;
					else if (t == typeof(ushort[]))
						natype = PsqlDbType.USmallInt;
					else if (t == typeof(int[]))
						natype = PsqlDbType.UInteger;
					else if (t == typeof(uint[]))
						natype = PsqlDbType.UInteger;
					else if (t == typeof(long[]))
						natype = PsqlDbType.UBigInt;
					else if (t == typeof(ulong[]))
						natype = PsqlDbType.UBigInt;
					else if (t == typeof(decimal[]) || t == typeof(Boolean[]))
						natype = PsqlDbType.Integer;
					else if (t == typeof(byte[][]))
						natype = PsqlDbType.Binary;
					else if (t == typeof(DateTime[]))
						natype = PsqlDbType.Timestamp;
					else if (t == typeof(float[]))
						natype = PsqlDbType.BFloat4;
					else if (t == typeof(double[]))
						natype = PsqlDbType.Double;
					else if (t == typeof(System.Guid[]))
						natype = PsqlDbType.Guid;
					else
						natype = PsqlDbType.VarChar;
				}
			}

			// Null and DBNull values that have no DbType fall through to VarChar.
			return natype;
		}

		internal string NativeDbTypeAsString
		{
			get
			{
				// These strings show whether the type was set explicitly or left to inference.
				if (!inferType)
					return "PsqlDbType." + psqlDbType.ToString();
				else
					return "Default";
			}
		}

		internal string DbTypeAsString
		{
			get
			{
				if (dbTypeSet)
					return "DbType." + dbType.ToString();
				else
					return "Default";
			}
		}

		internal object GetValueAs(Type type)
		{
            // Throws a NullReferenceException when Value is null. Convert.ChangeType needs the
            // value to implement IConvertible.
            return Value.GetType() == type ? Value : Convert.ChangeType(Value, type);
		}


		internal void SetValueAt(object data, int index)
		{
            // A negative index addresses the scalar value; a non-negative index addresses an
            // element of the array held in Value.
            if (index < 0)
            {
                Value = data;
            }
            else
            {
                // Value must already be an array of a compatible element type at this point;
                // otherwise the cast or SetValue throws.
                Array ar = (System.Array) Value;
                ar.SetValue(data, index);
            }
		}

		internal bool IsNullAt(int row)
		{
            if (row < 0)
            {
                // Scalar case: both null and DBNull count as null.
                return (paramValue == null || paramValue == System.DBNull.Value);
            }

            // Array case: nullness comes only from the status array. Without that array no row is
            // null, and the index must be inside its bounds.
            return arrayBindStatus != null && (arrayBindStatus[row] == PsqlParameterStatus.Null);
		}

		internal void SetNullAt(int row)
		{
			if( row < 0 )
			{
				Value = System.DBNull.Value;
			}
			else
			{
				// The status array must already exist and hold this row; nothing allocates it
				// here.
				arrayBindStatus[row] = PsqlParameterStatus.Null;
			}
		}

		private DbType InferDbTypeFromPsqlType()
		{
			DbType natype = DbType.String;

			// Only an explicit server type maps back. While inferring, the result is always
			// String.
			if (!inferType)
			{
				switch (psqlDbType)
				{
					case PsqlDbType.Char:
						natype = DbType.StringFixedLength;
						break;
					case PsqlDbType.LongVarChar:
					case PsqlDbType.VarChar:
						natype = DbType.String;
						break;
					case PsqlDbType.Binary:
					case PsqlDbType.LongVarBinary:
						natype = DbType.Binary;
						break;
					case PsqlDbType.BFloat8:
					case PsqlDbType.Double:
					case PsqlDbType.Float:
						natype = DbType.Double;
						break;
					case PsqlDbType.BFloat4:
					case PsqlDbType.Real:
						natype = DbType.Single;
						break;
					case PsqlDbType.TinyInt:
						natype = DbType.SByte;
						break;
					case PsqlDbType.UTinyInt:
						natype = DbType.Byte;
						break;
					case PsqlDbType.SmallIdentity:
					case PsqlDbType.SmallInt:
						natype = DbType.Int16;
						break;
					case PsqlDbType.Integer:
						natype = DbType.Int32;
						break;
					case PsqlDbType.BigInt:
					case PsqlDbType.BigIdentity:
						natype = DbType.Int64;
						break;
					case PsqlDbType.Currency:
					case PsqlDbType.Money:
						natype = DbType.Currency;
						break;
					case PsqlDbType.Bit:
						natype = DbType.Boolean;
						break;
					case PsqlDbType.Decimal:
					case PsqlDbType.Numeric:
					case PsqlDbType.NumericSA:
					case PsqlDbType.NumericSTS:
						natype = DbType.Decimal;
						break;
					case PsqlDbType.USmallInt:
						natype = DbType.UInt16;
						break;
					case PsqlDbType.UInteger:
						natype = DbType.UInt32;
						break;
					case PsqlDbType.UBigInt:
						natype = DbType.UInt64;
						break;
					case PsqlDbType.Date:
					case PsqlDbType.DateTime:
					case PsqlDbType.Timestamp:
					case PsqlDbType.Timestamp2:
					case PsqlDbType.AutoTimestamp:
						natype = DbType.DateTime;
						break;
					case PsqlDbType.Time:
						natype = DbType.Time;
						break;
					case PsqlDbType.Guid:
						natype =DbType.Guid;
						break;
					default:
						natype = DbType.String;
						break;
				}
			}
			return natype;
		}

		internal void ClearIfNull(int row)
		{
			if (IsNullAt(row))
			{
				// Clears the whole value, even when row selects a single element of an array
				// binding.
				Value = null;
			}
		}

		/// <summary>Gets the cached TypeInfo, if its null, then create it base on the Value and its index in the array</summary>
		/// <param name="paramValue">The Value of the parameter before it was coerced</param>
		/// <param name="paramIndex">The index of the value in the array</param>
		/// <returns>The TypeInfo for the value</returns>
		internal PsqlTypeInfo GetOrCreateBinding(object paramValue, int paramIndex)
		{
			// The binding is cached after the first call, so later values with different types
			// reuse it until ResetPsqlDbType or a type setter clears it.
			if (typeInfo == null)
			{
				if (paramValue != null && !Convert.IsDBNull(paramValue))
				{
					// Explicit long character types keep their declared type, so a short string is
					// not narrowed by inference from its value.
					if (!inferType && (PsqlDbType == PsqlDbType.LongVarChar || PsqlDbType == PsqlDbType.NLongVarChar))
						typeInfo = PsqlTypeInfo.FromPsqlType(psqlDbType);
					else
						typeInfo = PsqlTypeInfo.FromValue(paramValue, paramIndex);
				}
				else
				{
					// A null or DBNull value gives no type to infer from, so it binds as VarChar.
					typeInfo = PsqlTypeInfo.GetVarCharMapping(); 
				}
			}
			return typeInfo;
		}

		/// <summary>Return the cached TypeInfo, creating it (based on the bindType) if it isn't already computed.</summary>
		/// <returns>The TypeInfo associated with the parameter</returns>
		internal PsqlTypeInfo GetBinding()
		{
			// Index 0 asks for the binding of the first element when Value is an array.
			return GetOrCreateBinding(Value, 0);
		}

		private void ResetCoercion()
		{
			MarkPropertyChanged();
			coercedValue = null;
		}

		private void MarkPropertyChanged()
		{
			propertyChanged = true;
		}

		internal bool PropertyChanged
		{
			get
			{
				return propertyChanged;
			}
			set
			{
				propertyChanged = value;
			}
		}

		internal void ClearPendingValue()
		{
			pendingValue = null;
		}

		internal object CompareExchangeValue(object value, object baseValue)
		{
			object lastValue = pendingValue;
			// Compare-and-swap on reference identity: the pending value is replaced only when it
			// is still the same object the caller last saw. The previous value is always returned,
			// so the caller can tell whether the swap happened.
			if (baseValue == lastValue)
			{
				pendingValue = value;
			}
			return lastValue;
		}

		internal object CoercedValue
		{
			get
			{
				return coercedValue;
			}
		}
		/// <summary>Returns True of both *this* and the value passed from the collection are equal</summary>
		/// <remarks>Used in the Ternary Search trie to search nodes to dispatch down the tree</remarks>
		/// <param name="otherParam">The Parameter to compare *this* against</param>
		/// <returns>True if the two parameters are considered equal, false otherwise</returns>
		internal bool IsEquivalentTo(PsqlParameter otherParam)
		{
			bool isEqual = false;
			// Null and DBNull count as the same value, so a parameter holding null matches one
			// holding DBNull.
			bool nullOther = (otherParam.Value == null || otherParam.Value == System.DBNull.Value);
			bool nullThis = (Value == null || Value == System.DBNull.Value);

			if (nullThis == nullOther)
			{
				// If it's not null, check the string value
				if (!nullOther)
				{
					// Yeah, I know - but we need culture info 
					if (Convert.ToString(otherParam.Value) != Convert.ToString(Value))
						return false;
					// If it's a Stream or a LOT, then don't compare
					// probably means they are streaming and queued-up calls can't be equal
					if (otherParam.Value is System.IO.Stream || otherParam.Value is System.IO.TextReader)
						return false;
					// Arrays longer than 50 elements are never treated as equivalent, which limits
					// the cost of the element comparison below.
					if (otherParam.Value is System.Array)
						if (((System.Array) otherParam.Value).Length > 50)
							return false;
					// Elements are compared pairwise in order, so the check passes only when both
					// arrays have the same length and matching string forms at each position.
					if (otherParam.Value is System.Array)
					{
						if (((System.Array) otherParam.Value).Length != ((System.Array)Value).Length)
							return false;
						System.Collections.IEnumerator thisEnum = ((System.Array)Value).GetEnumerator();
						foreach (var otherElem in ((System.Array) otherParam.Value))
							if (!thisEnum.MoveNext() || Convert.ToString(otherElem) != Convert.ToString(thisEnum.Current))
								return false;
					}
				
				}
				// Now we check the rest of the params - Name, type, etc.
				if (otherParam.ParameterName == ParameterName
					&& otherParam.DbType == DbType 
					&& otherParam.PsqlDbType == PsqlDbType
					&& otherParam.Precision == Precision
					&& otherParam.Scale == Scale
					&& otherParam.Size == Size
					&& otherParam.Direction == Direction
					&& otherParam.IsNullable == IsNullable
					&& otherParam.SourceColumn == SourceColumn
					&& otherParam.SourceColumnNullMapping == SourceColumnNullMapping
					&& otherParam.SourceVersion == SourceVersion)
						isEqual = true;
			}
			return isEqual;
		}
		#endregion
	}
}
