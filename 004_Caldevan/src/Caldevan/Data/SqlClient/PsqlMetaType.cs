/*
 * Maps between the driver's PsqlDbType values, the ADO.NET DbType enum and CLR value types, and
 * hands out shared PsqlMetaType descriptors. A static constructor builds two lookup tables once.
 * One is indexed by PsqlDbType and holds one instance per provider type. The other is indexed by
 * DbType; it mostly reuses those instances and adds a few separate instances flagged Generic.
 * Callers get a descriptor from an explicit PsqlDbType or DbType, or from a parameter value (or a
 * Type) through GetMetaTypeForObject, which uses the DbType table except for readers and streams.
 * Fields are set only in the constructor, so descriptors do not change after the tables are built.
 */
using System;
using System.Data;
using System.IO;
using PscCEM = Core.Common.CommonHelper;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Descriptor pairing a provider type with a DbType and the CLR type its data is carried as.
    /// Each lookup method returns an object from the static tables, so the same input always yields
    /// the same object.
    /// </summary>
    internal class PsqlMetaType
    {
        #region publicly readable properties

        internal PsqlDbType PsqlDbType
        {
            get { return m_PsqlDbType; }
        }

        internal DbType DbType
        {
            get { return m_dbType; }
        }

        /// <summary>
        /// CLR type the value is carried as. The constructor sets it per provider type, and it
        /// stays null for a PsqlDbType that the constructor's switch does not list.
        /// </summary>
        internal Type BaseType
        {
            get { return m_convertToType; }
        }

        /// <summary>
        /// Every constructor branch assigns this the same Type as BaseType, so the two are equal
        /// for every descriptor built here.
        /// </summary>
        internal Type NoConvertType
        {
            get { return m_noConvertType; }
        }

        /// <summary>
        /// True only for the five separate instances that the static constructor puts in the DbType
        /// table for AnsiString, AnsiStringFixedLength, Binary, String and StringFixedLength. Every
        /// entry of the PsqlDbType table is false.
        /// </summary>
        internal bool Generic
        {
            get { return m_generic; }
        }

        #endregion


        #region internal methods

        /// <summary>
        /// Returns the shared VarChar entry from the PsqlDbType table, which has Generic false. It
        /// is a different object from the Generic VarChar instances that DbType.AnsiString or
        /// DbType.String return.
        /// </summary>
        internal static PsqlMetaType GetDefaultMetaType()
        {
            return m_PsqlDbTypeMetaType[(int)PsqlDbType.VarChar];
        }

        internal static PsqlMetaType GetMetaTypeForType( 
            DbType dbType)
        {
            int dbTypeIndex = (int)dbType;

            // Only values outside 0..25 are rejected, so DbType.DateTime2 (26) throws. In-range
            // values the static constructor never fills, such as DbType.Object (13) or DbType.Xml
            // (25), return null instead of throwing.
            if ((dbTypeIndex < 0) ||
                (dbTypeIndex >= m_dbTypeMetaType.Length))
            {
                throw PscCEM.InvalidParameterDbType();
            }

            return m_dbTypeMetaType[(int)dbType];
        }

        internal static PsqlMetaType GetMetaTypeForType(
            PsqlDbType PsqlDbType)
        {
            int PsqlDbTypeIndex = (int)PsqlDbType;

            // Index 0 is rejected along with negatives, and the upper bound follows the 33-slot
            // table. The static constructor also leaves the Invalid slot null.
            if ((PsqlDbTypeIndex < 1) ||
                (PsqlDbTypeIndex >= m_PsqlDbTypeMetaType.Length))
            {
                throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
            }

            return m_PsqlDbTypeMetaType[PsqlDbTypeIndex];
        }

        /// <summary>
        /// value must not be null, because a null reaches GetType and throws
        /// NullReferenceException. A Type may be passed instead of an instance. When arrayBindCount
        /// is zero the scalar TypeCode decides; otherwise the exact array type decides and the
        /// result describes a single element.
        /// </summary>
        internal static PsqlMetaType GetMetaTypeForObject( 
            object value,
            int arrayBindCount)
        {
            Type type;

            // A Type argument resolves a descriptor without a value. The TextReader and Stream
            // checks below test the value itself, though, so they match only real instances and
            // never a passed Type.
            if (value is Type)
            {
                type = (Type)value;
            }
            else
            {
                type = value.GetType();
            }

            // GetTypeCode reports Object for arrays, Guid, TimeSpan, streams and readers, which
            // the Object case sorts out. An enum reports the TypeCode of its underlying integer
            // type, so an Int32-based enum maps like int.
            TypeCode typeCode = Type.GetTypeCode(type);

            if (arrayBindCount == 0)
            {
                switch (typeCode)
                {
                    case TypeCode.Boolean :
                        // Boolean resolves through the DbType table, where that slot shares the
                        // Integer instance. The descriptor returned for true therefore has
                        // PsqlDbType Integer and BaseType Int32.
                        return m_dbTypeMetaType[(int)DbType.Boolean];

                    case TypeCode.Char:
                        // A single char is described as a fixed-length ANSI string, which gives
                        // the Generic Char descriptor with BaseType string.
                        return m_dbTypeMetaType[(int)DbType.AnsiStringFixedLength];

                    case TypeCode.SByte :
                        // The SByte and Byte slots also point at the shared Integer descriptor, so
                        // a byte value gets BaseType Int32.
                        return m_dbTypeMetaType[(int)DbType.SByte];

                    case TypeCode.Byte :
                        return m_dbTypeMetaType[(int)DbType.Byte];

                    case TypeCode.Int16 :
                        return m_dbTypeMetaType[(int)DbType.Int16];

                    case TypeCode.UInt16 :
                        return m_dbTypeMetaType[(int)DbType.UInt16];

                    case TypeCode.Int32 :
                        return m_dbTypeMetaType[(int)DbType.Int32];

                    case TypeCode.UInt32 :
                        return m_dbTypeMetaType[(int)DbType.UInt32];

                    case TypeCode.Int64 :
                        return m_dbTypeMetaType[(int)DbType.Int64];

                    case TypeCode.UInt64 :
                        return m_dbTypeMetaType[(int)DbType.UInt64];

                    case TypeCode.Single: 
                        return m_dbTypeMetaType[(int)DbType.Single];

                    case TypeCode.Double:
                        return m_dbTypeMetaType[(int)DbType.Double];

                    case TypeCode.Decimal: 
                        return m_dbTypeMetaType[(int)DbType.Decimal];

                    case TypeCode.DateTime:
                        // DateTime goes to the Timestamp descriptor, not to the Date or DateTime
                        // provider types.
                        return m_dbTypeMetaType[(int)DbType.DateTime];

                    case TypeCode.String:
                        // Strings use the Generic VarChar instance held under DbType.AnsiString,
                        // not the one GetDefaultMetaType returns.
                        return m_dbTypeMetaType[(int)DbType.AnsiString];

                    case TypeCode.Object:
                        // Here char[] is treated like a string and byte[] maps to Binary. In
                        // array-bind mode, byte[] instead means a column of Byte values.
                        if (type == typeof(char[]))
                        {                        
                            return m_dbTypeMetaType[(int)DbType.AnsiString];
                        }
                        else if (type == typeof(byte[]))
                        {
                            return m_dbTypeMetaType[(int)DbType.Binary];
                        }
                        else if (type == typeof(Guid))
                        {
                            return m_dbTypeMetaType[(int)DbType.Guid];
                        }
                        else if (value is TextReader)
                        {
                            // Readers and streams skip the DbType table and take the long-data
                            // entries straight from the PsqlDbType table, so the result has
                            // Generic false.
                            return m_PsqlDbTypeMetaType[(int)PsqlDbType.LongVarChar];
                        }
                        else if (value is Stream)
                        {
                            return m_PsqlDbTypeMetaType[(int)PsqlDbType.LongVarBinary];
                        }
                        else if (type == typeof(TimeSpan))
                        {
                            // TimeSpan resolves to the Time descriptor, whose BaseType is
                            // TimeSpan.
                            return m_dbTypeMetaType[(int)DbType.Time];
                        }
                        // Other Object types, and TypeCodes with no case such as DBNull or Empty,
                        // leave the switch and reach the throw at the end.
                        break;

                }
            }
            else
            {
                // In array-bind mode only these exact array types match, and the descriptor is
                // chosen by element type; an int[] of length 3 gives the Integer descriptor.
                // string[] uses the Generic VarChar instance under DbType.String. char[], Guid[],
                // TimeSpan[] and any other array fall through to the throw.
                if (type == typeof(string[]))
                {
                    return m_dbTypeMetaType[(int)DbType.String];
                } 
                else if (type == typeof(sbyte[]))
                {
                    return m_dbTypeMetaType[(int)DbType.SByte];
                }
                else if (type == typeof(byte[]))
                {
                    // Here byte[] is a column of single bytes and resolves to the shared Integer
                    // descriptor. byte[][] below is a column of binary values and gets the Generic
                    // Binary descriptor.
                    return m_dbTypeMetaType[(int)DbType.Byte];
                }
                else if (type == typeof(Int16[]))
                {
                    return m_dbTypeMetaType[(int)DbType.Int16];
                }
                else if (type == typeof(UInt16[]))
                {
                    return m_dbTypeMetaType[(int)DbType.UInt16];
                }
                else if (type == typeof(Int32[]))
                {
                    return m_dbTypeMetaType[(int)DbType.Int32];
                }
                else if (type == typeof(UInt32[]))
                {
                    return m_dbTypeMetaType[(int)DbType.UInt32];
                }
                else if (type == typeof(Int64[]))
                {
                    return m_dbTypeMetaType[(int)DbType.Int64];
                }
                else if (type == typeof(UInt64[]))
                {
                    return m_dbTypeMetaType[(int)DbType.UInt64];
                }
                else if (type == typeof(decimal[]))
                {
                    return m_dbTypeMetaType[(int)DbType.Decimal];
                }
                else if (type == typeof(bool[]))
                {
                    return m_dbTypeMetaType[(int)DbType.Boolean];
                }
                else if (type == typeof(byte[][]))
                {
                    return m_dbTypeMetaType[(int)DbType.Binary];
                }
                else if (type == typeof(DateTime[]))
                {
                    return m_dbTypeMetaType[(int)DbType.DateTime];
                }
                else if (type == typeof(float[]))
                {
                    return m_dbTypeMetaType[(int)DbType.Single];
                }
                else if (type == typeof(double[]))
                {
                    return m_dbTypeMetaType[(int)DbType.Double];
                }

            }

            // No fallback descriptor is returned, so anything unmatched in either mode ends in
            // this throw.
            throw PscCEM.NewArgumentException();
        }

        #endregion

        #region construction and static member initialization


        /// <summary>
        /// Fills the DbType and the CLR type from a fixed switch on the provider type. Several
        /// provider types share one pair; for example Decimal, Numeric, NumericSA, NumericSTS,
        /// Currency and Money all give Decimal and DbType.Decimal. A value with no case leaves both
        /// Type fields null and the DbType at its zero value, AnsiString.
        /// </summary>
        internal PsqlMetaType(
            PsqlDbType PsqlDbType,
            bool generic)
        {
            m_PsqlDbType = PsqlDbType;
            m_generic = generic;

            switch (PsqlDbType)
            {
                case PsqlDbType.Binary:
                    m_convertToType = typeof(byte[]);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Binary;
                    break;
                case PsqlDbType.Bit:
                    m_convertToType = typeof(bool);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Boolean;
                    break;

                case PsqlDbType.Char:
                    m_convertToType = typeof(string);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.AnsiStringFixedLength;
                    break;

                case PsqlDbType.BigInt:
                    m_convertToType = typeof(Int64);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Int64;
                    break;

                case PsqlDbType.Decimal:
                    m_convertToType = typeof(Decimal);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Decimal;
                    break;

                case PsqlDbType.Double:
                    m_convertToType = typeof(Double);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Double;
                    break;

                // SmallIdentity carries the same types as SmallInt, just as Identity below matches
                // Integer.
                case PsqlDbType.SmallIdentity :
                    m_convertToType = typeof(Int16);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Int16;
                    break;

                // LongVarBinary is described exactly like Binary, so only PsqlDbType tells the two
                // apart.
                case PsqlDbType.LongVarBinary:
                    m_convertToType = typeof(byte[]);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Binary;
                    break;

                case PsqlDbType.UTinyInt:
                    m_convertToType = typeof(byte);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Byte;
                    break;

                case PsqlDbType.USmallInt:
                    m_convertToType = typeof(UInt16);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.UInt16;
                    break;

                case PsqlDbType.UInteger:
                    m_convertToType = typeof(UInt32);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.UInt32;
                    break;

                case PsqlDbType.UBigInt:
                    m_convertToType = typeof(UInt64);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.UInt64;
                    break;

                // LongVarChar takes string and DbType.AnsiString here, the same as VarChar.
                case PsqlDbType.LongVarChar:
                    m_convertToType = typeof(string);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.AnsiString;
                    break;

                case PsqlDbType.BFloat4:
                    m_convertToType = typeof(Single);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Single;
                    break;

                case PsqlDbType.BFloat8:
                    m_convertToType = typeof(Double);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Double;
                    break;

                case PsqlDbType.Integer:
                    m_convertToType = typeof(Int32);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Int32;
                    break;

                // Date, Timestamp and DateTime all carry DateTime and DbType.DateTime.
                case PsqlDbType.Date :
                    m_convertToType = typeof(DateTime);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.DateTime;
                    break;

                case PsqlDbType.Numeric :
                    m_convertToType = typeof(Decimal);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Decimal;
                    break;

                case PsqlDbType.Real:
                    m_convertToType = typeof(Single);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Single;
                    break;

                case PsqlDbType.NumericSA:
                    m_convertToType = typeof(Decimal);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Decimal;
                    break;

                case PsqlDbType.SmallInt:
                    m_convertToType = typeof(Int16);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Int16;
                    break;

                case PsqlDbType.Currency:
                    m_convertToType = typeof(Decimal);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Decimal;
                    break;

                case PsqlDbType.Identity:
                    m_convertToType = typeof(Int32);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Int32;
                    break;

                // Time is the one provider type carried as TimeSpan, which matches the TimeSpan
                // branch in GetMetaTypeForObject.
                case PsqlDbType.Time:
                    m_convertToType = typeof(TimeSpan);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Time;
                    break;

                case PsqlDbType.Timestamp:
                    m_convertToType = typeof(DateTime);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.DateTime;
                    break;

                case PsqlDbType.TinyInt:
                    m_convertToType = typeof(byte);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.SByte;
                    break;

                case PsqlDbType.NumericSTS:
                    m_convertToType = typeof(Decimal);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Decimal;
                    break;

                case PsqlDbType.VarChar:
                    m_convertToType = typeof(string);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.AnsiString;
                    break;

                case PsqlDbType.DateTime :
                    m_convertToType = typeof(DateTime);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.DateTime;
                    break;

                case PsqlDbType.Money :
                    m_convertToType = typeof(Decimal);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Decimal;
                    break;

                case PsqlDbType.Float:
                    m_convertToType = typeof(Double);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Double;
                    break;

                case PsqlDbType.Guid:
                    m_convertToType = typeof(System.Guid);
                    m_noConvertType = m_convertToType;
                    m_dbType = DbType.Guid;
                    break;

                // Reached for Invalid and any value not listed above. Fields not set here keep
                // their default values.
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a non-Generic descriptor, and every entry of the PsqlDbType table is made this
        /// way.
        /// </summary>
        internal PsqlMetaType(
            PsqlDbType PsqlDbType)
            : this(PsqlDbType, false)
        {}

        #endregion

        #region private implementation members

        private PsqlDbType  m_PsqlDbType; 
        private DbType      m_dbType; 
        private Type        m_convertToType;     // PSD type passed to ADO.NET when we wish to convert data to new type (IE UTinyInt to byte)
        private Type        m_noConvertType;     // ADO.NET Type that we don't convert from (IE LongVarBinary to Byte[])
        private bool        m_generic;           // If true then we returned this metaType for DbType "Object" (IE Binary v.s. Guid v.s. etc..)

        /// <summary>
        /// Indexed by (int)DbType with c_dbTypeCount slots, and several slots reference the same
        /// instances as the PsqlDbType table. Unassigned slots stay null.
        /// </summary>
        private static PsqlMetaType[] m_dbTypeMetaType;        // cached metatypes for each dbType of supported by PscClient
        /// <summary>
        /// Indexed by (int)PsqlDbType and holds exactly one non-Generic instance per provider type
        /// built in the static constructor.
        /// </summary>
        private static PsqlMetaType[] m_PsqlDbTypeMetaType;    // cached metatypes for each LnaDbType of supported by LNA  

        /// <summary>
        /// Sets the DbType table length and with it the upper bound checked in
        /// GetMetaTypeForType(DbType).
        /// </summary>
        private const int c_dbTypeCount = 26;                           // number of supported DbTypes by PscClient    
        private const int c_PsqlDbTypeCount = 33;                       // number of supported PsqlDbTypes by Lna  

        #endregion

        #region static member initialization

        // Initialize the PsqlDbTypeMetaType array.  This member first
        // is required by the static constructor that initializes 
        // the matching dbTypeMetaType array.
        static PsqlMetaType()
        {
            // The length must exceed every PsqlDbType value used as an index below. Otherwise the
            // static constructor throws, and any later use of the class fails with
            // TypeInitializationException.
            m_PsqlDbTypeMetaType = new PsqlMetaType[33];

            m_PsqlDbTypeMetaType[(int)PsqlDbType.Invalid] = null;
            m_PsqlDbTypeMetaType[(int)PsqlDbType.BFloat4] = new PsqlMetaType(PsqlDbType.BFloat4);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.BFloat8] = new PsqlMetaType(PsqlDbType.BFloat8);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.BigInt] = new PsqlMetaType(PsqlDbType.BigInt);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Binary] = new PsqlMetaType(PsqlDbType.Binary);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Bit] = new PsqlMetaType(PsqlDbType.Bit);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Char] = new PsqlMetaType(PsqlDbType.Char);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Currency] = new PsqlMetaType(PsqlDbType.Currency);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Date] = new PsqlMetaType(PsqlDbType.Date);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.DateTime] = new PsqlMetaType(PsqlDbType.DateTime);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Decimal] = new PsqlMetaType(PsqlDbType.Decimal);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Double] = new PsqlMetaType(PsqlDbType.Double);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Float] = new PsqlMetaType(PsqlDbType.Float);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Identity] = new PsqlMetaType(PsqlDbType.Identity); 
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Integer] = new PsqlMetaType(PsqlDbType.Integer);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.LongVarBinary] = new PsqlMetaType(PsqlDbType.LongVarBinary);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.LongVarChar] = new PsqlMetaType(PsqlDbType.LongVarChar);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Money] = new PsqlMetaType(PsqlDbType.Money);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Numeric] = new PsqlMetaType(PsqlDbType.Numeric);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.NumericSA] = new PsqlMetaType(PsqlDbType.NumericSA);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.NumericSTS] = new PsqlMetaType(PsqlDbType.NumericSTS);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Real] = new PsqlMetaType(PsqlDbType.Real);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.SmallIdentity] = new PsqlMetaType(PsqlDbType.SmallIdentity);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.SmallInt] = new PsqlMetaType(PsqlDbType.SmallInt);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Time] = new PsqlMetaType(PsqlDbType.Time);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Timestamp] = new PsqlMetaType(PsqlDbType.Timestamp);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.TinyInt] = new PsqlMetaType(PsqlDbType.TinyInt);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.UBigInt] = new PsqlMetaType(PsqlDbType.UBigInt);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.Guid] = new PsqlMetaType(PsqlDbType.Guid);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.UInteger] = new PsqlMetaType(PsqlDbType.UInteger);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.USmallInt] = new PsqlMetaType(PsqlDbType.USmallInt);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.UTinyInt] = new PsqlMetaType(PsqlDbType.UTinyInt);
            m_PsqlDbTypeMetaType[(int)PsqlDbType.VarChar] = new PsqlMetaType(PsqlDbType.VarChar);


            // note meta types that we returned for "Object"
            m_dbTypeMetaType = new PsqlMetaType[c_dbTypeCount];

            // The string and binary slots get their own Generic instances. DbType.AnsiString and
            // DbType.String thus return distinct objects even though both describe VarChar.
            m_dbTypeMetaType[(int)DbType.AnsiString] = new PsqlMetaType(PsqlDbType.VarChar, true);
            m_dbTypeMetaType[(int)DbType.AnsiStringFixedLength] =
                new PsqlMetaType(PsqlDbType.Char, true);
            m_dbTypeMetaType[(int)DbType.Binary] = new PsqlMetaType(PsqlDbType.Binary, true);
            // The remaining slots copy references from the PsqlDbType table; if that table were
            // filled later, these slots would hold null. Boolean, SByte, Byte and Int32 all point
            // at one Integer instance.
            m_dbTypeMetaType[(int)DbType.Boolean] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Integer];
            m_dbTypeMetaType[(int)DbType.SByte] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Integer];
            m_dbTypeMetaType[(int)DbType.Byte] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Integer];
            m_dbTypeMetaType[(int)DbType.Currency] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Currency];
            m_dbTypeMetaType[(int)DbType.Date] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Date];
            // DbType.DateTime resolves to the Timestamp descriptor, which is the mapping
            // GetMetaTypeForObject uses for a DateTime value.
            m_dbTypeMetaType[(int)DbType.DateTime] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Timestamp];
            m_dbTypeMetaType[(int)DbType.Decimal] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Decimal];
            m_dbTypeMetaType[(int)DbType.Double] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Double];
            m_dbTypeMetaType[(int)DbType.Int32] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Integer];
            m_dbTypeMetaType[(int)DbType.Guid] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Guid];
            m_dbTypeMetaType[(int)DbType.Int16] = m_PsqlDbTypeMetaType[(int)PsqlDbType.SmallInt];
            m_dbTypeMetaType[(int)DbType.Int64] = m_PsqlDbTypeMetaType[(int)PsqlDbType.BigInt];
            m_dbTypeMetaType[(int)DbType.Single] = m_PsqlDbTypeMetaType[(int)PsqlDbType.BFloat4];
            m_dbTypeMetaType[(int)DbType.String] = new PsqlMetaType(PsqlDbType.VarChar, true);
            m_dbTypeMetaType[(int)DbType.StringFixedLength] = new PsqlMetaType(PsqlDbType.Char, true);
            m_dbTypeMetaType[(int)DbType.Time] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Time];
            m_dbTypeMetaType[(int)DbType.UInt16] = m_PsqlDbTypeMetaType[(int)PsqlDbType.USmallInt];
            m_dbTypeMetaType[(int)DbType.UInt32] = m_PsqlDbTypeMetaType[(int)PsqlDbType.UInteger];
            m_dbTypeMetaType[(int)DbType.UInt64] = m_PsqlDbTypeMetaType[(int)PsqlDbType.UBigInt];
            // VarNumeric shares the Decimal descriptor. DbType.Object and DbType.Xml are never
            // assigned, so lookups for them return null.
            m_dbTypeMetaType[(int)DbType.VarNumeric] = m_PsqlDbTypeMetaType[(int)PsqlDbType.Decimal];
       }

        #endregion


    }
}
