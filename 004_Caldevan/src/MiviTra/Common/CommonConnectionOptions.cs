/*
 * Parses a semicolon-style connection string into a table of canonical option names and raw string
 * values, then turns those strings into typed, range-checked option values. The constructor walks
 * the string one key/value pair at a time, maps every keyword or synonym to its canonical name
 * through a shared static table, stores the value through the indexer and builds a copy of the
 * string without the password pairs. ValidateConnectionString runs separately: it reads the stored
 * strings back through the ConvertValueTo helpers, falls back to the Default constants when a key
 * is absent, and rejects out-of-range or conflicting settings. Virtual hooks let subclasses mark
 * options as secret or disabled and supply the permission set.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using System.Text;

namespace MiviTra.Common
{
    /// <summary>
    /// Abstract base for provider connection options; the typed properties read zero, false or null
    /// until ValidateConnectionString has run on an instance.
    /// </summary>
    internal abstract class CommonConnectionOptions
    {
        internal const string footprint = "$Revision:   1.42.1.1  $";
        /// <summary>
        /// Canonical option names, all lower case with single spaces. These are the exact strings
        /// registered in s_validKeys and used as keys in m_values, so a new option must be added
        /// both here and in the static constructor.
        /// </summary>
        internal sealed class KeyName
        {
            internal const string AccountingInfo = "accounting info";
            internal const string ApplicationName = "application name";
            internal const string BulkLoadProtocol = "bulk load protocol";
            internal const string ClientHostName = "client host name";
            internal const string ClientUser = "client user";
            internal const string CommonWorkArounds = "common work arounds";
            internal const string ConnectionReset = "connection reset";
            internal const string ConnectionRetryCount = "connection retry count";
            internal const string ConnectionRetryDelay = "connection retry delay";
            internal const string ConnectionTimeout = "connection timeout";
            internal const string DefaultSchemaRestriction = "default schema restriction";
            internal const string EnableTrace = "enable trace";
            internal const string Enlist = "enlist";
            internal const string HostNameInCertificate = "host name in certificate";
            internal const string InitialCommandTimeout = "initial command timeout";
            internal const string LicensePath = "license path";
            internal const string LoadBalanceTimeout = "load balance timeout";
            internal const string MaxNumberOfPools = "max number of pools";
            internal const string MaxPoolSize = "max pool size";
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

            private KeyName()
            {
            }
        }

        /// <summary>
        /// Fallback values that ValidateConnectionString uses when a key is absent or was given an
        /// empty value. The string defaults for bulk load protocol, parameter mode and statement
        /// cache mode still pass through their Validate methods, so they must stay parseable.
        /// </summary>
        internal sealed class Default
        {
            internal const string AccountingInfo = "";
            internal const string ApplicationName = "";
            internal const string BulkLoadProtocol = "Auto";
            internal const string ClientHostName = "";
            internal const string ClientUser = "";
            internal const int CommonWorkArounds = 0;
            internal const bool ConnectionReset = false;
            internal const int ConnectionRetryCount = 0;
            internal const int ConnectionRetryDelay = 3;
            internal const int ConnectionTimeout = 15;
            internal const string DefaultSchemaRestriction = "";
            internal const int EnableTrace = 0;
            internal const bool Enlist = false;
            internal const string HostNameInCertificate = "";
            internal const int InitialCommandTimeout = 30;
            internal const string LicensePath = "";
            internal const int LoadBalanceTimeout = 0;
            internal const int MaxPoolSize = 100;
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
            internal const int TransactionTimeout = -1; // Set later to equal ConnectionTimeout
            internal const bool UseCurrentSchema = false;
            internal const string UserID = "";
            internal const bool ValidateServerCertificate = true;

            private Default()
            {
            }
        }

        /// <summary>
        /// Upper bound that matches the literal 65535 used in the load balance timeout range check.
        /// </summary>
        internal sealed class Maximum
        {
            internal const int LoadBalanceTimeout = 65535;

            public Maximum()
            {
            }
        }

        internal sealed class Minimum
        {
            public Minimum()
            {
            }
        }

        /// <summary>
        /// Typed option values. Each is assigned only in ValidateConnectionString, except
        /// m_pooling, which the Pooling setter can also change later.
        /// </summary>
        private string m_accountingInfo;
        private string m_applicationName;
        private CommonBulkLoadProtocol m_bulkLoadProtocol;
        private string m_clientHostName;
        private string m_clientUser;
        private int m_commonWorkArounds;
        private bool m_connectionReset;
        private int m_connectionRetryCount;
        private int m_connectionRetryDelay;
        private int m_connectionTimeout;
        private string m_defaultSchemaRestriction;
        private int m_enableTrace;
        private bool m_enlist;
        private string m_hostNameInCertificate;
        private int m_initialCommandTimeout;
        private string m_licensePath;
        private int m_loadBalanceTimeout;
        private int m_maxPoolSize;
        private int m_maxStatementCacheSize;
        private int m_minPoolSize;
        private CommonParameterMode m_parameterMode;
        private string m_password;
        private bool m_persistSecurityInfo;
        protected bool m_pooling;
        private string m_programID;
        protected bool m_reauthenticationEnabled;
        private CommonStatementCacheMode m_statementCacheMode;
        private int m_schemaCollectionTimeout;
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
        /// Connection string exactly as supplied, or empty when null was passed; returned by
        /// UsersConnectionString(false).
        /// </summary>
        private readonly string m_connectionString;
        /// <summary>
        /// Same string with every pair whose canonical key is a security option left out, such as
        /// "password" and its synonym "pwd".
        /// </summary>
        private readonly string m_secureConnectionString;
        /// <summary>
        /// Canonical key name to raw, non-empty value string. Absent keys read back as null, which
        /// the ConvertValueTo helpers treat as "use the default".
        /// </summary>
        private Hashtable m_values;
        /// <summary>
        /// Created on the first DemandPermission call and reused afterwards.
        /// </summary>
        private PermissionSet m_permissionSet;
        /// <summary>
        /// Shared map from every accepted keyword or synonym to its canonical name. Canonical names
        /// map to themselves. The lookup uses the Hashtable default comparer, so the key must match
        /// the registered spelling exactly.
        /// </summary>
        private static Hashtable s_validKeys;
        /// <summary>
        /// False means a repeated key keeps its last value; true keeps the first. The indexer
        /// applies this to every key except "authentication method".
        /// </summary>
        protected static bool s_useFirstOccurrence = false;

        // This string represents the >default< value of the connection string option SchemaOptions.  Derived connection
        //  options may specify a different default.
        protected static string s_defaultSchemaOptions = "0";

#pragma warning disable 436
        /// <summary>
        /// Fills s_validKeys once per AppDomain. Hashtable.Add throws on a duplicate entry, so
        /// registering the same keyword twice, or a synonym that equals an existing key, makes type
        /// initialization fail.
        /// </summary>
        static CommonConnectionOptions()
        {

            s_validKeys = new Hashtable();

            AddKey("accounting info");
            AddKey("application name");
            AddKey("bulk load protocol");
            AddKey("client host name");
            AddKey("client user");
            AddKey("common work arounds");
            AddKey("connection reset");
            AddKey("connection retry count");
            AddKey("connection retry delay");
            AddKey("connection timeout");
            AddKey("default schema restriction");
            AddKey("enable trace");
            AddKey("enlist");
            AddKey("host name in certificate");
            AddKey("initial command timeout");
            AddKey("license path");
            AddKey("load balance timeout");
            AddKey("max number of pools");
            AddKey("max statement cache size");
            AddKey("max pool size");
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

            // synonyms
            AddSynonym("connection lifetime", "load balance timeout");
            AddSynonym("pwd", "password");
            AddSynonym("uid", "user id");

            AddSynonym("metadata options", "schema options");

            // validation only synynom
            AddSynonym("metadataoptions", "schema options");

            AddSynonym("maximum statement cache size", "max statement cache size");

            //validation only synonyms
            AddSynonym("maximumstatementcachesize", "max statement cache size");
            // Space-free spellings map to the spaced canonical form. For example, "maxpoolsize=5"
            // is stored and read back under "max pool size".
            AddSynonym("accountinginfo", "accounting info");
            AddSynonym("applicationname", "application name");
            AddSynonym("bulkloadprotocol", "bulk load protocol");
            AddSynonym("clienthostname", "client host name");
            AddSynonym("clientuser", "client user");
            AddSynonym("commonworkarounds", "common work arounds");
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
#pragma warning restore 436

        /// <summary>
        /// Registers a canonical option name mapped to itself. It is protected so subclasses can
        /// add their own options to the shared table.
        /// </summary>
        protected static void AddKey(string keyName)
        {
            s_validKeys.Add(keyName, keyName);
        }

        /// <summary>
        /// Maps an alternative spelling to an already chosen canonical name. The mapped name is not
        /// checked against the table here.
        /// </summary>
        protected static void AddSynonym(string synonym, string keyName)
        {
            s_validKeys.Add(synonym, keyName);
        }

        /// <summary>
        /// Misspelled forwarder kept so existing callers still compile; it returns exactly what
        /// ValidateParameterMode returns.
        /// </summary>
        [Obsolete("Use correct spelled ValidateParameterMode", false)]
        internal static CommonParameterMode ValidatePrameterMode(string mode)
        {
            return ValidateParameterMode(mode);
        }

        /// <summary>
        /// Converts the parameter mode text to the enum, ignoring case. For example,
        /// "BindByOrdinal" is lowered to "bindbyordinal" and yields NativeByOrdinal. Both the
        /// "bind" and "native" spellings are accepted for each of the two native modes.
        /// </summary>
        internal static CommonParameterMode ValidateParameterMode(string mode)
        {
            // Lowering first with the invariant culture makes the comparisons below
            // case-insensitive even though they use a case-sensitive comparer.
            mode = mode.ToLower(CultureInfo.InvariantCulture);
            if (StringComparer.InvariantCulture.Equals(mode, "ansi"))
            {
                return CommonParameterMode.ANSI;
            }
            if (StringComparer.InvariantCulture.Equals(mode, "bindbyname") || StringComparer.InvariantCulture.Equals(mode, "nativebyname"))
            {
                return CommonParameterMode.NativeByName;
            }
            if (StringComparer.InvariantCulture.Equals(mode, "bindbyordinal") || StringComparer.InvariantCulture.Equals(mode, "nativebyordinal"))
            {
                return CommonParameterMode.NativeByOrdinal;
            }
            // Any other text, including an empty one, is reported as an unsupported mode rather
            // than as a generic invalid value.
            throw CEM.UnsupportedParameterMode();
        }

        /// <summary>
        /// Turns the statement cache mode text into its enum value. Names are matched without
        /// regard to case, and a parse failure becomes an invalid-option error for this key.
        /// </summary>
        internal static CommonStatementCacheMode ValidateStatementCacheMode(string modeString)
        {
            // Shortcut for the default string, which is what arrives whenever the option was not
            // given.
            if (modeString == "ExplicitOnly")
            {
                return CommonStatementCacheMode.ExplicitOnly;
            }

            try
            {
                // Enum.Parse with ignoreCase true, so "explicitonly" works as well as the exact
                // member name.
                return (CommonStatementCacheMode)Enum.Parse(typeof(CommonStatementCacheMode), modeString, true);
            }
            catch (ArgumentException)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.StatementCacheMode);
            }
        }

        /// <summary>
        /// Same pattern as ValidateStatementCacheMode: the default "Auto" takes a shortcut, and
        /// other text is parsed as an enum name with case ignored.
        /// </summary>
        internal static CommonBulkLoadProtocol ValidateBulkLoadProtocol(string protocolString)
        {
            if (protocolString == "Auto")
            {
                return CommonBulkLoadProtocol.Auto;
            }

            try
            {
                return (CommonBulkLoadProtocol)Enum.Parse(typeof(CommonBulkLoadProtocol), protocolString, true);
            }
            catch (ArgumentException)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.BulkLoadProtocol);
            }
        }

        /// <summary>
        /// Accepts the schema options as a decimal number, as hex with a "0x" prefix, or as enum
        /// member names, tried in that order. For example, "16" and "0x10" both give the flag value
        /// 16.
        /// </summary>
        internal static CommonSchemaOptions ValidateSchemaOptions(string schemaOptionsString)
        {
            int result;
            // NumberStyles.Integer allows surrounding white space and a leading sign, so " -1 "
            // also succeeds here.
            if (int.TryParse(schemaOptionsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return (CommonSchemaOptions)result;
            }

            // The prefix check is case-sensitive: "0X10" skips this branch and falls through to
            // the enum-name parse.
            if (schemaOptionsString.StartsWith("0x"))
            {
                String parse = schemaOptionsString.Substring(2);
                if (int.TryParse(parse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
                {
                    return (CommonSchemaOptions)result;
                }
            }

            try
            {
                // Enum.Parse also accepts a comma-separated list of flag names, whose values are
                // combined.
                return (CommonSchemaOptions)Enum.Parse(typeof(CommonSchemaOptions), schemaOptionsString, true);
            }
            catch (ArgumentException)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.SchemaOptions);
            }
        }

        /// <summary>
        /// Splits the connection string into pairs, checks every keyword against s_validKeys and
        /// stores non-empty values under their canonical names. The typed fields are not filled
        /// here; ValidateConnectionString does that.
        /// </summary>
        internal CommonConnectionOptions(string connectionString)
        {
            // A null connection string is treated like an empty one, so both stored strings end up
            // empty.
            if (connectionString == null)
            {
                connectionString = "";
            }
            m_connectionString = connectionString;
            m_values = new Hashtable();

            // With an empty string no parser is created and m_values stays empty, so every option
            // will take its default.
            if (0 < connectionString.Length)
            {
                CommonConnectionOptionsParser parser = new CommonConnectionOptionsParser(m_connectionString);
                StringBuilder secure = new StringBuilder(m_connectionString.Length);
                // first scan through string separating all the key-value pairs
                for (int currentPosition = 0; currentPosition < m_connectionString.Length; )
                {
                    bool security = false;
                    // The returned number is the count of characters the pair occupies from
                    // currentPosition. It is used below both as the append length and as the step
                    // forward.
                    int nextPosition = parser.ParseNextKeyValuePair(currentPosition);
                    string keyname = parser.CurrentKey;
                    // An empty key, for example from a stray separator, is not looked up, and its
                    // text is still copied to the secure string.
                    if (0 < keyname.Length)
                    {
                        // Unknown keywords are rejected here, so a misspelled option fails
                        // construction instead of being silently ignored.
                        string realkeyname = (string)s_validKeys[keyname];
                        if (realkeyname == null)
                        {
                            throw CEM.KeywordNotSupported(keyname);
                        }
                        // A disabled option is reported with the same error as an unknown one,
                        // using the spelling the caller wrote.
                        if (IsDisabledOption(realkeyname))
                        {
                            throw CEM.KeywordNotSupported(keyname);
                        }
                        // Decided from the canonical name, so "pwd=x" is hidden just like
                        // "password=x".
                        security = IsSecurityOption(realkeyname);
                        string value = parser.CurrentValue;
                        // An empty value such as "user id=;" is not stored, so that key later
                        // reads as absent and takes its default.
                        if (0 < value.Length)
                        {
                            this[realkeyname] = value;
                        }
                    }
                    // Copies the pair's original text, separators included, so the secure string
                    // keeps the caller's spelling and order minus the secret pairs.
                    if (!security)
                    {
                        secure.Append(m_connectionString, currentPosition, nextPosition);
                    }
                    currentPosition += nextPosition;
                }
                m_secureConnectionString = secure.ToString();
            }
            else
            {
                m_secureConnectionString = "";
            }
        }

        /// <summary>
        /// Fills every typed field from m_values and checks the values against each other and
        /// against their allowed ranges. All conversions run before the range checks, so a badly
        /// formatted value is reported before any out-of-range one.
        /// </summary>
        protected virtual void ValidateConnectionString()
        {
            // The two options are checked only for presence. Giving both throws even when the
            // values would agree.
            object throttlevalue = this[KeyName.ThrottleCollectionsData];
            object schemaOptionsValue = this[KeyName.SchemaOptions];
            if ((schemaOptionsValue != null) && (throttlevalue != null))
            {
                throw CEM.SupersededOptionsCantCoexist("throttle collections data", "schema options");
            }

            // Likewise, naming both schema options throws regardless of their values, including
            // "use current schema=false".
            object setcurrtentschemavalue = this["use current schema"];
            object defaultschemavalue = this["default schema restriction"];
            if ((setcurrtentschemavalue != null) && (defaultschemavalue != null))
            {
                throw CEM.MutuallyExclusiveOptions("use current schema", "default schema restriction");
            }

            // Each helper returns the stored string parsed as the target type, or the Default
            // constant when the key is absent.
            m_accountingInfo = ConvertValueToString(KeyName.AccountingInfo, Default.AccountingInfo);
            m_applicationName = ConvertValueToString(KeyName.ApplicationName, Default.ApplicationName);
            m_bulkLoadProtocol = ValidateBulkLoadProtocol(ConvertValueToString(KeyName.BulkLoadProtocol, Default.BulkLoadProtocol));
            m_clientHostName = ConvertValueToString(KeyName.ClientHostName, Default.ClientHostName);
            m_clientUser = ConvertValueToString(KeyName.ClientUser, Default.ClientUser);
            m_commonWorkArounds = ConvertValueToInt32(KeyName.CommonWorkArounds, Default.CommonWorkArounds);
            m_connectionReset = ConvertValueToBoolean(KeyName.ConnectionReset, Default.ConnectionReset);
            m_connectionRetryCount = ConvertValueToInt32(KeyName.ConnectionRetryCount, Default.ConnectionRetryCount);
            m_connectionRetryDelay = ConvertValueToInt32(KeyName.ConnectionRetryDelay, Default.ConnectionRetryDelay);
            m_connectionTimeout = ConvertValueToInt32(KeyName.ConnectionTimeout, Default.ConnectionTimeout);
            m_defaultSchemaRestriction = ConvertValueToString(KeyName.DefaultSchemaRestriction, Default.DefaultSchemaRestriction);
            m_enableTrace = ConvertValueToInt32(KeyName.EnableTrace, Default.EnableTrace);
            m_enlist = ConvertValueToBoolean(KeyName.Enlist, Default.Enlist);
            m_hostNameInCertificate = ConvertValueToString(KeyName.HostNameInCertificate, Default.HostNameInCertificate);
            m_initialCommandTimeout = ConvertValueToInt32(KeyName.InitialCommandTimeout, Default.InitialCommandTimeout);
            m_licensePath = ConvertValueToString(KeyName.LicensePath, Default.LicensePath);
            m_loadBalanceTimeout = ConvertValueToInt32(KeyName.LoadBalanceTimeout, Default.LoadBalanceTimeout);
            m_maxPoolSize = ConvertValueToInt32(KeyName.MaxPoolSize, Default.MaxPoolSize);
            m_maxStatementCacheSize = ConvertValueToInt32(KeyName.MaxStatementCacheSize, Default.MaxStatementCacheSize);
            m_minPoolSize = ConvertValueToInt32(KeyName.MinPoolSize, Default.MinPoolSize);
            m_parameterMode = ValidateParameterMode(ConvertValueToString(KeyName.ParameterMode, Default.ParameterMode));
            m_password = ConvertValueToString(KeyName.Password, Default.Password);
            m_persistSecurityInfo = ConvertValueToBoolean(KeyName.PersistSecurityInfo, Default.PersistSecurityInfo);
            m_pooling = ConvertValueToBoolean(KeyName.Pooling, Default.Pooling);
            m_programID = ConvertValueToString(KeyName.ProgramID, Default.ProgramID);
            m_reauthenticationEnabled = ConvertValueToBoolean(KeyName.ReauthenticationEnabled, Default.ReauthenticationEnabled);
            m_statementCacheMode = ValidateStatementCacheMode(ConvertValueToString(KeyName.StatementCacheMode, Default.StatementCacheMode));
            m_schemaCollectionTimeout = ConvertValueToInt32(KeyName.SchemaCollectionTimeout, Default.SchemaCollectionTimeout);
            // The default comes from a protected static string rather than a Default constant, so
            // a subclass can change what "not given" means for schema options.
            m_schemaOptions = ValidateSchemaOptions(ConvertValueToString(KeyName.SchemaOptions, s_defaultSchemaOptions));
            m_showVSCollections = ConvertValueToBoolean(KeyName.ShowVSCollections, Default.ShowVSCollections);
            m_socketReceiveBufferSize = ConvertValueToInt32(KeyName.SocketReceiveBufferSize, Default.SocketReceiveBufferSize);
            m_socketSendBufferSize = ConvertValueToInt32(KeyName.SocketSendBufferSize, Default.SocketSendBufferSize);
            m_synchronizeConnection = ConvertValueToBoolean(KeyName.SynchronizeConnection, Default.SynchronizeConnection);
            m_tcpNoDelay = ConvertValueToBoolean(KeyName.TCPNoDelay, Default.TCPNoDelay);
            m_traceFile = ConvertValueToString(KeyName.TraceFile, Default.TraceFile);
            m_transactionTimeout = ConvertValueToInt32(KeyName.TransactionTimeout, Default.TransactionTimeout);
            m_useCurrentSchema = ConvertValueToBoolean(KeyName.UseCurrentSchema, Default.UseCurrentSchema);
            m_userID = ConvertValueToString(KeyName.UserID, Default.UserID);
            m_validateServerCertificate = ConvertValueToBoolean(KeyName.ValidateServerCertificate, Default.ValidateServerCertificate);

            // Range rules: the timeouts, the work-around mask, the retry count and the statement
            // cache size must not be negative.
            if (m_commonWorkArounds < 0)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.CommonWorkArounds);
            }

            if (m_connectionTimeout < 0)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.ConnectionTimeout);
            }

            if (m_initialCommandTimeout < 0)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.InitialCommandTimeout);
            }

            if (m_schemaCollectionTimeout < 0)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.SchemaCollectionTimeout);
            }

            // Accepted range is 0 to 65535 inclusive; the same limit is
            // Maximum.LoadBalanceTimeout.
            if (m_loadBalanceTimeout < 0 || m_loadBalanceTimeout > 65535)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.LoadBalanceTimeout);
            }

            // At least one pooled connection is required, while a minimum of 0 is allowed.
            if (m_maxPoolSize < 1)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.MaxPoolSize);
            }

            if (m_maxStatementCacheSize < 0)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.MaxStatementCacheSize);
            }

            if (m_minPoolSize < 0)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.MinPoolSize);
            }

            // Checked after both sizes are known to be in range. For example, min 10 with max 5
            // throws the combined min/max error instead of a single-option error.
            if (m_maxPoolSize < m_minPoolSize)
            {
                throw CEM.InvalidMinMaxPoolSizeValues();
            }

            if (m_connectionRetryCount < 0)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.ConnectionRetryCount);
            }

            // Socket buffer sizes accept -1 and 0 (the default) as well as positive sizes;
            // anything below -1 is rejected.
            if (m_socketReceiveBufferSize < -1)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.SocketReceiveBufferSize);
            }

            if (m_socketSendBufferSize < -1)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.SocketSendBufferSize);
            }

            // -1 is the only negative value allowed; it is the Default and means "follow the
            // connection timeout".
            if (m_transactionTimeout < -1)
            {
                throw CEM.InvalidConnectionOptionValue(KeyName.TransactionTimeout);
            }
            // For example, with "connection timeout=20" and no transaction timeout, the
            // transaction timeout becomes 20. Without the connection timeout option it becomes 15.
            if (m_transactionTimeout == -1)
            {
                m_transactionTimeout = m_connectionTimeout;
            }
        }

        /// <summary>
        /// Returns the password-free copy when asked to hide it, otherwise the string exactly as
        /// passed to the constructor (empty if it was null).
        /// </summary>
        internal string UsersConnectionString(bool hidePassword)
        {
            if (true == hidePassword)
            {
                return m_secureConnectionString;
            }
            return m_connectionString;
        }

        /// <summary>
        /// Raw value store keyed by canonical name. The setter decides how repeated keys are
        /// handled; the getter returns null for a key that was never stored.
        /// </summary>
        internal string this[string keyName]
        {
            set
            {
                // First occurrence of a key: simply added.
                if (null == m_values[keyName])
                {
                    m_values.Add(keyName, value);
                }
                else if (keyName == "authentication method")
                {
                    // A repeated "authentication method" always fails, whatever
                    // s_useFirstOccurrence says. The message shows the name as "Authentication
                    // Method".
                    throw CEM.CannotSpecifyOptionAgain(MakeMixedCase(keyName));
                }
                else if (!s_useFirstOccurrence)
                {
                    // The entry is removed before adding because Hashtable.Add throws when the key
                    // already exists.
                    m_values.Remove(keyName);
                    m_values.Add(keyName, value);
                }
            }
            get
            {
                // Returns null both for absent keys and for unknown names; no synonym mapping
                // happens here.
                return (string)m_values[keyName];
            }
        }

        /// <summary>
        /// Strings are returned as stored, without trimming or case change.
        /// </summary>
        internal string ConvertValueToString(string keyName, string defaultValue)
        {
            string value = this[keyName];
            return ((null != value) ? value : defaultValue);
        }

        /// <summary>
        /// Accepts only true/yes and false/no, ignoring case. For example, "YES" gives true, while
        /// "1" or "on" throws an invalid-value error for this key.
        /// </summary>
        internal bool ConvertValueToBoolean(string keyName, bool defaultValue)
        {
            string value = this[keyName];
            if (null != value)
            {
                StringComparer comparer = StringComparer.InvariantCultureIgnoreCase;
                if (comparer.Equals(value, "true") || comparer.Equals(value, "yes"))
                {
                    return true;
                }
                if (comparer.Equals(value, "false") || comparer.Equals(value, "no"))
                {
                    return false;
                }
                throw CEM.InvalidConnectionOptionValue(keyName);
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses with the invariant culture so the result does not depend on the thread's regional
        /// settings.
        /// </summary>
        internal int ConvertValueToInt32(string keyName, int defaultValue)
        {
            string value = this[keyName];
            if (null != value)
            {
                try
                {
                    // NumberStyles.Integer rejects thousands separators and decimals but allows
                    // surrounding spaces and a sign. A too-large value such as "2147483648" raises
                    // OverflowException, which is wrapped like a format error.
                    return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                catch (FormatException e)
                {
                    throw CEM.InvalidConnectionOptionValue(keyName, e);
                }
                catch (OverflowException e)
                {
                    throw CEM.InvalidConnectionOptionValue(keyName, e);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Receives the canonical name. Returning true drops that pair from the secure connection
        /// string; only "password" does so here.
        /// </summary>
        protected virtual bool IsSecurityOption(string keyName)
        {
            switch (keyName)
            {
                case "password":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Called with the canonical name, so a synonym of a disabled option is rejected as well.
        /// </summary>
        protected virtual bool IsDisabledOption(string optionName)
        {
            // This method exists in case there are provider specific connection options, which should not actually be specifiable in the connection string.
            //  Treating such an option as disabled makes an attempt to set it in the connection string fail in the same way as an unsupported option.

            return false;
        }

        /// <summary>
        /// Supplies the permission set that DemandPermission checks. Overrides decide what is
        /// demanded.
        /// </summary>
        protected internal virtual PermissionSet CreatePermissionSet()
        {
            return null;
        }

        /// <summary>
        /// Builds the permission set on first use and caches it, so CreatePermissionSet is called
        /// at most once per instance while it returns non-null.
        /// </summary>
        internal void DemandPermission()
        {
            if (null == m_permissionSet)
            {
                m_permissionSet = CreatePermissionSet();
            }
            m_permissionSet.Demand();
        }

        /// <summary>
        /// Maps a keyword or synonym to its canonical name. It returns null for null, empty or
        /// unknown names; the early check matters because the Hashtable indexer throws on a null
        /// key.
        /// </summary>
        protected string GetOptionName(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return null;
            }
            return (string)s_validKeys[keyName];
        }

        /// <summary>
        /// Read-only views of the fields set by ValidateConnectionString.
        /// </summary>
        internal string AccountingInfo { get { return m_accountingInfo; } }
        internal string ApplicationName { get { return m_applicationName; } }
        internal CommonBulkLoadProtocol BulkLoadProtocol { get { return m_bulkLoadProtocol; } }
        internal string ClientHostName { get { return m_clientHostName; } }
        internal string ClientUser { get { return m_clientUser; } }
        internal int CommonWorkArounds { get { return m_commonWorkArounds; } }
        internal bool ConnectionReset { get { return m_connectionReset; } }
        internal int ConnectionRetryCount { get { return m_connectionRetryCount; } }
        internal int ConnectionRetryDelay { get { return m_connectionRetryDelay; } }
        internal int ConnectionTimeout { get { return m_connectionTimeout; } }
        internal string DefaultSchemaRestriction { get { return m_defaultSchemaRestriction; } }
        internal int EnableTrace { get { return m_enableTrace; } }
        internal virtual bool Enlist { get { return m_enlist; } }
        internal string HostNameInCertificate { get { return m_hostNameInCertificate; } }
        internal int InitialCommandTimeout { get { return m_initialCommandTimeout; } }
        /// <summary>
        /// Always false here; there is no connection-string key behind it in this class.
        /// </summary>
        internal virtual bool IntegratedSecurity { get { return false; } }
        internal string LicensePath { get { return m_licensePath; } }
        internal int LoadBalanceTimeout { get { return m_loadBalanceTimeout; } }
        internal int MaxPoolSize { get { return m_maxPoolSize; } }
        internal int MaxStatementCacheSize { get { return m_maxStatementCacheSize; } }
        internal int MinPoolSize { get { return m_minPoolSize; } }
        internal CommonParameterMode ParameterMode { get { return m_parameterMode; } }
        internal string Password { get { return m_password; } }
        internal bool PersistSecurityInfo { get { return m_persistSecurityInfo; } }
        /// <summary>
        /// The only option that can be changed after validation, through its setter.
        /// </summary>
        internal bool Pooling
        {
            get
            {
                return m_pooling;
            }
            set
            {
                m_pooling = value;
            }
        }
        internal string ProgramID { get { return m_programID; } }
        internal bool ReauthenticationEnabled { get { return m_reauthenticationEnabled; } }

        internal CommonStatementCacheMode StatementCacheMode { get { return m_statementCacheMode; } }
        internal int SchemaCollectionTimeout { get { return m_schemaCollectionTimeout; } }

        internal CommonSchemaOptions SchemaOptions { get { return m_schemaOptions; } }

        /// <summary>
        /// True only when every bit of option is set. For example, with options 0x1, asking for 0x3
        /// gives 0x1 != 0x3 and so false. An option value of zero always reports true.
        /// </summary>
        internal bool IsSchemaOptionOn(CommonSchemaOptions option)
        {
            return (option == (option & m_schemaOptions));
        }

        internal bool ShowVSCollections { get { return m_showVSCollections; } }
        internal int SocketReceiveBufferSize { get { return m_socketReceiveBufferSize; } }
        internal int SocketSendBufferSize { get { return m_socketSendBufferSize; } }
        internal bool SynchronizeConnection { get { return m_synchronizeConnection; } }
        internal bool TCPNoDelay { get { return m_tcpNoDelay; } }
        internal string TraceFile { get { return m_traceFile; } }
        internal int TransactionTimeout { get { return m_transactionTimeout; } }
        internal bool UseCurrentSchema { get { return m_useCurrentSchema; } }
        internal string UserID { get { return m_userID; } }
        internal bool ValidateServerCertificate { get { return m_validateServerCertificate; } }

        /// <summary>
        /// Turns a lower-case key name into title case for error messages, for example
        /// "authentication method" becomes "Authentication Method".
        /// </summary>
        private string MakeMixedCase(string value)
        {
            // upper case the first character then all characters after a space
            char[] chars = value.ToCharArray();
            chars[0] = char.ToUpper(chars[0]);
            for (int i = 1; i < chars.Length; ++i)
            {
                if (' ' == chars[i])
                {
                    // Steps past the space to upper-case the following character. The loop's own
                    // increment then moves beyond it.
                    ++i;
                    chars[i] = char.ToUpper(chars[i]);
                }
            }
            return new string(chars);
        }
    }
}
