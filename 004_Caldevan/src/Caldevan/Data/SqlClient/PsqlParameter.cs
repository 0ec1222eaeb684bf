/*
 * PsqlDbType-specific DbParameter that holds a parameter's name, direction, size, precision,
 * scale, source-column mapping and value, and works out the provider type from one of three
 * sources: an explicit PsqlDbType, a DbType, or the runtime type of the value. The fields
 * _inferType, _isDbTypeSpecified, psqlDBType and _dbType together decide what the DbType and
 * PsqlDbType getters report and what ResolvePsqlDbType returns. Internal members support array
 * binding through per-index null status, cache a TypeMapping in GetConverter, exchange a pending
 * value, and compare two parameters for equivalence. Type and scale changes raise the
 * PropertyChanged flag, which internal callers read and reset.
 */
namespace Caldevan.Data.SqlClient
{

  using System;
  using System.Runtime.InteropServices;
  using Core.Common;

  #region PsqlParameter
  /// <summary>
  /// ICloneable is implemented explicitly, so Clone is reached only through the interface or the
  /// DbParameter plumbing that uses it.
  /// </summary>
  public sealed class PsqlParameter: System.Data.Common.DbParameter, System.Data.IDbDataParameter, System.Data.IDataParameter, System.ICloneable
    {
      #region FIELDS
      internal const string RevisionTag = "$Revision$";
      /// <summary>
      /// Size limit for the Binary and String DbTypes: at or below it they map to Binary or
      /// NVarChar, above it to LongVarBinary or NLongVarChar. AnsiString, and String inside
      /// ResolvePsqlDbType, use a separate limit of 8000.
      /// </summary>
      private const int _MAX_COMPATIBLE_NONOUTPUT_SIZE = 4000;

      private bool _isNullable;
      private bool _sourceColumnNullMapping;
      /// <summary>
      /// Set to null by CoerceMetaData whenever the type changes, and exposed read-only through
      /// CoercedValue.
      /// </summary>
      private object _coercedValue;
      /// <summary>
      /// Slot managed only through CompareExchangeValue and ClearPendingValue.
      /// </summary>
      private object _pendingValue;
      private object _value;
      private byte _precision;
      private byte _scale;
      private int _size;
      /// <summary>
      /// True only after the DbType setter runs. The PsqlDbType setter clears it, so whichever of
      /// the two was set last decides what the getters report.
      /// </summary>
      private bool _isDbTypeSpecified;
      /// <summary>
      /// Per-element status for array binding. IsNullAt and SetNullAt index into it when given a
      /// non-negative index.
      /// </summary>
      private PsqlParameterStatus[] _Status;
      private int _spFlag;
      internal int sequence;
      /// <summary>
      /// Cached TypeMapping. The internal constructor fixes it, GetConverter builds it lazily on
      /// first use, and ResetPsqlDbType clears it.
      /// </summary>
      private TypeMapping _metaType;
      private PsqlDbType psqlDBType = PsqlDbType.VarChar;
      /// <summary>
      /// While true, the type is not fixed and ResolvePsqlDbType derives it from the DbType or the
      /// value. The PsqlDbType setter, InferTypeFromDbType (except for DbType.Object) and the
      /// internal constructor clear it.
      /// </summary>
      private bool _inferType = true;
      private System.Data.DbType _dbType = System.Data.DbType.String;
      /// <summary>
      /// Starts true, so a new parameter counts as changed until an internal caller resets the flag
      /// through PropertyChanged.
      /// </summary>
      private bool _PropertyChanged = true;
      private System.Data.ParameterDirection _direction = System.Data.ParameterDirection.Input;
      private string _parameterName = "";
      private string _sourceColumn = "";
      private System.Data.DataRowVersion _sourceVersion = System.Data.DataRowVersion.Current;
      internal Connector.ParameterInfo transferBuffer = new Connector.ParameterInfo();
      #endregion FIELDS

      #region CONSTRUCTORS
      /// <summary>
      /// Leaves the name and source column empty, direction Input, version Current, and the type
      /// open to inference with a VarChar fallback.
      /// </summary>
      public PsqlParameter()
      {
      }

      /// <summary>
      /// Assigns through the PsqlDbType property so its range check runs and inference is turned
      /// off.
      /// </summary>
      public PsqlParameter(string parameterName, PsqlDbType type)
      {
        ParameterName = parameterName;
        this.PsqlDbType = type;
      }

      /// <summary>
      /// Only the value is set, so the type stays inferred until ResolvePsqlDbType or GetConverter
      /// looks at the value.
      /// </summary>
      public PsqlParameter(string parameterName, object value)
      {
        ParameterName = parameterName;
        Value = value;
      }

      /// <summary>
      /// Size goes through its setter, so a negative size throws before the parameter is returned.
      /// </summary>
      public PsqlParameter(string parameterName, PsqlDbType dbType, int size)
      {
        ParameterName = parameterName;
        this.PsqlDbType = dbType;
        Size = size;
      }

      public PsqlParameter(string parameterName, PsqlDbType dbType, int size, string sourceColumn)
      {
        ParameterName = parameterName;
        this.PsqlDbType = dbType;
        Size = size;
        SourceColumn = sourceColumn;
      }

      /// <summary>
      /// Each argument passes through its property setter, so the same validation applies as for
      /// separate assignments. The value is assigned last.
      /// </summary>
      public PsqlParameter(string parameterName, PsqlDbType dbType, int size, System.Data.ParameterDirection direction, string sourceColumn, System.Data.DataRowVersion sourceVersion, bool sourceColumnNullMapping, object paramValue)
      {
        ParameterName = parameterName;
        this.PsqlDbType = dbType;
        Size = size;
        Direction = direction;
        SourceColumn = sourceColumn;
        SourceVersion = sourceVersion;
        SourceColumnNullMapping = sourceColumnNullMapping;
        Value = paramValue;
      }

      /// <summary>
      /// Precision has no range check and does not mark the parameter changed, while Scale marks it
      /// changed.
      /// </summary>
      public PsqlParameter(string parameterName, PsqlDbType dbType, int size, System.Data.ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, System.Data.DataRowVersion sourceVersion, object paramValue)
      {
        ParameterName = parameterName;
        this.PsqlDbType = dbType;
        Size = size;
        Direction = direction;
        IsNullable = isNullable;
        Precision = precision;
        Scale = scale;
        SourceColumn = sourceColumn;
        SourceVersion = sourceVersion;
        Value = paramValue;
      }

      /// <summary>
      /// Builds a parameter from a numeric sqlType code plus size, precision and scale. Most
      /// branches write fields directly and skip setter validation. The VarChar and NVarChar
      /// branches go through Size, so a negative size throws there. An unlisted code leaves
      /// psqlDBType at VarChar and size, precision and scale at zero.
      /// </summary>
      internal PsqlParameter(string name, int sqlType, string typeName, int size, int precision, int scale, System.Data.ParameterDirection direction, int spFlag)
      {
        _parameterName = name;
        _direction = direction;
        _spFlag = spFlag;
        switch (sqlType)
        {
          case 5:
            psqlDBType = PsqlDbType.Integer;
            _size = size;
            break;
          case -6:
            psqlDBType = PsqlDbType.SmallInt;
            _size = size;
            break;
          case 1:
            psqlDBType = PsqlDbType.Char;
            _size = size;
            break;
          case -8:
            psqlDBType = PsqlDbType.NChar;
            _size = size;
            break;
          case 12:
            psqlDBType = PsqlDbType.VarChar;
            Size = size;
            break;
          case -9:
            psqlDBType = PsqlDbType.NVarChar;
            Size = size;
            break;
          case 3:
            psqlDBType = PsqlDbType.Decimal;
            // Decimal and Numeric ignore the size argument and use 17. The byte casts keep only
            // the low 8 bits in the default unchecked context, so a precision of 300 is stored as
            // 44.
            _size = 17;
            _precision = (byte)precision;
            _scale = (byte)scale;
            break;
          case 2:
            psqlDBType = PsqlDbType.Numeric;
            _size = 17;
            _precision = (byte)precision;
            _scale = (byte)scale;
            break;
          case 7:
            psqlDBType = PsqlDbType.Real;
            break;
          case 8:
            psqlDBType = PsqlDbType.Double;
            break;
          // UInteger and BigInt ignore the size and precision arguments and use fixed values: 4
          // and 10 here, 8 and 19 below.
          case 4:
            psqlDBType = PsqlDbType.UInteger;
            _size = 4;
            _precision = 10;
            break;
          case -5:
            psqlDBType = PsqlDbType.BigInt;
            _size = 8;
            _precision = 19;
            break;
          case 9:
            psqlDBType = PsqlDbType.Date;
            _size = size;
            break;
          case 11:
          case 13:
            psqlDBType = PsqlDbType.Timestamp;
            _size = size;
            // The incoming precision becomes the scale, and the stored precision grows by one when
            // it is positive. For example, precision 3 gives 19 + 1 + 3 = 23 with scale 3, and
            // precision 0 gives 19 with scale 0.
            _precision = (byte)(19 + (precision > 0 ? 1 : 0) + precision);
            _scale = (byte)precision;
            break;
          case -11:
            psqlDBType = PsqlDbType.Guid;
            _size = 16;
            break;
          case -2:
            psqlDBType = PsqlDbType.Binary;
            _size = size;
            break;
          case -4:
            psqlDBType = PsqlDbType.LongVarBinary;
            // Long types take int.MaxValue as their size whatever the argument says.
            _size = int.MaxValue;
            break;
          case -1:
            psqlDBType = PsqlDbType.LongVarChar;
            _size = int.MaxValue;
            break;
          case -10:
            psqlDBType = PsqlDbType.NLongVarChar;
            _size = int.MaxValue;
            break;
          case -7:
            psqlDBType = PsqlDbType.Bit;
            _size = size;
            break;
          case 92:
            psqlDBType = PsqlDbType.Time;
            _size = size;
            break;
        }
        // Turns inference off so the PsqlDbType getter returns the chosen type directly. The
        // mapping is fixed here, so GetConverter never derives one from the value for these
        // parameters.
        _inferType = false;
        _metaType = TypeMapping.FromPsqlType(psqlDBType);
      }
      #endregion CONSTRUCTORS

      public bool IsTypeInferred()
      {
        return _inferType;
      }

      //****************************PROPERTIES************************************
      #region PROPERTIES
      public override System.Data.DbType DbType
      {
        get
        {
          // While a DbType is specified it is returned as set. Otherwise DbTypeReal maps
          // psqlDBType back to a DbType, or yields String while the type is still inferred.
          return (_isDbTypeSpecified ? _dbType : DbTypeReal);
        }

        set
        {
          // The check relies on the enum's numeric order from AnsiString to StringFixedLength. A
          // value cast from an integer outside that range throws.
          if (value < System.Data.DbType.AnsiString || value > System.Data.DbType.StringFixedLength)
          {
            throw CommonHelper.InvalidParameterDbType();
          }
          _dbType = value;
          // Maps the new DbType to psqlDBType using the current _size, so setting Size afterwards
          // does not remap. For example, DbType Binary with size 0 gives Binary, and a later Size
          // of 5000 leaves it Binary. DbType.Object is the only in-range value that reaches the
          // default branch, which leaves _inferType unchanged.
          InferTypeFromDbType();  // This must be done new as _dbType has changed.
          CoerceMetaData();
          _isDbTypeSpecified = true;
        }
      }

      [System.Data.Common.DbProviderSpecificTypeProperty(true)]
      [System.ComponentModel.DefaultValue(PsqlDbType.VarChar)]
      public PsqlDbType PsqlDbType
      {
        get
        {
          // ResolvePsqlDbType is called here only while inference is on and a DbType was set,
          // which after the DbType setter happens only for DbType.Object and gives VarChar. A
          // parameter holding just a value reports psqlDBType, VarChar by default, because
          // value-based inference runs only when ResolvePsqlDbType is called directly with a row
          // count.
          return (_inferType && _isDbTypeSpecified ? ResolvePsqlDbType(-1) : psqlDBType);
        }

        set
        {
          // The check relies on the enum's numeric order from BigInt to NumericSTSTrailing.
          // Anything outside that span throws a bad-data-type exception.
          if (value < PsqlDbType.BigInt || value > PsqlDbType.NumericSTSTrailing)
          {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.CALDEVAN_BAD_DATA_TYPE);
          }
          _inferType = false;
          psqlDBType = value;
          // Clearing the DbType flag makes the DbType getter switch to the DbTypeReal mapping of
          // this type. _metaType is not cleared, so a mapping already cached by GetConverter stays
          // in use until ResetPsqlDbType.
          _isDbTypeSpecified = false;
          CoerceMetaData();
        }
      }
        /// <summary>
        /// Gets or sets the <see cref="Byte"/> precision of the data to be sent or returned.
        /// </summary>
        /// <remarks>
        /// All data that pass through Access are sent using the native PSQL Precision type.  This
        /// value can be specified does not need to be specified by the end user to send and return
        /// data.  Generally this property is not used.
        /// </remarks>
        public byte Precision
        {
            get { return _precision; }
            // Stored without validation or PropertyChanged, unlike Scale.
            set { _precision = value; }
        }

      /// <summary>
      /// <para>Gets or sets the <see cref="Byte"/> scale of the data to be sent or returned.</para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// All data that pass through pDotNet are sent using the native PSQL Scale type.  This
      /// value needs to be specified for all Decimal parameters.  This is used regardless of the Direction
      /// of the Parameter.
      /// </para>
      /// <para>
      /// Only the <see cref="PsqlDbType.Decimal"/> Type needs to specify this property.  All other types
      /// will default this to 0.  It should also be noted that the <see cref="PsqlDbType.Numeric"/>
      /// type can also have the scale set, however it may cause incorrect results if not used with other
      /// numeric parameters.  To fix this problem it is recomneded that the user use the <see cref="PsqlDbType.Decimal"/>
      /// type rather than <see cref="PsqlDbType.Numeric"/> type.
      /// </para>
      /// </remarks>
      public byte Scale
      {
        get
        {
          return _scale;
        }

        set
        {
          // Marks the parameter changed before storing, so internal callers watching
          // PropertyChanged see the new scale.
          PropertyTypeChanging();
          _scale = value;
        }
      }

      /// <summary>
      /// <para>Gets or sets the maximum number of bytes the parameter expects to send or receive.</para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This is used for all Types.  This value normally does not need to be sent for input params
      /// because the Acces driver figures it out by the data being sent. However, it is recommended
      /// to always send value for performance reasons.  Also some Output only paramters will need this
      /// set, however most should already be set.  For example when using LIKE in a query string and you
      /// leave the <see cref="PsqlParameter.Size"/> set to 0 or less than what your LIKE expression could return,
      /// you can expect a runtime exception.
      /// </para>
      /// <para>
      /// When using the string type <see cref="PsqlDbType.Char"/> and <see cref="PsqlDbType.VarChar"/>
      /// make sure to set the size equal to the number of bytes, not characters.
      /// However when using <see cref="PsqlDbType.NChar"/> and <see cref="PsqlDbType.NVarChar"/>
      /// the Size should be number of characters, not bytes.  So if your parameter is UNICODE it is the
      /// size is the number of bytes divided by 2.
      /// </para>
      /// </remarks>
      public override int Size
      {
        get
        {
          return _size;
        }

        set
        {
          // Zero is accepted and any negative value throws. Changing Size does not rerun type
          // inference.
          if (value < 0)
          {
            throw CommonHelper.InvalidSizeValue(value);
          }
          _size = value;
        }
      }

      /// <summary>
      /// <para>Gets or sets a value that indicates whether the parameter is input-only, output-only, bidirectional, or a stored procedure return value parameter.</para>
      /// </summary>
      public override System.Data.ParameterDirection Direction
      {
        get
        {
          return _direction;
        }

        set
        {
          // Only these four enum members are accepted. Any other value cast into
          // ParameterDirection throws.
          if (value == System.Data.ParameterDirection.Input || value == System.Data.ParameterDirection.Output
              || value == System.Data.ParameterDirection.InputOutput || value == System.Data.ParameterDirection.ReturnValue)
          {
            _direction = value;
          }
          else
          {
            throw CommonHelper.InvalidEnumerationValue(value);
          }
        }
      }

      /// <summary>
      /// <para>Gets or sets a value indicating whether the parameter accepts
      /// <see langword="null "/>like C# or <see langword="Nothing"/> in VB.NET</para>
      /// </summary>
      public override bool IsNullable
      {
        get { return _isNullable; }
        set { _isNullable = value; }
      }

      /// <summary>
      /// <para>Gets or sets the name of the <see cref="PsqlParameter"/>.</para>
      /// </summary>
      public override string ParameterName
      {
        get
        {
          return _parameterName;
        }

        set
        {
          // A null name assigned through this setter is stored as an empty string. The internal
          // constructor writes the field directly and can leave it null.
          if (value == null)
          {
            _parameterName = "";
          }
          else
          {
            _parameterName = value;
          }
        }
      }

      /// <summary>
      /// <para>Gets or sets the name of the source column that maps to
      /// the <see cref="DataColumn"/> and is used for loading or
      /// returning the <see cref="PsqlParameter.Value"/>.</para>
      /// </summary>
      public override string SourceColumn
      {
        get
        {
          return _sourceColumn;
        }

        set
        {
          // A null source column is stored as an empty string.
          if (value == null)
          {
            _sourceColumn = "";
          }
          else
          {
            _sourceColumn = value;
          }
        }
      }

      /// <summary>
      /// <para>Gets or sets a value which indicates whether source column nulls are mapped to parameter values.</para>
      /// </summary>
      public override bool SourceColumnNullMapping
      {
        get { return _sourceColumnNullMapping; }
        set { _sourceColumnNullMapping = value; }
      }

      /// <summary>
      /// <para>Gets or sets the <see cref="DataRowVersion"/> to use when loading <see cref="PsqlParameter.Value"/>.</para>
      /// </summary>
      public override System.Data.DataRowVersion SourceVersion
      {
        get
        {
          return _sourceVersion;
        }

        set
        {
          // Only the four named DataRowVersion members are accepted. Other values throw.
          switch (value)
          {
            case System.Data.DataRowVersion.Original:
            case System.Data.DataRowVersion.Current:
            case System.Data.DataRowVersion.Proposed:
            case System.Data.DataRowVersion.Default:
              _sourceVersion = value;
              break;

            default:
              throw CommonHelper.InvalidEnumerationValue(value);
          }
        }
      }


      /// <summary>
      /// <para>Gets or sets the value of the parameter.</para>
      /// </summary>
      public override object Value
      {
        get
        {
          return _value;
        }

        set
        {
          // Stored as given, without type inference, PropertyChanged or clearing the cached
          // _metaType.
          _value = value;
        }
      }

      public override string ToString()
      {
        string _retval;
        // The null check covers a name stored directly by the internal constructor. In that case
        // the result is an empty string.
        if (this._parameterName == null)
        {
          _retval = "";
        }
        else
        {
          _retval = this._parameterName;
        }
        return _retval;
      }

      /// <summary>
      /// If you are using the array bind features, this property
      /// gives you the ability to set parameter status based on
      /// each element.
      /// </summary>
      public PsqlParameterStatus[] ArrayBindStatus
      {
        // The array reference is stored as given. Its length must cover every index later passed
        // to IsNullAt or SetNullAt.
        get { return _Status; }
        set { _Status = value; }
      }

      internal int SPFlag
      {
        get { return _spFlag; }
        set { _spFlag = value; }
      }

      #endregion PROPERTIES

      #region MISCMETHODS
      /// <summary>
      /// Delegates to ResetPsqlDbType. Neither method touches _isDbTypeSpecified, _inferType or
      /// psqlDBType.
      /// </summary>
      override public void ResetDbType()
      {
        this.ResetPsqlDbType();
      }
      
      public void ResetPsqlDbType()
      {
        // Acts only when a mapping is cached. It drops the mapping and marks the parameter
        // changed, so the next GetConverter call builds the mapping again from the current type or
        // value.
        if (_metaType != null)
        {
          _metaType = null;
          CoerceMetaData();
        }
      }

      // *** This is a Clone needed for mapping columns just like SQL/OLEDB
      object ICloneable.Clone()
      {
        // Copies the public-facing state and the type-inference fields. The clone gets fresh
        // defaults for _Status, _spFlag, sequence, _metaType, transferBuffer, _pendingValue,
        // _coercedValue and _PropertyChanged.
        PsqlParameter p = new PsqlParameter();
        p._dbType = this._dbType;
        p._direction = this._direction;
        p._isDbTypeSpecified = this._isDbTypeSpecified;
        p._isNullable = this._isNullable;
        p._precision = this._precision;
        p._scale = this._scale;
        p._size = this._size;
        p._sourceVersion = this._sourceVersion;
        p._parameterName = this._parameterName;
        p._sourceColumn = this._sourceColumn;
        p._sourceColumnNullMapping = this._sourceColumnNullMapping;
        // A value implementing ICloneable is cloned. For arrays, Array.Clone copies only the
        // top-level array, so the element objects are shared.
        if (_value is ICloneable)
        {
          p._value = ((ICloneable)_value).Clone();
        }
        else
        {
          p._value = this._value;
        }
        p.psqlDBType = this.psqlDBType;
        p._inferType = this._inferType;
        return p;
      }

      internal bool InferType
      {
        get { return _inferType; }
      }

      //These are only called internally, so we don't have
      //to worry about Size = int.MaxValue
      internal void InferTypeFromDbType()
      {

        // Maps _dbType to psqlDBType and fixes the type. Byte, SByte and Int32 all become Integer,
        // Boolean becomes Decimal, and sized types depend on _size. For example, String with size
        // 5000 exceeds 4000 and becomes NLongVarChar, while AnsiString with 5000 is still VarChar
        // because its limit is 8000.
        switch (_dbType)
        {
          case System.Data.DbType.AnsiStringFixedLength:
            psqlDBType = PsqlDbType.Char;
            break;
          case System.Data.DbType.StringFixedLength:
            psqlDBType = PsqlDbType.NChar;
            break;
          case System.Data.DbType.Binary:
            if (_size <= _MAX_COMPATIBLE_NONOUTPUT_SIZE)
            {
              psqlDBType = PsqlDbType.Binary;
            }
            else
            {
              psqlDBType = PsqlDbType.LongVarBinary;
            }
            break;
          case System.Data.DbType.Byte:
            psqlDBType = PsqlDbType.Integer;
            break;
          case System.Data.DbType.Int16:
            psqlDBType = PsqlDbType.SmallInt;
            break;
          case System.Data.DbType.Int32:
            psqlDBType = PsqlDbType.Integer;
            break;
          case System.Data.DbType.Int64:
            psqlDBType = PsqlDbType.BigInt;
            break;
          case System.Data.DbType.SByte:
            psqlDBType = PsqlDbType.Integer;
            break;
          case System.Data.DbType.UInt16:
            psqlDBType = PsqlDbType.USmallInt;
            break;
          case System.Data.DbType.UInt32:
            psqlDBType = PsqlDbType.UInteger;
            break;
          case System.Data.DbType.UInt64:
            psqlDBType = PsqlDbType.UBigInt;
            break;
          case System.Data.DbType.Currency:
            psqlDBType = PsqlDbType.Currency;
            break;
          case System.Data.DbType.Decimal:
          case System.Data.DbType.VarNumeric:
          case System.Data.DbType.Boolean:
            psqlDBType = PsqlDbType.Decimal;
            break;
          case System.Data.DbType.Double:
            psqlDBType = PsqlDbType.Double;
            break;
          case System.Data.DbType.Single:
            psqlDBType = PsqlDbType.BFloat4;
            break;
          case System.Data.DbType.Date:
            psqlDBType = PsqlDbType.Date;
            break;
          case System.Data.DbType.Time:
            psqlDBType = PsqlDbType.Time;
            break;
          case System.Data.DbType.DateTime:
            psqlDBType = PsqlDbType.Timestamp;
            break;
          case System.Data.DbType.Guid:
            psqlDBType = PsqlDbType.Guid;
            break;
          case System.Data.DbType.String:
            if (_size <= _MAX_COMPATIBLE_NONOUTPUT_SIZE)
            {
              psqlDBType = PsqlDbType.NVarChar;
            }
            else
            {
              psqlDBType = PsqlDbType.NLongVarChar;

            }
            break;
          case System.Data.DbType.AnsiString:
            if (_size <= 8000)
            {
              psqlDBType = PsqlDbType.VarChar;
            }
            else
            {
              psqlDBType = PsqlDbType.LongVarChar;
            }
            break;
          default:
            // Reached in-range only by DbType.Object. The early return skips turning inference
            // off, so the type stays inferred.
            psqlDBType = PsqlDbType.VarChar;
            return;
        }
        _inferType = false;
      }

      /// <summary>
      /// Returns the fixed type when inference is off. Otherwise the set DbType decides, and
      /// failing that the value's runtime type. This DbType table differs from InferTypeFromDbType
      /// in places: StringFixedLength gives Char, and String gives VarChar or LongVarChar with an
      /// 8000 limit.
      /// </summary>
      internal PsqlDbType ResolvePsqlDbType(int RowCount)
      {
        if (!_inferType)
        {
          return psqlDBType;
        }

        PsqlDbType _return = PsqlDbType.VarChar;
        if (_isDbTypeSpecified)
        {
          switch (_dbType)
          {
            case System.Data.DbType.AnsiStringFixedLength:
              _return = PsqlDbType.Char;
              break;
            case System.Data.DbType.StringFixedLength:
              _return = PsqlDbType.Char;
              break;
            case System.Data.DbType.Binary:
              if (_size <= _MAX_COMPATIBLE_NONOUTPUT_SIZE)
              {
                _return = PsqlDbType.Binary;
              }
              else
              {
                _return = PsqlDbType.LongVarBinary;
              }
              break;
            case System.Data.DbType.Byte:
              _return = PsqlDbType.Integer;
              break;
            case System.Data.DbType.Int16:
              _return = PsqlDbType.SmallInt;
              break;
            case System.Data.DbType.Int32:
              _return = PsqlDbType.Integer;
              break;
            case System.Data.DbType.Int64:
              _return = PsqlDbType.BigInt;
              break;
            case System.Data.DbType.SByte:
              _return = PsqlDbType.Integer;
              break;
            case System.Data.DbType.UInt16:
              _return = PsqlDbType.USmallInt;
              break;
            case System.Data.DbType.UInt32:
              _return = PsqlDbType.UInteger;
              break;
            case System.Data.DbType.UInt64:
              _return = PsqlDbType.UBigInt;
              break;
            case System.Data.DbType.Currency:
              _return = PsqlDbType.Currency;
              break;
            case System.Data.DbType.Boolean:
            case System.Data.DbType.Decimal:
            case System.Data.DbType.VarNumeric:
              _return = PsqlDbType.Decimal;
              break;
            case System.Data.DbType.Double:
              _return = PsqlDbType.Double;
              break;
            case System.Data.DbType.Single:
              _return = PsqlDbType.BFloat4;
              break;
            case System.Data.DbType.Date:
              _return = PsqlDbType.Date;
              break;
            case System.Data.DbType.Time:
              _return = PsqlDbType.Time;
              break;
            case System.Data.DbType.DateTime:
              _return = PsqlDbType.Timestamp;
              break;
            case System.Data.DbType.Guid:
              _return = PsqlDbType.Guid;
              break;
            case System.Data.DbType.String:
              if (_size <= 8000)
              {
                _return = PsqlDbType.VarChar;
              }
              else
              {
                _return = PsqlDbType.LongVarChar;
              }
              break;
            case System.Data.DbType.AnsiString:
              if (_size <= 8000)
              {
                _return = PsqlDbType.VarChar;
              }
              else
              {
                _return = PsqlDbType.LongVarChar;
              }
              break;
            default:
              _return = PsqlDbType.VarChar;
              break;
          }
        }
        else if (_value != null && (!Convert.IsDBNull(_value)))
        {
          System.Type _systype = _value.GetType();
          // A RowCount of 0 reads the value as a single scalar. For example, "abc" gives VarChar,
          // a 9000-character string gives LongVarChar, and byte[] gives Binary.
          if (RowCount == 0)
          {
            if (_systype == typeof(string))
            {
              if (((string)_value).Length <= 8000)
              {
                _return = PsqlDbType.VarChar;
              }
              else
              {
                _return = PsqlDbType.LongVarChar;
              }
            }
            else if (_systype == typeof(byte))
            {
              _return = PsqlDbType.Integer;
            }
            else if (_systype == typeof(short))
            {
              _return = PsqlDbType.SmallInt;
            }
            else if (_systype == typeof(ushort))
            {
              _return = PsqlDbType.USmallInt;
            }
            else if (_systype == typeof(int))
            {
              _return = PsqlDbType.UInteger;
            }
            else if (_systype == typeof(uint))
            {
              _return = PsqlDbType.UInteger;
            }
            else if (_systype == typeof(long))
            {
              _return = PsqlDbType.UBigInt;
            }
            else if (_systype == typeof(ulong))
            {
              _return = PsqlDbType.UBigInt;
            }
            else if (_systype == typeof(decimal) || _systype == typeof(bool))
            {
              _return = PsqlDbType.Decimal;
            }
            else if (_systype == typeof(byte[]))
            {
              _return = PsqlDbType.Binary;
            }
            else if (_systype == typeof(DateTime))
            {
              _return = PsqlDbType.Timestamp;
            }
            else if (_systype == typeof(float))
            {
              _return = PsqlDbType.BFloat4;
            }
            else if (_systype == typeof(double))
            {
              _return = PsqlDbType.Double;
            }
            else if (_systype == typeof(Guid))
            {
              _return = PsqlDbType.Guid;
            }
            else
            {
              _return = PsqlDbType.VarChar;
            }
          }
          else if (_systype == typeof(string[]))
          {
            _return = PsqlDbType.VarChar;
          }
          else if (_systype == typeof(byte[]))
          {
            _return = PsqlDbType.Integer;
          }
          else if (_systype == typeof(short[]))
          {
            _return = PsqlDbType.USmallInt;
          }
          else if (_systype == typeof(ushort[]))
          {
            _return = PsqlDbType.USmallInt;
          }
          else if (_systype == typeof(int[]))
          {
            _return = PsqlDbType.UInteger;
          }
          else if (_systype == typeof(uint[]))
          {
            _return = PsqlDbType.UInteger;
          }
          else if (_systype == typeof(long[]))
          {
            _return = PsqlDbType.UBigInt;
          }
          else if (_systype == typeof(ulong[]))
          {
            _return = PsqlDbType.UBigInt;
          }
          else if (_systype == typeof(decimal[]) || _systype == typeof(bool[]))
          {
            _return = PsqlDbType.Integer;
          }
          else if (_systype == typeof(byte[][]))
          {
            _return = PsqlDbType.Binary;
          }
          else if (_systype == typeof(DateTime[]))
          {
            _return = PsqlDbType.Timestamp;
          }
          else if (_systype == typeof(float[]))
          {
            _return = PsqlDbType.BFloat4;
          }
          else if (_systype == typeof(double[]))
          {
            _return = PsqlDbType.Double;
          }
          else if (_systype == typeof(Guid))
          {
            _return = PsqlDbType.Guid;
          }
          else
          {
            _return = PsqlDbType.VarChar;
          }
        }
        return _return;

      }

      #endregion

      #region NULLPARAMSUPPORT
      /// <summary>
      /// Gives text such as "PsqlDbType.Integer" from the enum name once the type is fixed, or
      /// "Default" while it is still inferred.
      /// </summary>
      internal string NativeDbTypeAsString
      {
        get
        {
          if (!_inferType)
          {
            return "PsqlDbType." + this.psqlDBType;
          }
          else
          {
            return "Default";
          }
        }
      }

      /// <summary>
      /// Gives text such as "DbType.Int32" once a DbType has been set, or "Default" otherwise.
      /// </summary>
      internal string DbTypeAsString
      {
        get
        {
          if (_isDbTypeSpecified)
          {
            return "DbType." + this._dbType;
          }
          else
          {
            return "Default";
          }
        }
      }

      /// <summary>
      /// Value must be non-null because GetType is called on it. When the types differ,
      /// Convert.ChangeType does the work and throws if the value cannot be converted.
      /// </summary>
      internal object ConvertValueTo(System.Type destinationType)
      {
        object coercedValue;
        if (Value.GetType() == destinationType)
        {
          coercedValue = _value;
        }
        else
        {
          coercedValue = System.Convert.ChangeType(_value, destinationType);
        }
        return coercedValue;
      }

      /// <summary>
      /// A negative index replaces the whole value. Otherwise _value must be an array whose element
      /// type accepts val, with index in range, or Array.SetValue throws.
      /// </summary>
      internal void SetValueAt(object val, int index)
      {
        if (index < 0)
        {
          this.Value = val;
        }
        else
        {
          ((System.Array)_value).SetValue(val, index);
        }
      }

      /// <summary>
      /// A negative index checks the scalar value for null or DBNull. A non-negative index reads
      /// only the status array, not the array element, and with no status array every element
      /// counts as non-null.
      /// </summary>
      internal bool IsNullAt(int index)
      {
        bool retValue;

        if (index < 0)
        {
          retValue = (_value == null || _value == System.DBNull.Value);
        }
        else
        {
          if (_Status != null)
          {
            retValue = (_Status[index] == PsqlParameterStatus.Null);
          }
          else
          {
            retValue = false;
          }
        }
        return retValue;
      }

      /// <summary>
      /// A non-negative index needs a status array long enough to hold it. Otherwise the write
      /// throws.
      /// </summary>
      internal void SetNullAt(int index)
      {
        if (index < 0)
        {
          this._value = DBNull.Value;
        }
        else
        {
          _Status[index] = PsqlParameterStatus.Null;
        }
      }
      #endregion NULLPARAMSUPPORT

      #region Helpers
      /// <summary>
      /// Maps psqlDBType back to a DbType once the type is fixed, and gives String while it is
      /// inferred. Date and Timestamp both map to DateTime. Types without a case, such as NChar and
      /// NVarChar, map to String.
      /// </summary>
      private System.Data.DbType DbTypeReal
      {
        get
        {
          System.Data.DbType _result = System.Data.DbType.String;
          if (!_inferType)
          {
            switch (psqlDBType)
            {
              case PsqlDbType.Char:
                _result = System.Data.DbType.StringFixedLength;
                break;
              case PsqlDbType.VarChar:
              case PsqlDbType.LongVarChar:
                _result = System.Data.DbType.String;
                break;
              case PsqlDbType.Binary:
              case PsqlDbType.LongVarBinary:
                _result = System.Data.DbType.Binary;
                break;
              case PsqlDbType.BFloat8:
              case PsqlDbType.Double:
              case PsqlDbType.Float:
                _result = System.Data.DbType.Double;
                break;
              case PsqlDbType.BFloat4:
              case PsqlDbType.Real:
                _result = System.Data.DbType.Single;
                break;

              case PsqlDbType.TinyInt:
                _result = System.Data.DbType.SByte;
                break;
              case PsqlDbType.UTinyInt:
                _result = System.Data.DbType.Byte;
                break;
              case PsqlDbType.SmallIdentity:
              case PsqlDbType.SmallInt:
                _result = System.Data.DbType.Int16;
                break;
              case PsqlDbType.Integer:
                _result = System.Data.DbType.Int32;
                break;
              case PsqlDbType.BigInt:
              case PsqlDbType.BigIdentity:
                _result = System.Data.DbType.Int64;
                break;
              case PsqlDbType.Currency:
              case PsqlDbType.Money:
                _result = System.Data.DbType.Currency;
                break;
              case PsqlDbType.Bit:
                _result = System.Data.DbType.Boolean;
                break;
              case PsqlDbType.Decimal:
              case PsqlDbType.Numeric:
              case PsqlDbType.NumericSA:
              case PsqlDbType.NumericSTS:
                _result = System.Data.DbType.Decimal;
                break;
              case PsqlDbType.USmallInt:
                _result = System.Data.DbType.UInt16;
                break;
              case PsqlDbType.UInteger:
                _result = System.Data.DbType.UInt32;
                break;
              case PsqlDbType.UBigInt:
                _result = System.Data.DbType.UInt64;
                break;
              case PsqlDbType.Date:
              case PsqlDbType.DateTime:
              case PsqlDbType.Timestamp:
              case PsqlDbType.Timestamp2:
              case PsqlDbType.AutoTimestamp:
                _result = System.Data.DbType.DateTime;
                break;
              case PsqlDbType.Time:
                _result = System.Data.DbType.Time;
                break;
              case PsqlDbType.Guid:
                _result = System.Data.DbType.Guid;
                break;
              default:
                _result = System.Data.DbType.String;
                break;
            }
          }
          return _result;

        }
      }

      /// <summary>
      /// RowCount is used as the index, so a negative value checks the scalar value and anything
      /// else checks the status array. A null is cleared to null, not DBNull.
      /// </summary>
      internal void ClearIfNull(int RowCount)
      {
        if (IsNullAt(RowCount))
        {
          Value = null;
        }
      }

      /// <summary>
      /// The mapping is computed once and then returned for every later call, whatever val is. A
      /// null or DBNull first value caches the VarChar mapping, and that mapping stays for later
      /// non-null values.
      /// </summary>
      internal TypeMapping GetConverter(object val, int RowCount)
      {
        if (_metaType == null)
        {
          //Even if the value is null we still need to determine the MetaType
          // because when we do binding we need to bind a specific
          // type even though the value is DBNull.  Since the wire supports this
          // via the null bit, we should be good to go.
          if ((val != null) && (!Convert.IsDBNull(val)))
          {
            // Only a fixed LongVarChar or NLongVarChar type is taken from the declared type. Every
            // other case, including explicitly set types, derives the mapping from the value and
            // row count.
            if (!_inferType && (this.PsqlDbType == PsqlDbType.LongVarChar || this.PsqlDbType == PsqlDbType.NLongVarChar))
            {
              _metaType = TypeMapping.FromPsqlType(psqlDBType);
            }
            else
            {
              _metaType = TypeMapping.FromValue(val, RowCount);
            }
          }
          else
          {
            _metaType = TypeMapping.GetVarChar();
          }
        }
        return _metaType;
      }

      internal TypeMapping GetConverterForValue()
      {
        // Scalar lookup: the current value with row count 0.
        return GetConverter(Value,0);
      }

      /// <summary>
      /// Any type change marks the parameter changed and discards the coerced value, so neither
      /// reflects the old type.
      /// </summary>
      private void CoerceMetaData()
      {
        PropertyTypeChanging();
        _coercedValue = null;
      }

      private void PropertyTypeChanging()
      {
        _PropertyChanged = true;
      }

      internal bool PropertyChanged
      {
        get { return _PropertyChanged; }
        // Setters raise the flag. Internal callers lower it through this property once they have
        // acted on the change.
        set { _PropertyChanged = value; }
      }

      internal void ClearPendingValue()
    {
        _pendingValue = null;
    }

      /// <summary>
      /// Returns the previous pending value, and replaces it only when currentResult is the same
      /// reference. For example, with pending null, (x, null) returns null and stores x, then (y,
      /// null) returns x and keeps x. Boxed value types compare by reference, so two separate boxes
      /// of 5 do not match.
      /// </summary>
      internal object CompareExchangeValue(object val, object currentResult)
      {
        object _retval = _pendingValue;
        if (currentResult == _pendingValue)
        {
          _pendingValue = val;
        }
        return _retval;
      }

      internal object CoercedValue
      {
        get { return _coercedValue; }
      }
    #endregion Helpers
    
    /// <summary>
    /// Compare the types of this parameter to pars.
    /// </summary>
    /// <param name="par">The PsqlParameter to compare against. </param>
    /// <returns>true if type, direction, value and size all match.
    /// If type is a collection or array then are they the same dims/ranks </returns>
    internal bool IsEquivalentTo(PsqlParameter par)
    {
      // Both values must be null or DBNull together, or both must be non-null. Non-null values
      // must match by string form, and then every metadata property must match.
      bool _retval = false;
      bool _parNull = (par.Value == null || par.Value == System.DBNull.Value);
      bool _thisNull = (Value == null || Value == System.DBNull.Value);
      if (_thisNull == _parNull) //are they both null
      {
        //if not, they need to match in everything!
        if (!_parNull)  //neither are null
        {
          // Convert.ToString of an array gives its type name, so two different int[] values both
          // read "System.Int32[]" and pass this step. The element loop below does the real
          // comparison.
          bool _valueEquals = (Convert.ToString(par.Value) == (Convert.ToString(Value)));
          if (!_valueEquals)
          {
            return _valueEquals;
          }
          // Streams and text readers never count as equivalent once the string forms match.
          if ((par.Value is System.IO.Stream) || (par.Value is System.IO.TextReader))
          {
            return false;
          }
                // Arrays longer than 50 elements are never treated as equivalent, which bounds the
                // element-by-element comparison below.
                if ((par.Value is System.Array) && (((System.Array)par.Value).Length > 50))
          {
            return false;
          }
                if (par.Value is System.Array)
          {
            System.Array _thisArr = Value as System.Array;
            if (_thisArr == null || _thisArr.Length != ((System.Array)par.Value).Length)
            {
              return false;
            }
            // Lengths were checked equal above, so stepping this enumerator in step with the
            // foreach stays in bounds. Elements are compared by string form, so 1 and "1" match.
            System.Collections.IEnumerator _thisEnum = _thisArr.GetEnumerator();
            foreach (object _parVals in (System.Array)par.Value)
            {
              _thisEnum.MoveNext();
              if (Convert.ToString(_parVals) != Convert.ToString(_thisEnum.Current))
              {
                return false;
              }
            }
          }

        }
                // DbType and PsqlDbType are compared through their getters, so derived values are
                // compared rather than the raw fields.
                if ( (par.ParameterName == ParameterName)
            && (par.DbType == DbType)
            && (par.PsqlDbType == this.PsqlDbType)
            && (par.Precision == Precision)
            && (par.Scale == Scale)
            && (par.Size == Size)
            && (par.Direction == Direction)
            && (par.IsNullable == IsNullable)
            && (par.SourceColumn == SourceColumn)
            && (par.SourceColumnNullMapping == SourceColumnNullMapping)
            && (par.SourceVersion == SourceVersion) )
        {
          _retval = true;
        }
      }
      return _retval; 
    }
  }
  #endregion PsqlParameter
}
