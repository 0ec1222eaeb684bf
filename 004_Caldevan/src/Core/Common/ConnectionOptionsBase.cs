/*
 * Holds one connection's options. A static table maps every accepted keyword and alias to a
 * canonical lowercase keyword, and parsed key/value pairs sit in a hashtable reached through the
 * string indexer. LoadSettings reads that hashtable and turns its strings into typed fields, using
 * DefaultValues for any key not given. Enumerated options go through the static Parse* helpers,
 * and booleans and integers go through GetBoolSetting and GetIntSetting. Each numeric field is
 * then range-checked, so a bad value throws at load time rather than later. Credentials can be
 * replaced afterwards with ApplyCredential and ClearCredential, and the static settingsLocked flag
 * decides for all instances whether a repeated key may overwrite an earlier value.
 */
namespace Core.Common {
	using System;
	using System.Collections;
	using System.Data.Common;
	using System.Globalization;
	using System.Security;

	internal abstract partial class ConnectionOptionsBase {
		internal const string RevisionMarker = "$Revision$";

		private string _accountingInformation;
		protected string applicationName;
		private CommonBulkLoadProtocol _bulkLoadProtocol;
		private string _clientHostName;
		private string _clientUser;
		private int _commonWorkArounds;
		private CommonConnectionPoolBehavior _connectionPoolBehavior;
		private bool _connectionReset;
		private int _connectionRetryCount;
		private int _connectionRetryDelay;
		private int _connectionTimeout;
		private string _defaultSchemaRestriction;
		private int _enableTrace;
		private bool _enableXa;
		private bool _enlist;
		private string _hostNameInCertificate;
		private int _initialCommandTimeout;
		private string _licensePath;
		private int _loadBalanceTimeout;
		private int _maxPoolSize;
		private CommonMaxPoolSizeBehavior _maxPoolSizeBehavior;
		private int _maxStatementCacheSize;
		private int _minPoolSize;
		private CommonParameterMode _parameterMode;
		/// <summary>
		/// ApplyCredential stores a read-only copy here and ClearCredential sets it to null; the
		/// Password property returns it as is.
		/// </summary>
		private SecureString _passwordSecure;
		private bool _persistSecurityInfo;
		protected bool pooling;
		private string _programId;
		protected bool reauthenticationEnabled;
		private CommonStatementCacheMode _statementCacheMode;
		private int _schemaCollectionTimeout;
		private string _serviceprincipalname;
		/// <summary>
		/// Read once in the static constructor from the executing assembly, and shared by
		/// AssemblyVersion and AssemblyShortVersion.
		/// </summary>
		static private Version _assemblyVersion;
		protected CommonSchemaOptions schemaOptions;
		private bool _showVsCollections;
		private int _socketReceiveBufferSize;
		private int _socketSendBufferSize;
		private bool _synchronizeConnection;
		private bool _tcpNoDelay;
		private string _traceFile;
		private int _transactionTimeout;
		private bool _useCurrentSchema;
		private bool _validateServerCertificate;
		private string _defaultName;
		private string _alternateDefaultName;
		/// <summary>
		/// Parsed key/value pairs keyed by canonical keyword, read and written here through the
		/// string indexer; a key that was never set reads as null.
		/// </summary>
		private Hashtable _parameters;
		/// <summary>
		/// Filled lazily by DemandPermission from GetPermissionSet, then reused for every later
		/// demand on this instance.
		/// </summary>
		private PermissionSet _permission;
		/// <summary>
		/// Static map shared by all instances: each canonical keyword maps to itself and each alias
		/// maps to its canonical keyword. Hashtable lookups are case-sensitive and every entry is
		/// written in lowercase, so a mixed-case lookup finds nothing.
		/// </summary>
		static private Hashtable _validKeywords;
		/// <summary>
		/// Static, so it affects every instance at once: while true, the indexer setter keeps the
		/// first value of a repeated key and silently drops any later ones.
		/// </summary>
		protected static bool settingsLocked;
		/// <summary>
		/// Fallback text for the schema options key, parsed by ParseSchemaOptions; "0" yields the
		/// value with no bits set. Because it is a protected static field rather than a constant,
		/// it can be reassigned, and that changes the default for every instance loaded afterwards.
		/// </summary>
		protected static string defaultSchemaOptions;
		/// <summary>
		/// Set to true by ApplyCredential.
		/// </summary>
		internal bool hasCredential;
		/// <summary>
		/// Returned by HasConstantCredentials; in this class only the parameterless constructor
		/// assigns it, and it assigns false.
		/// </summary>
		private bool _credentialsConst;
		private Exception _parseError;

		//
		// CONNECTION OPTIONS
		//
		internal sealed class KeywordNames {
			/// <summary>
			/// Canonical keywords, used as the keys under which parsed values are stored and looked
			/// up; all are lowercase with single spaces between words.
			/// </summary>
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

			/// <summary>
			/// Private, so the class serves only as a holder of constants.
			/// </summary>
			private KeywordNames() {
			}
		}


		//
		// CONNECTION OPTIONS DEFAULTS
		//
		internal sealed class DefaultValues {
			/// <summary>
			/// Defaults for options absent from the connection string. String defaults for
			/// enumerated options go through the same Parse* helpers as user input, so each must be
			/// a spelling those helpers accept.
			/// </summary>
			internal const string DefaultAccountingInfo = "";
			internal const string DefaultApplicationName = "";
			internal const string DefaultBulkLoadProtocol = "Auto";
			internal const string DefaultClientHostName = "";
			internal const string DefaultClientUser = "";
			internal const int DefaultCommonWorkArounds = 0;
			internal const string DefaultConnectionPoolBehavior = "LeastRecentlyUsed";
			internal const bool DefaultConnectionReset = false;
			internal const int DefaultConnectionRetryCount = 0;
			internal const int DefaultConnectionRetryDelay = 3;
			internal const int DefaultConnectionTimeout = 15;
			internal const string DefaultSchemaRestriction = "";
			internal const int DefaultEnableTrace = 0;
			internal const bool DefaultEnableXa = true;
			internal const bool DefaultEnlist = false;
			internal const string DefaultHostNameInCertificate = "";
			internal const int DefaultInitialCommandTimeout = 30;
			internal const string DefaultLicensePath = "";
			internal const int DefaultLoadBalanceTimeout = 0;
			internal const int DefaultMaxPoolSize = 100;
			internal const string DefaultMaxPoolSizeBehavior = "HardCap";
			internal const int DefaultMaxStatementCacheSize = 10;
			internal const int DefaultMinPoolSize = 0;
			internal const string DefaultParameterMode = "ANSI";
			internal const string DefaultPassword = "";
			internal const bool DefaultPersistSecurityInfo = false;
			internal const bool DefaultPooling = true;
			internal const string DefaultProgramId = "";
			internal const bool DefaultReauthenticationEnabled = false;
			internal const string DefaultStatementCacheMode = "ExplicitOnly";
			internal const int DefaultSchemaCollectionTimeout = 120;
			internal const string DefaultServicePrincipalName = "";
			internal const bool DefaultShowVsCollections = false;
			internal const int DefaultSocketReceiveBufferSize = 0;
			internal const int DefaultSocketSendBufferSize = 0;
			internal const bool DefaultSynchronizeConnection = false;
			internal const bool DefaultTcpNoDelay = true;
			internal const bool DefaultThrottleCollectionsData = true;
			internal const string DefaultTraceFile = "";
			/// <summary>
			/// -1 is a sentinel: LoadSettings replaces it with the connection timeout, so by
			/// default both values are 15.
			/// </summary>
			internal const int DefaultTransactionTimeout = -1;
			internal const bool DefaultUseCurrentSchema = false;
			internal const string DefaultUserId = "";
			internal const bool DefaultValidateServerCertificate = true;

			private DefaultValues() {
			}
		}


		//
		// CONNECTION OPTIONS MAXMIUM VALUE
		//
		internal sealed class LimitValues {
			internal const int MaxSocketBufferSize = 65535;

			public LimitValues() {
			}
		}

		/// <summary>
		/// Runs once, before the type is first used. It records the assembly version, resets the
		/// shared flags and builds the keyword table. Hashtable.Add throws on a duplicate key, so
		/// registering any keyword or alias twice makes type initialization fail and leaves the
		/// whole class unusable.
		/// </summary>
		static ConnectionOptionsBase()
		{
			_assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			settingsLocked = false;
			defaultSchemaOptions = "0";

			// Add the master list of valid keywords to which the aliases will be added.
			_validKeywords = new Hashtable();

			// Each canonical keyword maps to itself, so GetRegisteredKeyword returns it unchanged
			// when given it.
			RegisterKeyword(KeywordNames.AccountingInfoKey);
			RegisterKeyword(KeywordNames.ApplicationNameKey);
			RegisterKeyword(KeywordNames.BulkLoadProtocolKey);
			RegisterKeyword(KeywordNames.ClientHostNameKey);
			RegisterKeyword(KeywordNames.ClientUserKey);
			RegisterKeyword(KeywordNames.CommonWorkAroundsKey);
			RegisterKeyword(KeywordNames.ConnectionPoolBehaviorKey);
			RegisterKeyword(KeywordNames.ConnectionResetKey);
			RegisterKeyword(KeywordNames.ConnectionRetryCountKey);
			RegisterKeyword(KeywordNames.ConnectionRetryDelayKey);
			RegisterKeyword(KeywordNames.ConnectionTimeoutKey);
			RegisterKeyword(KeywordNames.DefaultSchemaRestrictionKey);
			RegisterKeyword(KeywordNames.EnableTraceKey);
			RegisterKeyword(KeywordNames.EnableXaKey);
			RegisterKeyword(KeywordNames.EnlistKey);
			RegisterKeyword(KeywordNames.HostNameInCertificateKey);
			RegisterKeyword(KeywordNames.InitialCommandTimeoutKey);
			RegisterKeyword(KeywordNames.LicensePathKey);
			RegisterKeyword(KeywordNames.LoadBalanceTimeoutKey);
			RegisterKeyword(KeywordNames.MaxNumberOfPoolsKey);
			RegisterKeyword(KeywordNames.MaxStatementCacheSizeKey);
			RegisterKeyword(KeywordNames.MaxPoolSizeKey);
			RegisterKeyword(KeywordNames.MaxPoolSizeBehaviorKey);
			RegisterKeyword(KeywordNames.MinPoolSizeKey);
			RegisterKeyword(KeywordNames.ParameterModeKey);
			RegisterKeyword(KeywordNames.PasswordKey);
			RegisterKeyword(KeywordNames.PersistSecurityInfoKey);
			RegisterKeyword(KeywordNames.PoolingKey);
			RegisterKeyword(KeywordNames.ProgramIdKey);
			RegisterKeyword(KeywordNames.ReauthenticationEnabledKey);
			RegisterKeyword(KeywordNames.StatementCacheModeKey);
			RegisterKeyword(KeywordNames.SchemaCollectionTimeoutKey);
			RegisterKeyword(KeywordNames.SchemaOptionsKey);
			RegisterKeyword(KeywordNames.ServicePrincipalNameKey);
			RegisterKeyword(KeywordNames.ShowVsCollectionsKey);
			RegisterKeyword(KeywordNames.SocketReceiveBufferSizeKey);
			RegisterKeyword(KeywordNames.SocketSendBufferSizeKey);
			RegisterKeyword(KeywordNames.SynchronizeConnectionKey);
			RegisterKeyword(KeywordNames.TcpNoDelayKey);
			RegisterKeyword(KeywordNames.ThrottleCollectionsDataKey);
			RegisterKeyword(KeywordNames.TraceFileKey);
			RegisterKeyword(KeywordNames.TransactionTimeoutKey);
			RegisterKeyword(KeywordNames.UseCurrentSchemaKey);
			RegisterKeyword(KeywordNames.UserIdKey);
			RegisterKeyword(KeywordNames.ValidateServerCertificateKey);

			// Synonyms
			RegisterAlias("connection lifetime",			KeywordNames.LoadBalanceTimeoutKey);
			// Each alias maps to a canonical keyword; for example, GetRegisteredKeyword("uid")
			// returns "user id".
			RegisterAlias("pwd",							KeywordNames.PasswordKey);
			RegisterAlias("uid",							KeywordNames.UserIdKey);
			RegisterAlias("metadata options",				KeywordNames.SchemaOptionsKey);
			RegisterAlias("metadataoptions",			KeywordNames.SchemaOptionsKey);
			RegisterAlias("maximum statement cache size",	KeywordNames.MaxStatementCacheSizeKey);
			RegisterAlias("maximumstatementcachesize",		KeywordNames.MaxStatementCacheSizeKey);

			// Space-free spellings of the canonical keywords, for example "maxpoolsize" mapping to
			// "max pool size". There is no such entry for "enable trace", "enable xa", "trace
			// file" or "max number of pools", so their space-free forms are not recognised.
			RegisterAlias("accountinginfo",				KeywordNames.AccountingInfoKey);
			RegisterAlias("applicationname",			KeywordNames.ApplicationNameKey);
			RegisterAlias("bulkloadprotocol",			KeywordNames.BulkLoadProtocolKey);
			RegisterAlias("clienthostname",				KeywordNames.ClientHostNameKey);
			RegisterAlias("clientuser",					KeywordNames.ClientUserKey);
			RegisterAlias("commonworkarounds",			KeywordNames.CommonWorkAroundsKey );
			RegisterAlias("connectionpoolbehavior",		KeywordNames.ConnectionPoolBehaviorKey );
			RegisterAlias("connectionreset",			KeywordNames.ConnectionResetKey );
			RegisterAlias("connectionretrycount",		KeywordNames.ConnectionRetryCountKey );
			RegisterAlias("connectionretrydelay",		KeywordNames.ConnectionRetryDelayKey );
			RegisterAlias("connectiontimeout",			KeywordNames.ConnectionTimeoutKey );
			RegisterAlias("defaultschemarestriction",	KeywordNames.DefaultSchemaRestrictionKey);
			RegisterAlias("hostnameincertificate",		KeywordNames.HostNameInCertificateKey );
			RegisterAlias("initialcommandtimeout",		KeywordNames.InitialCommandTimeoutKey );
			RegisterAlias("licensepath",				KeywordNames.LicensePathKey );
			RegisterAlias("loadbalancetimeout",			KeywordNames.LoadBalanceTimeoutKey);
			RegisterAlias("maxpoolsize",				KeywordNames.MaxPoolSizeKey );
			RegisterAlias("maxpoolsizebehavior",		KeywordNames.MaxPoolSizeBehaviorKey);
			RegisterAlias("maxstatementcachesize",		KeywordNames.MaxStatementCacheSizeKey );
			RegisterAlias("minpoolsize",				KeywordNames.MinPoolSizeKey );
			RegisterAlias("parametermode",				KeywordNames.ParameterModeKey );
			RegisterAlias("persistsecurityinfo",		KeywordNames.PersistSecurityInfoKey );
			RegisterAlias("programid",					KeywordNames.ProgramIdKey );
			RegisterAlias("reauthenticationenabled",	KeywordNames.ReauthenticationEnabledKey );
			RegisterAlias("statementcachemode",			KeywordNames.StatementCacheModeKey );
			RegisterAlias("schemacollectiontimeout",	KeywordNames.SchemaCollectionTimeoutKey);
			RegisterAlias("schemaoptions",				KeywordNames.SchemaOptionsKey );
			RegisterAlias("serviceprincipalname",		KeywordNames.ServicePrincipalNameKey );
			RegisterAlias("showvscollections",			KeywordNames.ShowVsCollectionsKey );
			RegisterAlias("socketreceivebuffersize",	KeywordNames.SocketReceiveBufferSizeKey );
			RegisterAlias("socketsendbuffersize",		KeywordNames.SocketSendBufferSizeKey );
			RegisterAlias("synchronizeconnection",		KeywordNames.SynchronizeConnectionKey );
			RegisterAlias("tcpnodelay",					KeywordNames.TcpNoDelayKey );
			RegisterAlias("throttlecollectionsdata",	KeywordNames.ThrottleCollectionsDataKey );
			RegisterAlias("transactiontimeout",			KeywordNames.TransactionTimeoutKey );
			RegisterAlias("usecurrentschema",			KeywordNames.UseCurrentSchemaKey);
			RegisterAlias("userid",						KeywordNames.UserIdKey );
			RegisterAlias("validateservercertificate",  KeywordNames.ValidateServerCertificateKey);
		}

		/// <summary>
		/// Adds a canonical keyword mapped to itself. It is protected and static, so derived types
		/// can extend the shared table, subject to the same no-duplicate rule of Hashtable.Add.
		/// </summary>
		protected static void RegisterKeyword(string x) {
			_validKeywords.Add(x, x);
		}

		/// <summary>
		/// Adds the alias given as the first argument, mapped to the canonical keyword x; the
		/// target is not checked against the registered keywords.
		/// </summary>
		protected static void RegisterAlias(string ignore, string x) {
			_validKeywords.Add(ignore, x);
		}

		/// <summary>
		/// Forwards to ParseParameterMode and gives the same result; with false as its second
		/// argument, the attribute only raises a compile-time warning for callers.
		/// </summary>
		[Obsolete("Use correct spelled ValidateParameterMode", false)]
		static internal CommonParameterMode ValidateParameterMode(string key) {
			return ParseParameterMode(key);
		}

		/// <summary>
		/// Lowercases the key with the invariant culture first, so matching ignores case under any
		/// current culture: "BindByName" and "NATIVEBYNAME" both give NativeByName. Any other text,
		/// including the empty string, throws.
		/// </summary>
		static internal CommonParameterMode ParseParameterMode(string key) {
			key = key.ToLower(CultureInfo.InvariantCulture);
			if (StringComparer.InvariantCulture.Equals(key, "ansi")) {
				return CommonParameterMode.ANSI;
			} else if (StringComparer.InvariantCulture.Equals(key, "bindbyname") || StringComparer.InvariantCulture.Equals(key, "nativebyname")) {
				return CommonParameterMode.NativeByName;
			} else if (StringComparer.InvariantCulture.Equals(key, "bindbyordinal") || StringComparer.InvariantCulture.Equals(key, "nativebyordinal")) {
				return CommonParameterMode.NativeByOrdinal;
			} else {
				throw CommonHelper.UnsupportedParameterMode();
			}
		}

		/// <summary>
		/// An exact "ExplicitOnly", which is the default, returns without calling Enum.Parse; any
		/// other text is parsed by name, ignoring case. Enum.Parse also accepts numeric text, so
		/// "7" returns (CommonStatementCacheMode)7 whether or not a member has that value; only
		/// unparsable text is reported as invalid.
		/// </summary>
		static internal CommonStatementCacheMode ParseStatementCacheMode(string key)  {
			if (key == "ExplicitOnly") {
				return CommonStatementCacheMode.ExplicitOnly;
			}
			try {
				return (CommonStatementCacheMode)Enum.Parse(typeof(CommonStatementCacheMode), key, true);
			} catch (ArgumentException) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.StatementCacheModeKey);
			}
		}

		/// <summary>
		/// Does not throw an option error: each check compares the key, ignoring case, with a
		/// member name from ToString. The checks run one after another with no else, so the last
		/// match wins, and text matching none of them, such as "random", stays LeastRecentlyUsed.
		/// </summary>
		static internal CommonConnectionPoolBehavior ParseConnectionPoolBehavior(string key)  {
			// Default for unprecedented values 
			CommonConnectionPoolBehavior mode = CommonConnectionPoolBehavior.LeastRecentlyUsed;
			if (key == "LeastRecentlyUsed") {
				return mode;
			}
			if (key.Equals(CommonConnectionPoolBehavior.Fifo.ToString(), StringComparison.OrdinalIgnoreCase) ||
				key.Equals(CommonConnectionPoolBehavior.LeastRecentlyUsed.ToString(), StringComparison.OrdinalIgnoreCase)) {
				mode = CommonConnectionPoolBehavior.LeastRecentlyUsed;
			}
			if (key.Equals(CommonConnectionPoolBehavior.Lifo.ToString(), StringComparison.OrdinalIgnoreCase) ||
				key.Equals(CommonConnectionPoolBehavior.MostRecentlyUsed.ToString(), StringComparison.OrdinalIgnoreCase)) {
				mode = CommonConnectionPoolBehavior.MostRecentlyUsed;
			}
			if (key.Equals(CommonConnectionPoolBehavior.MostFrequentlyUsed.ToString(), StringComparison.OrdinalIgnoreCase)) {
				mode = CommonConnectionPoolBehavior.MostFrequentlyUsed;
			}
			if (key.Equals(CommonConnectionPoolBehavior.LeastFrequentlyUsed.ToString(), StringComparison.OrdinalIgnoreCase)) {
				mode = CommonConnectionPoolBehavior.LeastFrequentlyUsed;
			}
			return mode;
		}

		/// <summary>
		/// Same shape as ParseStatementCacheMode: an exact "HardCap" takes the fast path, and other
		/// text goes to a case-insensitive Enum.Parse whose failures are reported against the max
		/// pool size behavior key.
		/// </summary>
		static internal CommonMaxPoolSizeBehavior ParseMaxPoolSizeBehavior(string key)  {
			if (key == "HardCap") {
				return CommonMaxPoolSizeBehavior.HardCap;
			}
			try {
				return (CommonMaxPoolSizeBehavior)Enum.Parse(typeof(CommonMaxPoolSizeBehavior), key, true);
			} catch (ArgumentException) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.MaxPoolSizeBehaviorKey);
			}
		}

		/// <summary>
		/// Same shape again: an exact "Auto" returns at once, and parse failures are reported
		/// against the bulk load protocol key.
		/// </summary>
		static internal CommonBulkLoadProtocol ParseBulkLoadProtocol(string key)  {
			if (key == "Auto") {
				return CommonBulkLoadProtocol.Auto;
			}
			try {
				return (CommonBulkLoadProtocol)Enum.Parse(typeof(CommonBulkLoadProtocol), key, true);
			} catch (ArgumentException) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.BulkLoadProtocolKey);
			}
		}

		/// <summary>
		/// Tries three forms in order: a decimal integer such as "5" (a leading sign is allowed, so
		/// "-1" sets every bit), a hex literal such as "0x1F" giving 31 (the prefix must be
		/// lowercase "0x"), then an enum name or comma-separated list of names, ignoring case. The
		/// numeric forms are cast without checking that their bits are defined.
		/// </summary>
		static internal CommonSchemaOptions ParseSchemaOptions(string key) {
			int iOptions;

			if (Int32.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out iOptions)) {
				return (CommonSchemaOptions)iOptions;
			}

			if (key.StartsWith("0x") && int.TryParse(key.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iOptions)) {
				return (CommonSchemaOptions)iOptions;
			}

			try {
				return (CommonSchemaOptions)Enum.Parse(typeof(CommonSchemaOptions), key, true);
			} catch (ArgumentException) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.SchemaOptionsKey);
			}
		}

		internal bool HasConstantCredentials {
			get { return _credentialsConst; }
		}
		internal Exception ParseError {
			get { return _parseError; }
		}

		private string _userID = string.Empty;

		/// <summary>
		/// Builds options without parsing anything; credentials start out as not constant.
		/// </summary>
		internal ConnectionOptionsBase() {
			_credentialsConst = false;
		}

		/// <summary>
		/// Parses at construction through the virtual SetConnectionString, so a derived override
		/// runs before the derived constructor body has set its own fields.
		/// </summary>
		internal ConnectionOptionsBase(string connectionString) {
			SetConnectionString(connectionString);
		}

		/// <summary>
		/// Virtual, so a derived type can replace how a connection string is applied; this version
		/// hands the string to Parse with null as the second argument.
		/// </summary>
		internal virtual void SetConnectionString(string connectionString) {
			Parse(connectionString, null);
		}

		/// <summary>
		/// Copies the password and seals the copy with MakeReadOnly, so later changes to the
		/// caller's SecureString do not reach these options and this copy cannot be altered.
		/// </summary>
		internal void ApplyCredential(CommonCredential credential) {
			_userID = credential.UserId;
			_passwordSecure = credential.Password.Copy();
			_passwordSecure.MakeReadOnly();
			hasCredential = true;
		}

		/// <summary>
		/// Resets the user id to empty and drops the stored password.
		/// </summary>
		internal void ClearCredential() {
			_userID = string.Empty;
			_passwordSecure = null;
		}

		/// <summary>
		/// Turns the stored strings into typed fields. Two conflict checks come first, so they fail
		/// before any field changes: "throttle collections data" cannot appear with "schema
		/// options", and "use current schema" cannot appear with "default schema restriction".
		/// Presence alone counts, whatever the values. Every field is then read with its default,
		/// and the range checks come last, so an out-of-range value throws only after all fields
		/// have been overwritten.
		/// </summary>
		protected virtual void LoadSettings() {
			object throttleCollectionLookup = this[KeywordNames.ThrottleCollectionsDataKey];
			if ((this[KeywordNames.SchemaOptionsKey] != null) && (throttleCollectionLookup != null)) {
				throw CommonHelper.SupersededOptionsCantCoexist(KeywordNames.ThrottleCollectionsDataKey, KeywordNames.SchemaOptionsKey);
			}

			string useCurrentSchemaLookup = this[KeywordNames.UseCurrentSchemaKey];
			object restrictionsLookup = this[KeywordNames.DefaultSchemaRestrictionKey];
			if ((useCurrentSchemaLookup != null) && (restrictionsLookup != null)) {
				throw CommonHelper.MutuallyExclusiveOptions(KeywordNames.UseCurrentSchemaKey, KeywordNames.DefaultSchemaRestrictionKey);
			}

			_accountingInformation			= GetSettingOrDefault(KeywordNames.AccountingInfoKey, DefaultValues.DefaultAccountingInfo);
			applicationName					= GetSettingOrDefault(KeywordNames.ApplicationNameKey, DefaultValues.DefaultApplicationName);
			// Enumerated options are parsed right away, so an invalid name throws here, before the
			// numeric range checks below.
			_bulkLoadProtocol				= ParseBulkLoadProtocol(GetSettingOrDefault(KeywordNames.BulkLoadProtocolKey, DefaultValues.DefaultBulkLoadProtocol));
			_clientHostName					= GetSettingOrDefault(KeywordNames.ClientHostNameKey, DefaultValues.DefaultClientHostName);
			_clientUser						= GetSettingOrDefault(KeywordNames.ClientUserKey, DefaultValues.DefaultClientUser);
			_commonWorkArounds				= GetIntSetting(KeywordNames.CommonWorkAroundsKey, DefaultValues.DefaultCommonWorkArounds);
			_connectionPoolBehavior			= ParseConnectionPoolBehavior(GetSettingOrDefault(KeywordNames.ConnectionPoolBehaviorKey, DefaultValues.DefaultConnectionPoolBehavior));
			_connectionReset				= GetBoolSetting(KeywordNames.ConnectionResetKey, DefaultValues.DefaultConnectionReset);
			_connectionRetryCount			= GetIntSetting(KeywordNames.ConnectionRetryCountKey, DefaultValues.DefaultConnectionRetryCount);
			_connectionRetryDelay			= GetIntSetting(KeywordNames.ConnectionRetryDelayKey, DefaultValues.DefaultConnectionRetryDelay);
			_connectionTimeout				= GetIntSetting(KeywordNames.ConnectionTimeoutKey, DefaultValues.DefaultConnectionTimeout);
			_defaultSchemaRestriction		= GetSettingOrDefault(KeywordNames.DefaultSchemaRestrictionKey, DefaultValues.DefaultSchemaRestriction);
			_enableTrace					= GetIntSetting(KeywordNames.EnableTraceKey, DefaultValues.DefaultEnableTrace);
			_enableXa						= GetBoolSetting(KeywordNames.EnableXaKey, DefaultValues.DefaultEnableXa);
			_enlist							= GetBoolSetting(KeywordNames.EnlistKey, DefaultValues.DefaultEnlist);
			_hostNameInCertificate			= GetSettingOrDefault(KeywordNames.HostNameInCertificateKey, DefaultValues.DefaultHostNameInCertificate);
			_initialCommandTimeout			= GetIntSetting(KeywordNames.InitialCommandTimeoutKey, DefaultValues.DefaultInitialCommandTimeout);
			_licensePath					= GetSettingOrDefault(KeywordNames.LicensePathKey, DefaultValues.DefaultLicensePath);
			_loadBalanceTimeout				= GetIntSetting(KeywordNames.LoadBalanceTimeoutKey, DefaultValues.DefaultLoadBalanceTimeout);
			_maxPoolSize					= GetIntSetting(KeywordNames.MaxPoolSizeKey, DefaultValues.DefaultMaxPoolSize);
			_maxPoolSizeBehavior			= ParseMaxPoolSizeBehavior(GetSettingOrDefault(KeywordNames.MaxPoolSizeBehaviorKey, DefaultValues.DefaultMaxPoolSizeBehavior));
			_maxStatementCacheSize			= GetIntSetting(KeywordNames.MaxStatementCacheSizeKey, DefaultValues.DefaultMaxStatementCacheSize);
			_minPoolSize					= GetIntSetting(KeywordNames.MinPoolSizeKey, DefaultValues.DefaultMinPoolSize);
			_parameterMode					= ParseParameterMode(GetSettingOrDefault(KeywordNames.ParameterModeKey, DefaultValues.DefaultParameterMode));
			_persistSecurityInfo			= GetBoolSetting(KeywordNames.PersistSecurityInfoKey, DefaultValues.DefaultPersistSecurityInfo);
			pooling							= GetBoolSetting(KeywordNames.PoolingKey, DefaultValues.DefaultPooling);
			_programId						= GetSettingOrDefault(KeywordNames.ProgramIdKey, DefaultValues.DefaultProgramId);
			reauthenticationEnabled			= GetBoolSetting(KeywordNames.ReauthenticationEnabledKey, DefaultValues.DefaultReauthenticationEnabled);
			_statementCacheMode				= ParseStatementCacheMode(GetSettingOrDefault(KeywordNames.StatementCacheModeKey, DefaultValues.DefaultStatementCacheMode));
			_schemaCollectionTimeout		= GetIntSetting(KeywordNames.SchemaCollectionTimeoutKey, DefaultValues.DefaultSchemaCollectionTimeout);
			schemaOptions					= ParseSchemaOptions(GetSettingOrDefault(KeywordNames.SchemaOptionsKey, defaultSchemaOptions));
			_serviceprincipalname			= GetSettingOrDefault(KeywordNames.ServicePrincipalNameKey, DefaultValues.DefaultServicePrincipalName);
			_showVsCollections				= GetBoolSetting(KeywordNames.ShowVsCollectionsKey, DefaultValues.DefaultShowVsCollections);
			_socketReceiveBufferSize		= GetIntSetting(KeywordNames.SocketReceiveBufferSizeKey, DefaultValues.DefaultSocketReceiveBufferSize);
			_socketSendBufferSize			= GetIntSetting(KeywordNames.SocketSendBufferSizeKey, DefaultValues.DefaultSocketSendBufferSize);
			_synchronizeConnection			= GetBoolSetting(KeywordNames.SynchronizeConnectionKey, DefaultValues.DefaultSynchronizeConnection);
			_tcpNoDelay						= GetBoolSetting(KeywordNames.TcpNoDelayKey, DefaultValues.DefaultTcpNoDelay);
			_traceFile						= GetSettingOrDefault(KeywordNames.TraceFileKey, DefaultValues.DefaultTraceFile);
			_transactionTimeout				= GetIntSetting(KeywordNames.TransactionTimeoutKey, DefaultValues.DefaultTransactionTimeout);
			_useCurrentSchema				= GetBoolSetting(KeywordNames.UseCurrentSchemaKey, DefaultValues.DefaultUseCurrentSchema);
			_validateServerCertificate		= GetBoolSetting(KeywordNames.ValidateServerCertificateKey, DefaultValues.DefaultValidateServerCertificate);

			// VALIDATE Public Options
			if (_commonWorkArounds < 0) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.CommonWorkAroundsKey);
			}
			// Timeouts must be zero or more, and zero passes these checks.
			if (_connectionTimeout < 0) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.ConnectionTimeoutKey);
			}
			if (_initialCommandTimeout < 0) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.InitialCommandTimeoutKey);
			}
			if (_schemaCollectionTimeout < 0) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.SchemaCollectionTimeoutKey);
			}
			// Load balance timeout must lie in 0..65535, so 65536 is rejected.
			if ((_loadBalanceTimeout < 0) || (_loadBalanceTimeout > 65535)) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.LoadBalanceTimeoutKey);
			}
			// Each pool must allow at least one connection: 0 is rejected here, although 0 is a
			// valid minimum.
			if (_maxPoolSize < 1) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.MaxPoolSizeKey);
			}
			if (_maxStatementCacheSize < 0) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.MaxStatementCacheSizeKey);
			}
			if (_minPoolSize < 0) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.MinPoolSizeKey);
			}
			// Runs after each bound has been checked on its own: min 20 with max 10 reports the
			// min/max error, while min -1 is reported earlier against the min pool size key.
			if (_maxPoolSize < _minPoolSize) {
				throw CommonHelper.InvalidMinMaxPoolSizeValues();
			}
			if (_connectionRetryCount < 0) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.ConnectionRetryCountKey);
			}
			// Both socket buffer sizes accept -1 and 0, the default; only values below -1 are
			// rejected.
			if (_socketReceiveBufferSize < -1) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.SocketReceiveBufferSizeKey);
			}
			if (_socketSendBufferSize < -1) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.SocketSendBufferSizeKey);
			}
			// -1 is the only negative transaction timeout allowed, because the next step reads it
			// as a request for the connection timeout.
			if (_transactionTimeout < -1) {
				throw CommonHelper.InvalidConnectionOptionValue(KeywordNames.TransactionTimeoutKey);
			}
			// Runs after the connection timeout has passed its check, so the copied value is never
			// negative; with "connection timeout=30" and no transaction timeout,
			// TransactionTimeout becomes 30.
			if (_transactionTimeout == -1) {
				// ConnectionTimeout is the default
				_transactionTimeout = _connectionTimeout;
			}
		}

		internal string GetDefaultName(bool useAlternate) {
			if (useAlternate) {
				return _alternateDefaultName;
			}
			return _defaultName;
		}

		// hashtable of parsed parameters
		internal string this[string key]  {
			// Hashtable returns null for a missing key, so null means the key was not given;
			// GetSettingOrDefault and the other getters rely on this.
			get { return (string)_parameters[key]; }
			// A first value for a key is added. A repeat of "authentication method" always throws,
			// naming the key in title case, whatever settingsLocked says. Any other repeat
			// replaces the old value unless settingsLocked is true, in which case the new value is
			// dropped without error.
			set {
				if (null == _parameters[key]) {
					_parameters.Add(key, value);
				}
				else if (key == "authentication method") {
					throw CommonHelper.CannotSpecifyOptionAgain(ToTitleCase(key));
				}
				else if (settingsLocked == false) {
					// Remove comes before Add because Hashtable.Add throws when the key already
					// exists.
					_parameters.Remove(key);
					_parameters.Add(key, value);
				}
			}
		}

		/// <summary>
		/// An empty string counts as given; only a missing key (null) yields the default.
		/// </summary>
		internal string GetSettingOrDefault(string key, string defaultValue) {
			string v = this[key];
			if (v == null) {
				return defaultValue;
			}
			return v;
		}

		/// <summary>
		/// Accepts true/yes and false/no in any letter case; anything else, such as "1" or "on",
		/// throws for this key. The text is compared exactly as stored, so " true" also throws.
		/// </summary>
		internal bool GetBoolSetting(string key, bool defaultValue)  {
			string v = this[key];
			if (v == null) {
				return defaultValue;
			}
			StringComparer ic = StringComparer.InvariantCultureIgnoreCase;
			if (ic.Equals(v, "true") || ic.Equals(v, "yes")) {
				return true;
			}
			if (ic.Equals(v, "false") || ic.Equals(v, "no")) {
				return false;
			}
			throw CommonHelper.InvalidConnectionOptionValue(key);
		}

		/// <summary>
		/// NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -5 " parses
		/// to -5. Both "1.5" (FormatException) and "2147483648" (OverflowException) are rethrown as
		/// an invalid-option error for this key, with the original exception passed along.
		/// </summary>
		internal int GetIntSetting(string key, int defaultValue) {
			string v = this[key];
			if (v == null) {
				return defaultValue;
			}
			try {
				NumberStyles ns = NumberStyles.Integer;
				return Int32.Parse(v, ns, CultureInfo.InvariantCulture);
			}
			catch (FormatException exc) {
				throw CommonHelper.InvalidConnectionOptionValue(key, exc);
			}
			catch (OverflowException exc) {
				throw CommonHelper.InvalidConnectionOptionValue(key, exc);
			}
		}

		/// <summary>
		/// Matches only the canonical "password", so an alias must already have been resolved; the
		/// method is virtual, so a derived type can add keys.
		/// </summary>
		virtual protected bool IsPasswordKey(string key) {
			if ("password" == key) {
				return true;
			}
			return false;
		}

		virtual protected bool IsUserIdKey(string key) {
			if ("user id" == key) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// The base version treats no key as hidden.
		/// </summary>
		virtual protected bool IsHiddenKey(string key) {
			return false;
		}

		/// <summary>
		/// The base version returns null; DemandPermission calls Demand on whatever this returns.
		/// </summary>
		protected internal virtual PermissionSet GetPermissionSet() {
			return null;
		}

		/// <summary>
		/// Builds the permission set once per instance and demands it on every call; Demand throws
		/// when the caller lacks the permissions.
		/// </summary>
		internal void DemandPermission() {
			if (null == _permission) {
				_permission = GetPermissionSet();
			}
			_permission.Demand();
		}

		/// <summary>
		/// Maps a keyword or alias to its canonical keyword. Null or empty input gives null, and so
		/// does any string not in the table, including a canonical keyword in other letter case
		/// such as "User ID".
		/// </summary>
		protected string GetRegisteredKeyword(string key) {
			if (string.IsNullOrEmpty(key)) {
				return null;
			}
			return (string)_validKeywords[key];
		}

		internal string AccountingInfo {
			get { return _accountingInformation; }
		}

		internal string ApplicationName {
			get { return applicationName; }
		}

		internal CommonBulkLoadProtocol BulkLoadProtocol {
			get { return _bulkLoadProtocol; }
		}

		internal string ClientHostName {
			get { return _clientHostName; }
		}

		internal string ClientUser {
			get { return _clientUser; }
		}

		internal int CommonWorkArounds {
			get { return _commonWorkArounds; }
		}

		internal CommonConnectionPoolBehavior ConnectionPoolBehavior {
			get { return _connectionPoolBehavior; }
		}

		internal bool ConnectionReset {
			get { return _connectionReset; }
		}

		internal int ConnectionRetryCount {
			get { return _connectionRetryCount; }
		}

		internal int ConnectionRetryDelay {
			get { return _connectionRetryDelay; }
		}

		internal int ConnectionTimeout {
			get { return _connectionTimeout; }
		}

		internal string DefaultSchemaRestriction {
			get { return _defaultSchemaRestriction; }
		}

		internal int EnableTrace {
			get { return _enableTrace;	}
		}

		/// <summary>
		/// Virtual, unlike most option properties, so a derived type can report a value other than
		/// the parsed one.
		/// </summary>
		internal virtual bool EnableXa {
			get { return _enableXa; }
		}

		internal virtual bool Enlist {
			get { return _enlist; }
		}

		internal string HostNameInCertificate {
			get { return _hostNameInCertificate; }
		}

		internal int InitialCommandTimeout {
			get { return _initialCommandTimeout; }
		}

		/// <summary>
		/// The base version always reports false, and this class has no keyword for it.
		/// </summary>
		internal virtual bool IntegratedSecurity {
			get { return false; }
		}

		internal string LicensePath {
			get { return _licensePath; }
		}

		internal int LoadBalanceTimeout {
			get { return _loadBalanceTimeout; }
		}

		internal int MaxPoolSize {
			get { return _maxPoolSize; }
		}

		internal CommonMaxPoolSizeBehavior MaxPoolSizeBehavior {
			get { return _maxPoolSizeBehavior; }
		}

		internal int MaxStatementCacheSize {
			get { return _maxStatementCacheSize; }
		}

		internal int MinPoolSize {
			get { return _minPoolSize; }
		}

		/// <summary>
		/// One of the two option properties with a setter, Pooling being the other, so the value
		/// can be changed after LoadSettings; a later LoadSettings overwrites it.
		/// </summary>
		internal CommonParameterMode ParameterMode {
			get { return _parameterMode; }
			set { _parameterMode = value; }
		}

		internal SecureString Password {
			get { return _passwordSecure; }
		}

		internal bool PersistSecurityInfo {
			get { return _persistSecurityInfo; }
		}

		internal bool Pooling {
			get { return pooling; }
			set { pooling = value; }
		}

		internal string ProgramId {
			get { return _programId; }
		}

		internal CommonStatementCacheMode StatementCacheMode {
			get { return _statementCacheMode; }
		}

		internal int SchemaCollectionTimeout {
			get { return _schemaCollectionTimeout; }
		}

		internal CommonSchemaOptions SchemaOptions {
			get { return schemaOptions; }
		}

		internal string ServicePrincipalName {
			get { return _serviceprincipalname; }
		}

		/// <summary>
		/// True only when every bit of option is set: with options 0x5, option 0x4 gives true and
		/// 0x6 gives false, and option 0 is always true.
		/// </summary>
		internal bool HasSchemaOption(CommonSchemaOptions option) {
			return option == (option & schemaOptions);
		}

		internal int SocketReceiveBufferSize {
			get { return _socketReceiveBufferSize; }
		}

		internal int SocketSendBufferSize {
			get { return _socketSendBufferSize; }
		}

		internal string TraceFile {
			get { return _traceFile; }
		}

		internal int TransactionTimeout {
			get { return _transactionTimeout; }
		}

		internal string UserId {
			get { return _userID; }
		}

		internal static string AssemblyVersion {
			get { return _assemblyVersion.ToString(); }
		}

		internal static string AssemblyShortVersion {
			get { return _assemblyVersion.Major + "." + _assemblyVersion.Minor; }
		}

		/// <summary>
		/// Uppercases the first character and the character after each space, so "authentication
		/// method" becomes "Authentication Method"; the indexer uses it to name a repeated key in
		/// its error.
		/// </summary>
		private string ToTitleCase(string propertyName) {
			char[] titleCaseInCharArray = propertyName.ToCharArray();
			titleCaseInCharArray[0] = char.ToUpper(titleCaseInCharArray[0]);
			for (int index = 1; index < titleCaseInCharArray.Length; index++) {
				if (titleCaseInCharArray[index] == ' ') {
					index++;
					titleCaseInCharArray[index] = char.ToUpper(titleCaseInCharArray[index]);
				}
			}

			return (new string(titleCaseInCharArray));
		}
	}
}
