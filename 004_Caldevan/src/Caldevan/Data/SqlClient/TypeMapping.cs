/*
 * Builds two static lookup tables of TypeMapping entries, each pairing a PsqlDbType with a CLR
 * type and a System.Data.DbType. The static constructor fills them once, and every lookup method
 * then returns a shared instance. _SqlTypes is indexed by the numeric PsqlDbType value.
 * _ParameterDbType is indexed by the numeric DbType value, and most of its slots reuse _SqlTypes
 * entries. FromDbType, FromPsqlType and FromValue resolve a DbType, a PsqlDbType, or a runtime
 * value or Type to one of these entries. They throw when no entry fits.
 */
using System;
using System.Data;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Each instance is immutable once built: the constructor sets every field, and the class has
    /// only getters. Instances are shared between both tables, so identity comparisons between
    /// lookups can succeed.
    /// </summary>
    class TypeMapping {

        #region Private Fields
        /// <summary>
        /// Sets the length of _ParameterDbType, which FromDbType indexes by the numeric DbType
        /// value; slot 27 (DateTimeOffset) is the highest one filled.
        /// </summary>
        private const int dc_iConversionLookUpLength = 28;
        /// <summary>
        /// Sets the length of _SqlTypes; slots 1 to 38 are filled, so FromPsqlType accepts numeric
        /// PsqlDbType values 1 through 38.
        /// </summary>
        private const int dc_iParameterDbTypeLookUpLength = 39;
        private System.Type dc_oSystemType;
        private System.Data.DbType dc_oDbType;
        /// <summary>
        /// The constructor gives this field the same Type as dc_oSystemType in every case it
        /// handles.
        /// </summary>
        private System.Type dc_oSqlType;
        /// <summary>
        /// Keeps the PsqlDbType the entry was built from; TypeCode returns it even when the switch
        /// left the other fields unset.
        /// </summary>
        private PsqlDbType dc_oMetadataType;

        /// <summary>
        /// The position of each entry must equal the numeric value of its PsqlDbType, because
        /// FromPsqlType casts the enum straight to an array index.
        /// </summary>
        static private TypeMapping[] _SqlTypes = new TypeMapping[dc_iParameterDbTypeLookUpLength];
        /// <summary>
        /// Slots with no entry stay null: 13 (Object), 24, 25 (Xml) and 26 (DateTime2). FromDbType
        /// returns null for them instead of throwing.
        /// </summary>
        static private TypeMapping[] _ParameterDbType = new TypeMapping[dc_iConversionLookUpLength];

        #endregion

        #region Private static Members.

        /// <summary>
        /// Runs once, before first use of the class. _SqlTypes must be filled before
        /// _ParameterDbType, because most parameter slots copy references out of _SqlTypes.
        /// </summary>
        static TypeMapping()
        {
            // Slot 0 stays empty, and FromPsqlType's lower bound of 1 rejects it before indexing.
            _SqlTypes[0] = null;
            _SqlTypes[1] = new TypeMapping(PsqlDbType.BFloat4);

            _SqlTypes[2] = new TypeMapping(PsqlDbType.BFloat8);
            _SqlTypes[3] = new TypeMapping(PsqlDbType.BigInt);

            _SqlTypes[4] = new TypeMapping(PsqlDbType.Binary);

            _SqlTypes[5] = new TypeMapping(PsqlDbType.Bit);

            _SqlTypes[6] = new TypeMapping(PsqlDbType.Char);

            _SqlTypes[7] = new TypeMapping(PsqlDbType.Currency);

            _SqlTypes[8] = new TypeMapping(PsqlDbType.Date);
            _SqlTypes[9] = new TypeMapping(PsqlDbType.DateTime);

            _SqlTypes[10] = new TypeMapping(PsqlDbType.Decimal);

            _SqlTypes[11] = new TypeMapping(PsqlDbType.Double);
            _SqlTypes[12] = new TypeMapping(PsqlDbType.Float);
            _SqlTypes[13] = new TypeMapping(PsqlDbType.Identity);

            _SqlTypes[14] = new TypeMapping(PsqlDbType.Integer);

            _SqlTypes[15] = new TypeMapping(PsqlDbType.LongVarBinary);

            _SqlTypes[16] = new TypeMapping(PsqlDbType.LongVarChar);
            _SqlTypes[17] = new TypeMapping(PsqlDbType.Money);

            _SqlTypes[18] = new TypeMapping(PsqlDbType.Numeric);
            _SqlTypes[19] = new TypeMapping(PsqlDbType.NumericSA);

            _SqlTypes[20] = new TypeMapping(PsqlDbType.NumericSTS);

            _SqlTypes[21] = new TypeMapping(PsqlDbType.Real);

            _SqlTypes[22] = new TypeMapping(PsqlDbType.SmallIdentity);

            _SqlTypes[23] = new TypeMapping(PsqlDbType.SmallInt);

            _SqlTypes[24] = new TypeMapping(PsqlDbType.Time);

            _SqlTypes[25] = new TypeMapping(PsqlDbType.Timestamp);

            _SqlTypes[26] = new TypeMapping(PsqlDbType.TinyInt);

            _SqlTypes[27] = new TypeMapping(PsqlDbType.UBigInt);
            _SqlTypes[28] = new TypeMapping(PsqlDbType.Guid);
            _SqlTypes[29] = new TypeMapping(PsqlDbType.UInteger);

            _SqlTypes[30] = new TypeMapping(PsqlDbType.USmallInt);

            _SqlTypes[31] = new TypeMapping(PsqlDbType.UTinyInt);

            _SqlTypes[32] = new TypeMapping(PsqlDbType.VarChar);
            _SqlTypes[33] = new TypeMapping(PsqlDbType.NChar);
            _SqlTypes[34] = new TypeMapping(PsqlDbType.NVarChar);
            _SqlTypes[35] = new TypeMapping(PsqlDbType.NLongVarChar);

            _SqlTypes[36] = new TypeMapping(PsqlDbType.BigIdentity);
            _SqlTypes[37] = new TypeMapping(PsqlDbType.Timestamp2);
            _SqlTypes[38] = new TypeMapping(PsqlDbType.AutoTimestamp);

            // Only five entries are built with IsParameterDbType set: VarChar, Char, Binary,
            // NVarChar and NChar. All other parameter slots share _SqlTypes instances, whose flag
            // is false.
            _ParameterDbType[0] = new TypeMapping(PsqlDbType.VarChar, true); //    AnsiString,
            _ParameterDbType[22] = new TypeMapping(PsqlDbType.Char, true); //     AnsiStringFixedLength,

            _ParameterDbType[1] = new TypeMapping(PsqlDbType.Binary, true); //    Binary,
            // Each slot number is the numeric DbType value named in the trailing comment. For
            // example, DbType.Int16 is 10, so slot 10 receives _SqlTypes[23], the SmallInt entry
            // with CLR type Int16.
            _ParameterDbType[3] = _SqlTypes[14]; //    Boolean,
            _ParameterDbType[2] = _SqlTypes[14]; //    Byte,
            _ParameterDbType[4] = _SqlTypes[7]; //    Currency,
            _ParameterDbType[5] = _SqlTypes[8]; //    Date,
            _ParameterDbType[6] = _SqlTypes[25]; //    DateTime,
            _ParameterDbType[7] = _SqlTypes[10]; //    Decimal,
            _ParameterDbType[8] = _SqlTypes[11]; //    Double,
            _ParameterDbType[9] = _SqlTypes[28]; //    Guid,
            _ParameterDbType[10] = _SqlTypes[23]; //    Int16,
            _ParameterDbType[11] = _SqlTypes[14]; //    Int32,
            _ParameterDbType[12] = _SqlTypes[3]; //    Int64,
            _ParameterDbType[14] = _SqlTypes[14]; //    SByte,
            _ParameterDbType[15] = _SqlTypes[1]; //    Single,
            _ParameterDbType[16] = new TypeMapping(PsqlDbType.NVarChar, true); //    String,
            _ParameterDbType[23] = new TypeMapping(PsqlDbType.NChar, true); //    StringFixedLength,

            _ParameterDbType[17] = _SqlTypes[24]; //    Time,
            _ParameterDbType[18] = _SqlTypes[30]; //    UInt16,
            _ParameterDbType[19] = _SqlTypes[29]; //    UInt32,
            _ParameterDbType[20] = _SqlTypes[27]; //    UInt64,
            _ParameterDbType[21] = _SqlTypes[10];     //    VarNumeric,

            // DbType.DateTimeOffset is 27, the last slot, which is why the table length is 28.
            _ParameterDbType[27] = _SqlTypes[9]; //    DateTimeOffset,
        }
        #endregion

        #region Internal constructors.
        /// <summary>
        /// Chooses the CLR type and DbType from the PsqlDbType with one switch. The flag is stored
        /// only so callers can read it back through IsParameterDbType.
        /// </summary>
        internal TypeMapping(PsqlDbType oMetadataType, bool IsParameterDbType)
        {

            this.dc_oMetadataType = oMetadataType;
            this.dc_IsParameterDbType = IsParameterDbType;

            // Every case sets dc_oSqlType to the same Type as dc_oSystemType. Several PsqlDbTypes
            // share a result. For example, Decimal, Numeric, NumericSA, NumericSTS, Currency and
            // Money all give decimal with DbType.Decimal.
            switch (oMetadataType)
            {
                case PsqlDbType.Binary: this.dc_oSystemType = typeof(byte[]); this.dc_oSqlType = this.dc_oSystemType;this.dc_oDbType=System.Data.DbType.Binary; break; //   Binary,

                case PsqlDbType.Bit: this.dc_oSystemType = typeof(bool); this.dc_oSqlType = this.dc_oSystemType;this.dc_oDbType=System.Data.DbType.Boolean; break; //   Bit,            /* BIT    */
                case PsqlDbType.Char: this.dc_oSystemType = typeof(string); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.AnsiStringFixedLength; break; //   Char,           /* CHAR   */

                case PsqlDbType.BigInt: this.dc_oSystemType = typeof(Int64); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Int64; break; //   BigInt,         /* BIGINT */
                case PsqlDbType.Decimal: this.dc_oSystemType = typeof(decimal); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Decimal; break; //   Decimal,        /* DECIMAL  */
                case PsqlDbType.Double: this.dc_oSystemType = typeof(Double); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Double; break; //   Double,         /* DOUBLE */
                case PsqlDbType.SmallIdentity: this.dc_oSystemType = typeof(Int16); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Int16; break; //   SmallIdentity,  /* SMALLINT */
                case PsqlDbType.LongVarBinary: this.dc_oSystemType = typeof(byte[]); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Binary; break; //   VarBinary,      /* LONGVARBINARY */
                case PsqlDbType.UTinyInt: this.dc_oSystemType = typeof(byte); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Byte; break; //   UTinyInt,
                case PsqlDbType.USmallInt: this.dc_oSystemType = typeof(UInt16); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.UInt16; break; //   USmallInt,
                case PsqlDbType.UInteger: this.dc_oSystemType = typeof(UInt32); this.dc_oSqlType = this.dc_oSystemType;this.dc_oDbType=System.Data.DbType.UInt32; break; //   UInteger,
                case PsqlDbType.UBigInt: this.dc_oSystemType = typeof(UInt64); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.UInt64; break; //   UBigInt,
                case PsqlDbType.LongVarChar: this.dc_oSystemType = typeof(string); this.dc_oSqlType = this.dc_oSystemType;this.dc_oDbType=System.Data.DbType.AnsiString; break; //   VarChar,        /* LONGVARCHAR */

                case PsqlDbType.BFloat4: this.dc_oSystemType = typeof(float); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Single; break;
                case PsqlDbType.BFloat8: this.dc_oSystemType = typeof(Double); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Double; break;

                case PsqlDbType.Integer: this.dc_oSystemType = typeof(Int32); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Int32; break;

                case PsqlDbType.Date: this.dc_oSystemType = typeof(DateTime); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.DateTime; break;

                case PsqlDbType.Numeric: this.dc_oSystemType = typeof(decimal); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Decimal; break; //   Numeric,        /* NUMERIC  */

                case PsqlDbType.Real: this.dc_oSystemType = typeof(float); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Single; break; //   Real,           /* REAL */

                case PsqlDbType.NumericSA: this.dc_oSystemType = typeof(decimal); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Decimal; break;


                case PsqlDbType.SmallInt:
                        this.dc_oSystemType = typeof(Int16);
                        this.dc_oSqlType = this.dc_oSystemType;
                        this.dc_oDbType = System.Data.DbType.Int16;
                    break; //   SmallInt,       /* SMALLINT */
                case PsqlDbType.Currency: this.dc_oSystemType = typeof(decimal); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Decimal; break; //   Currency,       /* DECIMAL  */
                case PsqlDbType.Identity: this.dc_oSystemType = typeof(int); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Int32; break; //   Identity,       /* INTEGER */
                case PsqlDbType.BigIdentity: this.dc_oSystemType = typeof(long); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Int64; break;

                case PsqlDbType.Time: this.dc_oSystemType = typeof(TimeSpan); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Time; break; //   Time,           /* TIME     */

                // These three timestamp variants share one mapping to DateTime and
                // DbType.DateTime.
                case PsqlDbType.Timestamp2:
                case PsqlDbType.AutoTimestamp:
                case PsqlDbType.Timestamp:
                        this.dc_oSystemType = typeof(DateTime);
                        this.dc_oSqlType = this.dc_oSystemType;
                        this.dc_oDbType = System.Data.DbType.DateTime;
                    break;

                case PsqlDbType.TinyInt: this.dc_oSystemType = typeof(byte); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.SByte; break; //   TinyInt,        /* TINYINT */

                case PsqlDbType.NumericSTS: this.dc_oSystemType = typeof(decimal); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Decimal; break;

                case PsqlDbType.VarChar: this.dc_oSystemType = typeof(string); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.AnsiString; break;
                case PsqlDbType.DateTime: this.dc_oSystemType = typeof(DateTime); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.DateTime; break;
                case PsqlDbType.Money: this.dc_oSystemType = typeof(decimal); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Decimal; break; //   Money           /* DECIMAL  */
                case PsqlDbType.Float: this.dc_oSystemType = typeof(Double); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Double; break;
                case PsqlDbType.Guid: this.dc_oSystemType = typeof(Guid); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.Guid; break; //   GUID */

                case PsqlDbType.NChar: this.dc_oSystemType = typeof(string); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.StringFixedLength; break; //   UNICODE fixed-length character field */
                case PsqlDbType.NVarChar: this.dc_oSystemType = typeof(string); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.String; break;
                case PsqlDbType.NLongVarChar: this.dc_oSystemType = typeof(string); this.dc_oSqlType = this.dc_oSystemType; this.dc_oDbType = System.Data.DbType.String; break;

                // An unlisted PsqlDbType leaves both Type fields null and dc_oDbType at its
                // default, DbType.AnsiString (value 0). TypeCode stays valid.
                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Used by the static constructor for all _SqlTypes entries, so those entries report
        /// IsParameterDbType as false.
        /// </summary>
        internal TypeMapping(PsqlDbType oMetadataType)
            : this(oMetadataType, false) { }

        #endregion

        #region Internal Members
        internal PsqlDbType TypeCode { get { return this.dc_oMetadataType; } }
        internal System.Data.DbType DbType { get { return this.dc_oDbType; } }
        internal System.Type SystemType { get { return this.dc_oSystemType; } }
        /// <summary>
        /// Holds the same Type as SystemType for every PsqlDbType the constructor handles.
        /// </summary>
        internal System.Type SqlType { get { return this.dc_oSqlType; } }
		internal bool IsParameterDbType { get { return this.dc_IsParameterDbType; } }

		/// <summary>
		/// Set only by the constructor; true only for the five parameter-only string and binary
		/// entries.
		/// </summary>
		private bool dc_IsParameterDbType;
        /// <summary>
        /// Returns the shared _SqlTypes entry for PsqlDbType.VarChar. That entry is a different
        /// instance from _ParameterDbType[0], whose IsParameterDbType is true.
        /// </summary>
        internal static TypeMapping GetVarChar() { return _SqlTypes[32]; }
        #endregion

        #region Internal Static Members.
        /// <summary>
        /// Maps a DbType to its shared entry by casting the enum to an index. For example,
        /// DbType.Int64 (12) gives _SqlTypes[3], the BigInt entry.
        /// </summary>
        internal static TypeMapping FromDbType(DbType oDbType)
        {
            int index = (int)oDbType;

            // Values outside 0 to 27 throw. In-range slots that were never filled return null, so
            // callers may need to check the result.
            if (index >= 0 && index < _ParameterDbType.Length)
            {
                return _ParameterDbType[(int)oDbType];
            }
            else

            {
                throw Core.Common.CommonHelper.InvalidParameterDbType();
            }
        }

        /// <summary>
        /// Maps a PsqlDbType to its _SqlTypes entry by numeric value. For example, a value of 14
        /// gives the Integer entry with CLR type Int32.
        /// </summary>
        internal static TypeMapping FromPsqlType(PsqlDbType oMetadataType)
        {
            int index= (int)oMetadataType;

            // The lower bound is strictly greater than zero, so value 0 throws rather than
            // returning the null placeholder in slot 0.
            if (index > 0 && index < _SqlTypes.Length)
            {
                return _SqlTypes[(int)oMetadataType];
            }
            else
            {
                throw ErrorFactory.BulkCopyNonUniformColumnMapping();
            }
        }


        /// <summary>
        /// Resolves either a Type object or any value's runtime type to a shared entry. When
        /// bP_iPreview is 0, it matches scalar types; for any other value, it matches only the
        /// listed array types. Anything unmatched reaches the final throw. A null oInstance fails
        /// at GetType before any lookup.
        /// </summary>
        internal static TypeMapping FromValue(object oInstance, int bP_iPreview)
        {
            System.Type oType;

            // Passing a Type lets callers map a column or parameter type without an actual value
            // in hand.
            if (oInstance is System.Type)
            {
                oType = (System.Type) oInstance;
            }
            else
            {
                oType = oInstance.GetType();
            }
            // Most cases are decided by TypeCode. Types that report TypeCode.Object, such as Guid,
            // TimeSpan, arrays and streams, need the explicit Type checks below. DBNull and Empty
            // match no case.
            System.TypeCode eTypeCode = System.Type.GetTypeCode(oType);

            // Example: a boxed short has TypeCode.Int16 and returns _ParameterDbType[10], the
            // SmallInt entry. A single char returns slot 22, the fixed-length ANSI Char entry.
            if(bP_iPreview==0)
            {
                switch(eTypeCode)
                {
                    case System.TypeCode.Boolean:   return TypeMapping._ParameterDbType[3];
                    case System.TypeCode.Byte:      return TypeMapping._ParameterDbType[2];
                    case System.TypeCode.Char:      return TypeMapping._ParameterDbType[22];
                    case System.TypeCode.DateTime:  return TypeMapping._ParameterDbType[6];
                    case System.TypeCode.Decimal:   return TypeMapping._ParameterDbType[7];
                    case System.TypeCode.Double:    return TypeMapping._ParameterDbType[8];
                    case System.TypeCode.Int16:     return TypeMapping._ParameterDbType[10];
                    case System.TypeCode.Int32:     return TypeMapping._ParameterDbType[11];
                    case System.TypeCode.Int64:     return TypeMapping._ParameterDbType[12];
                    case System.TypeCode.SByte:     return TypeMapping._ParameterDbType[14];
                    case System.TypeCode.Single:    return TypeMapping._ParameterDbType[15];
                    case System.TypeCode.String:    return TypeMapping._ParameterDbType[16];
                    case System.TypeCode.UInt16:    return TypeMapping._ParameterDbType[18];
                    case System.TypeCode.UInt32:    return TypeMapping._ParameterDbType[19];
                    case System.TypeCode.UInt64:    return TypeMapping._ParameterDbType[20];
                    // A char[] maps to the AnsiString VarChar entry (slot 0). A byte[] maps to the
                    // Binary entry (slot 1).
                    case System.TypeCode.Object:
                        if(oType==typeof(System.Char[]))        return TypeMapping._ParameterDbType[0];
                        else if(oType==typeof(byte[]))          return TypeMapping._ParameterDbType[1];
                        else if(oType==typeof(System.Guid))     return TypeMapping._ParameterDbType[9];
                        else if(oInstance is System.IO.TextReader) return TypeMapping._SqlTypes[16];
                        else if (oInstance is System.IO.Stream) return TypeMapping._SqlTypes[15];
                        else if (oType == typeof(System.TimeSpan)) return _ParameterDbType[17];
					else if (oType == typeof(System.DateTimeOffset)) return _ParameterDbType[27];
                        // Leaving the switch here sends every unmatched Object type to the
                        // exception at the end.
                        break;
                }
            }
            else
            {
                // In this branch, each array type maps to the entry of its element type. For
                // example, Int32[] returns slot 11, the Integer entry. A scalar value matches none
                // of the checks and throws.
                if(oType==typeof(System.String[])) return TypeMapping._ParameterDbType[16];

                if(oType==typeof(System.SByte[]))  return TypeMapping._ParameterDbType[14];
                if(oType==typeof(System.Byte[]))   return TypeMapping._ParameterDbType[2];
                if(oType==typeof(System.Int16[]))  return TypeMapping._ParameterDbType[10];
                if(oType==typeof(System.UInt16[])) return TypeMapping._ParameterDbType[18];
                if(oType==typeof(System.Int32[]))  return TypeMapping._ParameterDbType[11];
                if(oType==typeof(System.UInt32[])) return TypeMapping._ParameterDbType[19];
                if(oType==typeof(System.Int64[]))  return TypeMapping._ParameterDbType[12];
                if(oType==typeof(System.UInt64[])) return TypeMapping._ParameterDbType[20];

                if(oType==typeof(System.Decimal[])) return TypeMapping._ParameterDbType[7];
                if(oType==typeof(System.Boolean[])) return TypeMapping._ParameterDbType[3];
                // A jagged byte[][] maps to the Binary entry in slot 1. A flat byte[] is caught
                // earlier by the Byte[] check and gets slot 2.
                if(oType==typeof(System.Byte[][]))  return TypeMapping._ParameterDbType[1];
                if(oType==typeof(System.DateTime[])) return TypeMapping._ParameterDbType[6];
                if(oType==typeof(System.Single[])) return TypeMapping._ParameterDbType[15];
                if(oType==typeof(System.Double[])) return TypeMapping._ParameterDbType[8];
            }
            // This is reached by any type not matched in the chosen branch, including
            // TypeCode.Object values with no specific check.
            throw Core.Common.CommonHelper.NewArgumentException();
        }
        #endregion

    }
}
