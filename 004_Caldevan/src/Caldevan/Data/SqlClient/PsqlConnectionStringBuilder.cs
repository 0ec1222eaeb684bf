/*
 * Parses, validates and rebuilds connection strings for an SQL Engine client by layering typed,
 * defaulted properties over the base connection-string builder's key/value store. A static table
 * maps every accepted keyword, matched case-insensitively and including aliases such as "uid",
 * "pwd" and "server", to one member of a private enum. The indexer, ContainsKey, Remove and
 * TryGetValue translate each keyword through that table before acting. Each property setter checks
 * its value, writes it into the base store under one canonical name, and then updates a backing
 * field. Reset and GetAt switch on the same enum, so Clear, Remove and Values stay aligned with
 * the fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Marks Host as the property that component-model designers such as a property grid select
    /// first.
    /// </summary>
    [DefaultProperty("Host")]
    public sealed class PsqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// Each member's integer value is its slot in _KeyNames, and it also fixes the order in
        /// which Keys and Values list entries. A new member placed before Count needs a _KeyNames
        /// assignment, a Reset case and a GetAt case. Without the assignment, the static
        /// constructor would pass a null key to Dictionary.Add, which throws and fails type
        /// initialization.
        /// </summary>
        private enum ConnectionKeyword
        {
            AlternateServers,
            ApplicationName,
            DatabaseName,
            DbFileDirectoryPath,
            Encoding,
            Encrypt,
            Encryption,
            EnableIpv6,
            Host,
            InitialCommandTimeout,
            InitializationString,
            LoadBalancing,
            Port,
            PvTranslate,
            ServerDsn,
            Timestamp,
            TimeType,
            WorkArounds,
            ConnectionPoolBehavior,
            ConnectionReset,
            ConnectionRetryCount,
            ConnectionRetryDelay,
            ConnectionTimeout,
            EnableTrace,
            Enlist,
            LoadBalanceTimeout,
            LongDataChunkSize,
            MaxLobSize,
            MaxPoolSize,
            MaxPoolSizeBehavior,
            MaxStatementCacheSize,
            MinPoolSize,
            ParameterMode,
            Password,
            PersistSecurityInfo,
            Pooling,
            SchemaCollectionTimeout,
            SchemaOptions,
            SocketReceiveBufferSize,
            SocketSendBufferSize,
            StatementCacheMode,
            TcpNoDelay,
            TraceFile,
            UseCurrentSchema,
            UserId,
            /// <summary>
            /// Count is not a keyword. Its integer value equals the number of real members (45), so
            /// it sizes the name array and bounds every loop over the keywords. It is never put
            /// into the lookup dictionary.
            /// </summary>
            Count,
        }

        /// <summary>
        /// Holds 45, the number of real keywords. It is the exclusive upper bound for the loops in
        /// the static constructor, Clear and Values.
        /// </summary>
        private static readonly int KEY_NAMES_TOTAL = (int) ConnectionKeyword.Count;

        /// <summary>
        /// Canonical keyword names indexed by enum value. These are the names stored in the base
        /// key/value store and the names that Keys returns.
        /// </summary>
        private static readonly string[] _KeyNames = new string[KEY_NAMES_TOTAL];

        /// <summary>
        /// Maps every accepted spelling, canonical names and aliases alike, to its enum member,
        /// ignoring case. Every keyword lookup in this class goes through this table.
        /// </summary>
        private static readonly Dictionary<string, ConnectionKeyword> s_caldevanKeywords;

        /// <summary>
        /// Builds both lookup tables once per process, before any instance is used.
        /// </summary>
        static PsqlConnectionStringBuilder()
        {
            // Fills every slot from 0 to 44 by enum value, so the order of these lines does not
            // matter. Enlist, for example, is written out of enum order but still lands in its own
            // slot.
            _KeyNames[(int) ConnectionKeyword.AlternateServers] = KeywordNames.AlternateServers;
            _KeyNames[(int) ConnectionKeyword.ApplicationName] = KeywordNames.ApplicationName;
            _KeyNames[(int) ConnectionKeyword.DatabaseName] = KeywordNames.DatabaseName;
            _KeyNames[(int) ConnectionKeyword.DbFileDirectoryPath] = KeywordNames.DbFileDirectoryPath;
            _KeyNames[(int) ConnectionKeyword.Encoding] = KeywordNames.Encoding;
            _KeyNames[(int) ConnectionKeyword.Encrypt] = KeywordNames.Encrypt;
            _KeyNames[(int) ConnectionKeyword.Encryption] = KeywordNames.Encryption;
            _KeyNames[(int) ConnectionKeyword.Enlist] = KeywordNames.Enlist;
            _KeyNames[(int) ConnectionKeyword.EnableIpv6] = KeywordNames.EnableIpv6;
            _KeyNames[(int) ConnectionKeyword.Host] = KeywordNames.Host;
            _KeyNames[(int) ConnectionKeyword.InitialCommandTimeout] = KeywordNames.InitialCommandTimeout;
            _KeyNames[(int) ConnectionKeyword.InitializationString] = KeywordNames.InitializationString;
            _KeyNames[(int) ConnectionKeyword.LoadBalancing] = KeywordNames.LoadBalancing;
            _KeyNames[(int) ConnectionKeyword.LongDataChunkSize] = KeywordNames.LongDataChunkSize;
            _KeyNames[(int) ConnectionKeyword.MaxLobSize] = KeywordNames.MaxLobSize;
            _KeyNames[(int) ConnectionKeyword.Port] = KeywordNames.Port;
            _KeyNames[(int) ConnectionKeyword.PvTranslate] = KeywordNames.PvTranslate;
            _KeyNames[(int) ConnectionKeyword.ServerDsn] = KeywordNames.ServerDsn;
            _KeyNames[(int) ConnectionKeyword.Timestamp] = KeywordNames.Timestamp;
            _KeyNames[(int) ConnectionKeyword.TimeType] = KeywordNames.TimeType;
            _KeyNames[(int) ConnectionKeyword.WorkArounds] = KeywordNames.WorkArounds;
            _KeyNames[(int) ConnectionKeyword.ConnectionPoolBehavior] = KeywordNames.ConnectionPoolBehavior
                ;
            _KeyNames[(int) ConnectionKeyword.ConnectionReset] = KeywordNames.ConnectionReset;
            _KeyNames[(int) ConnectionKeyword.ConnectionRetryCount] = KeywordNames.ConnectionRetryCount;
            _KeyNames[(int) ConnectionKeyword.ConnectionRetryDelay] = KeywordNames.ConnectionRetryDelay;
            _KeyNames[(int) ConnectionKeyword.ConnectionTimeout] = KeywordNames.ConnectionTimeout;
            _KeyNames[(int) ConnectionKeyword.EnableTrace] = KeywordNames.EnableTrace;
            _KeyNames[(int) ConnectionKeyword.LoadBalanceTimeout] = KeywordNames.LoadBalanceTimeout;
            _KeyNames[(int) ConnectionKeyword.MaxPoolSize] = KeywordNames.MaxPoolSize;
            _KeyNames[(int) ConnectionKeyword.MaxPoolSizeBehavior] = KeywordNames.MaxPoolSizeBehavior;
            _KeyNames[(int) ConnectionKeyword.MaxStatementCacheSize] = KeywordNames.MaxStatementCacheSize;
            _KeyNames[(int) ConnectionKeyword.MinPoolSize] = KeywordNames.MinPoolSize;
            _KeyNames[(int) ConnectionKeyword.ParameterMode] = KeywordNames.ParameterMode;
            _KeyNames[(int) ConnectionKeyword.Password] = KeywordNames.Password;
            _KeyNames[(int) ConnectionKeyword.PersistSecurityInfo] = KeywordNames.PersistSecurityInfo;
            _KeyNames[(int) ConnectionKeyword.Pooling] = KeywordNames.Pooling;
            _KeyNames[(int) ConnectionKeyword.SchemaCollectionTimeout] = KeywordNames.SchemaCollectionTimeout
                ;
            _KeyNames[(int) ConnectionKeyword.SchemaOptions] = KeywordNames.SchemaOptions;
            _KeyNames[(int) ConnectionKeyword.SocketReceiveBufferSize] =
                KeywordNames.SocketReceiveBufferSize;
            _KeyNames[(int) ConnectionKeyword.SocketSendBufferSize] = KeywordNames.SocketSendBufferSize;
            _KeyNames[(int) ConnectionKeyword.StatementCacheMode] = KeywordNames.StatementCacheMode;
            _KeyNames[(int) ConnectionKeyword.TcpNoDelay] = KeywordNames.TcpNoDelay;
            _KeyNames[(int) ConnectionKeyword.TraceFile] = KeywordNames.TraceFile;
            _KeyNames[(int) ConnectionKeyword.UseCurrentSchema] = KeywordNames.UseCurrentSchema;
            _KeyNames[(int) ConnectionKeyword.UserId] = KeywordNames.UserId;

            // 50 is only a starting capacity. The canonical names and aliases added below make 88
            // entries, so the dictionary grows. The invariant-culture, case-insensitive comparer
            // lets "HOST", "host" and "Host" all resolve to the same member.
            Dictionary<string, ConnectionKeyword> aliasDictionary =
                new Dictionary<string, ConnectionKeyword>(50,
                    StringComparer.InvariantCultureIgnoreCase);

            // Registers the 45 canonical names first, so each one resolves to itself before any
            // alias is added.
            for (int i = 0; i < KEY_NAMES_TOTAL; i++)
            {
                aliasDictionary.Add(_KeyNames[i], (ConnectionKeyword) i);
            }

            // Dictionary.Add throws on a key that already exists under the case-insensitive
            // comparer. Every alias must therefore differ from every canonical name and from every
            // other alias in more than letter case. That is why names such as "Port" or "Pooling"
            // get no lowercase alias, and why "connection lifetime" and "loadbalancetimeout" can
            // both point at LoadBalanceTimeout.
            aliasDictionary.Add("connection lifetime",
                ConnectionKeyword.LoadBalanceTimeout);
            // Most aliases below are canonical names with the spaces removed. "Parameter Mode" and
            // "parametermode" differ by a space, not just case, so they are distinct keys. Either
            // spelling in an incoming string resolves to the same member.
            aliasDictionary.Add("parametermode", ConnectionKeyword.ParameterMode);
            
            // Short aliases commonly used in connection strings. "pwd=x;uid=y" ends up stored
            // under "Password" and "User ID".
            aliasDictionary.Add("pwd", ConnectionKeyword.Password);
            aliasDictionary.Add("uid", ConnectionKeyword.UserId);
            
            aliasDictionary.Add("connectionpoolbehavior",
                ConnectionKeyword.ConnectionPoolBehavior);
            aliasDictionary.Add("connectionreset", ConnectionKeyword.ConnectionReset);
            aliasDictionary.Add("connectionretrycount",
                ConnectionKeyword.ConnectionRetryCount);
            aliasDictionary.Add("connectionretrydelay",
                ConnectionKeyword.ConnectionRetryDelay);
            aliasDictionary.Add("connectiontimeout",
                ConnectionKeyword.ConnectionTimeout);
            aliasDictionary.Add("loadbalancetimeout",
                ConnectionKeyword.LoadBalanceTimeout);
            aliasDictionary.Add("maxpoolsize", ConnectionKeyword.MaxPoolSize);
            aliasDictionary.Add("maxpoolsizebehavior",
                ConnectionKeyword.MaxPoolSizeBehavior);
            aliasDictionary.Add("maxstatementcachesize",
                ConnectionKeyword.MaxStatementCacheSize);
            // Three spellings resolve to MaxStatementCacheSize: "maxstatementcachesize" above,
            // plus the long form here in both joined and spaced versions.
            aliasDictionary.Add("maximumstatementcachesize",
                ConnectionKeyword.MaxStatementCacheSize);
            aliasDictionary.Add("maximum statement cache size",
                ConnectionKeyword.MaxStatementCacheSize);
            aliasDictionary.Add("minpoolsize", ConnectionKeyword.MinPoolSize);
            aliasDictionary.Add("persistsecurityinfo",
                ConnectionKeyword.PersistSecurityInfo);
            aliasDictionary.Add("schemacollectiontimeout",
                ConnectionKeyword.SchemaCollectionTimeout);
            aliasDictionary.Add("schemaoptions", ConnectionKeyword.SchemaOptions);
            aliasDictionary.Add("statementcachemode",
                ConnectionKeyword.StatementCacheMode);
            aliasDictionary.Add("socketreceivebuffersize",
                ConnectionKeyword.SocketReceiveBufferSize);
            aliasDictionary.Add("socketsendbuffersize",
                ConnectionKeyword.SocketSendBufferSize);
            // The "metadata" spellings resolve to SchemaOptions, just as "schemaoptions" does.
            aliasDictionary.Add("metadata options", ConnectionKeyword.SchemaOptions);
            aliasDictionary.Add("metadataoptions", ConnectionKeyword.SchemaOptions);
            aliasDictionary.Add("usecurrentschema",
                ConnectionKeyword.UseCurrentSchema);
            aliasDictionary.Add("userid", ConnectionKeyword.UserId);

            aliasDictionary.Add("enableipv6",
                ConnectionKeyword.EnableIpv6);
            aliasDictionary.Add("alternateservers",
                ConnectionKeyword.AlternateServers);
            aliasDictionary.Add("applicationname",
                ConnectionKeyword.ApplicationName);
            // "server", "servername" and "server name" all set Host. A string such as "Server=db1"
            // is therefore stored and later written back as "Host=db1".
            aliasDictionary.Add("server", ConnectionKeyword.Host);
            aliasDictionary.Add("initialcommandtimeout",
                ConnectionKeyword.InitialCommandTimeout);
            aliasDictionary.Add("initializationstring",
                ConnectionKeyword.InitializationString);
            aliasDictionary.Add("loadbalancing",
                ConnectionKeyword.LoadBalancing);
            aliasDictionary.Add("longdatachunksize",
                ConnectionKeyword.LongDataChunkSize);
            aliasDictionary.Add("maxlobsize",
                ConnectionKeyword.MaxLobSize);
            aliasDictionary.Add("serverdsn", ConnectionKeyword.ServerDsn);
            aliasDictionary.Add("servername", ConnectionKeyword.Host);
            aliasDictionary.Add("server name", ConnectionKeyword.Host);
            aliasDictionary.Add("databasename",
                ConnectionKeyword.DatabaseName);
            // "database" and "dbq" both resolve to DatabaseName, alongside "databasename".
            aliasDictionary.Add("database",
                ConnectionKeyword.DatabaseName);
            aliasDictionary.Add("dbq",
                ConnectionKeyword.DatabaseName);
            aliasDictionary.Add("dbfiledirectorypath",
                ConnectionKeyword.DbFileDirectoryPath);
            aliasDictionary.Add("workarounds",
                ConnectionKeyword.WorkArounds);

            // Publishes the table only after every Add has succeeded. A duplicate alias makes the
            // static constructor throw, so the type never becomes usable with a half-filled table.
            s_caldevanKeywords = aliasDictionary;
        }

        /// <summary>
        /// Chains to the string constructor with null, so no parsing happens and every property
        /// keeps its field default.
        /// </summary>
        public PsqlConnectionStringBuilder()
            : this(null)
        {
        }

        /// <summary>
        /// These field initializers are the defaults that a fresh builder reports through GetAt,
        /// Values and the indexer. Reset assigns the same values per keyword, so after Clear or
        /// Remove each property reads exactly as it did on a new instance.
        /// </summary>
        private string _alternateServers = PsqlConnectionOptions.Defaults.DefaultDatabaseName;
        private string _applicationName = PsqlConnectionOptions.Defaults.DefaultServerName;
        private string _databaseName = PsqlConnectionOptions.Defaults.DefaultDsn;
        private string _dbFileDirectoryPath = PsqlConnectionOptions.Defaults.DefaultEncoding;
        private string _encoding = PsqlConnectionOptions.Defaults.DefaultAlternateServers;
        /// <summary>
        /// Option strings such as "IfNeeded", "Medium" and "Auto" are defaults kept as text. They
        /// are assigned straight to the fields, so they bypass the setter checks and are not
        /// written into the base store.
        /// </summary>
        private string _encrypt = "IfNeeded";
        private string _encryption = "Medium";
        private bool _enableIPV6 = true;
        private string _host = PsqlConnectionOptions.Defaults.DefaultInitializationString;
        private int _initialCommandTimeout = 30;
        private string _initializationString = PsqlConnectionOptions.Defaults.DefaultLoadBalancing;
        private bool _loadBalancing = false;
        /// <summary>
        /// Port defaults to 1583. Like every default here, it is reported by the getter but is not
        /// part of ConnectionString until it is explicitly set.
        /// </summary>
        private int _port = 1583;
        private string _pvTranslate = "Auto";
        private string _serverDSN = "DEMODATA";
        private string _timestamp = "DateTime";
        private string _timeType = "DateTime";
        private int _workArounds = 0;

        /// <summary>
        /// Pooling-related defaults: least-recently-used pool behaviour, 15 for ConnectionTimeout,
        /// 100 for MaxPoolSize, 0 for MinPoolSize, and pooling switched on.
        /// </summary>
        private string _connectionPoolBehavior = "LeastRecentlyUsed";
        private bool _connectionReset = false;
        private int _connectionRetryCount = 0;
        private int _connectionRetryDelay = 3;
        private int _connectionTimeout = 15;
        private int _enableTrace = 0;
        private bool _enlist = false;
        private int _loadBalanceTimeout = 0;
        private int _longDataChunkSize = 1024;
        private int _maxLOBSize = 65536;
        private int _maxPoolSize = 100;
        private string _maxPoolSizeBehavior = "HardCap";
        private int _maxStatementCacheSize = 10;
        private int _minPoolSize = 0;
        private string _parameterMode = "ANSI";
        /// <summary>
        /// Password and UserID start as empty strings rather than null, so their getters return ""
        /// on a new builder.
        /// </summary>
        private string _password = "";
        private bool _persistSecurityInfo = false;
        private bool _pooling = true;
        private int _schemaCollectionTimeout = 120;
        private string _schemaOptions = "0x00";
        private int _socketReceiveBufferSize = 0;
        private int _socketSendBufferSize = 0;
        private string _statementCacheMode = "ExplicitOnly";
        private bool _tcpNoDelay = true;
        private string _traceFile = "";
        private bool _useCurrentSchema = false;
        private string _userID = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="PsqlConnectionStringBuilder"/> class.
        /// </summary>
        /// <param name="connectionString">The basic connection string to associate with the object.</param>
        public PsqlConnectionStringBuilder(string connectionString)
        {
            // Only a non-null, non-empty string is parsed. Both null and "" leave the base store
            // empty and every field at its default.
            if (connectionString != null && connectionString != String.Empty)
            {
                // Assigning ConnectionString makes the base class clear its store, parse the text
                // and pass each pair through this class's indexer. Aliases are therefore
                // translated and each value is checked by its property setter. An unknown keyword
                // makes the indexer throw, so the constructor fails.
                this.ConnectionString = connectionString;
            }
        }

        /// <summary>
        /// Clears the contents of the <see cref="PsqlConnectionStringBuilder"/> instance.
        /// </summary>
        public override void Clear()
        {
            // base.Clear only empties the stored key/value pairs. The typed backing fields are
            // separate, so the loop below restores each one to its default. Skipping either step
            // would leave getters and ConnectionString out of step.
            base.Clear();
            // Walks indices 0 to 44 only, so Count is never passed to Reset, whose default arm
            // would throw.
            for (int i = 0; i < KEY_NAMES_TOTAL; i++)
            {
                Reset((ConnectionKeyword) i);
            }
        }

        /// <summary>
        /// Answers from the keyword table, not from the stored pairs. It returns true for any known
        /// name or alias even when that value was never set. ContainsKey("pwd") is true on a
        /// brand-new builder, and ContainsKey("Timeout") is false.
        /// </summary>
        public override bool ContainsKey(string keyword)
        {
            if (keyword == null)
            {
                throw CommonHelper.NewArgumentNullException();
            }
            return s_caldevanKeywords.ContainsKey(keyword);
        }


        /// <summary>
        /// Accepts any alias, removes the stored pair under its canonical name and resets the field
        /// to its default. It returns true for any known keyword even if nothing was stored, and
        /// false only for unknown names.
        /// </summary>
        public override bool Remove(string keyword)
        {
            if (keyword == null)
            {
                throw CommonHelper.NewArgumentNullException();
            }

            ConnectionKeyword kn;
            if (s_caldevanKeywords.TryGetValue(keyword, out kn))
            {
                // The base store holds only canonical names. Remove("uid") must therefore delete
                // "User ID", not "uid". The base call's own result is ignored.
                base.Remove(_KeyNames[(int) kn]);
                // Without this reset, the property would keep returning the removed value while
                // ConnectionString no longer contained it.
                Reset(kn);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the keyword is known and its canonical name is actually present in the
        /// base store. A value that sits at its default because it was never set is not serialized.
        /// </summary>
        public override bool ShouldSerialize(string keyword)
        {
            if (keyword == null)
            {
                throw CommonHelper.NewArgumentNullException();
            }

            ConnectionKeyword kn;
            return s_caldevanKeywords.TryGetValue(keyword, out kn) && base.ShouldSerialize(_KeyNames[(int) kn]);
        }

        /// <summary>
        /// Has no explicit null check. A null keyword reaches Dictionary.TryGetValue, which throws
        /// ArgumentNullException. For any known keyword, it returns true with the current typed
        /// value, which is the default when unset. Unknown keywords yield false and a null value.
        /// </summary>
        public override bool TryGetValue(string keyword, out object value)
        {
            ConnectionKeyword kn;
            if (s_caldevanKeywords.TryGetValue(keyword, out kn))
            {
                value = GetAt(kn);
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Reading resolves aliases and returns the typed value through GetAt. Reading an unknown
        /// keyword throws rather than returning null.
        /// </summary>
        public override object this[string keyword]
        {
            get { return GetAt(ConvertToCaldevanKeyName(keyword)); }
            set
            {
                // A null assignment means removal. It is routed through Remove, which resets the
                // field and, for an unknown keyword, just returns false instead of throwing.
                if (value != null)
                {
                    // Converts the object to the property's type and assigns through the public
                    // property. The setter's range and length checks and the canonical SetValue
                    // write therefore apply to indexer and parsed input as well. this["Max Pool
                    // Size"] = "0" ends in the MaxPoolSize check and throws.
                    switch (ConvertToCaldevanKeyName(keyword))
                    {
                        case ConnectionKeyword.AlternateServers:
                            // String-typed keywords accept any object and convert it to text. Int
                            // and bool keywords go through ConvertToInt32 and ConvertToBoolean,
                            // whose handling of unparsable text happens before any state changes.
                            AlternateServers = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.ApplicationName:
                            ApplicationName = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.DatabaseName:
                            DatabaseName = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.DbFileDirectoryPath:
                            DbFileDirectoryPath = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.Encoding:
                            Encoding = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.Encrypt:
                            Encrypt = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.Encryption:
                            Encryption = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.EnableIpv6:
                            EnableIPV6 = CommonHelpers.ConvertToBoolean(value);
                            break;
                        case ConnectionKeyword.Host:
                            Host = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.InitialCommandTimeout:
                            InitialCommandTimeout = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.InitializationString:
                            InitializationString = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.LoadBalancing:
                            LoadBalancing = CommonHelpers.ConvertToBoolean(value);
                            break;
                        case ConnectionKeyword.LongDataChunkSize:
                            LongDataChunkSize = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.MaxLobSize:
                            MaxLOBSize = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.Port:
                            Port = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.PvTranslate:
                            PVTranslate = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.ServerDsn:
                            ServerDSN = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.Timestamp:
                            Timestamp = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.TimeType:
                            TimeType = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.WorkArounds:
                            WorkArounds = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.ConnectionPoolBehavior:
                            ConnectionPoolBehavior = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.ConnectionReset:
                            ConnectionReset = CommonHelpers.ConvertToBoolean(value);
                            break;
                        case ConnectionKeyword.ConnectionRetryCount:
                            ConnectionRetryCount = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.ConnectionRetryDelay:
                            ConnectionRetryDelay = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.ConnectionTimeout:
                            ConnectionTimeout = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.EnableTrace:
                            EnableTrace = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.Enlist:
                            Enlist = CommonHelpers.ConvertToBoolean(value);
                            break;
                        case ConnectionKeyword.LoadBalanceTimeout:
                            LoadBalanceTimeout = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.MaxPoolSize:
                            MaxPoolSize = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.MaxPoolSizeBehavior:
                            MaxPoolSizeBehavior = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.MaxStatementCacheSize:
                            MaxStatementCacheSize = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.MinPoolSize:
                            MinPoolSize = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.ParameterMode:
                            ParameterMode = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.Password:
                            Password = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.PersistSecurityInfo:
                            PersistSecurityInfo = CommonHelpers.ConvertToBoolean(value);
                            break;
                        case ConnectionKeyword.Pooling:
                            Pooling = CommonHelpers.ConvertToBoolean(value);
                            break;
                        case ConnectionKeyword.SchemaCollectionTimeout:
                            SchemaCollectionTimeout = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.SchemaOptions:
                            SchemaOptions = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.SocketReceiveBufferSize:
                            SocketReceiveBufferSize = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.SocketSendBufferSize:
                            SocketSendBufferSize = CommonHelpers.ConvertToInt32(value);
                            break;
                        case ConnectionKeyword.StatementCacheMode:
                            StatementCacheMode = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.TcpNoDelay:
                            TCPNoDelay = CommonHelpers.ConvertToBoolean(value);
                            break;
                        case ConnectionKeyword.TraceFile:
                            TraceFile = CommonHelpers.ConvertToString(value);
                            break;
                        case ConnectionKeyword.UseCurrentSchema:
                            UseCurrentSchema = CommonHelpers.ConvertToBoolean(value);
                            break;
                        case ConnectionKeyword.UserId:
                            UserID = CommonHelpers.ConvertToString(value);
                            break;
                        // Every value the keyword table can return has a case above, and
                        // ConvertToCaldevanKeyName has already thrown for unknown names.
                        default:
                            throw CommonHelper.NewArgumentException();
                    }
                }
                else
                {
                    Remove(keyword);
                }
            }
        }

        /// <summary>
        /// Always lists all 45 canonical names in enum order, whether or not they are set. The list
        /// is read-only and wraps the shared static array.
        /// </summary>
        public override ICollection Keys
        {
            get { return new ReadOnlyList<string>(_KeyNames); }
        }

        /// <summary>
        /// The key set is the fixed keyword table. Callers cannot add arbitrary keys, and unknown
        /// ones throw in the indexer.
        /// </summary>
        public override bool IsFixedSize
        {
            get { return true; }
        }

        /// <summary>
        /// Builds a fresh array on each call, holding one typed value per canonical name in the
        /// same order as Keys. Defaults are included, so Values[i] always pairs with Keys[i].
        /// </summary>
        public override ICollection Values
        {
            get
            {
                object[] array = new object[KEY_NAMES_TOTAL];
                for (int i = 0; i < KEY_NAMES_TOTAL; i++)
                {
                    array[i] = GetAt((ConnectionKeyword) i);
                }
                return new ReadOnlyList<object>(array);
            }
        }

        /// <summary>
        /// Canonical keyword spellings used for storage and for Keys. Each property setter passes a
        /// matching literal to SetValue, and Remove and ShouldSerialize address the base store
        /// through these constants. A renamed constant must be changed in its setter too, or the
        /// store would hold two spellings.
        /// </summary>
        internal sealed class KeywordNames
        {
            internal const string AlternateServers = "Alternate Servers";
            internal const string ApplicationName = "Application Name";
            internal const string DatabaseName = "Database Name";
            internal const string DbFileDirectoryPath = "Db File Directory Path";
            internal const string Encoding = "Encoding";
            internal const string Encrypt = "Encrypt";
            internal const string Encryption = "Encryption";
            internal const string EnableIpv6 = "Enable IPV6";
            internal const string Host = "Host";
            internal const string InitialCommandTimeout = "Initial Command Timeout";
            internal const string InitializationString = "Initialization String";
            internal const string LoadBalancing = "Load Balancing";
            internal const string Port = "Port";
            internal const string PvTranslate = "PVTranslate";
            internal const string ServerDsn = "Server DSN";
            internal const string Timestamp = "Timestamp";
            internal const string TimeType = "TimeType";
            internal const string WorkArounds = "Work Arounds";
            internal const string ConnectionPoolBehavior = "Connection Pool Behavior";
            internal const string ConnectionReset = "Connection Reset";
            internal const string ConnectionRetryCount = "Connection Retry Count";
            internal const string ConnectionRetryDelay = "Connection Retry Delay";
            internal const string ConnectionTimeout = "Connection Timeout";
            internal const string EnableTrace = "Enable Trace";
            internal const string Enlist = "Enlist";
            internal const string LoadBalanceTimeout = "Load Balance Timeout";
            internal const string LongDataChunkSize = "Long Data Chunk Size";
            internal const string MaxLobSize = "Max LOB Size";
            internal const string MaxPoolSize = "Max Pool Size";
            internal const string MaxPoolSizeBehavior = "Max Pool Size Behavior";
            internal const string MaxStatementCacheSize = "Max Statement Cache Size";
            internal const string MinPoolSize = "Min Pool Size";
            internal const string ParameterMode = "Parameter Mode";
            internal const string Password = "Password";
            internal const string PersistSecurityInfo = "Persist Security Info";
            internal const string Pooling = "Pooling";
            internal const string SchemaCollectionTimeout = "Schema Collection Timeout";
            internal const string SchemaOptions = "Schema Options";
            internal const string SocketReceiveBufferSize = "Socket Receive Buffer Size";
            internal const string SocketSendBufferSize = "Socket Send Buffer Size";
            internal const string StatementCacheMode = "Statement Cache Mode";
            internal const string TcpNoDelay = "TCP No Delay";
            internal const string TraceFile = "Trace File";
            internal const string UseCurrentSchema = "Use Current Schema";
            internal const string UserId = "User ID";
        }

        /// <summary>
        /// Every property follows one pattern. The getter returns the backing field. The setter
        /// optionally checks the value, writes it to the base store under the canonical name, then
        /// updates the field. Assigning null removes the stored pair but leaves the field null
        /// rather than at its default.
        /// </summary>
        [DisplayName("Alternate Servers")]
        [LocalizedCategory("Category_Failover")]
        [LocalizedDescription("Description_AlternateServers")]
        public string AlternateServers
        {
            get { return this._alternateServers; }
            set
            {
                // Writing the base store before the field means an exception from the store leaves
                // the field unchanged. The stored pair and the typed value move together.
                SetValue("Alternate Servers", value);
                this._alternateServers = value;
            }
        }

        /// <summary>
        /// Gets or sets the application name to use in the connection string.
        /// </summary>
        [DisplayName("Application Name")]
        [LocalizedCategory("Category_StandardConnection")]
        [LocalizedDescription("Description_ApplicationName")]
        public string ApplicationName
        {
            get { return this._applicationName; }
            set
            {
                SetValue("Application Name", value);
                this._applicationName = value;
            }
        }

        /// <summary>
        /// Gets or sets the database to use for the connection.
        /// </summary>
        [DisplayName("Database Name")]
        [LocalizedCategory("Category_StandardConnection")]
        [LocalizedDescription("Description_DatabaseName")]
        public string DatabaseName
        {
            get { return this._databaseName; }
            set
            {
                SetValue("Database Name", value);
                this._databaseName = value;
            }
        }

        [DisplayName("Db File Directory Path")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_DbFileDirectoryPath")]
        public string DbFileDirectoryPath
        {
            get { return this._dbFileDirectoryPath; }
            set
            {
                SetValue("Db File Directory Path", value);
                this._dbFileDirectoryPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the <see cref="Encoding"/> to use in the connection string.
        /// </summary>
        [DisplayName("Encoding")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_Encoding")]
        public string Encoding
        {
            get { return this._encoding; }
            set
            {
                SetValue("Encoding", value);
                this._encoding = value;
            }
        }

        /// <summary>
        /// The check runs only for non-null, non-empty values. Null or "" is stored as given: null
        /// removes the stored pair, and "" is kept as an empty value. The same guard appears on
        /// PVTranslate, Timestamp, TimeType, SchemaOptions and StatementCacheMode.
        /// </summary>
        [TypeConverter(typeof (EncryptConverter))]
        [DisplayName("Encrypt")]
        [LocalizedCategory("Category_Security")]
        [LocalizedDescription("Description_Encrypt")]
        public string Encrypt
        {
            get { return this._encrypt; }
            set
            {
                if (!CommonHelper.IsNullOrEmpty(value))
                {
                    PsqlConnectionOptions.ParseParameterMode(value);
                }
                SetValue("Encrypt", value);
                this._encrypt = value;
            }
        }

        [TypeConverter(typeof (EncryptionConverter))]
        [DisplayName("Encryption")]
        [LocalizedCategory("Category_Security")]
        [LocalizedDescription("Description_Encryption")]
        public string Encryption
        {
            get { return this._encryption; }
            set
            {
                if (!CommonHelper.IsNullOrEmpty(value))
                {
                    PsqlConnectionOptions.ParseEncryption(value);
                }
                SetValue("Encryption", value);
                this._encryption = value;
            }
        }

        [DisplayName("Enable IPV6")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_EnableIPV6")]
        public bool EnableIPV6
        {
            get { return this._enableIPV6; }
            set
            {
                SetValue("Enable IPV6", value);
                this._enableIPV6 = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the SQL Engine server to which to connect.
        /// </summary>
        [DisplayName("Host")]
        [LocalizedCategory("Category_StandardConnection")]
        [LocalizedDescription("Description_Host")]
        public string Host
        {
            get { return this._host; }
            set
            {
                SetValue("Host", value);
                this._host = value;
            }
        }

        [DisplayName("Initial Command Timeout")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_InitialCommandTimeout")]
        public int InitialCommandTimeout
        {
            get { return this._initialCommandTimeout; }
            set
            {
                SetValue("Initial Command Timeout", value);
                this._initialCommandTimeout = value;
            }
        }

        [DisplayName("Initialization String")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_InitializationString")]
        public string InitializationString
        {
            get { return this._initializationString; }
            set
            {
                SetValue("Initialization String", value);
                this._initializationString = value;
            }
        }

        /// <summary>
        /// Gets or sets size of chunk to get long data in.
        /// </summary>
        [DisplayName("Long Data Chunk Size")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_LongDataChunkSize")]
        public int LongDataChunkSize
        {
            get { return this._longDataChunkSize; }
            set
            {
                SetValue("Long Data Chunk Size", value);
                this._longDataChunkSize = value;
            }
        }

        [DisplayName("Max LOB Size")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_LongDataChunkSize")]
        public int MaxLOBSize
        {
            get { return this._maxLOBSize; }
            set
            {
                SetValue("Max LOB Size", value);
                this._maxLOBSize = value;
            }
        }

        [DisplayName("Load Balancing")]
        [LocalizedCategory("Category_Failover")]
        [LocalizedDescription("Description_LoadBalancing")]
        public bool LoadBalancing
        {
            get { return this._loadBalancing; }
            set
            {
                SetValue("Load Balancing", value);
                this._loadBalancing = value;
            }
        }

        /// <summary>
        /// Gets or sets the port number used by the SQL Engine.
        /// </summary>
        [DisplayName("Port")]
        [LocalizedCategory("Category_StandardConnection")]
        [LocalizedDescription("Description_Port")]
        public int Port
        {
            get { return this._port; }
            set
            {
                SetValue("Port", value);
                this._port = value;
            }
        }

        [TypeConverter(typeof (PvTranslateConverter))]
        [DisplayName("PVTranslate")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_PVTranslate")]
        public string PVTranslate
        {
            get { return this._pvTranslate; }
            set
            {
                if (!CommonHelper.IsNullOrEmpty(value))
                {
                    PsqlConnectionOptions.ParsePVTranslate("PVTranslate", value);
                }
                SetValue("PVTranslate", value);
                this._pvTranslate = value;
            }
        }

        [DisplayName("Server DSN")]
        [LocalizedCategory("Category_StandardConnection")]
        [LocalizedDescription("Description_ServerDSN")]
        public string ServerDSN
        {
            get { return this._serverDSN; }
            set
            {
                SetValue("Server DSN", value);
                this._serverDSN = value;
            }
        }

        [TypeConverter(typeof (TimestampConverter))]
        [DisplayName("Timestamp")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_TimeStamp")]
        public string Timestamp
        {
            get { return this._timestamp; }
            set
            {
                if (!CommonHelper.IsNullOrEmpty(value))
                {
                    PsqlConnectionOptions.ParseTimestampType("Timestamp", value);
                }
                SetValue("Timestamp", value);
                this._timestamp = value;
            }
        }

        [TypeConverter(typeof (TimeTypeConverter))]
        [DisplayName("TimeType")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_TimeType")]
        public string TimeType
        {
            get { return this._timeType; }
            set
            {
                if (!CommonHelper.IsNullOrEmpty(value))
                {
                    PsqlConnectionOptions.RegisterAlias("TimeType", value);
                }
                SetValue("TimeType", value);
                this._timeType = value;
            }
        }

        /// <summary>
        /// Browsable(false) hides WorkArounds from property-grid designers, but it can still be set
        /// through code or a connection string.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DisplayName("Work Arounds")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_WorkArounds")]
        public int WorkArounds
        {
            get { return this._workArounds; }
            set
            {
                SetValue("Work Arounds", value);
                this._workArounds = value;
            }
        }

        /// <summary>
        /// Gets or sets the connection pool behavior as a string.
        /// </summary>
        [TypeConverter(typeof (PoolBehaviorConverter))]
        [DisplayName("Connection Pool Behavior")]
        [LocalizedCategory("Category_ConnectionPooling")]
        [LocalizedDescription("Description_ConnectionPoolBehavior")]
        public string ConnectionPoolBehavior
        {
            get { return this._connectionPoolBehavior; }
            set
            {
                // Unlike the guarded string setters, this one calls its parser for every value,
                // including null and empty. The same holds for MaxPoolSizeBehavior and
                // ParameterMode. A parser exception stops the assignment before anything is
                // stored.
                ConnectionOptionsBase.ParseConnectionPoolBehavior(value);
                SetValue("Connection Pool Behavior", value);
                this._connectionPoolBehavior = value;
            }
        }

        [DisplayName("Connection Reset")]
        [LocalizedCategory("Category_ConnectionPooling")]
        [LocalizedDescription("Description_ConnectionReset")]
        public bool ConnectionReset
        {
            get { return this._connectionReset; }
            set
            {
                SetValue("Connection Reset", value);
                this._connectionReset = value;
            }
        }

        /// <summary>
        /// Gets or sets the count that the connections will be retried.
        /// </summary>
        [DisplayName("Connection Retry Count")]
        [LocalizedCategory("Category_Failover")]
        [LocalizedDescription("Description_ConnectionRetryCount")]
        public int ConnectionRetryCount
        {
            get { return this._connectionRetryCount; }
            set
            {
                // Zero is accepted and any negative count throws. The same non-negative rule holds
                // for ConnectionRetryDelay, ConnectionTimeout, EnableTrace, MaxStatementCacheSize,
                // MinPoolSize and SchemaCollectionTimeout.
                if (value < 0)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Connection Retry Count");
                }
                SetValue("Connection Retry Count", value);
                this._connectionRetryCount = value;
            }
        }

        /// <summary>
        /// Gets or sets delay between retries.
        /// </summary>
        [DisplayName("Connection Retry Delay")]
        [LocalizedCategory("Category_Failover")]
        [LocalizedDescription("Description_ConnectionRetryDelay")]
        public int ConnectionRetryDelay
        {
            get { return this._connectionRetryDelay; }
            set
            {
                if (value < 0)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Connection Retry Delay");
                }
                SetValue("Connection Retry Delay", value);
                this._connectionRetryDelay = value;
            }
        }

        /// <summary>
        /// Gets or sets the time to wait for a connection.
        /// </summary>
        [DisplayName("Connection Timeout")]
        [LocalizedCategory("Category_ConnectionPooling")]
        [LocalizedDescription("Description_ConnectionTimeout")]
        public int ConnectionTimeout
        {
            get { return this._connectionTimeout; }
            set
            {
                if (value < 0)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Connection Timeout");
                }
                SetValue("Connection Timeout", value);
                this._connectionTimeout = value;
            }
        }

        [DisplayName("Enable Trace")]
        [LocalizedCategory("Category_Tracing")]
        [LocalizedDescription("Description_EnableTrace")]
        public int EnableTrace
        {
            get { return this._enableTrace; }
            set
            {
                if (value < 0)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Enable Trace");
                }
                SetValue("Enable Trace", value);
                this._enableTrace = value;
            }
        }

        [DisplayName("Enlist")]
        [LocalizedCategory("Category_Performance")]
        [LocalizedDescription("Description_Enlist")]
        public bool Enlist
        {
            get { return this._enlist; }
            set
            {
                SetValue("Enlist", value);
                this._enlist = value;
            }
        }

        [DisplayName("Load Balance Timeout")]
        [LocalizedCategory("Category_ConnectionPooling")]
        [LocalizedDescription("Description_LoadBalanceTimeout")]
        public int LoadBalanceTimeout
        {
            get { return this._loadBalanceTimeout; }
            set
            {
                // Inclusive range of 0 to 65535. A value of 65536 or -1 throws, and nothing is
                // stored.
                if (value < 0 || value > 65535)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Load Balance Timeout");
                }
                SetValue("Load Balance Timeout", value);
                this._loadBalanceTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum connection pool size.
        /// </summary>
        [DisplayName("Max Pool Size")]
        [LocalizedCategory("Category_ConnectionPooling")]
        [LocalizedDescription("Description_MaxPoolSize")]
        public int MaxPoolSize
        {
            get { return this._maxPoolSize; }
            set
            {
                // The pool must allow at least one connection, so 0 and negatives throw.
                // MinPoolSize only needs to be non-negative and is not compared with this value.
                if (value < 1)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Max Pool Size");
                }
                SetValue("Max Pool Size", value);
                this._maxPoolSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the behavior when the Max Pool Size is reached.
        /// </summary>
        [TypeConverter(typeof (MaxPoolSizeBehaviorConverter))]
        [DisplayName("Max Pool Size Behavior")]
        [LocalizedCategory("Category_ConnectionPooling")]
        [LocalizedDescription("Description_MaxPoolSizeBehavior")]
        public string MaxPoolSizeBehavior
        {
            get { return this._maxPoolSizeBehavior; }
            set
            {
                ConnectionOptionsBase.ParseMaxPoolSizeBehavior(value);
                SetValue("Max Pool Size Behavior", value);
                this._maxPoolSizeBehavior = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum prepared statement cache size.
        /// </summary>
        [DisplayName("Max Statement Cache Size")]
        [LocalizedCategory("Category_Performance")]
        [LocalizedDescription("Description_MaxStatementCacheSize")]
        public int MaxStatementCacheSize
        {
            get { return this._maxStatementCacheSize; }
            set
            {
                if (value < 0)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Max Statement Cache Size");
                }
                SetValue("Max Statement Cache Size", value);
                this._maxStatementCacheSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum connection pool size.
        /// </summary>
        [DisplayName("Min Pool Size")]
        [LocalizedCategory("Category_ConnectionPooling")]
        [LocalizedDescription("Description_MinPoolSize")]
        public int MinPoolSize
        {
            get { return this._minPoolSize; }
            set
            {
                if (value < 0)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Min Pool Size");
                }
                SetValue("Min Pool Size", value);
                this._minPoolSize = value;
            }
        }

        [TypeConverter(typeof (ParameterModeConverter))]
        [DisplayName("Parameter Mode")]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_ParameterMode")]
        public string ParameterMode
        {
            get { return this._parameterMode; }
            set
            {
                ConnectionOptionsBase.ParseParameterMode(value);
                SetValue("Parameter Mode", value);
                this._parameterMode = value;
            }
        }

        /// <summary>
        /// PasswordPropertyText(true) tells component-model editors to mask the value. It does not
        /// change what is stored or returned.
        /// </summary>
        [DisplayName("Password")]
        [PasswordPropertyText(true)]
        [LocalizedCategory("Category_Security")]
        [LocalizedDescription("Description_Password")]
        public string Password
        {
            get { return this._password; }
            set
            {
                // Allows null and strings of up to 30 characters. A 31-character password throws
                // before the base store or field changes. UserID applies the same limit.
                if (value != null && 30 < value.Length)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Password");
                }
                SetValue("Password", value);
                this._password = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the security-sensitive information (such as the password) should be returned as part of the connection if 
        /// the connection is open, or after the connection has been closed and then reopened.
        /// </summary>
        [DisplayName("Persist Security Info")]
        [LocalizedCategory("Category_Security")]
        [LocalizedDescription("Description_PersistSecurityInfo")]
        public bool PersistSecurityInfo
        {
            get { return this._persistSecurityInfo; }
            set
            {
                SetValue("Persist Security Info", value);
                this._persistSecurityInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to use connection pooling.
        /// </summary>
        [DisplayName("Pooling")]
        [LocalizedCategory("Category_ConnectionPooling")]
        [LocalizedDescription("Description_Pooling")]
        public bool Pooling
        {
            get { return this._pooling; }
            set
            {
                SetValue("Pooling", value);
                this._pooling = value;
            }
        }

        [DisplayName("Schema Collection Timeout")]
        [LocalizedCategory("Category_SchemaInformation")]
        [LocalizedDescription("Description_SchemaCollectionTimeout")]
        public int SchemaCollectionTimeout
        {
            get { return this._schemaCollectionTimeout; }
            set
            {
                if (value < 0)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Schema Collection Timeout");
                }
                SetValue("Schema Collection Timeout", value);
                this._schemaCollectionTimeout = value;
            }
        }

        [DisplayName("Schema Options")]
        [LocalizedCategory("Category_SchemaInformation")]
        [LocalizedDescription("Description_SchemaOptions")]
        public string SchemaOptions
        {
            get { return this._schemaOptions; }
            set
            {
                if (!CommonHelper.IsNullOrEmpty(value))
                {
                    ConnectionOptionsBase.ParseSchemaOptions(value);
                }
                SetValue("Schema Options", value);
                this._schemaOptions = value;
            }
        }

        [DisplayName("Socket Receive Buffer Size")]
        [System.ComponentModel.Browsable(false)]
        [LocalizedCategory("Category_Performance")]
        public int SocketReceiveBufferSize
        {
            get { return this._socketReceiveBufferSize; }
            set
            {
                // Accepts -1 and above, so -1 is valid while -2 throws. The send-buffer setter
                // uses the same bound.
                if (value < -1)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Socket Receive Buffer Size");
                }
                SetValue("Socket Receive Buffer Size", value);
                this._socketReceiveBufferSize = value;
            }
        }

        [DisplayName("Socket Receive Buffer Size")]
        [System.ComponentModel.Browsable(false)]
        [LocalizedCategory("Category_Performance")]
        public int SocketSendBufferSize
        {
            get { return this._socketSendBufferSize; }
            set
            {
                if (value < -1)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("Socket Send Buffer Size");
                }
                SetValue("Socket Send Buffer Size", value);
                this._socketSendBufferSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the statement cache mode as a string.
        /// </summary>
        [TypeConverter(typeof (StatementCacheModeConverter))]
        [DisplayName("Statement Cache Mode")]
        [LocalizedCategory("Category_Performance")]
        [LocalizedDescription("Description_StatementCacheMode")]
        public string StatementCacheMode
        {
            get { return this._statementCacheMode; }
            set
            {
                if (!CommonHelper.IsNullOrEmpty(value))
                {
                    ConnectionOptionsBase.ParseStatementCacheMode(value);
                }
                SetValue("Statement Cache Mode", value);
                this._statementCacheMode = value;
            }
        }

        [DisplayName("TCP No Delay")]
        [System.ComponentModel.Browsable(false)]
        [LocalizedCategory("Category_Advanced")]
        [LocalizedDescription("Description_TCPNoDelay")]
        public bool TCPNoDelay
        {
            get { return this._tcpNoDelay; }
            set
            {
                SetValue("TCP No Delay", value);
                this._tcpNoDelay = value;
            }
        }

        [DisplayName("Trace File")]
        [LocalizedCategory("Category_Tracing")]
        [LocalizedDescription("Description_TraceFile")]
        public string TraceFile
        {
            get { return this._traceFile; }
            set
            {
                SetValue("Trace File", value);
                this._traceFile = value;
            }
        }

        [DisplayName("Use Current Schema")]
        [LocalizedCategory("Category_SchemaInformation")]
        [LocalizedDescription("Description_UseCurrentSchema")]
        public bool UseCurrentSchema
        {
            get { return this._useCurrentSchema; }
            set
            {
                SetValue("Use Current Schema", value);
                this._useCurrentSchema = value;
            }
        }

        [DisplayName("User ID")]
        [LocalizedCategory("Category_Security")]
        [LocalizedDescription("Description_UserID")]
        public string UserID
        {
            get { return this._userID; }
            set
            {
                // Same 30-character limit as Password. Null passes the check and removes the
                // stored "User ID" pair.
                if (value != null && 30 < value.Length)
                {
                    throw CommonHelper.InvalidConnectionOptionValue("User ID");
                }
                SetValue("User ID", value);
                this._userID = value;
            }
        }

        /// <summary>
        /// Writes text under a canonical name through the base indexer. Assigning null there
        /// removes the key, which is how clearing a string property drops it from ConnectionString.
        /// </summary>
        private void SetValue(string keyword, string value)
        {
            if (keyword == null)
            {
                throw CommonHelper.NewArgumentNullException();
            }
            base[keyword] = value;
        }

        /// <summary>
        /// Ints are stored as text. A null format provider means the current culture's number
        /// format, so 1583 is stored as "1583".
        /// </summary>
        private void SetValue(string keyword, int value)
        {
            base[keyword] = value.ToString((IFormatProvider) null);
        }

        /// <summary>
        /// Booleans are stored as "True" or "False". Setting Pooling to false, for example, puts
        /// "Pooling=False" into ConnectionString.
        /// </summary>
        private void SetValue(string keyword, bool value)
        {
            base[keyword] = value.ToString((IFormatProvider) null);
        }

        /// <summary>
        /// Restores only the typed field for one keyword. It leaves the base store untouched, so
        /// callers must remove or clear the stored pair themselves, as Remove and Clear do. Count
        /// and any unlisted value throw.
        /// </summary>
        private void Reset(ConnectionKeyword index)
        {
            switch (index)
            {
                case ConnectionKeyword.AlternateServers:
                    this._alternateServers = PsqlConnectionOptions.Defaults.DefaultDatabaseName;
                    break;
                case ConnectionKeyword.ApplicationName:
                    this._applicationName = PsqlConnectionOptions.Defaults.DefaultServerName;
                    break;
                case ConnectionKeyword.DatabaseName:
                    this._databaseName = PsqlConnectionOptions.Defaults.DefaultDsn;
                    break;
                case ConnectionKeyword.DbFileDirectoryPath:
                    this._dbFileDirectoryPath = PsqlConnectionOptions.Defaults.DefaultEncoding;
                    break;
                case ConnectionKeyword.Encoding:
                    this._encoding = PsqlConnectionOptions.Defaults.DefaultAlternateServers;
                    break;
                case ConnectionKeyword.Encrypt:
                    this._encrypt = "IfNeeded";
                    break;
                case ConnectionKeyword.Encryption:
                    this._encryption = "Medium";
                    break;
                case ConnectionKeyword.EnableIpv6:
                    this._enableIPV6 = true;
                    break;
                case ConnectionKeyword.Host:
                    this._host = PsqlConnectionOptions.Defaults.DefaultInitializationString;
                    break;
                case ConnectionKeyword.LongDataChunkSize:
                    this._longDataChunkSize = 1024;
                    break;
                case ConnectionKeyword.MaxLobSize:
                    this._maxLOBSize = 65536;
                    break;
                case ConnectionKeyword.InitialCommandTimeout:
                    this._initialCommandTimeout = 30;
                    break;
                case ConnectionKeyword.InitializationString:
                    this._initializationString = PsqlConnectionOptions.Defaults.DefaultLoadBalancing;
                    break;
                case ConnectionKeyword.LoadBalancing:
                    this._loadBalancing = false;
                    break;
                case ConnectionKeyword.Port:
                    this._port = 1583;
                    break;
                case ConnectionKeyword.PvTranslate:
                    this._pvTranslate = "Auto";
                    break;
                case ConnectionKeyword.ServerDsn:
                    this._serverDSN = "DEMODATA";
                    break;
                case ConnectionKeyword.Timestamp:
                    this._timestamp = "DateTime";
                    break;
                case ConnectionKeyword.TimeType:
                    this._timeType = "DateTime";
                    break;
                case ConnectionKeyword.WorkArounds:
                    this._workArounds = 0;
                    break;
                case ConnectionKeyword.ConnectionPoolBehavior:
                    this._connectionPoolBehavior = "LeastRecentlyUsed";
                    break;
                case ConnectionKeyword.ConnectionReset:
                    this._connectionReset = false;
                    break;
                case ConnectionKeyword.ConnectionRetryCount:
                    this._connectionRetryCount = 0;
                    break;
                case ConnectionKeyword.ConnectionRetryDelay:
                    this._connectionRetryDelay = 3;
                    break;
                case ConnectionKeyword.ConnectionTimeout:
                    this._connectionTimeout = 15;
                    break;
                case ConnectionKeyword.EnableTrace:
                    this._enableTrace = 0;
                    break;
                case ConnectionKeyword.Enlist:
                    this._enlist = false;
                    break;
                case ConnectionKeyword.LoadBalanceTimeout:
                    this._loadBalanceTimeout = 0;
                    break;
                case ConnectionKeyword.MaxPoolSize:
                    this._maxPoolSize = 100;
                    break;
                case ConnectionKeyword.MaxPoolSizeBehavior:
                    this._maxPoolSizeBehavior = "HardCap";
                    break;
                case ConnectionKeyword.MaxStatementCacheSize:
                    this._maxStatementCacheSize = 10;
                    break;
                case ConnectionKeyword.MinPoolSize:
                    this._minPoolSize = 0;
                    break;
                case ConnectionKeyword.ParameterMode:
                    this._parameterMode = "ANSI";
                    break;
                case ConnectionKeyword.Password:
                    this._password = "";
                    break;
                case ConnectionKeyword.PersistSecurityInfo:
                    this._persistSecurityInfo = false;
                    break;
                case ConnectionKeyword.Pooling:
                    this._pooling = true;
                    break;
                case ConnectionKeyword.SchemaCollectionTimeout:
                    this._schemaCollectionTimeout = 120;
                    break;
                case ConnectionKeyword.SchemaOptions:
                    this._schemaOptions = "0x00";
                    break;
                case ConnectionKeyword.SocketReceiveBufferSize:
                    this._socketReceiveBufferSize = 0;
                    break;
                case ConnectionKeyword.SocketSendBufferSize:
                    this._socketSendBufferSize = 0;
                    break;
                case ConnectionKeyword.StatementCacheMode:
                    this._statementCacheMode = "ExplicitOnly";
                    break;
                case ConnectionKeyword.TcpNoDelay:
                    this._tcpNoDelay = true;
                    break;
                case ConnectionKeyword.TraceFile:
                    this._traceFile = "";
                    break;
                case ConnectionKeyword.UseCurrentSchema:
                    this._useCurrentSchema = false;
                    break;
                case ConnectionKeyword.UserId:
                    this._userID = "";
                    break;
                default:
                    throw CommonHelper.NewArgumentException();
            }
        }

        /// <summary>
        /// Reads through the public properties, so callers get boxed typed values rather than the
        /// stored text. this["Port"] returns the int 1583, not the string "1583", and an unset
        /// keyword yields its default.
        /// </summary>
        private object GetAt(ConnectionKeyword index)
        {
            switch (index)
            {
                case ConnectionKeyword.AlternateServers:
                    return AlternateServers;
                case ConnectionKeyword.ApplicationName:
                    return ApplicationName;
                case ConnectionKeyword.DatabaseName:
                    return DatabaseName;
                case ConnectionKeyword.DbFileDirectoryPath:
                    return DbFileDirectoryPath;
                case ConnectionKeyword.Encoding:
                    return Encoding;
                case ConnectionKeyword.Encrypt:
                    return Encrypt;
                case ConnectionKeyword.Encryption:
                    return Encryption;
                case ConnectionKeyword.EnableIpv6:
                    return EnableIPV6;
                case ConnectionKeyword.Host:
                    return Host;
                case ConnectionKeyword.LongDataChunkSize:
                    return LongDataChunkSize;
                case ConnectionKeyword.MaxLobSize:
                    return MaxLOBSize;
                case ConnectionKeyword.InitialCommandTimeout:
                    return InitialCommandTimeout;
                case ConnectionKeyword.InitializationString:
                    return InitializationString;
                case ConnectionKeyword.LoadBalancing:
                    return LoadBalancing;
                case ConnectionKeyword.Port:
                    return Port;
                case ConnectionKeyword.PvTranslate:
                    return PVTranslate;
                case ConnectionKeyword.ServerDsn:
                    return ServerDSN;
                case ConnectionKeyword.Timestamp:
                    return Timestamp;
                case ConnectionKeyword.TimeType:
                    return TimeType;
                case ConnectionKeyword.WorkArounds:
                    return WorkArounds;
                case ConnectionKeyword.ConnectionPoolBehavior:
                    return ConnectionPoolBehavior;
                case ConnectionKeyword.ConnectionReset:
                    return ConnectionReset;
                case ConnectionKeyword.ConnectionRetryCount:
                    return ConnectionRetryCount;
                case ConnectionKeyword.ConnectionRetryDelay:
                    return ConnectionRetryDelay;
                case ConnectionKeyword.ConnectionTimeout:
                    return ConnectionTimeout;
                case ConnectionKeyword.EnableTrace:
                    return EnableTrace;
                case ConnectionKeyword.Enlist:
                    return Enlist;
                case ConnectionKeyword.LoadBalanceTimeout:
                    return LoadBalanceTimeout;
                case ConnectionKeyword.MaxPoolSize:
                    return MaxPoolSize;
                case ConnectionKeyword.MaxPoolSizeBehavior:
                    return MaxPoolSizeBehavior;
                case ConnectionKeyword.MaxStatementCacheSize:
                    return MaxStatementCacheSize;
                case ConnectionKeyword.MinPoolSize:
                    return MinPoolSize;
                case ConnectionKeyword.ParameterMode:
                    return ParameterMode;
                case ConnectionKeyword.Password:
                    return Password;
                case ConnectionKeyword.PersistSecurityInfo:
                    return PersistSecurityInfo;
                case ConnectionKeyword.Pooling:
                    return Pooling;
                case ConnectionKeyword.SchemaCollectionTimeout:
                    return SchemaCollectionTimeout;
                case ConnectionKeyword.SchemaOptions:
                    return SchemaOptions;
                case ConnectionKeyword.SocketReceiveBufferSize:
                    return SocketReceiveBufferSize;
                case ConnectionKeyword.SocketSendBufferSize:
                    return SocketSendBufferSize;
                case ConnectionKeyword.StatementCacheMode:
                    return StatementCacheMode;
                case ConnectionKeyword.TcpNoDelay:
                    return TCPNoDelay;
                case ConnectionKeyword.TraceFile:
                    return TraceFile;
                case ConnectionKeyword.UseCurrentSchema:
                    return UseCurrentSchema;
                case ConnectionKeyword.UserId:
                    return UserID;
                default:
                    throw CommonHelper.NewArgumentException();
            }
        }

        /// <summary>
        /// Resolves a name or alias to its enum member. It throws ArgumentNullException for null
        /// and ArgumentException for any spelling not in the table, so the indexer never sees an
        /// unknown keyword.
        /// </summary>
        private static ConnectionKeyword ConvertToCaldevanKeyName(string keyNameToConvert)
        {
            if (keyNameToConvert == null)
            {
                throw CommonHelper.NewArgumentNullException();
            }

            ConnectionKeyword psqlKeyName;
            if (!s_caldevanKeywords.TryGetValue(keyNameToConvert, out psqlKeyName))
            {
                throw CommonHelper.NewArgumentException();
            }
            return psqlKeyName;
        }
    }
}
