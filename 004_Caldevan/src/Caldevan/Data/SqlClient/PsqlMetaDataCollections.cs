/*
 * Supplies the shared base for the Psql schema collections, plus a small query holder. Derived
 * collections read options through Session and turn restrictions into command parameters through
 * GetDefaultRestriction and GetNullableRestrctionClause. They resolve a native type name first
 * with GetPsqlTypeFromNativeType and then with GetFrameworkTypeFromNativeType. The regex behind
 * FixNativeTypeName is static and shared by every instance.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
  internal abstract class PsqlMetaDataCollection : CommonMetaDataCollection
  {
    // Version Control Footprint
    internal const string footprint = "$Revision:   1.23.1.0  $";

    // Constants Available To All Derived Classes
    protected const string c_userTypeDecodeList =
      // 1st Step: List All ORACLE Runtime Types
      "'SYS', 'SYSTEM', "
      + "'SYSTEM', 'SYSTEM', "
      + "'SYSMAN', 'SYSTEM',"
      + "'CTXSYS', 'SYSTEM',"
      + "'MDSYS', 'SYSTEM',"
      + "'OLAPSYS', 'SYSTEM', "
      + "'ORDSYS', 'SYSTEM',"
      + "'OUTLN', 'SYSTEM', "
      + "'WKSYS', 'SYSTEM',"
      + "'WMSYS', 'SYSTEM',"
      + "'XDB', 'SYSTEM',"
      + "'ORDPLUGINS', 'SYSTEM', "
      + "'DBSNMP', 'SYSTEM', "
      + "'EXFSYS', 'SYSTEM', "
      + "'TSMSYS', 'SYSTEM', "
      // 2nd Step List Well-Known Users
      + "'USER'"
      ;

    internal PsqlMetaDataCollection()
    {
      // Sets the base-class m_supportsCatalog flag to false for every derived collection.
      m_supportsCatalog = false;
    }

    protected PsqlSession Session
    {
      get
      {
        // The as cast yields null when m_session is not a PsqlSession. The derived classes read
        // Session.Options without a check, so they depend on a PsqlSession being attached.
        return (m_session as PsqlSession);
      }
    }

    private static Regex m_RegexTypeAbbreviationParser = null;
    protected static Regex TypeAbbreviationParser
    {
      get
      {
        // The regex is created on first access and then reused; it removes every parenthesised run
        // of digits.
        if (null == m_RegexTypeAbbreviationParser)
        {
          m_RegexTypeAbbreviationParser = new Regex(@"\([0-9]+\)", RegexOptions.IgnoreCase);
        }
        return m_RegexTypeAbbreviationParser;
      }
    }

    // Helper utilities
    static private string GetNativeTypeAbbreviation(string nativeType)
    {
      return TypeAbbreviationParser.Replace(nativeType, string.Empty);
    }

    internal static string FixNativeTypeName(string nativeType)
    {
      // Only names that start with TIMESTAMP, in any case, and are longer than it get trimmed.
      // "TIMESTAMP(6)" becomes "TIMESTAMP", while "TIMESTAMP" or "VARCHAR(20)" come back
      // unchanged.
      if (0 == string.Compare(nativeType, 0, "TIMESTAMP", 0, "TIMESTAMP".Length, true, CultureInfo.InvariantCulture))
      {
        if (nativeType.Length > "TIMESTAMP".Length)
        {
          return GetNativeTypeAbbreviation(nativeType);
        }
      }

      return nativeType;
    }

    internal static PsqlDbType GetPsqlTypeFromNativeType(string nativeType)
    {
      // VARCHAR and UNIQUEIDENTIFIER are checked by hand before the general parse.
      // UNIQUEIDENTIFIER becomes Guid, which GetFrameworkTypeFromNativeType then maps to byte[].
      if (0 == string.Compare(nativeType, "VARCHAR", true, CultureInfo.InvariantCulture))
      {
        return PsqlDbType.VarChar;
      }
      if (0 == string.Compare(nativeType, "UNIQUEIDENTIFIER", true, CultureInfo.InvariantCulture))
      {
        return PsqlDbType.Guid;
      }

      try
      {
        // Enum.Parse matches member names ignoring case, so "integer" gives Integer, and it also
        // accepts numeric text as an underlying value. Null throws ArgumentNullException, which
        // derives from ArgumentException, so null text ends in the VarChar fallback too.
        return (PsqlDbType)Enum.Parse(typeof(PsqlDbType), nativeType, true);
      }
      catch (ArgumentException)
      {
        // Not Found
        return PsqlDbType.VarChar;
      }
    }

    internal static Type GetFrameworkTypeFromNativeType(PsqlDbType PsqlType)
    {
      // Several provider types share one framework type: TinyInt and UTinyInt both give byte, Guid
      // gives byte[], and any type not listed gives object.
      switch (PsqlType)
      {
        //////////////////////////
        // Character Types
        //////////////////////////
        case PsqlDbType.VarChar:
        case PsqlDbType.LongVarChar:
        case PsqlDbType.Char:
          return typeof(String);

        //////////////////////////
        // Integer Types
        //////////////////////////
        case PsqlDbType.TinyInt:
          return typeof(byte);
        case PsqlDbType.SmallInt:
        case PsqlDbType.SmallIdentity:
          return typeof(short);
        case PsqlDbType.Integer:
        case PsqlDbType.Identity:
          return typeof(int);
        case PsqlDbType.BigInt:
          return typeof(Int64);
        case PsqlDbType.Bit:
          return typeof(bool);

        //////////////////////////
        // Unsigned Types
        //////////////////////////
        case PsqlDbType.USmallInt:
          return typeof(UInt16);
        case PsqlDbType.UInteger:
          return typeof(UInt32);
        case PsqlDbType.UBigInt:
          return typeof(UInt64);
        case PsqlDbType.UTinyInt:
          return typeof(byte);

        //////////////////////////
        // Float Types
        //////////////////////////
        case PsqlDbType.Float:
        case PsqlDbType.Double:
        case PsqlDbType.BFloat8:
          return typeof(double);

        case PsqlDbType.Real:
        case PsqlDbType.BFloat4:
          return typeof(float);

        //////////////////////////
        // DecimalType
        //////////////////////////
        case PsqlDbType.Currency:
        case PsqlDbType.Decimal:
        case PsqlDbType.Money:
        case PsqlDbType.Numeric:
        case PsqlDbType.NumericSA:
        case PsqlDbType.NumericSTS:
          return typeof(decimal);

        //////////////////////////
        // BinaryTypes
        //////////////////////////
        case PsqlDbType.Binary:
        case PsqlDbType.LongVarBinary:
        case PsqlDbType.Guid:
          return typeof(byte[]);

        //////////////////////////
        // DateTimeTypes
        //////////////////////////
        case PsqlDbType.DateTime:
        case PsqlDbType.Date:
        case PsqlDbType.Time:
        case PsqlDbType.Timestamp:
          return typeof(System.DateTime);


        default:
          return typeof(System.Object);
      }
    }

    protected string GetDefaultRestriction(int restrictionNumber, string restrictionDefault)
    {
      // Returns the caller's restriction at that index, or null when none is set; the
      // restrictionDefault argument does not change the result.
      string restriction = GetRestriction(restrictionNumber);
      if (null != restriction)
      {
        return (restriction);
      }

      return null;
    }

    protected string GetNullableRestrctionClause(int restrictionNumber, string restrictionName, PsqlCommand command)
    {
      string restrictionClause = "";
      string actualRestriction = GetDefaultRestriction(restrictionNumber, restrictionName);
      // GetDefaultRestriction gives null for an absent restriction, so only a present restriction
      // that differs from the name produces a clause. The value is bound to the command as the
      // parameter of the marker.
      if (actualRestriction != null && actualRestriction != restrictionName)
      {
        // Example: restrictionName "TABLE_NAME" with restriction "Orders" gives "AND TABLE_NAME =
        // ?" and adds a VarChar parameter TABLE_NAME = "Orders". A restriction equal to
        // "TABLE_NAME" itself gives the empty string and no parameter.
        restrictionClause = string.Format("AND {0} = ?", restrictionName);
        command.Parameters.Add(restrictionName, PsqlDbType.VarChar).Value = actualRestriction;
      }
      return restrictionClause;
    }

    protected void GetDefaultProcNameRestriction(int restrictionNumber, string packageDefault, string procedureDefault, out string packageRestriction, out string procedureRestriction)
    {
      packageRestriction = packageDefault;
      procedureRestriction = procedureDefault;
      // Both outputs start at the defaults and change only when a restriction is set. "pkg.proc"
      // sets package "pkg" and procedure "proc". "proc" or "a.b.c" set only the procedure, to the
      // whole text, and leave the package default.
      string restriction = GetRestriction(restrictionNumber);
      if (null != restriction)
      {
        string[] name = restriction.Split(new char[] { '.' });
        if (2 == name.Length)
        {
          packageRestriction = name[0];
          procedureRestriction = name[1];
        }
        else
        {
          procedureRestriction = restriction;
        }
      }
    }

  }

  /// <summary>
  /// Pairs a command with an int array of column positions; both are plain settable fields with no
  /// checks.
  /// </summary>
  internal sealed class PsqlCollectionQuery
  {
    private PsqlCommand m_command;
    private int[] m_columnMapping;

    internal PsqlCommand Command
    {
      get
      {
        return m_command;
      }
      set
      {
        m_command = value;
      }
    }

    internal int[] ColumnMapping
    {
      get
      {
        return m_columnMapping;
      }
      set
      {
        m_columnMapping = value;
      }
    }

  }
}
