/*
 * Maps between provider column types (PsqlDbType), ADO.NET DbType values and CLR types through two
 * static lookup tables of PsqlTypeInfo entries. psqlTypeMap holds one entry per PsqlDbType,
 * indexed by the enum's integer value. dbTypeMap is indexed by DbType and mostly reuses those same
 * instances, adding its own settable entries for the string and binary types. Each entry's
 * constructor fixes the default CLR type and DbType from a switch on its PsqlDbType. Callers
 * resolve an entry with FromPsqlType, FromDbType or FromValue, the last inferring it from a value
 * or a Type, and all of them return shared instances that expose only getters.
 */
using System;
using System.Data;
using System.IO;

namespace Caldevan.Data.SqlClient
{
  /// <summary>
  /// Internal type/mapping table classes. Think of them as enumerations
  /// with additional support for get and set type mode.
  /// </summary>
  internal class PsqlTypeInfo
  {
    // Symbolic constants for the mapping table
    private const int DbTypeMapSize = 28;     // Number of elements in mapping table.
    private const int PsqlTypeMapSize = 39;    // Number of elements in PsqlDbType map

    private System.Type defaultClrType;  // Default .Net CLR type
    private DbType defaultDbType;     // Default DbType
    private System.Type clrType;  // Current .Net CLR type
    private PsqlDbType psqlType;  // Current mapping type
    /// <summary>
    /// Set to true only for the five entries dbTypeMap builds itself (VarChar, Binary, NVarChar,
    /// Char, NChar). Every entry that lives in psqlTypeMap, including those dbTypeMap borrows,
    /// passes false through the one-argument constructor.
    /// </summary>
    private bool settable;  // if true then this is a settable mapping

    /// <summary>
    /// Position n holds the entry for the PsqlDbType whose integer value is n, since FromPsqlType
    /// indexes by (int)dt, so the order here must follow the enum's values; slot 0 is null and
    /// rejected there. This array must stay declared before dbTypeMap: static initializers run in
    /// textual order, and dbTypeMap reads psqlTypeMap[n] while it is built, which would throw if
    /// this array were still null.
    /// </summary>
    static PsqlTypeInfo[] psqlTypeMap =
    {
        null,                       // unused
        new PsqlTypeInfo(PsqlDbType.BFloat4),        // BFloat4
        new PsqlTypeInfo(PsqlDbType.BFloat8),        // BFloat8
        new PsqlTypeInfo(PsqlDbType.BigInt),         // BigInt
        new PsqlTypeInfo(PsqlDbType.Binary),         // Binary
        new PsqlTypeInfo(PsqlDbType.Bit),            // Bit
        new PsqlTypeInfo(PsqlDbType.Char),           // Char
        new PsqlTypeInfo(PsqlDbType.Currency),       // Currency
        new PsqlTypeInfo(PsqlDbType.Date),           // Date
        new PsqlTypeInfo(PsqlDbType.DateTime),       // DateTime
        new PsqlTypeInfo(PsqlDbType.Decimal),        // Decimal
        new PsqlTypeInfo(PsqlDbType.Double),         // Double
        new PsqlTypeInfo(PsqlDbType.Float),          // Float
        new PsqlTypeInfo(PsqlDbType.Identity),       // Identity
        new PsqlTypeInfo(PsqlDbType.Integer),        // Integer
        new PsqlTypeInfo(PsqlDbType.LongVarBinary),  // LongVarBinary
        new PsqlTypeInfo(PsqlDbType.LongVarChar),    // LongVarChar
        new PsqlTypeInfo(PsqlDbType.Money),          // Money
        new PsqlTypeInfo(PsqlDbType.Numeric),        // Numeric
        new PsqlTypeInfo(PsqlDbType.NumericSA),      // NumericSA
        new PsqlTypeInfo(PsqlDbType.NumericSTS),     // NumericSTS
        new PsqlTypeInfo(PsqlDbType.Real),           // Real
        new PsqlTypeInfo(PsqlDbType.SmallIdentity),  // SmallIdentity
        new PsqlTypeInfo(PsqlDbType.SmallInt),       // SmallInt
        new PsqlTypeInfo(PsqlDbType.Time),           // Time
        new PsqlTypeInfo(PsqlDbType.Timestamp),      // Timestamp
        new PsqlTypeInfo(PsqlDbType.TinyInt),        // TinyInt
        new PsqlTypeInfo(PsqlDbType.UBigInt),        // UBigInt
        new PsqlTypeInfo(PsqlDbType.Guid),           // UniqueIdentifier
        new PsqlTypeInfo(PsqlDbType.UInteger),       // UnsignedInteger
        new PsqlTypeInfo(PsqlDbType.USmallInt),      // UnsignedSmallInt
        new PsqlTypeInfo(PsqlDbType.UTinyInt),       // UnsignedTinyInt
        new PsqlTypeInfo(PsqlDbType.VarChar),        // VarChar
        new PsqlTypeInfo(PsqlDbType.NChar),          // NChar
        new PsqlTypeInfo(PsqlDbType.NVarChar),       // NVarChar
        new PsqlTypeInfo(PsqlDbType.NLongVarChar),   // NLongVarChar
        new PsqlTypeInfo(PsqlDbType.BigIdentity),    // BigIdentity
        new PsqlTypeInfo(PsqlDbType.Timestamp2),     // Timestamp2
        new PsqlTypeInfo(PsqlDbType.AutoTimestamp)   // AutoTimestamp
    };

    /// <summary>
    /// Slot n serves the DbType whose integer value is n, from AnsiString at 0 to DateTimeOffset at
    /// 27. Most slots hold the very same instances as psqlTypeMap, so several DbTypes share one
    /// entry: Byte, Boolean, SByte and Int32 all get psqlTypeMap[14], the Integer entry, and
    /// DateTime gets Timestamp. Slots 13, 24, 25 and 26 are null, so FromDbType returns null for
    /// Object, Xml and DateTime2 rather than throwing.
    /// </summary>
    private static PsqlTypeInfo[] dbTypeMap =  // <== mapping table, indexed by DbType
      {
        new PsqlTypeInfo(PsqlDbType.VarChar, true),     // AnsiString
        new PsqlTypeInfo(PsqlDbType.Binary, true),      // Binary
        psqlTypeMap[14],                                // Byte
        psqlTypeMap[14],                                // Boolean
        psqlTypeMap[7],                                 // Currency
        psqlTypeMap[8],                                 // Date
        psqlTypeMap[25],                                // DateTime
        psqlTypeMap[10],                                // Decimal
        psqlTypeMap[11],                                // Double
        psqlTypeMap[28],                                // Guid
        psqlTypeMap[23],                                // Int16
        psqlTypeMap[14],                                // Int32
        psqlTypeMap[3],                                 // Int64
        null,                                           // Object (unmapped)
        psqlTypeMap[14],                                // SByte
        psqlTypeMap[1],                                 // Single
        new PsqlTypeInfo(PsqlDbType.NVarChar, true),    // String
        psqlTypeMap[24],                                // Time
        psqlTypeMap[30],                                // UInt16
        psqlTypeMap[29],                                // UInt32
        psqlTypeMap[27],                                // UInt64
        psqlTypeMap[10],                                // VarNumeric
        new PsqlTypeInfo(PsqlDbType.Char, true),        // AnsiStringFixedLength
        new PsqlTypeInfo(PsqlDbType.NChar, true),       // StringFixedLength
        null,                                           // unmapped
        null,                                           // Xml (unmapped)
        null,                                           // DateTime2 (unmapped)
        psqlTypeMap[9]                                  // DateTimeOffset
      };

    // Construct a type map entry
    internal PsqlTypeInfo(PsqlDbType dt, bool arg)
    {
      // The PsqlDbType and settable flag are stored as given; the switch below then fills the
      // default CLR type and DbType, and the current CLR type starts equal to the default.
      this.psqlType = dt;
      this.settable = arg;
      // Every PsqlDbType placed in the two tables has a case here. A value without a case leaves
      // defaultClrType and clrType null and defaultDbType at (DbType)0, which is AnsiString.
      switch (dt)
      {
        case PsqlDbType.Binary:
          {
            this.defaultClrType = typeof(byte[]);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Binary;
            break;
          }
        case PsqlDbType.Bit:
          {
            this.defaultClrType = typeof(bool);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Boolean;
            break;
          }
        case PsqlDbType.Char:
          {
            this.defaultClrType = typeof(string);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.AnsiStringFixedLength;
            break;
          }
        case PsqlDbType.BigInt:
          {
            this.defaultClrType = typeof(Int64);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Int64;
            break;
          }
        case PsqlDbType.Decimal:
          {
            this.defaultClrType = typeof(decimal);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Decimal;
            break;
          }
        case PsqlDbType.Double:
          {
            this.defaultClrType = typeof(double);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Double;
            break;
          }
        // SmallIdentity is read and written like SmallInt, a short with DbType.Int16; Identity and
        // BigIdentity below likewise match Integer and BigInt.
        case PsqlDbType.SmallIdentity:
          {
            this.defaultClrType = typeof(short);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Int16;
            break;
          }
        case PsqlDbType.LongVarBinary:
          {
            this.defaultClrType = typeof(byte[]);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Binary;
            break;
          }
        case PsqlDbType.UTinyInt:
          {
            this.defaultClrType = typeof(byte);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Byte;
            break;
          }
        case PsqlDbType.USmallInt:
          {
            this.defaultClrType = typeof(ushort);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.UInt16;
            break;
          }
        case PsqlDbType.UInteger:
          {
            this.defaultClrType = typeof(uint);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.UInt32;
            break;
          }
        case PsqlDbType.UBigInt:
          {
            this.defaultClrType = typeof(ulong);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.UInt64;
            break;
          }
        // LongVarChar shares VarChar's mapping, a string reported as DbType.AnsiString; only
        // NChar, NVarChar and NLongVarChar report the non-ANSI string DbTypes.
        case PsqlDbType.LongVarChar:
          {
            this.defaultClrType = typeof(string);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.AnsiString;
            break;
          }
        case PsqlDbType.BFloat4:
          {
            this.defaultClrType = typeof(float);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Single;
            break;
          }
        case PsqlDbType.BFloat8:
          {
            this.defaultClrType = typeof(double);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Double;
            break;
          }
        case PsqlDbType.Integer:
          {
            this.defaultClrType = typeof(int);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Int32;
            break;
          }
        // Date keeps a DateTime CLR value and reports DbType.DateTime, not DbType.Date, so a round
        // trip through DefaultDbType and FromDbType lands on psqlTypeMap[25], the Timestamp entry,
        // not back on Date.
        case PsqlDbType.Date:
          {
            this.defaultClrType = typeof(DateTime);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.DateTime;
            break;
          }
        case PsqlDbType.Numeric:
          {
            this.defaultClrType = typeof(decimal);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Decimal;
            break;
          }
        case PsqlDbType.Real:
          {
            this.defaultClrType = typeof(float);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Single;
            break;
          }
        case PsqlDbType.NumericSA:
          {
            this.defaultClrType = typeof(decimal);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Decimal;
            break;
          }
        case PsqlDbType.SmallInt:
          {
            this.defaultClrType = typeof(short);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Int16;
            break;
          }
        case PsqlDbType.Currency:
          {
            this.defaultClrType = typeof(decimal);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Decimal;
            break;
          }
        case PsqlDbType.Identity:
          {
            this.defaultClrType = typeof(int);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Int32;
            break;
          }
        case PsqlDbType.BigIdentity:
          {
            this.defaultClrType = typeof(Int64);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Int64;
            break;
          }
        case PsqlDbType.Time:
          {
            this.defaultClrType = typeof(TimeSpan);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Time;
            break;
          }
        // The three timestamp kinds fall through to one block and cannot be told apart by CLR type
        // or DbType; only PsqlType distinguishes them.
        case PsqlDbType.Timestamp:
        case PsqlDbType.Timestamp2:
        case PsqlDbType.AutoTimestamp:
          {
            this.defaultClrType = typeof(System.DateTime);
            this.clrType = this.defaultClrType;
            this.defaultDbType = System.Data.DbType.DateTime;
            break;
          }
        // TinyInt uses a byte CLR value but reports DbType.SByte, while UTinyInt above pairs byte
        // with DbType.Byte.
        case PsqlDbType.TinyInt:
          {
            this.defaultClrType = typeof(byte);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.SByte;
            break;
          }
        case PsqlDbType.NumericSTS:
          {
            this.defaultClrType = typeof(decimal);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Decimal;
            break;
          }
        case PsqlDbType.VarChar:
          {
            this.defaultClrType = typeof(string);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.AnsiString;
            break;
          }
        case PsqlDbType.DateTime:
          {
            this.defaultClrType = typeof(DateTime);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.DateTime;
            break;
          }
        case PsqlDbType.Money:
          {
            this.defaultClrType = typeof(decimal);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Decimal;
            break;
          }
        case PsqlDbType.Float:
          {
            this.defaultClrType = typeof(double);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Double;
            break;
          }
        case PsqlDbType.Guid:
          {
            this.defaultClrType = typeof(Guid);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.Guid;
            break;
          }
        case PsqlDbType.NChar:
          {
            this.defaultClrType = typeof(string);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.StringFixedLength;
            break;
          }
        // NVarChar and NLongVarChar share one block, both a string with DbType.String.
        case PsqlDbType.NVarChar:
        case PsqlDbType.NLongVarChar:
          {
            this.defaultClrType = typeof(string);
            this.clrType = this.defaultClrType;
            this.defaultDbType = DbType.String;
            break;
          }
      }
    }
    /// <summary>
    /// Builds a non-settable entry; every psqlTypeMap slot is created this way.
    /// </summary>
    internal PsqlTypeInfo(PsqlDbType dt)
      : this(dt, false)
    {
    }

    /// <summary>
    /// For dbTypeMap slots that share a psqlTypeMap instance this is that instance's type, e.g.
    /// FromDbType(DbType.Boolean).PsqlType is Integer.
    /// </summary>
    internal PsqlDbType PsqlType
    {
      get
      {
        return this.psqlType;
      }
    }
    /// <summary>
    /// Fixed by the constructor's switch and independent of the DbType used for lookup, e.g. the
    /// Integer entry reached through DbType.Byte still reports Int32.
    /// </summary>
    internal DbType DefaultDbType
    {
      get
      {
        return this.defaultDbType;
      }
    }
    internal Type DefaultClrType
    {
      get
      {
        return this.defaultClrType;
      }
    }
    /// <summary>
    /// No member of this class reassigns clrType after construction, so it currently always equals
    /// DefaultClrType.
    /// </summary>
    internal Type ClrType
    {
      get
      {
        return this.clrType;
      }
    }
    /// <summary>
    /// True only on the five string and binary entries dbTypeMap constructs itself.
    /// </summary>
    internal bool IsSettable
    {
      get
      {
        return this.settable;
      }
    }
    /// <summary>
    /// Returns the shared, non-settable VarChar entry at psqlTypeMap[32]; it is a different object
    /// from the settable VarChar entry that FromDbType(DbType.AnsiString) returns.
    /// </summary>
    internal static PsqlTypeInfo GetVarCharMapping()
    {
      return psqlTypeMap[32];
    }
    /// <summary>
    /// Looks the entry up by the DbType's integer value. Example: DbType.Int16 is 10, dbTypeMap[10]
    /// is psqlTypeMap[23], so the result is the SmallInt entry. In-range values that land on an
    /// empty slot, such as Object at 13, return null rather than throwing, so callers must check
    /// for null.
    /// </summary>
    internal static PsqlTypeInfo FromDbType(DbType dbtype)
    {
      int num1 = (int)dbtype;
      // Anything below 0 or past the last slot, 27, raises the error the factory builds instead of
      // an index exception.
      if ((num1 < 0) || (num1 >= dbTypeMap.Length))
      {
        throw DataAccess.Common.ErrorFactory.aww();
      }
      return dbTypeMap[(int)dbtype];
    }
    /// <summary>
    /// Resolves a PsqlDbType by its integer value. The lower bound is 1 because slot 0 is null, so
    /// zero or an out-of-range value raises the factory's error and any returned entry is non-null.
    /// </summary>
    internal static PsqlTypeInfo FromPsqlType(PsqlDbType dt)
    {
      int num1 = (int)dt;
      if ((num1 < 1) || (num1 >= psqlTypeMap.Length))
      {
        throw ErrorFactory.j();
      }
      return psqlTypeMap[num1];
    }
    /// <summary>
    /// Infers the mapping from obj, which may be a Type or an instance of the value's type. With
    /// nValue 0 the scalar type is mapped through its TypeCode; any other nValue expects an array
    /// type and maps it by its element type, e.g. int[] gives dbTypeMap[11], the Integer entry. A
    /// type that matches no case in either branch reaches the throw at the end.
    /// </summary>
    internal static PsqlTypeInfo FromValue(object obj, int nValue)
    {
      Type type1;
      // A Type argument is used as is; otherwise the runtime type of the value is taken, so a null
      // obj fails here with NullReferenceException before any mapping.
      if (obj as Type != null)
      {
        type1 = (Type)obj;
      }
      else
      {
        type1 = obj.GetType();
      }
      // The TypeCode only drives the scalar branch; the array branch compares the Type directly.
      TypeCode code1 = System.Type.GetTypeCode(type1);
      if (nValue == 0)
      {
        switch (code1)
        {
          case TypeCode.Boolean:
            {
              // Boolean and, below, Byte and SByte go through DbType slots that hold
              // psqlTypeMap[14], so all three resolve to the Integer entry, the same as Int32.
              return dbTypeMap[3];
            }
          case TypeCode.Char:
            {
              // A single char maps to the settable fixed-length Char entry, while a char[] in the
              // Object case gets the settable VarChar entry.
              return dbTypeMap[22];
            }
          case TypeCode.SByte:
            {
              return dbTypeMap[14];
            }
          case TypeCode.Byte:
            {
              return dbTypeMap[2];
            }
          case TypeCode.Int16:
            {
              return dbTypeMap[10];
            }
          case TypeCode.UInt16:
            {
              return dbTypeMap[18];
            }
          case TypeCode.Int32:
            {
              return dbTypeMap[11];
            }
          case TypeCode.UInt32:
            {
              return dbTypeMap[19];
            }
          case TypeCode.Int64:
            {
              return dbTypeMap[12];
            }
          case TypeCode.UInt64:
            {
              return dbTypeMap[20];
            }
          case TypeCode.Single:
            {
              return dbTypeMap[15];
            }
          case TypeCode.Double:
            {
              return dbTypeMap[8];
            }
          case TypeCode.Decimal:
            {
              return dbTypeMap[7];
            }
          case TypeCode.DateTime:
            {
              return dbTypeMap[6];
            }
          case TypeCode.String:
            {
              return dbTypeMap[16];
            }
          // Types with TypeCode.Object are matched one test at a time; the first test that
          // succeeds wins.
          case TypeCode.Object:
            {
              if (type1 == typeof(char[]))
              {
                return dbTypeMap[0];
              }
              if (type1 == typeof(byte[]))
              {
                return dbTypeMap[1];
              }
              if (type1 == typeof(Guid))
              {
                return dbTypeMap[9];
              }
              // These two tests check obj itself, not type1, so they match only when a reader or
              // stream instance is passed; passing typeof(Stream) as a Type falls through to the
              // throw. TextReader yields the LongVarChar entry and Stream the LongVarBinary entry,
              // both taken straight from psqlTypeMap.
              if (obj is TextReader)
              {
                return psqlTypeMap[16];
              }
              if (obj is Stream)
              {
                return psqlTypeMap[15];
              }
              if (type1 == typeof(TimeSpan))
              {
                return dbTypeMap[17];
              }
              // DateTimeOffset goes through dbTypeMap[27], which holds psqlTypeMap[9], the
              // DateTime entry.
              if (type1 == typeof(DateTimeOffset))
              {
                return dbTypeMap[27];
              }
              // Object types not listed above, along with TypeCodes such as DBNull or Empty that
              // have no case, leave the switch and reach the throw.
              break;
            }
        }
      }
      else
      {
        // Exact Type equality is required, so only the listed array types match. string[] maps to
        // the settable NVarChar entry from the String slot.
        if (type1 == typeof(string[]))
        {
          return dbTypeMap[16];
        }
        if (type1 == typeof(sbyte[]))
        {
          return dbTypeMap[14];
        }
        // Here a byte[] counts as an array of byte values and maps to the Byte slot, which is the
        // Integer entry, unlike the scalar branch where byte[] gives Binary; whole binary values
        // in this branch come as byte[][], which maps to the settable Binary entry.
        if (type1 == typeof(byte[]))
        {
          return dbTypeMap[2];
        }
        if (type1 == typeof(short[]))
        {
          return dbTypeMap[10];
        }
        if (type1 == typeof(ushort[]))
        {
          return dbTypeMap[18];
        }
        if (type1 == typeof(int[]))
        {
          return dbTypeMap[11];
        }
        if (type1 == typeof(uint[]))
        {
          return dbTypeMap[19];
        }
        if (type1 == typeof(long[]))
        {
          return dbTypeMap[12];
        }
        if (type1 == typeof(ulong[]))
        {
          return dbTypeMap[20];
        }
        if (type1 == typeof(decimal[]))
        {
          return dbTypeMap[7];
        }
        if (type1 == typeof(bool[]))
        {
          return dbTypeMap[3];
        }
        if (type1 == typeof(byte[][]))
        {
          return dbTypeMap[1];
        }
        // DateTime[] goes through the DateTime slot, so its elements map to the Timestamp entry,
        // matching the scalar DateTime case.
        if (type1 == typeof(DateTime[]))
        {
          return dbTypeMap[6];
        }
        if (type1 == typeof(float[]))
        {
          return dbTypeMap[15];
        }
        if (type1 == typeof(double[]))
        {
          return dbTypeMap[8];
        }
      }
      // Reached for every unmapped type in either branch; no fallback mapping is attempted.
      throw DataAccess.Common.ErrorFactory.ar();
    }
  }
}
