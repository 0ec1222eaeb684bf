/*
 * Parses a provider connection string into a table of raw option values, keeps a copy with
 * security options removed, then turns the stored values into typed, range-checked settings. A
 * static table maps every accepted key and synonym to one canonical lowercase key. Initialize
 * splits the string with the parser, rejects unknown or disabled keys, and stores non-empty values
 * through the indexer, which settles duplicates. Derived providers register extra keys with AddKey
 * and AddSynonym, may override IsSecurityOption, IsDisabledOption and CreatePermissionSet, and
 * must call ValidateConnectionString after Initialize, because it reads the stored values and
 * fills the fields the properties return.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections;

namespace MiviTra.Common {
	// Providers are expected to derive from this class, adding all of the properties
	// for the specified provider.
	// Providers are expected to add their keys to the table of valid keys with 
	// AddKey
	// subclasses should call ValidateConnectionString once all the options have been parsed

    internal abstract class CommonConnectionOptions {
		internal const string footprint = "$Revision:   1.49.2.0  $";

        //these should match all valid keywords and synonyms
        private static Hashtable s_validKeys;
        /// <summary>
        /// When false, a repeated key overwrites the earlier value, so the last occurrence wins;
        /// when true, the first value is kept. Because the field is static, a subclass that sets it
        /// affects every instance.
        /// </summary>
        protected static bool s_useFirstOccurrence = false;
        /// <summary>
        /// Passed to ValidateSchemaOptions when no schema options key is given. "0" parses to no
        /// bits set, so IsSchemaOptionOn is false for any non-zero option. Subclasses may replace
        /// it before validation runs.
        /// </summary>
        protected static string s_defaultSchemaOptions = "0";

        /// <summary>
        /// The typed settings below are filled only by ValidateConnectionString. Until it runs they
        /// hold the CLR defaults (null, 0, false), not the values listed in Default.
        /// </summary>
        private string m_accountingInfo;
        private string m_applicationName;
        private CommonBulkLoadProtocol m_bulkLoadProtocol;
        private string m_clientHostName;
        private string m_clientUser;
        private int m_commonWorkArounds;
        private CommonConnectionPoolBehavior m_connectionPoolBehavior;
        private bool m_connectionReset;
        private int m_connectionRetryCount;
        private int m_connectionRetryDelay;
        private int m_connectionTimeout;
        private string m_defaultSchemaRestriction;
        private int m_enableTrace;
        private bool m_enableXA;
        private bool m_enlist;
        private string m_hostNameInCertificate;
        private int m_initialCommandTimeout;
        private string m_licensePath;
        private int m_loadBalanceTimeout;
        private int m_maxPoolSize;
        private CommonMaxPoolSizeBehavior m_maxPoolSizeBehavior;
        private int m_maxStatementCacheSize;
        private int m_minPoolSize;
        private CommonParameterMode m_parameterMode;
        private string m_password;
        private bool m_persistSecurityInfo;
        /// <summary>
        /// Protected, and the Pooling property has a setter, so pooling can be changed after
        /// validation.
        /// </summary>
        protected bool m_pooling;
        private string m_programID;
        protected bool m_reauthenticationEnabled;
        private CommonStatementCacheMode m_statementCacheMode;
        private int m_schemaCollectionTimeout;
        /// <summary>
        /// A bit set tested by IsSchemaOptionOn.
        /// </summary>
        protected CommonSchemaOptions m_schemaOptions;
        private bool m_showVSCollections;
        private int m_socketReceiveBufferSize;
        private int m_socketSendBufferSize;
        private bool m_synchronizeConnection;
        private bool m_tcpNoDelay;
        private string m_traceFile;
        private int m_transactionTimeout;
        private bool m_useCurrentSchema;
        private string m_userID;
        private bool m_validateServerCertificate;

        /// <summary>
        /// The string exactly as passed to Initialize, with null turned into an empty string.
        /// </summary>
        private string m_connectionString;
        /// <summary>
        /// The same text with the parser segments of security options left out; by default only
        /// password is one. UsersConnectionString(true) returns it.
        /// </summary>
        private string m_secureConnectionString;
        /// <summary>
        /// Maps a canonical key to its raw string value as written by the indexer. Empty values are
        /// never stored, so an absent key and an empty one both read back as null.
        /// </summary>
        private Hashtable m_values;

        /// <summary>
        /// Cached result of CreatePermissionSet, built on the first DemandPermission call.
        /// </summary>
        private PermissionSet m_permissionSet;

        /// <summary>
        /// True only after Initialize completes without throwing. A failure sets it false and
        /// stores the exception before rethrowing.
        /// </summary>
        private bool m_Initialized;
        private Exception m_InitializationFailedException;

    /// <summary>
    /// Canonical option names. The static constructor and ValidateConnectionString repeat the same
    /// strings as literals, so a renamed key must be changed in every place to keep matching.
    /// </summary>
    sealed internal class KeyName {
      internal const string AccountingInfo = "accounting info";
      internal const string ApplicationName = "application name";
      internal const string BulkLoadProtocol = "bulk load protocol";
      internal const string ClientHostName = "client host name";
      internal const string ClientUser = "client user";
      internal const string CommonWorkArounds = "common work arounds";
      internal const string ConnectionPoolBehavior = "connection pool behavior";
      internal const string ConnectionReset = "connection reset";
      internal const string ConnectionRetryCount = "connection retry count";
      internal const string ConnectionRetryDelay = "connection retry delay";
      internal const string ConnectionTimeout = "connection timeout";
      internal const string DefaultSchemaRestriction = "default schema restriction";
      internal const string EnableTrace = "enable trace";
      internal const string EnableXA = "enable xa";
      internal const string Enlist = "enlist";
      internal const string HostNameInCertificate = "host name in certificate";
      internal const string InitialCommandTimeout = "initial command timeout";
      internal const string LicensePath = "license path";
      internal const string LoadBalanceTimeout = "load balance timeout";
      internal const string MaxNumberOfPools = "max number of pools";
      internal const string MaxPoolSize = "max pool size";
      internal const string MaxPoolSizeBehavior = "max pool size behavior";
      internal const string MaxStatementCacheSize = "max statement cache size";
      internal const string MinPoolSize = "min pool size";
      internal const string ParameterMode = "parameter mode";
      internal const string Password = "password";
      internal const string PersistSecurityInfo = "persist security info";
      internal const string Pooling = "pooling";
      internal const string ProgramID = "program id";
      internal const string ReauthenticationEnabled = "reauthentication enabled";
      internal const string StatementCacheMode = "statement cache mode";
      internal const string SchemaCollectionTimeout = "schema collection timeout";
      internal const string SchemaOptions = "schema options";
      internal const string ShowVSCollections = "show vs collections";
      internal const string SocketReceiveBufferSize = "socket receive buffer size";
      internal const string SocketSendBufferSize = "socket send buffer size";
      internal const string SynchronizeConnection = "synchronize connection";
      internal const string TCPNoDelay = "tcp no delay";
      internal const string ThrottleCollectionsData = "throttle collections data";
      internal const string TraceFile = "trace file";
      internal const string TransactionTimeout = "transaction timeout";
      internal const string UseCurrentSchema = "use current schema";
      internal const string UserID = "user id";
      internal const string ValidateServerCertificate = "validate server certificate";

      private KeyName() {}
    }

    /// <summary>
    /// Default values per option. ValidateConnectionString passes the same values as literals, so
    /// editing a constant here alone does not change parsing.
    /// </summary>
    sealed internal class Default {
      internal const string AccountingInfo = "";
      internal const string ApplicationName = "";
      internal const string BulkLoadProtocol = "Auto";
      internal const string ClientHostName = "";
      internal const string ClientUser = "";
      internal const int CommonWorkArounds = 0;
      internal const string ConnectionPoolBehavior = "LeastRecentlyUsed";
      internal const bool ConnectionReset = false;
      internal const int ConnectionRetryCount = 0;
      internal const int ConnectionRetryDelay = 3;
      internal const int ConnectionTimeout = 15;
      internal const string DefaultSchemaRestriction = "";
      internal const int EnableTrace = 0;        
      internal const bool EnableXA = true;
      internal const bool Enlist = false;
      internal const string HostNameInCertificate = "";
      internal const int InitialCommandTimeout = 30;      
      internal const string LicensePath = "" ;
      internal const int LoadBalanceTimeout = 0;
      internal const int MaxPoolSize = 100;
      internal const string MaxPoolSizeBehavior = "HardCap";
      internal const int MaxStatementCacheSize = 10;
      internal const int MinPoolSize = 0;
      internal const string ParameterMode = "ANSI";
      internal const string Password = "";
      internal const bool PersistSecurityInfo = false;
      internal const bool Pooling = true;
      internal const string ProgramID = "";
      internal const bool ReauthenticationEnabled = false;
      internal const string StatementCacheMode = "ExplicitOnly";
      internal const int SchemaCollectionTimeout = 120;
      internal const bool ShowVSCollections = false;
      internal const int SocketReceiveBufferSize = 0;
      internal const int SocketSendBufferSize = 0;
      internal const bool SynchronizeConnection = false;
      internal const bool TCPNoDelay = true;
      internal const bool ThrottleCollectionsData = true;
      internal const string TraceFile = "";
      internal const int TransactionTimeout = -1;
      internal const bool UseCurrentSchema = false;
      internal const string UserID = "";
      internal const bool ValidateServerCertificate = true;

      private Default() {}
    }

    sealed internal class Minimum {
    }

    sealed internal class Maximum {
      /// <summary>
      /// ValidateConnectionString enforces this bound on load balance timeout by comparing against
      /// the literal 65535.
      /// </summary>
      internal const int LoadBalanceTimeout = 65535;
    }
    static CommonConnectionOptions() {
      // Builds the shared key table once, before any instance or static member is used. Each
      // canonical name maps to itself and each synonym to its canonical name. Lookups use the
      // default Hashtable comparer, so they are exact and case-sensitive. Hashtable.Add throws on
      // a repeated entry, so a key or synonym can be registered only once across this class and
      // its subclasses.
      s_validKeys = new Hashtable();
      AddKey("accounting info");
      AddKey("application name");
      AddKey("bulk load protocol");
      AddKey("client host name");
      AddKey("client user");
      AddKey("common work arounds");
      AddKey("connection pool behavior");
      AddKey("connection reset");
      AddKey("connection retry count");
      AddKey("connection retry delay");
      AddKey("connection timeout");
      AddKey("default schema restriction");
      AddKey("enable trace");
      AddKey("enable xa");
      AddKey("enlist");
      AddKey("host name in certificate");
      AddKey("initial command timeout");
      AddKey("license path");
      AddKey("load balance timeout");
      AddKey("max number of pools");
      AddKey("max statement cache size");
      AddKey("max pool size");
      AddKey("max pool size behavior");
      AddKey("min pool size");
      AddKey("parameter mode");
      AddKey("password");
      AddKey("persist security info");
      AddKey("pooling");
      AddKey("program id");
      AddKey("reauthentication enabled");
      AddKey("statement cache mode");
      AddKey("schema collection timeout");
      AddKey("schema options");
      AddKey("show vs collections");
      AddKey("socket receive buffer size");
      AddKey("socket send buffer size");
      AddKey("synchronize connection");
      AddKey("tcp no delay");
      AddKey("throttle collections data");
      AddKey("trace file");
      AddKey("transaction timeout");
      AddKey("use current schema");
      AddKey("user id");
      AddKey("validate server certificate");
      
      // Most synonyms are the spaceless forms; for example "maxpoolsize" resolves to "max pool
      // size". Both spellings therefore land in the same value slot, and giving both counts as a
      // duplicate key.
      AddSynonym("connection lifetime","load balance timeout");
      AddSynonym("pwd","password");
      AddSynonym("uid","user id");
      AddSynonym("metadata options", "schema options");
      AddSynonym("metadataoptions", "schema options");
      AddSynonym("maximum statement cache size", "max statement cache size");
      AddSynonym("maximumstatementcachesize", "max statement cache size");
      AddSynonym("accountinginfo", "accounting info");
      AddSynonym("applicationname", "application name");
      AddSynonym("bulkloadprotocol", "bulk load protocol");
      AddSynonym("clienthostname", "client host name");
      AddSynonym("clientuser", "client user");
      AddSynonym("commonworkarounds", "common work arounds");
      AddSynonym("connectionpoolbehavior", "connection pool behavior");
      AddSynonym("connectionreset", "connection reset");
      AddSynonym("connectionretrycount", "connection retry count");
      AddSynonym("connectionretrydelay", "connection retry delay");
      AddSynonym("connectiontimeout", "connection timeout");
      AddSynonym("defaultschemarestriction", "default schema restriction");
      AddSynonym("hostnameincertificate", "host name in certificate");
      AddSynonym("initialcommandtimeout", "initial command timeout");
      AddSynonym("licensepath", "license path");
      AddSynonym("loadbalancetimeout", "load balance timeout");
      AddSynonym("maxpoolsize", "max pool size");
      AddSynonym("maxpoolsizebehavior", "max pool size behavior");
      AddSynonym("maxstatementcachesize", "max statement cache size");
      AddSynonym("minpoolsize", "min pool size");
      AddSynonym("parametermode", "parameter mode");
      AddSynonym("persistsecurityinfo", "persist security info");
      AddSynonym("programid", "program id");
      AddSynonym("reauthenticationenabled", "reauthentication enabled");
      AddSynonym("statementcachemode", "statement cache mode");
      AddSynonym("schemacollectiontimeout", "schema collection timeout");
      AddSynonym("schemaoptions", "schema options");
      AddSynonym("showvscollections", "show vs collections");
      AddSynonym("socketreceivebuffersize", "socket receive buffer size");
      AddSynonym("socketsendbuffersize", "socket send buffer size");
      AddSynonym("synchronizeconnection", "synchronize connection");
      AddSynonym("tcpnodelay", "tcp no delay");
      AddSynonym("throttlecollectionsdata", "throttle collections data");
      AddSynonym("transactiontimeout", "transaction timeout");
      AddSynonym("usecurrentschema", "use current schema");
      AddSynonym("userid", "user id");
      AddSynonym("validateservercertificate", "validate server certificate");
    }

    /// <summary>
    /// Leaves the instance uninitialized; Initialize must run before any option is read.
    /// </summary>
    internal CommonConnectionOptions() {
      m_Initialized = false;
    }

    /// <summary>
    /// Parses immediately. Exceptions from Initialize propagate out of the constructor.
    /// </summary>
    internal CommonConnectionOptions(string connectionString) {
      Initialize(connectionString);
    }

    internal bool Initialized {
      get {
        return m_Initialized;
      }
    }

    /// <summary>
    /// Holds the exception from the last failed Initialize call, so callers can learn why
    /// Initialized is false.
    /// </summary>
    internal Exception InitializationFailedException {
      get {
        return m_InitializationFailedException;
      }
    }

    /// <summary>
    /// Walks the string one parser segment at a time. For each key it resolves the canonical name,
    /// throws on unknown or disabled keys, and stores any non-empty value. Security-option segments
    /// are left out of the secure copy; every other segment is copied verbatim. Values are neither
    /// converted nor range-checked here.
    /// </summary>
    internal virtual void Initialize(string connectionString) {
      try {
        if (null == connectionString) {
          connectionString = "";
        }
        m_connectionString = connectionString;
        // A fresh table, so calling Initialize again discards values from an earlier string.
        m_values = new Hashtable();

        // An empty string yields no options and an empty secure copy.
        if (0 == connectionString.Length) {
          m_secureConnectionString = "";
        }
        else {
          DataAccess.Common.ConnectionStringParser currentParser = new DataAccess.Common.ConnectionStringParser(m_connectionString);
          // Collects the secure copy. Its capacity is the full length, since at most the whole
          // string is copied.
          StringBuilder builder = new StringBuilder(m_connectionString.Length);
          for (int startPos = 0; startPos < m_connectionString.Length;) {
            bool append = false;
            // Parse returns how many characters it consumed from startPos. That count both
            // advances the loop and marks the span to copy.
            int length = currentParser.Parse(startPos);

            string key = currentParser.KeyName;
            Debug.Assert(0 < key.Length || m_connectionString.Length <= startPos + length, "empty key");
            // The assertion above allows an empty key only at the end of the string. Such a
            // trailing span is skipped for lookup but still copied.
            if (0 != key.Length) {

              // Synonyms resolve here, so "pwd" and "password" are both stored under "password". A
              // key missing from the table reads as null from the Hashtable.
              string keyname = (string)s_validKeys[key];
              if (null == keyname) {
                throw CEM.KeywordNotSupported(key);
              }

              // A disabled option is rejected exactly like an unknown one, and the error uses the
              // key as the user spelled it.
              if (IsDisabledOption(keyname)) {
                throw CEM.KeywordNotSupported(key);
              }
              else if (IsSecurityOption(keyname)) {
                append = true;
              }

              string keyvalue = currentParser.KeyValue;
              Debug.Assert(0 < keyvalue.Length || m_connectionString.Length <= startPos + length, "empty value");

              // An empty value is not stored, so the option keeps its default during validation.
              if (0 != keyvalue.Length) {
                this[keyname] = keyvalue;
              }
            }

            // Only non-security segments reach the secure copy. Given a user id segment and a
            // password segment, only the user id segment is kept.
            if (!append) {
              builder.Append(m_connectionString, startPos, length);
            }

            startPos += length;
          }
          m_secureConnectionString = builder.ToString();
        }
        m_Initialized = true;

      } catch (Exception ex) {
        // Records the failure before rethrowing, so Initialized and InitializationFailedException
        // reflect it afterwards.
        m_InitializationFailedException = ex;
        m_Initialized = false;
        throw ex;
      }
    }

    /// <summary>
    /// Converts the stored raw values into typed fields and range-checks them. It must run after
    /// Initialize has filled m_values. Any conversion or rule failure throws, and fields assigned
    /// before the failure keep their new values.
    /// </summary>
    protected virtual void ValidateConnectionString() {

      // Only presence is tested, not the values, so giving both keys throws even when they agree.
      object obj_tc = this["throttle collections data"];
      object obj_so = this["schema options"];
      // schema options is the preferred name, settings must be consistent
      if ((obj_so != null) && (obj_tc != null)) {
        throw CEM.SupersededOptionsCantCoexist("throttle collections data", "schema options");
      }

      // also checking for contradictory options here
      object obj_ucs = this["use current schema"];
      // Same presence rule: "use current schema=false" together with any default schema
      // restriction still throws.
      object obj_dsr = this["default schema restriction"];
      if ((obj_ucs != null) && (obj_dsr != null)) {
        throw CEM.MutuallyExclusiveOptions("use current schema", "default schema restriction");
      }

      // Each option falls back to its literal default when absent. Enum options pass through their
      // Validate method, which accepts names in any letter case.
      m_accountingInfo            = ConvertValueToString("accounting info",                 "");
      m_applicationName           = ConvertValueToString("application name",                "");
      m_bulkLoadProtocol          = ValidateBulkLoadProtocol(ConvertValueToString("bulk load protocol", "Auto"));
      m_clientHostName            = ConvertValueToString("client host name",                "");
      m_clientUser                = ConvertValueToString("client user",                     "");
      m_commonWorkArounds         = ConvertValueToInt32("common work arounds",              0);
      m_connectionPoolBehavior    = ValidateConnectionPoolBehavior(ConvertValueToString("connection pool behavior", "LeastRecentlyUsed"));
      m_connectionReset           = ConvertValueToBoolean("connection reset",               false);
      m_connectionRetryCount      = ConvertValueToInt32("connection retry count",           0);
      m_connectionRetryDelay      = ConvertValueToInt32("connection retry delay",           3);
      m_connectionTimeout         = ConvertValueToInt32("connection timeout",               15);
      m_defaultSchemaRestriction  = ConvertValueToString("default schema restriction",      "");
      m_enableTrace               = ConvertValueToInt32("enable trace",                     0);
      m_enableXA                  = ConvertValueToBoolean("enable xa",                      true);
      m_enlist                    = ConvertValueToBoolean("enlist",                         false);
      m_hostNameInCertificate     = ConvertValueToString("host name in certificate",        "");
      m_initialCommandTimeout     = ConvertValueToInt32("initial command timeout",          30);
      m_licensePath               = ConvertValueToString("license path",                    "");
      m_loadBalanceTimeout        = ConvertValueToInt32("load balance timeout",             0);
      m_maxPoolSize               = ConvertValueToInt32("max pool size",                    100);
      m_maxPoolSizeBehavior       = ValidateMaxPoolSizeBehavior(ConvertValueToString("max pool size behavior", "HardCap"));
      m_maxStatementCacheSize     = ConvertValueToInt32("max statement cache size",         10);
      m_minPoolSize               = ConvertValueToInt32("min pool size",                    0);
      m_parameterMode = ValidateParameterMode(ConvertValueToString("parameter mode",          "ANSI"));
      m_password                  = ConvertValueToString("password",                        "");
      m_persistSecurityInfo       = ConvertValueToBoolean("persist security info",          false);
      m_pooling                   = ConvertValueToBoolean("pooling",                        true);
      m_programID                 = ConvertValueToString("program id",                      "");
      m_reauthenticationEnabled   = ConvertValueToBoolean("reauthentication enabled",       false);
      m_statementCacheMode        = ValidateStatementCacheMode(ConvertValueToString("statement cache mode", "ExplicitOnly"));
      m_schemaCollectionTimeout   = ConvertValueToInt32("schema collection timeout",        120);
      m_schemaOptions             = ValidateSchemaOptions(ConvertValueToString("schema options", s_defaultSchemaOptions ));
      m_showVSCollections         = ConvertValueToBoolean("show vs collections",            false);
      m_socketReceiveBufferSize   = ConvertValueToInt32("socket receive buffer size",       0);
      m_socketSendBufferSize      = ConvertValueToInt32("socket send buffer size",          0);
      m_synchronizeConnection     = ConvertValueToBoolean("synchronize connection",         false);
      m_tcpNoDelay                = ConvertValueToBoolean("tcp no delay",                   true);
      m_traceFile                 = ConvertValueToString("trace file",                      "");
      m_transactionTimeout        = ConvertValueToInt32("transaction timeout",              -1);
      m_useCurrentSchema          = ConvertValueToBoolean("use current schema",             false);
      m_userID                    = ConvertValueToString("user id",                         "");
      m_validateServerCertificate = ConvertValueToBoolean("validate server certificate",    true);

      // check for invalid values
      if (m_commonWorkArounds < 0) {
        // The range checks run only after every conversion succeeds, so a malformed value anywhere
        // is reported before an out-of-range one.
        throw CEM.InvalidConnectionOptionValue ("common work arounds");
      }
      if (m_connectionTimeout < 0) {
        throw CEM.InvalidConnectionOptionValue ("connection timeout");
      }
      if (m_initialCommandTimeout < 0) {
        throw CEM.InvalidConnectionOptionValue ("initial command timeout");
      }
      if (m_schemaCollectionTimeout < 0) {
        throw CEM.InvalidConnectionOptionValue ("schema collection timeout");
      }
      // Valid range is 0 to 65535 inclusive, for this key and its "connection lifetime" synonym
      // alike.
      if ((m_loadBalanceTimeout < 0) || (m_loadBalanceTimeout > 65535)) {
        throw CEM.InvalidConnectionOptionValue ("load balance timeout");
      }
      // A pool must allow at least one connection, so 0 throws.
      if (1 > m_maxPoolSize) {
        throw CEM.InvalidConnectionOptionValue ("max pool size");
      }
      if (0 > m_maxStatementCacheSize) {
        throw CEM.InvalidConnectionOptionValue ("max statement cache size");
      }
      if (0 > m_minPoolSize) {
        throw CEM.InvalidConnectionOptionValue ("min pool size");
      }
      if (m_maxPoolSize < m_minPoolSize) {
        // Runs after both sizes passed their own checks. For example, min 10 with max 5 throws,
        // while min 5 with max 5 is accepted.
        throw CEM.InvalidMinMaxPoolSizeValues ();
      }
      if (m_connectionRetryCount < 0) {
        throw CEM.InvalidConnectionOptionValue ("connection retry count");
      }
      // -1 is default from operating system
      if (m_socketReceiveBufferSize < -1) {
        throw CEM.InvalidConnectionOptionValue ("socket receive buffer size");
      }
      // -1 is default from operating system
      if (m_socketSendBufferSize < -1) {
        throw CEM.InvalidConnectionOptionValue ("socket send buffer size");
      }
      // -1 is default from the connection timeout
      if (m_transactionTimeout < -1) {
        throw CEM.InvalidConnectionOptionValue ("transaction timeout");
      }

      if (m_transactionTimeout == -1) {
        // Resolves the marker. With all defaults, transaction timeout becomes the connection
        // timeout of 15; an explicit value of 0 or more is kept.
        m_transactionTimeout = m_connectionTimeout;
      }
    }

    /// <summary>
    /// Registers a canonical key that maps to itself. The table is shared, so this belongs in a
    /// static constructor; Hashtable.Add throws if the key is already present.
    /// </summary>
    protected static void AddKey(
      string keyName 
      ) {
        s_validKeys.Add(keyName, keyName);
    }

    /// <summary>
    /// Maps an alternate spelling to a canonical name. The target name is not checked for
    /// registration, so a synonym to an unregistered name still resolves to it.
    /// </summary>
    protected static void AddSynonym(
        string synonym, 
        string keyName
        ) {
          s_validKeys.Add (synonym, keyName);
    }

    /// <summary>
    /// With hidePassword true, returns the text with security-option segments removed; otherwise
    /// returns the string as given.
    /// </summary>
    internal string UsersConnectionString(bool hidePassword) {
      return ((hidePassword) ? m_secureConnectionString : m_connectionString);
    }

    /// <summary>
    /// Reads and writes raw values by canonical key; a missing key reads as null. The setter
    /// decides what happens when a key repeats.
    /// </summary>
    internal string this [string keyName] {
      get {
        return (string)m_values[keyName];
      }
      set {
        // A null lookup means the key is absent, since null values are never added.
        if (null == m_values[keyName]) {
          m_values.Add(keyName, value);
        }
        else if (keyName == "authentication method") {
          throw CEM.CannotSpecifyOptionAgain(MakeMixedCase(keyName));
        }
        // else duplicate - do we use the first or last key/value pair
        else if (!s_useFirstOccurrence) {
          // Last occurrence wins: the old entry is replaced. In first-wins mode the new value is
          // dropped without error.
          m_values.Remove(keyName);
          m_values.Add(keyName, value);
        }
      }
    }

    internal string   ConvertValueToString (string keyName, string defaultValue) {
      string value = this[keyName];
      return ((null != value) ? value :  defaultValue);
    }

    /// <summary>
    /// Accepts only true, yes, false and no, in any letter case; for example "YES" gives true. Text
    /// such as "1" or "on" throws with the key name. An absent key gives the default.
    /// </summary>
    internal bool     ConvertValueToBoolean(string keyName, bool defaultValue) {
      string value = this[keyName];
      if (null == value) {
        return defaultValue;
      } else {
        StringComparer isaeq = StringComparer.InvariantCultureIgnoreCase;
        if (isaeq.Equals(value, "true") || isaeq.Equals(value, "yes")) {
          return true;
        }
        else if (isaeq.Equals(value, "false") || isaeq.Equals(value, "no")) {
          return false;
        }
      }
      throw CEM.InvalidConnectionOptionValue (keyName);
    }

    /// <summary>
    /// Parses with the invariant culture and NumberStyles.Integer, so surrounding white space and a
    /// leading sign are allowed; " -1 " gives -1. Text like "1.5", or a value outside Int32 range
    /// such as "3000000000", is reported as an invalid value for the key with the parse error
    /// attached.
    /// </summary>
    internal int      ConvertValueToInt32  (string keyName, int defaultValue)
    {
      string value = this[keyName];
      if (null == value) {
        return defaultValue;
      } else {
        try {
          int result = Int32.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
          return result;
        } catch (FormatException ex) {
          throw CEM.InvalidConnectionOptionValue (keyName, ex);
        } catch (OverflowException ex) {
          throw CEM.InvalidConnectionOptionValue (keyName, ex);
        }
      }
    }

    [Obsolete("Use correct spelled ValidateParameterMode", false)]
    internal static CommonParameterMode ValidatePrameterMode(string mode) { // obsolete, compatibility for old spelling
      // Forwards unchanged to ValidateParameterMode.
      return ValidateParameterMode(mode);
    }
    /// <summary>
    /// Lowercases with the invariant culture before comparing, so "BindByName" and "NATIVEBYNAME"
    /// both give NativeByName. ANSI has one accepted spelling; each native mode has two. Any other
    /// text throws.
    /// </summary>
    internal static CommonParameterMode ValidateParameterMode(string mode)
    {
      mode = mode.ToLower(CultureInfo.InvariantCulture);
      if (StringComparer.InvariantCulture.Equals(mode, "ansi")) {
        return CommonParameterMode.ANSI;
      }
      else if (StringComparer.InvariantCulture.Equals(mode, "bindbyname") 
	       || StringComparer.InvariantCulture.Equals(mode, "nativebyname")) {
        return CommonParameterMode.NativeByName;
      }
      else if (StringComparer.InvariantCulture.Equals(mode,"bindbyordinal") 
	       || StringComparer.InvariantCulture.Equals(mode,"nativebyordinal")) {
        return CommonParameterMode.NativeByOrdinal;
      }
      throw CEM.UnsupportedParameterMode ();
    }

    internal static CommonStatementCacheMode ValidateStatementCacheMode(string modeString)
    {
      // An exact match on the default string skips parsing.
      if (modeString == "ExplicitOnly")
        return CommonStatementCacheMode.ExplicitOnly;
      try {
        // Enum.Parse ignores case and also accepts numeric text or comma-separated names. An
        // unknown name surfaces as an option error rather than as the ArgumentException.
        return (CommonStatementCacheMode) Enum.Parse(typeof (CommonStatementCacheMode), modeString, true);
      } catch (ArgumentException) {
        throw CEM.InvalidConnectionOptionValue ("statement cache mode");
      }
    }

    /// <summary>
    /// Treats Default as an alias for LeastRecentlyUsed and Lifo as an alias for MostRecentlyUsed,
    /// so the field never holds either alias. For example, "lifo" parses to Lifo and is returned as
    /// MostRecentlyUsed.
    /// </summary>
    internal static CommonConnectionPoolBehavior ValidateConnectionPoolBehavior(string behaviorString)
    {
      if (behaviorString == "LeastRecentlyUsed")
        return CommonConnectionPoolBehavior.LeastRecentlyUsed;
      CommonConnectionPoolBehavior behavior;
      try {
        behavior = (CommonConnectionPoolBehavior) Enum.Parse(typeof (CommonConnectionPoolBehavior), behaviorString, true);
        if (behavior == CommonConnectionPoolBehavior.Default)
          behavior = CommonConnectionPoolBehavior.LeastRecentlyUsed;
        if (behavior == CommonConnectionPoolBehavior.Lifo)
          behavior = CommonConnectionPoolBehavior.MostRecentlyUsed;
      } catch (ArgumentException) {
        throw CEM.InvalidConnectionOptionValue ("connection pool behavior");
      }
      return behavior;
    }

    /// <summary>
    /// Same pattern as the statement cache check: exact default first, then a case-insensitive
    /// Enum.Parse, with failures reported under this option's name.
    /// </summary>
    internal static CommonMaxPoolSizeBehavior ValidateMaxPoolSizeBehavior(string behaviorString)
    {
      if (behaviorString == "HardCap")
        return CommonMaxPoolSizeBehavior.HardCap;
      try {
        return (CommonMaxPoolSizeBehavior) Enum.Parse(typeof (CommonMaxPoolSizeBehavior), behaviorString, true);
      } catch (ArgumentException) {
        throw CEM.InvalidConnectionOptionValue ("max pool size behavior");
      }
    }

    /// <summary>
    /// Same pattern: exact "Auto" first, then a case-insensitive Enum.Parse.
    /// </summary>
    internal static CommonBulkLoadProtocol ValidateBulkLoadProtocol(string protocolString)
    {
      if (protocolString == "Auto")
        return CommonBulkLoadProtocol.Auto;
      try {
        return (CommonBulkLoadProtocol) Enum.Parse(typeof (CommonBulkLoadProtocol), protocolString, true);
      } catch (ArgumentException) {
        throw CEM.InvalidConnectionOptionValue ("bulk load protocol");
      }
    }

    /// <summary>
    /// Tries three forms in order. First decimal, e.g. "5". Then hexadecimal after a lowercase "0x"
    /// prefix, e.g. "0x10" gives 16. Last, enum names in any case. A "0x" value that is not valid
    /// hex falls through to the name parse and fails there.
    /// </summary>
    internal static CommonSchemaOptions ValidateSchemaOptions(string schemaOptionsString)
    {
      int value;
      if (Int32.TryParse(schemaOptionsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
        return (CommonSchemaOptions) value;
      }
      else if (schemaOptionsString.StartsWith("0x")) {
        string hexstring = schemaOptionsString.Substring(2);
        if (Int32.TryParse (hexstring, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) {
          return (CommonSchemaOptions) value;
        }
      }
      try {
        return (CommonSchemaOptions)Enum.Parse(typeof (CommonSchemaOptions), schemaOptionsString, true);
      } catch (ArgumentException) {
        throw CEM.InvalidConnectionOptionValue ("schema options");
      }
    }

    /// <summary>
    /// Upper-cases the first character and the character after each space, so "authentication
    /// method" becomes "Authentication Method". The extra index step skips past the letter just
    /// changed.
    /// </summary>
    private string MakeMixedCase(string value) {
      // makes the first letter of each word uppercase
      char[] c = value.ToCharArray();
      c[0] = Char.ToUpper(c[0]);
      for (int i = 1; i < c.Length; i++) {
        if (' ' == c[i]) {
          ++i;
          c[i] = Char.ToUpper (c[i]);
        }
      }
      return new string (c);
    }

    /// <summary>
    /// Security options are dropped from the secure copy of the connection string. The base treats
    /// only password this way; subclasses override this to add more.
    /// </summary>
    protected virtual bool IsSecurityOption(string keyName) {
      if ("password" == keyName) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Subclasses return true for canonical names that Initialize must reject as unsupported. The
    /// base rejects none.
    /// </summary>
    protected virtual bool IsDisabledOption(string optionName) {
      return false;
    }

    /// <summary>
    /// The base returns null; subclasses return the permissions that DemandPermission checks.
    /// </summary>
    protected internal virtual PermissionSet CreatePermissionSet() {
      return null;
    }

    /// <summary>
    /// Builds the set once per instance, then demands it on every call. A caller lacking the
    /// permissions gets a security exception from Demand.
    /// </summary>
    internal void DemandPermission() {
      if (null == m_permissionSet) {
        m_permissionSet = CreatePermissionSet();
      }
      m_permissionSet.Demand();
    }

    /// <summary>
    /// Maps a key or synonym to its canonical name. Null or empty input, or any unregistered key,
    /// gives null.
    /// </summary>
    protected string GetOptionName(string keyName) {
      if (string.IsNullOrEmpty(keyName)) {
        return null;
      }
      return (string)s_validKeys[keyName];
    }

    internal string AccountingInfo {
      get { return m_accountingInfo; }
    }

    internal string ApplicationName {
      get { return m_applicationName; }
    }

    internal CommonBulkLoadProtocol BulkLoadProtocol {
      get { return m_bulkLoadProtocol; }
    }

    internal string ClientHostName {
      get { return m_clientHostName; }
    }

    internal string ClientUser {
      get { return m_clientUser; }
    }

    internal int CommonWorkArounds {
      get { return m_commonWorkArounds; }
    }

    internal CommonConnectionPoolBehavior ConnectionPoolBehavior {
      get { return m_connectionPoolBehavior; }
    }

    internal bool ConnectionReset {
      get { return m_connectionReset; }
    }

    internal int ConnectionRetryCount {
      get { return m_connectionRetryCount; }
    }

    internal int ConnectionRetryDelay {
      get { return m_connectionRetryDelay; }
    }

    internal int ConnectionTimeout {
      get { return m_connectionTimeout; }
    }

    internal string DefaultSchemaRestriction {
      get { return m_defaultSchemaRestriction; }
    }

    internal int EnableTrace {
      get { return m_enableTrace; }
    }

    internal virtual bool EnableXA {
      get { return m_enableXA; }
    }

    internal virtual bool Enlist {
      get { return m_enlist; }
    }

    internal string HostNameInCertificate {
      get { return m_hostNameInCertificate; }
    }

    internal int InitialCommandTimeout {
      get { return m_initialCommandTimeout; }
    }

    /// <summary>
    /// The base reports no integrated security; subclasses may override.
    /// </summary>
    internal virtual bool IntegratedSecurity {
      get { return false; }
    }

    internal string LicensePath {
      get { return m_licensePath; }
    }

    internal int LoadBalanceTimeout {
      get { return m_loadBalanceTimeout; }
    }

    internal int MaxPoolSize {
      get { return m_maxPoolSize; }
    }

    internal CommonMaxPoolSizeBehavior MaxPoolSizeBehavior {
      get { return m_maxPoolSizeBehavior; }
    }

    internal int MaxStatementCacheSize {
      get { return m_maxStatementCacheSize; }
    }

    internal int MinPoolSize {
      get { return m_minPoolSize; }
    }

    internal CommonParameterMode ParameterMode {
      get { return m_parameterMode; }
    }

    internal string Password {
      get { return m_password; }
    }

    internal bool PersistSecurityInfo {
      get { return m_persistSecurityInfo; }
    }

    internal bool Pooling {
      get { return m_pooling; }
      // The only option setter, so pooling can be changed after validation.
      set { m_pooling = value; }
    }

    internal string ProgramID {
      get { return m_programID; }
    }

    internal bool ReauthenticationEnabled {
      get { return m_reauthenticationEnabled; }
    }

    internal CommonStatementCacheMode StatementCacheMode {
      get { return m_statementCacheMode; }
    }

    internal int SchemaCollectionTimeout {
      get { return m_schemaCollectionTimeout; }
    }

    internal CommonSchemaOptions SchemaOptions {
      get { return m_schemaOptions; }
    }

    /// <summary>
    /// True only when every bit of option is set in the configured value. For example, option 0x3
    /// against settings 0x1 gives false, and option 0 always gives true.
    /// </summary>
    internal bool IsSchemaOptionOn (CommonSchemaOptions option) {
      return option == (option & m_schemaOptions);
    }

    internal bool ShowVSCollections {
      get { return m_showVSCollections; }
    }

    internal int SocketReceiveBufferSize {
      get { return m_socketReceiveBufferSize; }
    }

    internal int SocketSendBufferSize {
      get { return m_socketSendBufferSize; }
    }

    internal bool SynchronizeConnection {
      get { return m_synchronizeConnection; }
    }

    internal bool TCPNoDelay {
      get { return m_tcpNoDelay; }
    }

    internal string TraceFile {
      get { return m_traceFile; }
    }

    /// <summary>
    /// Never -1 after validation, because that marker is replaced by the connection timeout.
    /// </summary>
    internal int TransactionTimeout {
      get { return m_transactionTimeout; }
    }

    internal bool UseCurrentSchema {
      get { return m_useCurrentSchema; }
    }

    internal string UserID {
      get { return m_userID; }
    }

    internal bool ValidateServerCertificate {
      get { return m_validateServerCertificate; }
    }
  }
}
