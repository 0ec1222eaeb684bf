/*
 * Holds the settings of one connection string for this provider. The static constructor runs once,
 * before the type is first used. It registers every keyword the string may contain, plus alternate
 * spellings that resolve to a canonical keyword, in static tables on ConnectionOptionsBase. Each
 * instance first hands the string to the base class and then runs ParseSettings. The static
 * helpers below turn a single keyword value into an enum setting: some fall back to a default on
 * unknown input, others throw InvalidKeywordValue naming the key. DefaultValues and
 * ConnectionKeywords hold the matching default values and canonical keyword strings.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;

using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
internal sealed class ConnectionOptions: ConnectionOptionsBase
  {
  internal const string RevisionTag = "$Revision$";
  
  private bool allowUserInteractionSpecified;
  
  private CommonParameterMode parameterMode;

  /// <summary>
  /// DebuggerBrowsable(Never) hides this field and the other marked fields from debugger variable
  /// windows. It has no effect at run time.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private ServerAddress[] serverAddresses;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string nameValuePairMap;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string serverDsn;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string initializationString;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private PsqlRetryMode encryption;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private PsqlLogLevel encoding;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
  private bool recordStatistics;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
  private string dbFileDirectoryPath;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
  private bool enableIpv6;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int enableTrace;
   
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
  private int port;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
  private string pvTranslate;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private DateFormatKind timestamp;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private TimeKind timeType;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private SpecialValueMode workArounds;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int longDataChunkSize;

  static ConnectionOptions() 
    {
    // This is the same text as DefaultValues.DefaultNullValue.
    ConnectionOptionsBase.defaultSchemaOptions = "0x00";

    // These are the canonical keywords. Every target named by an AddSynonym call below appears in
    // this list.
    ConnectionOptionsBase.AddKeyword("alternate servers");
    ConnectionOptionsBase.AddKeyword("database name");
    ConnectionOptionsBase.AddKeyword("db file directory path");
    ConnectionOptionsBase.AddKeyword("encoding");  
    ConnectionOptionsBase.AddKeyword("encrypt");
    ConnectionOptionsBase.AddKeyword("encryption");
	ConnectionOptionsBase.AddKeyword("enableipv6");
    ConnectionOptionsBase.AddKeyword("host");
    ConnectionOptionsBase.AddKeyword("initialization string");
    ConnectionOptionsBase.AddKeyword("load balancing");
    ConnectionOptionsBase.AddKeyword("port");
    ConnectionOptionsBase.AddKeyword("server dsn");
    ConnectionOptionsBase.AddKeyword("timestamp");
    ConnectionOptionsBase.AddKeyword("Time Type");
    ConnectionOptionsBase.AddKeyword("PVTranslate");
    ConnectionOptionsBase.AddKeyword("work arounds");
    ConnectionOptionsBase.AddKeyword("long data chunk size");
    ConnectionOptionsBase.AddKeyword("max lob size");
    // A synonym resolves to its canonical keyword, so "Server=x", "servername=x" and "server
    // name=x" all set "host". Spellings that differ only in case, such as "timetype" and
    // "TimeType", are registered as separate entries.
    ConnectionOptionsBase.AddSynonym("alternateservers", "alternate servers");
    ConnectionOptionsBase.AddSynonym("server", "host");
    ConnectionOptionsBase.AddSynonym("initializationstring", "initialization string");
    ConnectionOptionsBase.AddSynonym("loadbalancing", "load balancing");
    ConnectionOptionsBase.AddSynonym("serverdsn", "server dsn");
    ConnectionOptionsBase.AddSynonym("servername", "host");
    ConnectionOptionsBase.AddSynonym("server name", "host");
    ConnectionOptionsBase.AddSynonym("databasename", "database name");
    ConnectionOptionsBase.AddSynonym("database", "database name");  
    ConnectionOptionsBase.AddSynonym("dbq", "database name");  
    ConnectionOptionsBase.AddSynonym("dbfiledirectorypath", "db file directory path");
    ConnectionOptionsBase.AddSynonym("timetype", "Time Type");
    ConnectionOptionsBase.AddSynonym("time type", "Time Type");
    ConnectionOptionsBase.AddSynonym("TimeType", "Time Type");
    ConnectionOptionsBase.AddSynonym("pvtranslate", "PVTranslate");
    ConnectionOptionsBase.AddSynonym("workarounds", "work arounds");
    ConnectionOptionsBase.AddSynonym("Long Data Chunk Size", "long data chunk size");
    ConnectionOptionsBase.AddSynonym("LongDataChunkSize", "long data chunk size");
    ConnectionOptionsBase.AddSynonym("longdatachunksize", "long data chunk size");
    ConnectionOptionsBase.AddSynonym("LDCS", "long data chunk size");
    ConnectionOptionsBase.AddSynonym("ldcs", "long data chunk size");
    ConnectionOptionsBase.AddSynonym("maxlobsize", "max lob size");
    ConnectionOptionsBase.AddSynonym("Max LOB Size", "max lob size");
    ConnectionOptionsBase.AddSynonym("MaxLOBSize", "max lob size");
    ConnectionOptionsBase.AddSynonym("enable ipv6", "enableipv6");
    }
    
  internal ConnectionOptions() 
    : base()
    {
    }

  /// <summary>
  /// The base constructor takes in the string first, so ParseSettings works on state the base has
  /// already set up from it.
  /// </summary>
  internal ConnectionOptions(string connectionString)
    : base(connectionString)
    {
    ParseSettings();
    }

  internal override void ApplyConnectionString(string connectionString, CommonCredential credential)
    {
    // This keeps the constructor's order, base first and then ParseSettings, so ParseSettings runs
    // again after every reapplied string and credential.
    base.ApplyConnectionString(connectionString, credential);
  
    ParseSettings();
    }

  /// <summary>
  /// Returns true for exactly three keywords. The switch compares exact, case-sensitive strings, so
  /// "Use Current Schema" does not match.
  /// </summary>
  override protected bool IsCustomKeyword(string keyword)
    {
   
    switch(keyword)
      {
      case "use current schema":
      case "default schema restriction":
	  case "service principal name":
          return true;
      default:
          return false;
      }
    }
 
 internal static DateFormatKind ParseTimeType(string key, string value)
    {
    // An exact "DateTime", the text of DefaultValues.DefaultTimeStampType, returns at once without
    // parsing.
    if (value == "DateTime")
      return DateFormatKind.DateTime;

    DateFormatKind result;

    // Any other value goes through case-insensitive Enum.Parse, so "datetime" also gives DateTime.
    // Enum.Parse throws ArgumentException, or ArgumentNullException, which derives from it, for
    // null, empty or unknown names. Each of these becomes InvalidKeywordValue for the key.
    try
      {
      result = (DateFormatKind) Enum.Parse(typeof(DateFormatKind), value, true);
      }
    catch (ArgumentException)
      {
      throw DataAccess.Common.ErrorFactory.InvalidKeywordValue(key);
      }

    return result;
    }
  
  internal static SpecialValueMode ParseLoadBalancing(string key, string value)
    {
    // Accepts "Auto" or the name of SpecialValueMode.Nothing, both in any case. For example,
    // "auto" gives Auto and "nothing" gives Nothing, while "None" throws InvalidKeywordValue. An
    // exact "Auto" matches DefaultValues.DefaultLoadBalancing and returns at once.
    if (value == "Auto")
      return SpecialValueMode.Auto;

    SpecialValueMode result;

    if (value.Equals("Auto", StringComparison.OrdinalIgnoreCase)) {
      result = SpecialValueMode.Auto;
    }
    else if (value.Equals(SpecialValueMode.Nothing.ToString(), StringComparison.OrdinalIgnoreCase)) {
      result = SpecialValueMode.Nothing;
    } 
    else {
      throw DataAccess.Common.ErrorFactory.InvalidKeywordValue(key);
    }

    return result;
    }
  
  /// <summary>
  /// Matches by case-sensitive substring. A value containing "DateTime" gives DateTime. Otherwise,
  /// a value containing "TimeSpan" gives TimeSpan. Because of this order, "TimeSpanDateTime" yields
  /// DateTime. Anything else throws InvalidKeywordValue for the key.
  /// </summary>
  internal static TimeKind AddSynonym(string key, string value)
    {
    if (value == "DateTime")
      return TimeKind.DateTime;

    TimeKind result;

    try
      {
	  if (value.Contains("DateTime")) {
      	result = TimeKind.DateTime;
      }
	  else if (value.Contains("TimeSpan")) {
      	result = TimeKind.TimeSpan;
      }
	  else {
		throw DataAccess.Common.ErrorFactory.InvalidKeywordValue(key);
	  }
      }
    catch (ArgumentException)
      {
      throw DataAccess.Common.ErrorFactory.InvalidKeywordValue(key);
      }

    return result;
    }

  /// <summary>
  /// Unrecognised values do not throw. The result starts as Immediate, and only an ignore-case
  /// match of Deferred or Manual replaces it. For example, "manual" gives Manual, while "IfNeeded"
  /// (DefaultValues.DefaultEncryptionMode) and "bogus" both give Immediate. A null value throws
  /// NullReferenceException at the first Equals call.
  /// </summary>
  internal static PsqlRetryMode ParseParameterMode(string value)
    {
	PsqlRetryMode result = PsqlRetryMode.Immediate;
    if (value == "IfNeeded")
      return result;
    
    if (value.Equals(PsqlRetryMode.Deferred.ToString(), StringComparison.OrdinalIgnoreCase)) {
      result = PsqlRetryMode.Deferred;
    }
    if (value.Equals(PsqlRetryMode.Manual.ToString(), StringComparison.OrdinalIgnoreCase)) {
      result = PsqlRetryMode.Manual;
    }

    return result;
    }
  
  /// <summary>
  /// Follows the same pattern: the result starts at Errors, and only an ignore-case "Off" or
  /// "Verbose" replaces it. "Medium" (DefaultValues.DefaultCacheLevel) and unknown values both
  /// return Errors.
  /// </summary>
  internal static PsqlLogLevel ParseStatementCacheMode(string value)
    {
	PsqlLogLevel result = PsqlLogLevel.Errors;
    if (value == "Medium")
      return result;
    
    if (value.Equals(PsqlLogLevel.Off.ToString(), StringComparison.OrdinalIgnoreCase)) {
      result = PsqlLogLevel.Off;
    }
    if (value.Equals(PsqlLogLevel.Verbose.ToString(), StringComparison.OrdinalIgnoreCase)) {
      result = PsqlLogLevel.Verbose;
    }

    return result;
    }
  
  /// <summary>
  /// Starts from an empty set (PermissionState.None) and grants only a PsqlPermission built from
  /// these options.
  /// </summary>
  override protected internal PermissionSet CreatePermissionSet()
    {
    PermissionSet permissionSet = new PermissionSet(PermissionState.None);
    permissionSet.AddPermission(new PsqlPermission(this));
    return permissionSet;
    }

  /// <summary>
  /// Returns the stored array itself rather than a copy, so every caller shares the same instance.
  /// </summary>
  internal ServerAddress[] EnglishToInvariantMap
    {
    get { return serverAddresses; }
    private set { serverAddresses = value; }
    }

  internal string NameValuePairMap
    {
    get { return nameValuePairMap; }
    private set { nameValuePairMap = value; }
    }

  internal PsqlRetryMode Encryption
    {
    get { return encryption; }
    private set { encryption = value; }
    }

  internal PsqlLogLevel Encoding
    {
    get { return encoding; }
    private set { encoding = value; }
    }
    
  override internal bool IsAllowUserInteractionSpecified
    {
    get { return allowUserInteractionSpecified; }
    }
    
  internal bool RecordStatistics
    {
    get { return recordStatistics; }
    private set { recordStatistics = value; }
    }
    
  internal int EnableTrace
    {
    get { return enableTrace; }
    private set { enableTrace = value; }
    }

  internal DateFormatKind TimestampToDataTypeMap
    {
    get { return timestamp; }
    private set { timestamp = value; }
    }
    
  /// <summary>
  /// Unlike the other properties here, this setter is not private, so other code in the assembly
  /// can change the time mapping after parsing.
  /// </summary>
  internal TimeKind TimeTypeMap
    {
    get { return timeType; }
    set { timeType = value; }
    }

  internal SpecialValueMode WorkArounds
    {
    get { return workArounds; }
    private set { workArounds = value; }
    }

  /// <summary>
  /// Default values for the keywords. The string constants match the values the helpers above
  /// short-circuit on: "IfNeeded", "Medium", "DateTime" and "Auto". The static string fields have
  /// no initializer, so they hold null until assigned.
  /// </summary>
  internal sealed class DefaultValues
    {
    internal static string DefaultServerName;
    internal static string DefaultSchema;
    internal static string DefaultDsn;
    internal static string DefaultInitString;
    internal static string DefaultWorkArounds;
    internal const string DefaultEncryptionMode = "IfNeeded";
    internal const string DefaultCacheLevel = "Medium";
    internal const bool DefaultEncrypt = false;
    internal const bool DefaultEnlist = true;
    internal static string DefaultHostName;
    internal static string DefaultUserName;
    internal const bool DefaultSkipLicenseCheck = false;
    internal const int DefaultPortNumber = 1583;
    internal const string DefaultNullValue = "0x00";
    internal const string DefaultDatabaseName = "DEMODATA";
    internal const string DefaultTimeType = "DateTime";
    internal const string DefaultTimeStampType = "DateTime";
    internal const string DefaultLoadBalancing = "Auto";
    internal const int DefaultOffset = 0;
    internal const int DefaultLongDataChunkSize = 1024;
    internal const int DefaultMaxLobSize = 65536;
    }

  /// <summary>
  /// Canonical keyword strings. Entries that are also passed to AddKeyword use the same spelling,
  /// including the mixed case of "Time Type" and "PVTranslate".
  /// </summary>
  internal sealed class ConnectionKeywords
    {
    internal const string AlternateServers = "alternate servers";
    internal const string DatabaseName = "database name";
    internal const string DbFileDirectoryPath = "db file directory path";
    internal const string Encoding = "encoding";
    internal const string Encrypt = "encrypt";
    internal const string Encryption = "encryption";
    internal const string Enlist = "enlist";
    internal const string EnableIpv6 = "enableipv6";
    internal const string Host = "host";
    internal const string InitializationString = "initialization string";
    internal const string LoadBalancing = "load balancing";
    internal const string Port = "port";
    internal const string ServerDsn = "server dsn";
    internal const string Timestamp = "timestamp";
    internal const string TimeType = "Time Type";
    internal const string PvTranslate = "PVTranslate";
    internal const string WorkArounds = "work arounds";
    internal const string LongDataChunkSize = "long data chunk size";
    internal const string MaxLobSize = "max lob size";
    }
  
  } // class ConnectionOptions
} // namespace Caldevan.Data.SqlClient
