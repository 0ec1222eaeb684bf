/*
 * Holds the option values of one connection and turns their raw strings into typed, checked
 * settings. A static keyword table, filled once by the static constructor, maps every accepted
 * spelling (spaced, space-free or a short synonym) to one canonical lower-case name. Raw values
 * live in the options table and are read and written through the string indexer. ParseSettings
 * pulls each value through GetStringValue, GetBoolValue or GetIntValue with a fallback from
 * DefaultValues, converts enum-like strings with the static Parse helpers, then checks ranges and
 * conflicting pairs. Results are exposed as read-only properties, and the user id and password are
 * held apart from the options table.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Security;

namespace DataAccess.Common
{
  ///<exclude/>
  internal abstract partial class ConnectionOptionsBase
  {
      internal const string SourceRevision = "$Revision$";

      // Connection Options
      private string accountingInfo;           // Accounting Info
      protected string applicationName;            // Application Name
      private RetryPolicy bulkLoadProtocol;    // Bulk Load Protocol
      private string clientHostName;           // Client Host Name
      private string clientUser;               // Client User
      private int commonWorkArounds;           // Common Work Arounds

      private int connectionTimeout;            // Connect Timeout
      private string defaultSchemaRestriction;     // Default Schema Restriction
      private int enableTrace;                // Enable Trace
      private bool enableXa;                   // Enable XA
      private bool enlist;                   // Enlist
      private string hostNameInCertificate;    // Host Name In Certificate
      private int initialCommandTimeout;              // Initial Command Timeout
      private string licensePath;              // License Path
      /// <summary>
      /// Read once, when the type is initialised, from the version of the assembly holding this
      /// code; DriverVersion and ShortDriverVersion only format it.
      /// </summary>
      private static Version driverVersion = Assembly.GetExecutingAssembly().GetName().Version;
      /// <summary>
      /// Starts empty so UserId never returns null before a credential is set; SetCredential
      /// replaces it and ClearCredential puts the empty string back.
      /// </summary>
      private string userId = String.Empty;
      private int loadBalanceTimeout;                     // Load Balance Timeout
      private int maxPoolSize;                     // Max Pool Size
      private PoolSizeBehaviors maxPoolSizeBehavior; // Max Pool Size Behavior
      private int maxStatementCacheSize;            // Mast Statement Cache Size
      private int minPoolSize;                     // Min Pool Size
      private CommonParameterMode parameterMode; // Parameter Mode
      /// <summary>
      /// Receives a read-only copy in SetCredential, so later changes to the SecureString the
      /// caller handed over do not reach this field.
      /// </summary>
      private SecureString password;     // stores the password for this object
      private bool persistSecurityInfo;                // Persist Security Info
      protected bool pooling;              // Pooling
      private string programId;              // Program Id
      protected bool reauthenticationEnabled;              // Reauthentication Enabled
      private ReaderTracker statementCacheMode;   // Statement Cache Mode
      private int schemaCollectionTimeout;              // Schema Collection Timeout
      protected ValidationFlags schemaOptions;             // Schema Options
      private string servicePrincipalName;    // Service Principal Name
      private bool showVsCollections;                // Show VS Collections/
      private int socketReceiveBufferSize;     // Socket Receive Buffer Size
      private int socketSendBufferSize;        // Socket Send Buffer Size
      private bool synchronizeConnection;      // Synchronize Connection
      private bool tcpNoDelay;                // TCP No Delay 
      // Connection Pool Options
      private BufferMode connectionPoolBehavior;   // Connection Pool Behavior
      private bool connectionReset;              // Connection Reset
      private int connectionRetryCount;          // Connection Retry Count
      private int connectionRetryDelay;         // Connection Retry Delay
      private string traceFile;            // Trace File
      private int transactionTimeout;         // Transaction Timeout
      private bool useCurrentSchema;           // Use Current Schema
      private bool validateServerCertificate;          // Validate Server Certificate
      // Connection String
      internal bool hasCredential = false;
      private string connectionString;
      private string friendlyConnectionString;
      /// <summary>
      /// Raw option strings keyed by keyword, in the order values were stored; every typed getter
      /// and ParseSettings read through the indexer below.
      /// </summary>
      private Hashtable options;
      /// <summary>
      /// Filled on the first DemandPermission call and reused after that, so CreatePermissionSet
      /// runs at most once per instance while it returns non-null.
      /// </summary>
      private PermissionSet permissionSet; // cache the demand result for all connections
      /// <summary>
      /// Static, so one table is shared by every instance and every derived class. Its keys are all
      /// lower case, and Hashtable's default comparer is case-sensitive, so lookups succeed only
      /// for already lowered names such as those ConnectionStringParser produces.
      /// </summary>
      private static Hashtable keywords = new Hashtable();

      /// <summary>
      /// Static and shared across instances: while true, the indexer setter leaves existing option
      /// values in place and drops the new one without any error.
      /// </summary>
      protected static bool isLocked = false;
      /// <summary>
      /// Static and protected, so a derived class can change the schema options fallback that
      /// ParseSettings uses; "0" parses as a decimal integer to a value with no flags set.
      /// </summary>
      protected static string defaultSchemaOptions = "0"; // Default for SchemaOptions

      private bool hasParseError;
      private Exception parseError;


      /// <summary>
      /// Leaves the options unparsed; SetConnectionString must run before ParseSettings or any
      /// typed getter gives meaningful values.
      /// </summary>
      internal ConnectionOptionsBase()
      {
          hasParseError = false;
      }

      internal ConnectionOptionsBase(String connectionString)
      {
          // Parsing runs in the constructor, so a malformed string fails construction instead of a
          // later property read.
          SetConnectionString(connectionString);
      }

      /// <summary>
      /// Virtual so a derived class can parse differently; this base version always passes a null
      /// credential.
      /// </summary>
      internal virtual void SetConnectionString(String connectionString)
      {
          Parse(connectionString, (CommonCredential) null);
      }

      internal bool HasParseError
      {
          get { return hasParseError; }
      }

      internal Exception ParseError
      {
          get { return parseError; }
      }

      /// <summary>
      /// The credential and its Password must not be null, or the member access or the Copy call
      /// throws NullReferenceException.
      /// </summary>
      internal void SetCredential(CommonCredential credential)
      {
          userId = credential.UserId;
          // The copy is made read-only right away, so any later attempt to change the stored
          // password throws InvalidOperationException, while the caller's SecureString is left
          // writable.
          password = credential.Password.Copy();
          password.MakeReadOnly();
          hasCredential = true;
      }

      /// <summary>
      /// Drops the stored password reference instead of disposing it, since it may still be read
      /// through the Password property elsewhere.
      /// </summary>
      internal void ClearCredential()
      {
          userId = String.Empty;
          password = null;
      }

      /// <summary>
      /// Steps run in a fixed order: conflicting pairs are rejected first, then every field is read
      /// with its default, then ranges are checked, and last a missing transaction timeout is
      /// derived. Range checks come after all reads, so a bad value is reported only once parsing
      /// of every option has succeeded.
      /// </summary>
      protected virtual void ParseSettings()
      {
          // These conflict checks test only whether each key is present, so giving both keys fails
          // even when one of them holds its default value.
          string throttleCollectionsDataValue = this[KeywordNames.ThrottleCollectionsDataKey];
          string schemaOptionsValue = this[KeywordNames.SchemaOptionsKey];
          if ((null != schemaOptionsValue) && (null != throttleCollectionsDataValue))
            throw ErrorFactory.ThrowMutuallyExclusiveOptions(KeywordNames.ThrottleCollectionsDataKey, KeywordNames.SchemaOptionsKey);
          string useCurrentSchemaValue = this[KeywordNames.UseCurrentSchemaKey];
          string defaultSchemaRestrictionValue = this[KeywordNames.DefaultSchemaRestrictionKey];
          if ((null != useCurrentSchemaValue) && (null != defaultSchemaRestrictionValue))
            throw ErrorFactory.ThrowConflictingOptions(KeywordNames.UseCurrentSchemaKey, KeywordNames.DefaultSchemaRestrictionKey);

          // Each fallback is used only when the key is absent; a key present with an empty value
          // keeps that empty string.
          accountingInfo = GetStringValue(KeywordNames.AccountingInfoKey, DefaultValues.AccountingInfoDefault);
          applicationName = GetStringValue(KeywordNames.ApplicationNameKey, DefaultValues.ApplicationNameDefault);
          // The default "Auto" is caught by the shortcut in ParseBulkLoadProtocol and becomes
          // RetryPolicy.Never without going through Enum.Parse.
          bulkLoadProtocol = ParseBulkLoadProtocol(GetStringValue(KeywordNames.BulkLoadProtocolKey, DefaultValues.BulkLoadProtocolDefault));
          clientHostName = GetStringValue(KeywordNames.ClientHostNameKey, DefaultValues.ClientHostNameDefault);
          clientUser = GetStringValue(KeywordNames.ClientUserKey, DefaultValues.ClientUserDefault);
          commonWorkArounds = GetIntValue(KeywordNames.CommonWorkAroundsKey, DefaultValues.CommonWorkAroundsDefault);
          // With the default "LeastRecentlyUsed" the parser returns BufferMode.Small at its first
          // test.
          connectionPoolBehavior = ParseConnectionPoolBehavior(GetStringValue(KeywordNames.ConnectionPoolBehaviorKey, DefaultValues.ConnectionPoolBehaviorDefault));
          connectionReset = GetBoolValue(KeywordNames.ConnectionResetKey, DefaultValues.ConnectionResetDefault);
          connectionRetryCount = GetIntValue(KeywordNames.ConnectionRetryCountKey, DefaultValues.ConnectionRetryCountDefault);
          connectionRetryDelay = GetIntValue(KeywordNames.ConnectionRetryDelayKey, DefaultValues.ConnectionRetryDelayDefault);
          connectionTimeout = GetIntValue(KeywordNames.ConnectionTimeoutKey, DefaultValues.ConnectionTimeoutDefault);
          this.defaultSchemaRestriction = GetStringValue(KeywordNames.DefaultSchemaRestrictionKey, DefaultValues.DefaultSchemaRestrictionDefault);
          this.enableTrace = GetIntValue(KeywordNames.EnableTraceKey, DefaultValues.EnableTraceDefault);
          this.enableXa = GetBoolValue(KeywordNames.EnableXaKey, DefaultValues.EnableXaDefault);
          this.enlist = GetBoolValue(KeywordNames.EnlistKey, DefaultValues.EnlistDefault);
          hostNameInCertificate = GetStringValue(KeywordNames.HostNameInCertificateKey, DefaultValues.HostNameInCertificateDefault);
          initialCommandTimeout = GetIntValue(KeywordNames.InitialCommandTimeoutKey, DefaultValues.InitialCommandTimeoutDefault);
          licensePath = GetStringValue(KeywordNames.LicensePathKey, DefaultValues.LicensePathDefault);
          loadBalanceTimeout = GetIntValue(KeywordNames.LoadBalanceTimeoutKey, DefaultValues.LoadBalanceTimeoutDefault);
          maxPoolSize = GetIntValue(KeywordNames.MaxPoolSizeKey, DefaultValues.MaxPoolSizeDefault);
          maxPoolSizeBehavior = ParseMaxPoolSizeBehavior(GetStringValue(KeywordNames.MaxPoolSizeBehaviorKey, DefaultValues.MaxPoolSizeBehaviorDefault));
          maxStatementCacheSize = GetIntValue(KeywordNames.MaxStatementCacheSizeKey, DefaultValues.MaxStatementCacheSizeDefault);
          minPoolSize = GetIntValue(KeywordNames.MinPoolSizeKey, DefaultValues.MinPoolSizeDefault);
          parameterMode = ParseParameterMode(GetStringValue(KeywordNames.ParameterModeKey, DefaultValues.ParameterModeDefault));
          persistSecurityInfo = GetBoolValue(KeywordNames.PersistSecurityInfoKey, DefaultValues.PersistSecurityInfoDefault);
          pooling = GetBoolValue(KeywordNames.PoolingKey, DefaultValues.PoolingDefault);
          programId = GetStringValue(KeywordNames.ProgramIdKey, DefaultValues.ProgramIdDefault);
          reauthenticationEnabled = GetBoolValue(KeywordNames.ReauthenticationEnabledKey, DefaultValues.ReauthenticationEnabledDefault);
          // The default "ExplicitOnly" hits the exact-match shortcut in ParseStatementCacheMode
          // and becomes ReaderTracker.ExplicitOnly.
          statementCacheMode = ParseStatementCacheMode(GetStringValue(KeywordNames.StatementCacheModeKey, DefaultValues.StatementCacheModeDefault));
          schemaCollectionTimeout = GetIntValue(KeywordNames.SchemaCollectionTimeoutKey, DefaultValues.SchemaCollectionTimeoutDefault);
          // Uses the static defaultSchemaOptions instead of a DefaultValues constant, so the
          // fallback can differ between derived classes.
          schemaOptions = ParseSchemaOptions(GetStringValue(KeywordNames.SchemaOptionsKey, defaultSchemaOptions));
          servicePrincipalName = GetStringValue(KeywordNames.ServicePrincipalNameKey, DefaultValues.ServicePrincipalNameDefault);
          showVsCollections = GetBoolValue(KeywordNames.ShowVsCollectionsKey, DefaultValues.ShowVsCollectionsDefault);
          socketReceiveBufferSize = GetIntValue(KeywordNames.SocketReceiveBufferSizeKey, DefaultValues.SocketReceiveBufferSizeDefault);
          socketSendBufferSize = GetIntValue(KeywordNames.SocketSendBufferSizeKey, DefaultValues.SocketSendBufferSizeDefault);
          synchronizeConnection = GetBoolValue(KeywordNames.SynchronizeConnectionKey, DefaultValues.SynchronizeConnectionDefault);
          tcpNoDelay = GetBoolValue(KeywordNames.TcpNoDelayKey, DefaultValues.TcpNoDelayDefault);
          traceFile   = GetStringValue(KeywordNames.TraceFileKey, DefaultValues.TraceFileDefault);
          transactionTimeout = GetIntValue(KeywordNames.TransactionTimeoutKey, DefaultValues.TransactionTimeoutDefault);
          useCurrentSchema = GetBoolValue(KeywordNames.UseCurrentSchemaKey, DefaultValues.UseCurrentSchemaDefault);
          validateServerCertificate = GetBoolValue(KeywordNames.ValidateServerCertificateKey, DefaultValues.ValidateServerCertificateDefault);
          // Ranges kept here: common work arounds, connection timeout, initial command timeout,
          // schema collection timeout, statement cache size, min pool size and retry count must be
          // 0 or more; max pool size at least 1; load balance timeout 0 to 65535; socket buffer
          // sizes and transaction timeout at least -1.
          if (commonWorkArounds < 0)
            throw ErrorFactory.ThrowInvalidConnectionOption("common work arounds");
          if (connectionTimeout < 0)
            throw ErrorFactory.ThrowInvalidConnectionOption("connection timeout");
          if (initialCommandTimeout < 0)
            throw ErrorFactory.ThrowInvalidConnectionOption("initial command timeout");
          if (schemaCollectionTimeout < 0)
            throw ErrorFactory.ThrowInvalidConnectionOption("schema collection timeout");
          if ((loadBalanceTimeout < 0) || (loadBalanceTimeout > 65535))
            throw ErrorFactory.ThrowInvalidConnectionOption("load balance timeout");
          if (maxPoolSize < 1)
            throw ErrorFactory.ThrowInvalidConnectionOption("max pool size");
          if (maxStatementCacheSize < 0)
            throw ErrorFactory.ThrowInvalidConnectionOption("max statement cache size");
          if (minPoolSize < 0)
            throw ErrorFactory.ThrowInvalidConnectionOption("min pool size");
          // Checked after each bound on its own, so for example max 10 with min 20 passes both
          // single checks and fails only here, with the dedicated min/max error.
          if (maxPoolSize < minPoolSize)
            throw ErrorFactory.ThrowInvalidMinMaxPoolSizeValues();
          if (connectionRetryCount < 0)
            throw ErrorFactory.ThrowInvalidConnectionOption("connection retry count");
          // -1 is allowed for both socket buffer sizes as well as 0 and up, so callers must handle
          // a negative value.
          if (socketReceiveBufferSize < -1)
            throw ErrorFactory.ThrowInvalidConnectionOption("socket receive buffer size");
          if (socketSendBufferSize < -1)
            throw ErrorFactory.ThrowInvalidConnectionOption("socket send buffer size");
          // -1 is the default and passes this check. For example, with no transaction timeout
          // given and connection timeout 15, the step below sets transaction timeout to 15.
          if (transactionTimeout < -1)
            throw ErrorFactory.ThrowInvalidConnectionOption("transaction timeout");
          // default the case that transaction timeout = connection timeout
          // when user did not specify transaction timeout
          if (transactionTimeout == -1)
            transactionTimeout = connectionTimeout;
      }

      /// <summary>
      /// Returns one of two stored forms; the shown code never assigns either field, so both stay
      /// null until set from elsewhere.
      /// </summary>
      internal string GetConnectionString(bool friendly)
      {
          if (friendly)
            return friendlyConnectionString;
          else
            return connectionString;
      }

        /// <summary>
        /// This method should be overridden to set/unset each sub classes 'sensitive' members.
        /// </summary>
        /// <returns>true, if the value is the password keyword, otherwise false</returns>
        protected virtual bool IsPasswordKeyword( string value )
      {
        // Compares exactly and case-sensitively with the canonical name, so a synonym such as
        // "pwd" is recognised only after GetCanonicalKeyword has mapped it to "password".
        if (value == "password")
          return true;
        else return false;
      }

        /// <summary>
        /// This method should be overridden to set/unset each sub classes 'sensitive' members.
        /// </summary>
        /// <returns>true, if the value is the user id keyword, otherwise false</returns>
        protected virtual bool IsUserIdKeyword(string value)
        {
            // As with the password test, only the exact canonical "user id" matches; "uid" and
            // "userid" must be mapped first.
            if (value == "user id")
                return true;
            else return false;
        }

        /// <summary>
        /// This method should be overridden to set/unset each sub classes 'sensitive' members.
        /// </summary>
        protected virtual bool IsCustomKeyword( string modifiedPropertyValue )
      {
        // The base class treats no keyword as custom.
        return false;
      }


      ///<exclude/>
      protected internal virtual PermissionSet CreatePermissionSet()
      {
        // The base version supplies no permissions; a derived class returns the set that
        // DemandPermission should check.
        return null;
      }

        /// <exclude/>
        /// <summary>
        /// Demands permission on the client machine
        /// </summary>
        internal void DemandPermission()
        {
            // The set is built once and kept, but Demand runs on each call, so the check is
            // repeated on every connection open that calls this.
            if (null == permissionSet)
            {
                permissionSet = CreatePermissionSet();
            }
            permissionSet.Demand();
        }

      /// <summary>
      /// Used within this object to retrieve case-insensitive value
      /// </summary>
      protected String GetCanonicalKeyword(String value)
      {
        // Null or empty input gives null without a lookup; an unknown keyword also gives null,
        // because the Hashtable indexer returns null for a missing key. For example, "uid" gives
        // "user id" and "connection lifetime" gives "load balance timeout".
        if (string.IsNullOrEmpty(value))
          return null;
        else
          return (string) keywords[value];
      }

      protected static void AddKeyword(String keyword)
      {
        // Hashtable.Add throws ArgumentException on a key already present, so each spelling can be
        // registered only once across this class and every derived class that shares the table.
        keywords.Add(keyword, keyword);
      }

      /// <summary>
      /// The first argument is the accepted spelling and the second the canonical name it resolves
      /// to, which should itself be registered with AddKeyword.
      /// </summary>
      protected static void AddSynonym(String modifiedKeywordValue, String unModifiedKeywordValue)
      {
        keywords.Add(modifiedKeywordValue, unModifiedKeywordValue);
      }

      /// <summary>
      /// Runs once before the first use of the type, so the table is complete before any instance
      /// parses a string; the canonical names map to themselves and the synonyms below map to them.
      /// </summary>
      static ConnectionOptionsBase()
      {
        AddKeyword(KeywordNames.AccountingInfoKey);
        AddKeyword(KeywordNames.ApplicationNameKey);
        AddKeyword(KeywordNames.BulkLoadProtocolKey);
        AddKeyword(KeywordNames.ClientHostNameKey);
        AddKeyword(KeywordNames.ClientUserKey);
        AddKeyword(KeywordNames.CommonWorkAroundsKey);
        AddKeyword(KeywordNames.ConnectionPoolBehaviorKey);
        AddKeyword(KeywordNames.ConnectionResetKey);
        AddKeyword(KeywordNames.ConnectionRetryCountKey);
        AddKeyword(KeywordNames.ConnectionRetryDelayKey);
        AddKeyword(KeywordNames.ConnectionTimeoutKey);
        AddKeyword(KeywordNames.DefaultSchemaRestrictionKey);
        AddKeyword(KeywordNames.EnableTraceKey);
        AddKeyword(KeywordNames.EnableXaKey);
        AddKeyword(KeywordNames.EnlistKey);
        AddKeyword(KeywordNames.HostNameInCertificateKey);
        AddKeyword(KeywordNames.InitialCommandTimeoutKey);
        AddKeyword(KeywordNames.LicensePathKey);
        AddKeyword(KeywordNames.LoadBalanceTimeoutKey);
        AddKeyword(KeywordNames.MaxNumberOfPoolsKey);
        AddKeyword(KeywordNames.MaxStatementCacheSizeKey);
        AddKeyword(KeywordNames.MaxPoolSizeKey);
        AddKeyword(KeywordNames.MaxPoolSizeBehaviorKey);
        AddKeyword(KeywordNames.MinPoolSizeKey);
        AddKeyword(KeywordNames.ParameterModeKey);
        AddKeyword(KeywordNames.PasswordKey);
        AddKeyword(KeywordNames.PersistSecurityInfoKey);
        AddKeyword(KeywordNames.PoolingKey);
        AddKeyword(KeywordNames.ProgramIdKey);
        AddKeyword(KeywordNames.ReauthenticationEnabledKey);
        AddKeyword(KeywordNames.StatementCacheModeKey);
        AddKeyword(KeywordNames.SchemaCollectionTimeoutKey);
        AddKeyword(KeywordNames.SchemaOptionsKey);
        AddKeyword(KeywordNames.ServicePrincipalNameKey);
        AddKeyword(KeywordNames.ShowVsCollectionsKey);
        AddKeyword(KeywordNames.SocketReceiveBufferSizeKey);
        AddKeyword(KeywordNames.SocketSendBufferSizeKey);
        AddKeyword(KeywordNames.SynchronizeConnectionKey);
        AddKeyword(KeywordNames.TcpNoDelayKey);
        AddKeyword(KeywordNames.ThrottleCollectionsDataKey);
        AddKeyword(KeywordNames.TraceFileKey);
        AddKeyword(KeywordNames.TransactionTimeoutKey);
        AddKeyword(KeywordNames.UseCurrentSchemaKey);
        AddKeyword(KeywordNames.UserIdKey);
        AddKeyword(KeywordNames.ValidateServerCertificateKey);

        // A few alternative names map to a different canonical keyword, for example "connection
        // lifetime" to load balance timeout and "metadata options" to schema options.
        AddSynonym("connection lifetime", KeywordNames.LoadBalanceTimeoutKey);
        AddSynonym("pwd", KeywordNames.PasswordKey);
        AddSynonym("uid", KeywordNames.UserIdKey);
        AddSynonym("metadata options", KeywordNames.SchemaOptionsKey);
        AddSynonym("metadataoptions", KeywordNames.SchemaOptionsKey);
        AddSynonym("maximum statement cache size", KeywordNames.MaxStatementCacheSizeKey);
        AddSynonym("maximumstatementcachesize", KeywordNames.MaxStatementCacheSizeKey);

        // Space-free forms of the multi-word keywords, so "applicationname" and "application name"
        // both resolve to the same canonical key.
        AddSynonym("accountinginfo", KeywordNames.AccountingInfoKey);
        AddSynonym("applicationname", KeywordNames.ApplicationNameKey);
        AddSynonym("bulkloadprotocol", KeywordNames.BulkLoadProtocolKey);
        AddSynonym("clienthostname", KeywordNames.ClientHostNameKey);
        AddSynonym("clientuser", KeywordNames.ClientUserKey);
        AddSynonym("commonworkarounds", KeywordNames.CommonWorkAroundsKey);
        AddSynonym("connectionpoolbehavior", KeywordNames.ConnectionPoolBehaviorKey);
        AddSynonym("connectionreset", KeywordNames.ConnectionResetKey);
        AddSynonym("connectionretrycount", KeywordNames.ConnectionRetryCountKey);
        AddSynonym("connectionretrydelay", KeywordNames.ConnectionRetryDelayKey);
        AddSynonym("connectiontimeout", KeywordNames.ConnectionTimeoutKey);
        AddSynonym("defaultschemarestriction", KeywordNames.DefaultSchemaRestrictionKey);
        AddSynonym("hostnameincertificate", KeywordNames.HostNameInCertificateKey);
        AddSynonym("initialcommandtimeout", KeywordNames.InitialCommandTimeoutKey);
        AddSynonym("licensepath", KeywordNames.LicensePathKey);
        AddSynonym("loadbalancetimeout", KeywordNames.LoadBalanceTimeoutKey);
        AddSynonym("maxpoolsize", KeywordNames.MaxPoolSizeKey);
        AddSynonym("maxpoolsizebehavior", KeywordNames.MaxPoolSizeBehaviorKey);
        AddSynonym("maxstatementcachesize", KeywordNames.MaxStatementCacheSizeKey);
        AddSynonym("minpoolsize", KeywordNames.MinPoolSizeKey);
        AddSynonym("parametermode", KeywordNames.ParameterModeKey);
        AddSynonym("persistsecurityinfo", KeywordNames.PersistSecurityInfoKey);
        AddSynonym("programid", KeywordNames.ProgramIdKey);
        AddSynonym("reauthenticationenabled", KeywordNames.ReauthenticationEnabledKey);
        AddSynonym("statementcachemode", KeywordNames.StatementCacheModeKey);
        AddSynonym("schemacollectiontimeout", KeywordNames.SchemaCollectionTimeoutKey);
        AddSynonym("schemaoptions", KeywordNames.SchemaOptionsKey);
        AddSynonym("serviceprincipalname", KeywordNames.ServicePrincipalNameKey);
        AddSynonym("showvscollections", KeywordNames.ShowVsCollectionsKey);
        AddSynonym("socketreceivebuffersize", KeywordNames.SocketReceiveBufferSizeKey);
        AddSynonym("socketsendbuffersize", KeywordNames.SocketSendBufferSizeKey);
        AddSynonym("synchronizeconnection", KeywordNames.SynchronizeConnectionKey);
        AddSynonym("tcpnodelay", KeywordNames.TcpNoDelayKey);
        AddSynonym("throttlecollectionsdata", KeywordNames.ThrottleCollectionsDataKey);
        AddSynonym("transactiontimeout", KeywordNames.TransactionTimeoutKey);
        AddSynonym("usecurrentschema", KeywordNames.UseCurrentSchemaKey);
        AddSynonym("userid", KeywordNames.UserIdKey);
        AddSynonym("validateservercertificate", KeywordNames.ValidateServerCertificateKey);
      }

      /// <summary>
      /// Only forwards to ParseParameterMode; the attribute's false argument makes callers get a
      /// compiler warning, not an error.
      /// </summary>
      [Obsolete("Use correct spelled ValidateParameterMode", false)]
      internal static CommonParameterMode ParseParameterModeLegacy(String value)
      {
        return ParseParameterMode(value);
      }

      /// <summary>
      /// The value must not be null, since ToLower is called on it first. After lowering, "ansi"
      /// gives ANSI, "bindbyname" or "nativebyname" gives NativeByName, and "bindbyordinal" or
      /// "nativebyordinal" gives NativeByOrdinal; for example "BindByName" becomes NativeByName.
      /// </summary>
      internal static CommonParameterMode ParseParameterMode(String value)
      {
        // Lowering first means the plain comparisons below behave case-insensitively, for example
        // "ANSI" and "Ansi" both match "ansi".
        value = value.ToLower(CultureInfo.InvariantCulture);
        if (StringComparer.InvariantCulture.Equals(value, "ansi"))
        {
          return CommonParameterMode.ANSI;
        }
        else
        {
          if (StringComparer.InvariantCulture.Equals(value, "bindbyname") || StringComparer.InvariantCulture.Equals(value, "nativebyname"))
          {
            return CommonParameterMode.NativeByName;
          }
          else
          {
            if (StringComparer.InvariantCulture.Equals(value, "bindbyordinal") || StringComparer.InvariantCulture.Equals(value, "nativebyordinal"))
            {
              return CommonParameterMode.NativeByOrdinal;
            }
            else
              throw ErrorFactory.ThrowInvalidParameterMode();
          }
        }
      }

      /// <summary>
      /// The exact, case-sensitive "ExplicitOnly" skips Enum.Parse. Any other text goes to
      /// Enum.Parse ignoring case, which also accepts numeric strings and comma-separated names.
      /// Null raises ArgumentNullException, which derives from ArgumentException, so it is reported
      /// here as an invalid statement cache mode too.
      /// </summary>
      internal static ReaderTracker ParseStatementCacheMode(String statementCacheModeDescription)
      {
        if (statementCacheModeDescription == "ExplicitOnly") 
        {
          return ReaderTracker.ExplicitOnly;
        } 
        else 
        {
          ReaderTracker statementCacheMode;
          try 
          {
            statementCacheMode = (ReaderTracker) Enum.Parse(typeof(ReaderTracker), statementCacheModeDescription, true);
          }
          catch (ArgumentException) 
          {
            throw ErrorFactory.ThrowInvalidConnectionOption(KeywordNames.StatementCacheModeKey);
          }
          return (statementCacheMode);
        }
      }

      /// <summary>
      /// Starts from BufferMode.Small, and text that none of the tests below matches also returns
      /// Small without an error. The tests run in sequence, so "medium" or "large" gives Large,
      /// "huge" gives Huge and "adaptive" gives Adaptive. The input must not be null, since Equals
      /// is called on it.
      /// </summary>
      internal static BufferMode ParseConnectionPoolBehavior(String connectionPoolBehaviorDescription)
      {
        BufferMode connectionPoolBehavior = BufferMode.Small;

        // Only this exact spelling returns early; "leastrecentlyused" goes through the tests below
        // and also ends as Small.
        if (connectionPoolBehaviorDescription == "LeastRecentlyUsed")
        {
          return connectionPoolBehavior;
        }

        if (connectionPoolBehaviorDescription.Equals(BufferMode.Unbuffered.ToString(), StringComparison.OrdinalIgnoreCase) ||
            connectionPoolBehaviorDescription.Equals(BufferMode.Small.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          connectionPoolBehavior = BufferMode.Small;
        }

        if (connectionPoolBehaviorDescription.Equals(BufferMode.Medium.ToString(), StringComparison.OrdinalIgnoreCase) ||
            connectionPoolBehaviorDescription.Equals(BufferMode.Large.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          connectionPoolBehavior = BufferMode.Large;
        }

        if (connectionPoolBehaviorDescription.Equals(BufferMode.Huge.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          connectionPoolBehavior = BufferMode.Huge;
        }

        if (connectionPoolBehaviorDescription.Equals(BufferMode.Adaptive.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          connectionPoolBehavior = BufferMode.Adaptive;
        }

        return connectionPoolBehavior;
      }

      /// <summary>
      /// "HardCap" returns at once; other text is matched by name ignoring case, and anything
      /// Enum.Parse rejects, including null or empty, becomes the max pool size behavior option
      /// error.
      /// </summary>
      internal static PoolSizeBehaviors ParseMaxPoolSizeBehavior(String valueDescription)
      {
        if (valueDescription == "HardCap")
        {
          return PoolSizeBehaviors.HardCap;
        }
        else
        {
          PoolSizeBehaviors maxPoolSizeBehavior;
          try
          {
            maxPoolSizeBehavior = (PoolSizeBehaviors)Enum.Parse(typeof(PoolSizeBehaviors), valueDescription, true);
          }
          catch(ArgumentException)
          {
            throw ErrorFactory.ThrowInvalidConnectionOption(KeywordNames.MaxPoolSizeBehaviorKey);
          }
          return (maxPoolSizeBehavior);
        }
      }

      /// <summary>
      /// "Auto" maps straight to RetryPolicy.Never; other text must name a RetryPolicy member,
      /// ignoring case, or be numeric, or the bulk load protocol option error is raised.
      /// </summary>
      internal static RetryPolicy ParseBulkLoadProtocol(String valueDescription)
      {
        if (valueDescription == "Auto") 
        {
          return RetryPolicy.Never;
        }
        else 
        {
          RetryPolicy bulkLoadProtocol;
          try 
          {
            bulkLoadProtocol = (RetryPolicy) Enum.Parse(typeof(RetryPolicy), valueDescription, true);
          } 
          catch (ArgumentException) 
          {
            throw ErrorFactory.ThrowInvalidConnectionOption(KeywordNames.BulkLoadProtocolKey);
          }
          return (bulkLoadProtocol);
        }
      }

      /// <summary>
      /// Tried in order: a decimal integer, then a lower-case "0x" hex number, then enum names
      /// ignoring case. For example, "16" gives 16 and "0x1F" gives 31. NumberStyles.Integer allows
      /// a leading sign and surrounding whitespace, so " -1 " parses too. Hex that fails to parse
      /// falls through to Enum.Parse, which fails for "0xZZ".
      /// </summary>
      internal static ValidationFlags ParseSchemaOptions(String valueDescription)
      {
        int valueInt;
        if (Int32.TryParse(valueDescription, NumberStyles.Integer, CultureInfo.InvariantCulture, out valueInt)) 
        {
          return (ValidationFlags) valueInt;
        } 
        else 
        {
          ValidationFlags options;
          // Only the lower-case prefix is stripped; "0X1F" fails the decimal parse and reaches
          // Enum.Parse, which raises the schema options error.
          if (valueDescription.StartsWith("0x")) 
          {
            String value1Hex = valueDescription.Substring(2);
            if (Int32.TryParse(value1Hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out valueInt)) 
            {
              return (ValidationFlags) valueInt;
            }
          }
          try 
          {
            options = (ValidationFlags) Enum.Parse(typeof(ValidationFlags), valueDescription, true);
          } 
          catch (ArgumentException) 
          {
            throw ErrorFactory.ThrowInvalidConnectionOption(KeywordNames.SchemaOptionsKey);
          }
          return (options);
        }
      }


    /// <summary>
    /// UserId
    /// </summary>
    internal String UserId
    {
      get { return userId; }
    }

    /// <summary>
    /// Password
    /// </summary>
    internal SecureString Password
    {
      get { return password; }
    }

    /// <summary>
    /// AccountingInfo
    /// </summary>
    internal String AccountingInfo 
    {
      get { return accountingInfo; }
    }

      /// <summary>
      /// ApplicationName
      /// </summary>
      internal String ApplicationName 
      {
        get { return applicationName; }
      }

      internal RetryPolicy BulkLoadProtocol
      {
          get
          {
              return bulkLoadProtocol;
          }
      }

    /// <summary>
    /// ClientHostname
    /// </summary>
    internal String ClientHostname 
    {
      get { return clientHostName; } 
    }

      internal String ClientUser
      {
          get {return clientUser;}
      }

      internal int CommonWorkArounds
      {
          get { return commonWorkArounds; }
      }

      internal BufferMode ConnectionPoolBehavior
      {
          get{
              return connectionPoolBehavior;
          }
      }

      internal bool ConnectionReset
      {
          get
          {
              return connectionReset;
          }
      }

      internal int ConnectionRetryCount
      {
          get
          {
              return connectionRetryCount;
          }
      }

      internal int ConnectionRetryDelay
      {
          get { return connectionRetryDelay; }
      }

    internal int ConnectionTimeout
    {
            get { return connectionTimeout; }            
        }

      internal String DefaultSchemaRestriction
      {
          get{return defaultSchemaRestriction;}
      }

      internal int EnableTrace
      {
          get{ return enableTrace;}
      }

      internal virtual bool EnableXa
      {
          get{return enableXa;}
      }

    /// <summary>
    /// Enlist
    /// </summary>
    internal virtual bool Enlist
    {
      get { return enlist; }
    }

    internal String HostNameInCertificate
    {
      get { return hostNameInCertificate; }
    }

    internal int InitialCommandTimeout
    {
      get { return initialCommandTimeout; }
    }

    internal virtual bool LDAP
    {
      get { return false; }
    }

    internal String LicensePath
    {
      get { return licensePath; }
    }

    /// <summary>
    /// LoadBalanceTimeout
    /// </summary>
    internal int LoadBalanceTimeout
    {
      get { return loadBalanceTimeout; }
    }

    internal int MaxPoolSize
    {
      get { return maxPoolSize; }
    }

    /// <summary>
    /// MaxPoolSizeBehavior
    /// </summary>
    internal PoolSizeBehaviors MaxPoolSizeBehavior
    {
      get { return maxPoolSizeBehavior; }
    }

    internal int MaxStatementCacheSize
    {
      get { return maxStatementCacheSize; }
    }

    /// <summary>
    /// MinPoolSize
    /// </summary>
    internal int MinPoolSize
    {
      get { return minPoolSize; }
    }

    internal CommonParameterMode ParameterMode
    {
      get
      {
        return parameterMode;
      }
      set
      {
        parameterMode = value;
      }
    }

    /// <summary>
    /// PersistSecurityInfo
    /// </summary>
    internal bool PersistSecurityInfo
    {
      get { return persistSecurityInfo; }
    }

    /// <summary>
    /// Pooling
    /// </summary>
    internal bool Pooling
    {
      get
      {
          return pooling;
      }
      set
      {
        pooling = value;
      }
    }

    internal String ProgramId
    {
      get { return programId; }
    }

      /// <summary>
      /// StatementCacheMode
      /// </summary>
      internal ReaderTracker StatementCacheMode
      {
          get
          {
              return statementCacheMode;
          }
      }

      internal int SchemaCollectionTimeout
      {
          get
          {
              return schemaCollectionTimeout;
          }
      }
      
      internal ValidationFlags SchemaOptions
      {
          get
          {
              return schemaOptions;
          }
      }

    /// <summary>
    /// ServicePrincipalName
    /// </summary>
    internal String ServicePrincipalName
    {
      get { return servicePrincipalName; } 
    }

    /// <summary>
    /// Tells whether all bits of the given schema option are set.
    /// </summary>
    internal bool HasSchemaOption(ValidationFlags flag)
    {
        // Masks the stored flags with the query and compares with the query, so with stored 0x4 a
        // query for 0x6 gives false and one for 0x4 gives true; a query of 0 always gives true.
        return flag == (flag & schemaOptions); 
    }

    internal int SocketReceiveBufferSize
    {
        get { return socketReceiveBufferSize; }
    }

    internal int SocketSendBufferSize
    {
        get { return socketSendBufferSize; }
    }

    internal String TraceFile
    {
        get { return traceFile; }
    }

    internal int TransactionTimeout
    {
        get { return transactionTimeout; }
    }

    internal static String DriverVersion
    {
      // Version.ToString includes every component the assembly version defines.
      get {return driverVersion.ToString();}
    }

    internal static String ShortDriverVersion
    {
      get { return driverVersion.Major.ToString() + "." + driverVersion.Minor.ToString(); }
    }

      /// <summary>
      /// Upper-cases the first character and the one after each space, so "authentication method"
      /// becomes "Authentication Method". It expects a non-empty value that does not end with a
      /// space, since both cases index past the array.
      /// </summary>
      private String MakeFriendly(String value)
      {
          char[] ca = value.ToCharArray();
          ca[0] = Char.ToUpper(ca[0]);
          for (int i = 1; i < ca.Length; i++)
          {
              if (ca[i] == ' ')
              {
                  // Skips past the space to the next character so that one is capitalised and is
                  // not tested again as a space.
                  i++;
                  ca[i] = Char.ToUpper(ca[i]);
              }
          }
          return new string(ca);
      }

      /// <summary>
      /// GetValue method. get option using keys
      /// </summary>
      internal String this[String kw]
        {
          // A missing key yields null, which the Get*Value helpers take as "not given" and answer
          // with their default.
          get{
            return (String )options[kw];
          }
          set {
             // The first value for a key is added as given. A later value replaces it unless
             // isLocked is set, in which case the new value is dropped.
             if (options[kw] == null)
             {
                // add a value in the unparsed list                
                 options.Add(kw, value);
             }
             else
             {
                // Only a second assignment to this key reaches here, so one value is accepted and
                // any attempt to change it raises the keyword-not-supported error with the
                // capitalised name.
                if (kw == "authentication method")
                    throw ErrorFactory.ThrowKeywordNotSupported(MakeFriendly(kw));

                if (!isLocked)
                {
                    options.Remove(kw);
                    options.Add(kw, value);
                }
             }
          }
      }

        /// <summary>
        /// This function does not throw if value is not found.
        /// </summary>
        internal String GetStringValue(String key, String defaultValue)
        {
            // A key present with an empty value returns "" and does not fall back to the default.
            String modifiedPropertyValue = this[key];
            if (null == modifiedPropertyValue)
                return defaultValue;
            else
                return modifiedPropertyValue;
        }

        /// <summary>
        /// Comparison ignores case under the invariant culture, so "YES" gives true and "False"
        /// gives false, while "1" or "on" raises the invalid option error naming the key.
        /// </summary>
        internal bool GetBoolValue(String key, bool defaultValue)
        {
            String value = this[key];
            if (null == value)
                return defaultValue;

            // accepts 'true'/'yes' and 'false'/'no'
            StringComparer comparer = StringComparer.InvariantCultureIgnoreCase;
            if (comparer.Equals(value, "true") || comparer.Equals(value, "yes"))
            {
                return true;
            }
            else
            {
                if (comparer.Equals(value, "false") || comparer.Equals(value, "no"))
                {
                    return false;
                }
                else
                    throw ErrorFactory.ThrowInvalidConnectionOption(key);
            }
        }

        /// <summary>
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 42 " gives
        /// 42 and "-1" gives -1. "4.5" fails with FormatException and "3000000000" with
        /// OverflowException, and both are rethrown through the invalid argument error with the
        /// key.
        /// </summary>
        internal int GetIntValue(String key, int defaultValue)
        {
            String parsedValue = this[key];
            if (null == parsedValue)
                return defaultValue;

            try
            {
                return Int32.Parse(parsedValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw ErrorFactory.ThrowInvalidArgumentValueError(key, e);
            }
            catch (OverflowException e)
            {
                throw ErrorFactory.ThrowInvalidArgumentValueError(key, e);
            }
        }

      /// <summary>
      /// Canonical lower-case keyword names; these are the values stored in the keyword table and
      /// the keys ParseSettings reads from the options table.
      /// </summary>
      internal sealed class KeywordNames
      {
          internal const string AccountingInfoKey = "accounting info";
          internal const string ApplicationNameKey = "application name";
          internal const string BulkLoadProtocolKey = "bulk load protocol";
          internal const string ClientHostNameKey = "client host name";
          internal const string ClientUserKey = "client user";
          internal const string CommonWorkAroundsKey = "common work arounds";
          internal const string ConnectionPoolBehaviorKey = "connection pool behavior";
          internal const string ConnectionResetKey = "connection reset";
          internal const string ConnectionRetryCountKey = "connection retry count";
          internal const string ConnectionRetryDelayKey = "connection retry delay";
          internal const string ConnectionTimeoutKey = "connection timeout";
          internal const string DefaultSchemaRestrictionKey = "default schema restriction";
          internal const string EnableTraceKey = "enable trace";
          internal const string EnableXaKey = "enable xa";
          internal const string EnlistKey = "enlist";
          internal const string HostNameInCertificateKey = "host name in certificate";
          internal const string InitialCommandTimeoutKey = "initial command timeout";
          internal const string LicensePathKey = "license path";
          internal const string LoadBalanceTimeoutKey = "load balance timeout";
          internal const string MaxNumberOfPoolsKey = "max number of pools";
          internal const string MaxPoolSizeKey = "max pool size";
          internal const string MaxPoolSizeBehaviorKey = "max pool size behavior";
          internal const string MaxStatementCacheSizeKey = "max statement cache size";
          internal const string MinPoolSizeKey = "min pool size";
          internal const string ParameterModeKey = "parameter mode";
          internal const string PasswordKey = "password";
          internal const string PersistSecurityInfoKey = "persist security info";
          internal const string PoolingKey = "pooling";
          internal const string ProgramIdKey = "program id";
          internal const string ReauthenticationEnabledKey = "reauthentication enabled";
          internal const string StatementCacheModeKey = "statement cache mode";
          internal const string SchemaCollectionTimeoutKey = "schema collection timeout";
          internal const string SchemaOptionsKey = "schema options";
          internal const string ServicePrincipalNameKey = "service principal name";
          internal const string ShowVsCollectionsKey = "show vs collections";
          internal const string SocketReceiveBufferSizeKey = "socket receive buffer size";
          internal const string SocketSendBufferSizeKey = "socket send buffer size";
          internal const string SynchronizeConnectionKey = "synchronize connection";
          internal const string TcpNoDelayKey = "tcp no delay";
          internal const string ThrottleCollectionsDataKey = "throttle collections data";
          internal const string TraceFileKey = "trace file";
          internal const string TransactionTimeoutKey = "transaction timeout";
          internal const string UseCurrentSchemaKey = "use current schema";
          internal const string UserIdKey = "user id";
          internal const string ValidateServerCertificateKey = "validate server certificate";

          private KeywordNames()
          {
          }
      }

      /// <summary>
      /// String defaults go through the same Parse helpers as user values, so each must be text
      /// those helpers accept.
      /// </summary>
      internal sealed class DefaultValues
      {
          internal const string AccountingInfoDefault = "";
          internal const string ApplicationNameDefault = "";
          internal const string BulkLoadProtocolDefault = "Auto";
          internal const string ClientHostNameDefault = "";
          internal const string ClientUserDefault = "";
          internal const int CommonWorkAroundsDefault = 0;
          internal const string ConnectionPoolBehaviorDefault = "LeastRecentlyUsed";
          internal const bool ConnectionResetDefault = false;
          internal const int ConnectionRetryCountDefault = 0;
          internal const int ConnectionRetryDelayDefault = 3;
          internal const int ConnectionTimeoutDefault = 15;
          internal const string DefaultSchemaRestrictionDefault = "";
          internal const int EnableTraceDefault = 0;
          internal const bool EnableXaDefault = true;
          internal const bool EnlistDefault = false;
          internal const string HostNameInCertificateDefault = "";
          internal const int InitialCommandTimeoutDefault = 30;
          internal const string LicensePathDefault = "";
          internal const int LoadBalanceTimeoutDefault = 0;
          internal const int MaxPoolSizeDefault = 100;
          internal const string MaxPoolSizeBehaviorDefault = "HardCap";
          internal const int MaxStatementCacheSizeDefault = 10;
          internal const int MinPoolSizeDefault = 0;
          internal const string ParameterModeDefault = "ANSI";
          internal const string PasswordDefault = "";
          internal const bool PersistSecurityInfoDefault = false;
          internal const bool PoolingDefault = true;
          internal const string ProgramIdDefault = "";
          internal const bool ReauthenticationEnabledDefault = false;
          internal const string StatementCacheModeDefault = "ExplicitOnly";
          internal const int SchemaCollectionTimeoutDefault = 120;
          internal const string ServicePrincipalNameDefault = "";
          internal const bool ShowVsCollectionsDefault = false;
          internal const int SocketReceiveBufferSizeDefault = 0;
          internal const int SocketSendBufferSizeDefault = 0;
          internal const bool SynchronizeConnectionDefault = false;
          internal const bool TcpNoDelayDefault = true;
          internal const bool ValidateServerCertificateDefault = true;
          internal const string TraceFileDefault = "";
          /// <summary>
          /// -1 is the "not given" marker that ParseSettings replaces with the connection timeout.
          /// </summary>
          internal const int TransactionTimeoutDefault = -1;
          internal const bool UseCurrentSchemaDefault = false;
          internal const string UserIdDefault = "";
          internal const bool ExtraDefault = true;

          private DefaultValues()
          {
          }
      }

      /// <summary>
      /// 65535 is the largest TCP port number.
      /// </summary>
      internal sealed class PortLimits
      {
          internal const int MaxPortNumber = 65535;
      }

      internal sealed class EmptyPlaceholder
      {
      }
  } // ConnectionOptionsBase
} // name space
