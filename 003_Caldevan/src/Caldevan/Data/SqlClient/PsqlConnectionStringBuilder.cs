/*
 * Builds and parses connection strings for PsqlConnection by keeping each supported option in a
 * typed field alongside the text pairs held by the DbConnectionStringBuilder base. A static
 * constructor maps every canonical keyword and alias, case-insensitively, to a ConnectionKeyword
 * index. That index selects the canonical name, the typed property, the default value and the
 * getter. Writes from the indexer, from ConnectionString parsing in the constructor, or from code
 * all go through the typed property setters, which validate, store the text under the canonical
 * name in the base, and then update the field. Reads return the field, so an option never set
 * reports its default while staying absent from ConnectionString, and Remove and Clear undo both
 * the base entry and, through Reset, the field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
    using Common = DataAccess.Common;

    // Summary:
    //      <p>Provides a simple way to create and manage the contents of connection 
    //      strings used by the <see cref="PsqlConnection"/> class.</p>
    // 
    // Remarks:
    // <p class="remarks">
    //      Connection strings are composed of keyword-value pairs separated by semi-colons.
    //      For a description of valid keywords for the Caldevan SQLClient for .NET 
    //      Framework, see the topic Connection String Keywords.
    /// </p>
    //
    // <p class=note"> 
    //      <b>Note</b> If an application has a need to break apart a connection string into 
    //      its individual parts, the PsqlConnectionStringBuilder can be used to simplify 
    //      the task, instead of using String.Split. The connection string can be passed to 
    //      the constructor of the PsqlConnectionStringBuilder, and then the individual 
    //      properties can be read.
    // </p>
    //
    //<p class="example">
    //      Example:
    //      This example shows how to create a connection string using the 
    //      PsqlConnectionStringBuilder. 
    //      <code>
    //          // Create a builder with a minimal connection string.
    //          PsqlConnectionStringBuilder builder = 
    //              new PsqlConnectionStringBuilder("Host=ServerName;Database Name=DemoData");
    //
    //          // Add a password.
    //          builder.Password = "Password";
    //      </code>
    // </P>
    /// 
    [DefaultProperty("Host")]
    public sealed class PsqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// Number of canonical keywords. It sizes s_validKeywords and bounds the loops in the
        /// static constructor, Clear and Values, so it must equal the number of ConnectionKeyword
        /// indices, which run 0 to 44 with no gaps.
        /// </summary>
        private static readonly int KeywordCount = 45;
        /// <summary>
        /// Canonical keyword name for each ConnectionKeyword index. Any accepted spelling is turned
        /// into one of these before anything is stored in or removed from the base, so the
        /// generated connection string only ever contains these names. It also backs the Keys
        /// collection.
        /// </summary>
        private static readonly string[] s_validKeywords;
        /// <summary>
        /// Maps every accepted spelling, both canonical names and aliases, to its ConnectionKeyword
        /// index. It is the single table that decides whether a keyword is supported: ContainsKey,
        /// Remove, ShouldSerialize, TryGetValue and GetIndex all look keywords up here.
        /// </summary>
        private static readonly Dictionary<string, ConnectionKeyword> s_keywords;

        /// <summary>
        /// Runs once, before the first use of the type, and fills both static tables. If any Add
        /// below throws, type initialization fails, and every later use of the class then throws
        /// TypeInitializationException.
        /// </summary>
        static PsqlConnectionStringBuilder()
        {
            // Each slot is chosen by the enum's numeric value, not by the order of these lines.
            // For example, LongDataChunkSize2 is 26 and MaxLobSize is 27, yet neither is assigned
            // among the last lines. A slot left unassigned stays null, and the loop below would
            // then fail at Dictionary.Add with a null key.
            string[] validKeywords = new string[KeywordCount];
            validKeywords[(int) ConnectionKeyword.AlternateServers2] = KeywordConstants.AlternateServersKey;
            validKeywords[(int) ConnectionKeyword.ApplicationName2] = KeywordConstants.ApplicationNameKey;
            validKeywords[(int) ConnectionKeyword.DatabaseName2] = KeywordConstants.DatabaseNameKey;
            validKeywords[(int) ConnectionKeyword.DbFileDirectoryPath2] = KeywordConstants.DbFileDirectoryPathKey;
            validKeywords[(int) ConnectionKeyword.Encoding2] = KeywordConstants.EncodingKey;
            validKeywords[(int) ConnectionKeyword.Encrypt2] = KeywordConstants.EncryptKey;
            validKeywords[(int) ConnectionKeyword.Encryption2] = KeywordConstants.EncryptionKey;
            validKeywords[(int) ConnectionKeyword.EnableIpv6] = KeywordConstants.EnableIpv6Key;
            validKeywords[(int) ConnectionKeyword.Host2] = KeywordConstants.HostKey;
            validKeywords[(int) ConnectionKeyword.InitialCommandTimeout2] = KeywordConstants.InitialCommandTimeoutKey;
            validKeywords[(int) ConnectionKeyword.InitializationString2] = KeywordConstants.InitializationStringKey;
            validKeywords[(int) ConnectionKeyword.LoadBalancing2] = KeywordConstants.LoadBalancingKey;
            validKeywords[(int) ConnectionKeyword.Port2] = KeywordConstants.PortKey;
            validKeywords[(int) ConnectionKeyword.PvTranslate] = KeywordConstants.PvTranslateKey;
            validKeywords[(int) ConnectionKeyword.ServerDsn] = KeywordConstants.ServerDsnKey;
            validKeywords[(int) ConnectionKeyword.Timestamp2] = KeywordConstants.TimestampKey;
            validKeywords[(int) ConnectionKeyword.TimeType2] = KeywordConstants.TimeTypeKey;
            validKeywords[(int) ConnectionKeyword.WorkArounds2] = KeywordConstants.WorkAroundsKey;
            validKeywords[(int) ConnectionKeyword.ConnectionPoolBehavior2] = KeywordConstants.ConnectionPoolBehaviorKey;
            validKeywords[(int) ConnectionKeyword.ConnectionReset2] = KeywordConstants.ConnectionResetKey;
            validKeywords[(int) ConnectionKeyword.ConnectionRetryCount2] = KeywordConstants.ConnectionRetryCountKey;
            validKeywords[(int) ConnectionKeyword.ConnectionRetryDelay2] = KeywordConstants.ConnectionRetryDelayKey;
            validKeywords[(int) ConnectionKeyword.ConnectionTimeout2] = KeywordConstants.ConnectionTimeoutKey;
            validKeywords[(int) ConnectionKeyword.EnableTrace2] = KeywordConstants.EnableTraceKey;
            validKeywords[(int) ConnectionKeyword.Enlist2] = KeywordConstants.EnlistKey;
            validKeywords[(int) ConnectionKeyword.LoadBalanceTimeout2] = KeywordConstants.LoadBalanceTimeoutKey;
            validKeywords[(int) ConnectionKeyword.LongDataChunkSize2] = KeywordConstants.LongDataChunkSizeKey;
            validKeywords[(int) ConnectionKeyword.MaxLobSize] = KeywordConstants.MaxLobSizeKey;
            validKeywords[(int) ConnectionKeyword.MaxPoolSize2] = KeywordConstants.MaxPoolSizeKey;
            validKeywords[(int) ConnectionKeyword.MaxPoolSizeBehavior2] = KeywordConstants.MaxPoolSizeBehaviorKey;
            validKeywords[(int) ConnectionKeyword.MaxStatementCacheSize2] = KeywordConstants.MaxStatementCacheSizeKey;
            validKeywords[(int) ConnectionKeyword.MinPoolSize2] = KeywordConstants.MinPoolSizeKey;
            validKeywords[(int) ConnectionKeyword.ParameterMode2] = KeywordConstants.ParameterModeKey;
            validKeywords[(int) ConnectionKeyword.Password2] = KeywordConstants.PasswordKey;
            validKeywords[(int) ConnectionKeyword.PersistSecurityInfo2] = KeywordConstants.PersistSecurityInfoKey;
            validKeywords[(int) ConnectionKeyword.Pooling2] = KeywordConstants.PoolingKey;
            validKeywords[(int) ConnectionKeyword.SchemaCollectionTimeout2] = KeywordConstants.SchemaCollectionTimeoutKey;
            validKeywords[(int) ConnectionKeyword.SchemaOptions2] = KeywordConstants.SchemaOptionsKey;
            validKeywords[(int) ConnectionKeyword.SocketReceiveBufferSize2] = KeywordConstants.SocketReceiveBufferSizeKey;
            validKeywords[(int) ConnectionKeyword.SocketSendBufferSize2] = KeywordConstants.SocketSendBufferSizeKey;
            validKeywords[(int) ConnectionKeyword.StatementCacheMode2] = KeywordConstants.StatementCacheModeKey;
            validKeywords[(int) ConnectionKeyword.TcpNoDelay] = KeywordConstants.TcpNoDelayKey;
            validKeywords[(int) ConnectionKeyword.TraceFile2] = KeywordConstants.TraceFileKey;
            validKeywords[(int) ConnectionKeyword.UseCurrentSchema2] = KeywordConstants.UseCurrentSchemaKey;
            validKeywords[(int) ConnectionKeyword.UserId] = KeywordConstants.UserIdKey;
            s_validKeywords = validKeywords;

            // The invariant-culture, case-insensitive comparer lets "HOST", "host" and "Host" all
            // resolve to Host2. The comparer does not ignore spaces, which is why spaced and
            // unspaced spellings are listed separately below. The 50 is only an initial capacity:
            // the table grows as its 88 entries (45 canonical names plus 43 aliases) are added.
            Dictionary<string, ConnectionKeyword> hash = new Dictionary<string, ConnectionKeyword>(50, StringComparer.InvariantCultureIgnoreCase);
            // Canonical names go in first, each paired with its index cast back to
            // ConnectionKeyword. Add is used rather than the indexer, so a spelling that collides
            // case-insensitively with an existing key throws instead of silently changing that
            // key's target.
            for (int i = 0; i < KeywordCount; ++i)
                hash.Add(validKeywords[i], (ConnectionKeyword)i);

            // alias
            hash.Add("connection lifetime", ConnectionKeyword.LoadBalanceTimeout2);
            // Every alias points at an index that already has a canonical name. Several indices
            // accept more than one alias: for example, "maxstatementcachesize",
            // "maximumstatementcachesize" and "maximum statement cache size" all lead to
            // MaxStatementCacheSize2. Whichever spelling a caller uses, the value ends up stored
            // under the canonical name.
            hash.Add("parametermode", ConnectionKeyword.ParameterMode2);
            hash.Add("pwd", ConnectionKeyword.Password2);
            hash.Add("uid", ConnectionKeyword.UserId);
            hash.Add("connectionpoolbehavior", ConnectionKeyword.ConnectionPoolBehavior2);
            hash.Add("connectionreset", ConnectionKeyword.ConnectionReset2);
            hash.Add("connectionretrycount", ConnectionKeyword.ConnectionRetryCount2);
            hash.Add("connectionretrydelay", ConnectionKeyword.ConnectionRetryDelay2);
            hash.Add("connectiontimeout", ConnectionKeyword.ConnectionTimeout2);
            hash.Add("loadbalancetimeout", ConnectionKeyword.LoadBalanceTimeout2);
            hash.Add("maxpoolsize", ConnectionKeyword.MaxPoolSize2);
            hash.Add("maxpoolsizebehavior", ConnectionKeyword.MaxPoolSizeBehavior2);
            hash.Add("maxstatementcachesize", ConnectionKeyword.MaxStatementCacheSize2);
            hash.Add("maximumstatementcachesize", ConnectionKeyword.MaxStatementCacheSize2);
            hash.Add("maximum statement cache size", ConnectionKeyword.MaxStatementCacheSize2);
            hash.Add("minpoolsize", ConnectionKeyword.MinPoolSize2);
            hash.Add("persistsecurityinfo", ConnectionKeyword.PersistSecurityInfo2);
            hash.Add("schemacollectiontimeout", ConnectionKeyword.SchemaCollectionTimeout2);
            hash.Add("schemaoptions", ConnectionKeyword.SchemaOptions2);
            hash.Add("statementcachemode", ConnectionKeyword.StatementCacheMode2);
            hash.Add("socketreceivebuffersize", ConnectionKeyword.SocketReceiveBufferSize2);
            hash.Add("socketsendbuffersize", ConnectionKeyword.SocketSendBufferSize2);
            // Both "metadata options" and "metadataoptions" resolve to SchemaOptions2, the same
            // index as "schemaoptions" and the canonical "Schema Options".
            hash.Add("metadata options", ConnectionKeyword.SchemaOptions2);
            hash.Add("metadataoptions", ConnectionKeyword.SchemaOptions2);
            hash.Add("usecurrentschema", ConnectionKeyword.UseCurrentSchema2);
            hash.Add("userid", ConnectionKeyword.UserId);
            hash.Add("enableipv6", ConnectionKeyword.EnableIpv6);
            hash.Add("alternateservers", ConnectionKeyword.AlternateServers2);
            hash.Add("applicationname", ConnectionKeyword.ApplicationName2);
            // Host2 can be reached through "Host", "server", "servername" and "server name", so
            // "Server=abc" and "Host=abc" set the same property.
            hash.Add("server", ConnectionKeyword.Host2);
            hash.Add("initialcommandtimeout", ConnectionKeyword.InitialCommandTimeout2);
            hash.Add("initializationstring", ConnectionKeyword.InitializationString2);
            hash.Add("loadbalancing", ConnectionKeyword.LoadBalancing2);
            hash.Add("longdatachunksize", ConnectionKeyword.LongDataChunkSize2);
            hash.Add("maxlobsize", ConnectionKeyword.MaxLobSize);
            hash.Add("serverdsn", ConnectionKeyword.ServerDsn);
            hash.Add("servername", ConnectionKeyword.Host2);
            hash.Add("server name", ConnectionKeyword.Host2);
            hash.Add("databasename", ConnectionKeyword.DatabaseName2);
            // "database", "databasename" and "dbq" all resolve to DatabaseName2, not to
            // DbFileDirectoryPath2, which has only "dbfiledirectorypath" as an alias.
            hash.Add("database", ConnectionKeyword.DatabaseName2);
            hash.Add("dbq", ConnectionKeyword.DatabaseName2);
            hash.Add("dbfiledirectorypath", ConnectionKeyword.DbFileDirectoryPath2);
            hash.Add("workarounds", ConnectionKeyword.WorkArounds2);

            // The static field is assigned only after every Add has succeeded, so no code ever
            // sees a partly built table.
            s_keywords = hash;
        }

        /// <summary>
        /// Delegates to the string constructor with null, which skips parsing. The fields therefore
        /// keep their initializers and the base starts with no stored pairs.
        /// </summary>
        public PsqlConnectionStringBuilder()
            : this((string) null)
        {
        }

        // set defaults
		private string alternateServers = ConnectionOptions.DefaultValues.DefaultSchema;
        /// <summary>
        /// These initializers are the values that getters, the indexer, TryGetValue and Values
        /// report for any option that was never set. They are not written to the base, so they
        /// never appear in ConnectionString. Reset repeats these same values case by case, so a
        /// default must be changed in both places or Clear and Remove will restore something
        /// different. Some string defaults are taken from ConnectionOptions.DefaultValues
        /// constants, the rest are literals here.
        /// </summary>
        private string appName = ConnectionOptions.DefaultValues.DefaultServerName;
        private string dbName = ConnectionOptions.DefaultValues.DefaultDsn;
        private string dbFilePath = ConnectionOptions.DefaultValues.DefaultInitString;
        private string encoding = ConnectionOptions.DefaultValues.DefaultWorkArounds;
        private string encrypt = "IfNeeded";
        private string encryption = "Medium";
        private bool enableIPV6 = true;
        private string host = ConnectionOptions.DefaultValues.DefaultHostName;
        private int initCmdTimeout = 30;
        private string initString = ConnectionOptions.DefaultValues.DefaultUserName;
        private bool loadBalancing = false;
        private int longDataChunkSize = 1024;
        private int maxLOBSize = 65536;
        /// <summary>
        /// Defaults are plain field values: a fresh builder reports Port as 1583, but
        /// ConnectionString stays empty until Port is assigned.
        /// </summary>
        private int port = 1583;
        private string pvTranslate = "Auto";
        private string serverDSN = "DEMODATA";
        private string timestamp = "DateTime";
        private string timeType = "DateTime";
        private int workArounds = 0;

        /// <summary>
        /// Defaults for the pooling, failover, performance, security, tracing and schema options.
        /// They follow the same rule as the group above and are mirrored in Reset.
        /// </summary>
        private string connectionPoolBehavior = "LeastRecentlyUsed";
        private bool connectionReset = false;
        private int connectionRetryCount = 0;
        private int connectionRetryDelay = 3;
        private int connectionTimeout = 15;
        private int enableTrace = 0;
        private bool enlist = false;
        private int loadBalanceTimeout = 0;
        private int maxPoolSize = 100;
        private string maxPoolSizeBehavior = "HardCap";
        private int maxStatementCacheSize = 10;
        private int minPoolSize = 0;
        private string parameterMode = "ANSI";
        /// <summary>
        /// Password, TraceFile and UserID start as empty strings rather than null, so their getters
        /// return "" on a fresh builder. Reset sets the same value through string.Empty.
        /// </summary>
        private string password = "";
        private bool persistSecurityInfo = false;
        private bool pooling = true;
        private int schemaCollectionTimeout = 120;
        /// <summary>
        /// The schema options default is kept as text. The setter passes only non-blank values to
        /// ParseSchemaOptions, so this default is never checked by it.
        /// </summary>
        private string schemaOptions = "0x00";
        private int socketReceiveBufferSize = 0;
        private int socketSendBufferSize = 0;
        private string statementCacheMode = "ExplicitOnly";
        private bool tcpNoDelay = true;
        private string traceFile = "";
        private bool useCurrentSchema = false;
        private string userId = "";

        /// <summary>
        /// When the text is non-empty, the base ConnectionString setter parses it into pairs and
        /// feeds each pair through the overridden indexer. Aliases are therefore resolved, values
        /// are converted and checked by the typed setters, and an unknown keyword or invalid value
        /// throws from this constructor. For example, "Host=ServerName;Database Name=DemoData" ends
        /// up setting the Host and DatabaseName properties.
        /// </summary>
        public PsqlConnectionStringBuilder(string connectionString)
        {
            // Null and empty both leave the builder exactly as the parameterless constructor does,
            // with every option at its default.
            if (null != connectionString && connectionString != string.Empty)
                ConnectionString = connectionString;
        }

        #region Helper Functions

        /// <summary>
        ///     Sets all public properties to their default values, and clears the collection of values.
        /// </summary>
        public override void Clear()
        {
            // Two steps are needed because the state lives in two places. base.Clear empties the
            // stored text pairs, and without the loop the getters would keep returning old values
            // while ConnectionString was empty.
            base.Clear();
            // The loop visits indices 0 to 44. Reset throws KeywordNotSupported for any index
            // without a case, so every index must have one there.
            for (int i = 0; i < KeywordCount; ++i)
                Reset((ConnectionKeyword)i);
        }

        /// <summary>
        ///     Determines whether the <see cref="PsqlConnection"/> contains a supported keyword or a default
        ///     keyword alias.
        /// </summary>
        /// <param name="keyword">A supported keyword or default keyword alias for 
        /// the <see cref="PsqlConnection"/>.</param>
        /// <remarks>
        ///     A keyword's definition (for example: "Host") can vary from provider to provider. 
        /// </remarks>
        public override bool ContainsKey(string keyword)
        {
            // Rejects null before the dictionary lookup, so callers get the provider's own
            // ArgumentNull error rather than one raised by Dictionary.
            if (null == keyword)
                throw Common.ErrorFactory.ArgumentNull();

            // Answers from the static table only, so the result is true for any supported keyword
            // or alias whether or not it has been set on this instance. For example, "uid" gives
            // true on a fresh builder.
            return s_keywords.ContainsKey(keyword);
        }

        /// <summary>
        ///     Removes a keyword and its associated value from the 
        ///     PsqlConnectionStringBuilder instance.
        /// </summary>
        /// <param name="keyword">The keyword that identifies the key-value pair 
        /// that will be removed.</param>
        /// <remarks>
        ///     <p>To set the value back to its default, call the <see cref="Clear" /> method.
        ///     </p>
        /// </remarks>
        public override bool Remove(string keyword)
        {
            // Same null rule as ContainsKey; an unknown non-null keyword is not an error here.
            if (null == keyword)
                throw Common.ErrorFactory.ArgumentNull();

            ConnectionKeyword index;
            // The alias is resolved first, so Remove("pwd") deletes the pair stored under
            // "Password".
            if (s_keywords.TryGetValue(keyword, out index))
            {
                // The base entry is always removed by its canonical name, because that is the only
                // name SetValue ever stores.
                base.Remove(s_validKeywords[(int)index]);
                // Resetting the field keeps the getters consistent with the now-missing entry.
                // Without it, Password would keep returning the removed value.
                Reset(index);
                // Returns true for every supported keyword even when nothing was stored for it,
                // because success here only means the keyword was recognised. An unknown keyword
                // returns false without throwing.
                return true;
            }
            return false;
        }


        /// <summary>
        /// <p>Indicates whether the specified key exists in the PsqlConnectionStringBuilder instance.</p>
        /// </summary>
        /// <param name="keyword">The key to locate in the PsqlConnectionStringBuilder instance.</param>
        public override bool ShouldSerialize(string keyword)
        {
            if (null == keyword)
                throw Common.ErrorFactory.ArgumentNull();

            ConnectionKeyword index;
            // A known keyword is translated to its canonical name because the base only knows the
            // names SetValue stored. The result is true only if that pair is currently stored,
            // that is, if the option was set and not removed or cleared since.
            if (s_keywords.TryGetValue(keyword, out index))
                return base.ShouldSerialize(s_validKeywords[(int) index]);
            return false; // doesn't exist -> dont serialize
        }

        // if a property was set, return the value of that property
        // by referring back to the property getters and letting
        // them do the work
        public override bool TryGetValue(string keyword, out object value)
        {
            // There is no null check here: a null keyword goes straight to Dictionary.TryGetValue,
            // which throws ArgumentNullException.
            ConnectionKeyword index;
            if (s_keywords.TryGetValue(keyword, out index))
            {
                // Returns the typed field value through GetAt, so the result is true for every
                // supported keyword, even one never set, in which case the default is returned.
                // For example, "Port" gives 1583 boxed as an int on a fresh builder.
                value = GetAt(index);
                return true;
            }
            else
            {
                // An unknown keyword yields null and false without throwing, unlike the indexer
                // getter.
                value = null;
                return false;
            }
        }
        #endregion

        #region Pubilc Properties

        /// <summary>
        ///     Gets or sets the value associated with a <see cref="PsqlConnectionStringBuilder"/> key.
        /// </summary>
        /// <param name="keyword">The keyword used to find the value to set.</param>
        /// <remarks>
        ///     <p>To set the value back to its default, call the <see cref="Clear" /> method.
        ///     </p>
        /// </remarks>
        public override object this[string keyword]
        {
            // GetIndex throws for null or unsupported keywords. Otherwise the typed value is
            // returned (a string, an int or a bool), not the text held in the base.
            get { return GetAt(GetIndex(keyword)); }
            set
            {
                // A null value means "remove". It is handed to Remove, which resets the field to
                // its default and drops the stored pair. An unknown keyword with a null value
                // therefore returns quietly, because Remove only returns false, while a non-null
                // value for the same keyword throws in GetIndex.
                if (null != value)
                {
                    // Dispatching to the typed property means every write, whether from this
                    // indexer or from ConnectionString parsing, gets the same range checks and
                    // option parsing and is stored under the canonical name. The conversion helper
                    // is picked by the property's type: ToText for strings, ToInt322 for ints and
                    // ToBoolean2 for bools.
                    switch (GetIndex(keyword))
                    {
                        case ConnectionKeyword.AlternateServers2:
                            AlternateServers = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.ApplicationName2:
                            ApplicationName = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.DatabaseName2:
                            DatabaseName = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.DbFileDirectoryPath2:
                            DbFileDirectoryPath = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.Encoding2:
                            Encoding = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.Encrypt2:
                            Encrypt = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.Encryption2:
                            Encryption = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.EnableIpv6:
                            // Boolean options go through ToBoolean2 before the setter stores them.
                            // The setter then writes the text through SetValue(string, bool), so
                            // the stored pair reads "True" or "False".
                            EnableIPV6 = Common.CommonUtilities.ToBoolean2(value);
                            return;
                        case ConnectionKeyword.Host2:
                            Host = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.InitialCommandTimeout2:
                            // Integer options go through ToInt322 first. A value that fails
                            // conversion throws here, before the setter's own range check runs.
                            InitialCommandTimeout = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.InitializationString2:
                            InitializationString = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.LoadBalancing2:
                            LoadBalancing = Common.CommonUtilities.ToBoolean2(value);
                            return;
                        case ConnectionKeyword.LongDataChunkSize2:
                            LongDataChunkSize = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.MaxLobSize:
                            MaxLOBSize = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.Port2:
                            Port = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.PvTranslate:
                            PVTranslate = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.ServerDsn:
                            ServerDSN = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.Timestamp2:
                            Timestamp = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.TimeType2:
                            TimeType = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.WorkArounds2:
                            WorkArounds = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.ConnectionPoolBehavior2:
                            ConnectionPoolBehavior = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.ConnectionReset2:
                            ConnectionReset = Common.CommonUtilities.ToBoolean2(value);
                            return;
                        case ConnectionKeyword.ConnectionRetryCount2:
                            ConnectionRetryCount = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.ConnectionRetryDelay2:
                            ConnectionRetryDelay = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.ConnectionTimeout2:
                            ConnectionTimeout = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.EnableTrace2:
                            EnableTrace = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.Enlist2:
                            Enlist = Common.CommonUtilities.ToBoolean2(value);
                            return;
                        case ConnectionKeyword.LoadBalanceTimeout2:
                            LoadBalanceTimeout = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.MaxPoolSize2:
                            MaxPoolSize = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.MaxPoolSizeBehavior2:
                            MaxPoolSizeBehavior = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.MaxStatementCacheSize2:
                            MaxStatementCacheSize = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.MinPoolSize2:
                            MinPoolSize = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.ParameterMode2:
                            ParameterMode = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.Password2:
                            // Password text is converted like any other string option, and its
                            // 30-character limit is enforced by the Password setter, not here.
                            Password = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.PersistSecurityInfo2:
                            PersistSecurityInfo = Common.CommonUtilities.ToBoolean2(value);
                            return;
                        case ConnectionKeyword.Pooling2:
                            Pooling = Common.CommonUtilities.ToBoolean2(value);
                            return;
                        case ConnectionKeyword.SchemaCollectionTimeout2:
                            SchemaCollectionTimeout = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.SchemaOptions2:
                            SchemaOptions = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.SocketReceiveBufferSize2:
                            SocketReceiveBufferSize = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.SocketSendBufferSize2:
                            SocketSendBufferSize = Common.CommonUtilities.ToInt322(value);
                            return;
                        case ConnectionKeyword.StatementCacheMode2:
                            StatementCacheMode = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.TcpNoDelay:
                            TCPNoDelay = Common.CommonUtilities.ToBoolean2(value);
                            return;
                        case ConnectionKeyword.TraceFile2:
                            TraceFile = Common.CommonUtilities.ToText(value);
                            return;
                        case ConnectionKeyword.UseCurrentSchema2:
                            UseCurrentSchema = Common.CommonUtilities.ToBoolean2(value);
                            return;
                        case ConnectionKeyword.UserId:
                            UserID = Common.CommonUtilities.ToText(value);
                            return;
                        // Reached only if GetIndex returns an index that has no case above.
                        // GetIndex has already rejected unsupported keywords.
                        default:
                            throw Common.ErrorFactory.KeywordNotSupported();
                    }
                }
                else
                {
                    // Remove throws ArgumentNull for a null keyword, so this[null] = null throws
                    // just like this[null] = value.
                    Remove(keyword);
                }
            }
        }

        /// <summary>
        ///     Gets an <see cref="ICollection"/> that contains the keyword associated with the values 
        ///     in the PsqlConnectionStringBuilder.
        /// </summary>
        public override ICollection Keys
        {
            // Lists the 45 canonical names in index order, not aliases, and includes every option
            // whether or not it was set. The read-only wrapper is built around the shared static
            // array on each call.
            get { return new Common.ReadOnlyArrayWrapper<string>(s_validKeywords); }
        }

        /// <summary>
        /// Gets a value indicating whether the PsqlConnectionStringBuilder is fixed length.
        /// </summary>
        public override bool IsFixedSize
        {
            // Always true, because the keyword set is fixed by the static tables. Writing an
            // unsupported keyword through the indexer throws instead of adding an entry.
            get { return true; }
        }

        /// <summary>
        /// Gets an <see cref="ICollection"/> that contains the values in the 
        /// PsqlConnectionStringBuilder.
        /// </summary>
        public override ICollection Values
        {
            get
            {
                // A new array is filled on each call, so the result is a snapshot of the current
                // field values. Position i matches position i in Keys, and options that were never
                // set contribute their defaults.
                object[] values = new object[KeywordCount];
                for (int i = 0; i < KeywordCount; ++i)
                {
                    values[i] = GetAt((ConnectionKeyword)i);
                }
                return new Common.ReadOnlyArrayWrapper<object>(values);
            }
        }


        /// <summary>
        /// AlternateServers takes any string without a check. As in every setter, SetValue runs
        /// before the field is assigned, so if SetValue throws, the field keeps its previous value.
        /// </summary>
        [DisplayName(KeywordConstants.AlternateServersKey), LocalizedCategory("Category_Failover"), LocalizedDescription("Description_AlternateServers")]
        public string AlternateServers
        {
            get { return alternateServers; }
            set
            {
                SetValue(KeywordConstants.AlternateServersKey, value);
                alternateServers = value;
            }
        }

        /// <summary>
        /// No validation: the text is stored under "Application Name" in the base and in the field.
        /// </summary>
        [DisplayName(KeywordConstants.ApplicationNameKey), LocalizedCategory("Category_StandardConnection"), LocalizedDescription("Description_ApplicationName")]
        public string ApplicationName
        {
            get { return appName; }
            set
            {
                SetValue(KeywordConstants.ApplicationNameKey, value);
                appName = value; 
            }        
        }

        /// <summary>
        /// Accepts any string. Every alias of DatabaseName2, such as "dbq", arrives here and is
        /// stored under "Database Name".
        /// </summary>
        [DisplayName(KeywordConstants.DatabaseNameKey), LocalizedCategory("Category_StandardConnection"), LocalizedDescription("Description_DatabaseName")]
        public string DatabaseName
        {
            get { return dbName; }
            set 
            {
                SetValue(KeywordConstants.DatabaseNameKey, value);
                dbName = value; 
            }
        }

        /// <summary>
        /// Accepts any string, stored under "Db File Directory Path".
        /// </summary>
        [DisplayName(KeywordConstants.DbFileDirectoryPathKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_DbFileDirectoryPath")]
        public string DbFileDirectoryPath
        {
            get { return dbFilePath; }
            set 
            {
                SetValue(KeywordConstants.DbFileDirectoryPathKey, value);
                dbFilePath = value; 
            }        
        }

        /// <summary>
        /// Accepts any string; nothing here checks it against a list of encodings.
        /// </summary>
        [DisplayName(KeywordConstants.EncodingKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_Encoding")]
        public string Encoding
        {
            get { return encoding; }
            set 
            {
                SetValue(KeywordConstants.EncodingKey, value);
                encoding = value; 
            }        
        }

        /// <summary>
        /// Values for which IsEmptyTrim returns false are first passed to
        /// ConnectionOptions.ParseParameterMode. That call happens before SetValue, so if it
        /// throws, neither the base pair nor the field changes. Values for which IsEmptyTrim
        /// returns true skip that call and are stored as they are.
        /// </summary>
        [TypeConverterAttribute (typeof(EncryptConverter)), DisplayName(KeywordConstants.EncryptKey), LocalizedCategory("Category_Security"), LocalizedDescription("Description_Encrypt")]
        public string Encrypt
        {
            get { return encrypt; }
            set 
            {
                if (false == Common.ErrorFactory.IsEmptyTrim(value))
                {
                    ConnectionOptions.ParseParameterMode(value);
                }
                SetValue(KeywordConstants.EncryptKey, value);
                encrypt = value; 
            }
        }

        /// <summary>
        /// Same guarded pattern as Encrypt, with ConnectionOptions.ParseStatementCacheMode as the
        /// check. Values that pass it, and blank values, are stored under "Encryption".
        /// </summary>
        [TypeConverterAttribute (typeof(EncryptionConverter)), DisplayName(KeywordConstants.EncryptionKey), LocalizedCategory("Category_Security"), LocalizedDescription("Description_Encryption")]
        public string Encryption
        {
            get { return encryption; }
            set 
            {
                if (false == Common.ErrorFactory.IsEmptyTrim(value))
                {
                    ConnectionOptions.ParseStatementCacheMode(value);
                }
                SetValue(KeywordConstants.EncryptionKey, value);
                encryption = value; 
            }        
        }

        /// <summary>
        /// The bool is stored as "True" or "False" through SetValue(string, bool).
        /// </summary>
        [DisplayName(KeywordConstants.EnableIpv6Key), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_EnableIPV6")]
        public bool EnableIPV6
        {
            get { return enableIPV6; }
            set 
            {
                SetValue(KeywordConstants.EnableIpv6Key, value);
                enableIPV6 = value; 
            }            
        }

        /// <summary>
        /// Reached from "Host", "server", "servername" and "server name"; any string is accepted
        /// and stored under "Host".
        /// </summary>
        [DisplayName(KeywordConstants.HostKey), LocalizedCategory("Category_StandardConnection"), LocalizedDescription("Description_Host")]
        public string Host
        {
            get { return host; }
            set 
            {
                SetValue(KeywordConstants.HostKey, value);
                host = value; 
            }
        }

        /// <summary>
        /// No range check: any int, including a negative one, is stored.
        /// </summary>
        [DisplayName(KeywordConstants.InitialCommandTimeoutKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_InitialCommandTimeout")]
        public int InitialCommandTimeout
        {
            get { return initCmdTimeout; }
            set 
            {
                SetValue(KeywordConstants.InitialCommandTimeoutKey, value);
                initCmdTimeout = value; 
            }        
        }
        
        /// <summary>
        /// Accepts any string, stored under "Initialization String".
        /// </summary>
        [DisplayName(KeywordConstants.InitializationStringKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_InitializationString")]
        public string InitializationString
        {
            get { return initString; }
            set 
            {
                SetValue(KeywordConstants.InitializationStringKey, value);
                initString = value; 
            }        
        }
        
        /// <summary>
        /// No range check is made, so zero and negative values are stored as given.
        /// </summary>
        [DisplayName(KeywordConstants.LongDataChunkSizeKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_LongDataChunkSize")]
        public int LongDataChunkSize
        {
            get { return longDataChunkSize; }
            set 
            {
                SetValue(KeywordConstants.LongDataChunkSizeKey, value);
                longDataChunkSize = value; 
            }        
        }
        
        /// <summary>
        /// Any int is accepted; the text is stored under "Max LOB Size".
        /// </summary>
        [DisplayName(KeywordConstants.MaxLobSizeKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_LongDataChunkSize")]
        public int MaxLOBSize
        {
            get { return maxLOBSize; }
            set 
            {             
                SetValue(KeywordConstants.MaxLobSizeKey, value);
                maxLOBSize = value; 
            }        
        }
        
        /// <summary>
        /// The bool is stored as "True" or "False" under "Load Balancing".
        /// </summary>
        [DisplayName(KeywordConstants.LoadBalancingKey), LocalizedCategory("Category_Failover"), LocalizedDescription("Description_LoadBalancing")]
        public bool LoadBalancing
        {
            get { return loadBalancing; }
            set 
            {
                SetValue(KeywordConstants.LoadBalancingKey, value);
                loadBalancing = value; 
            }        
        }        
        
        /// <summary>
        /// Any int is accepted, including values outside the TCP port range; the stored text uses
        /// the current culture's number format.
        /// </summary>
        [DisplayName(KeywordConstants.PortKey), LocalizedCategory("Category_StandardConnection"), LocalizedDescription("Description_Port")]
        public int Port
        {
            get { return port; }
            set 
            {
                SetValue(KeywordConstants.PortKey, value);
                port = value; 
            }        
        }
        
        /// <summary>
        /// Values for which IsEmptyTrim returns false go to ConnectionOptions.ParseLoadBalancing
        /// together with the "PVTranslate" key before anything is stored, so if that call throws,
        /// the builder is unchanged.
        /// </summary>
        [TypeConverterAttribute (typeof(PvTranslateConverter)), DisplayName(KeywordConstants.PvTranslateKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_PVTranslate")]
        public string PVTranslate
        {
            get { return pvTranslate; }
            set 
            {
                if (false == Common.ErrorFactory.IsEmptyTrim(value))
                {
                    ConnectionOptions.ParseLoadBalancing(KeywordConstants.PvTranslateKey, value);
                }             
                SetValue(KeywordConstants.PvTranslateKey, value);
                pvTranslate = value; 
            }
        }

        /// <summary>
        /// Accepts any string, stored under "Server DSN".
        /// </summary>
        [DisplayName(KeywordConstants.ServerDsnKey), LocalizedCategory("Category_StandardConnection"), LocalizedDescription("Description_ServerDSN")]
        public string ServerDSN
        {
            get { return serverDSN; }
            set 
            {
                SetValue(KeywordConstants.ServerDsnKey, value);
                serverDSN = value; 
            }
        }
        
        /// <summary>
        /// Values for which IsEmptyTrim returns false go to ConnectionOptions.ParseTimeType with
        /// the "Timestamp" key before being stored, so if that call throws, the builder is
        /// unchanged.
        /// </summary>
        [TypeConverterAttribute (typeof(TimestampConverter)), DisplayName(KeywordConstants.TimestampKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_TimeStamp")]
        public string Timestamp
        {
            get { return timestamp; }
            set 
            {
                if (false == Common.ErrorFactory.IsEmptyTrim(value))
                {
                    ConnectionOptions.ParseTimeType(KeywordConstants.TimestampKey, value);
                }
                SetValue(KeywordConstants.TimestampKey, value);
                timestamp = value;
            }
        }
        
        /// <summary>
        /// Values for which IsEmptyTrim returns false are passed to ConnectionOptions.AddSynonym
        /// with the "TimeType" key before SetValue; the value is then stored under "TimeType".
        /// </summary>
        [TypeConverterAttribute (typeof(TimeTypeConverter)), DisplayName(KeywordConstants.TimeTypeKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_TimeType")]
        public string TimeType
        {
            get { return timeType; }
            set 
            {
                if (false == Common.ErrorFactory.IsEmptyTrim(value))
                {
                    ConnectionOptions.AddSynonym(KeywordConstants.TimeTypeKey, value);
                }
                SetValue(KeywordConstants.TimeTypeKey, value);
                timeType = value; 
            }        
        }
        
        /// <summary>
        /// Hidden from property grids by Browsable(false) but still reachable through the indexer
        /// and ConnectionString; any int is accepted.
        /// </summary>
        [Browsable(false), DisplayName(KeywordConstants.WorkAroundsKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_WorkArounds")]
        public int WorkArounds
        {
            get { return workArounds; }
            set 
            {
                SetValue(KeywordConstants.WorkAroundsKey, value);
                workArounds = value; 
            }        
        }
        
        /// <summary>
        /// ParseConnectionPoolBehavior is called on every value, null and blank included, unlike
        /// the IsEmptyTrim-guarded setters. Because it runs before SetValue, if it throws, the
        /// builder is unchanged.
        /// </summary>
        [TypeConverterAttribute (typeof(Common.ConnectionPoolBehaviorConverter)), DisplayName(KeywordConstants.ConnectionPoolBehaviorKey), LocalizedCategory("Category_ConnectionPooling"), LocalizedDescription("Description_ConnectionPoolBehavior")]
        public string ConnectionPoolBehavior
        {
            get { return connectionPoolBehavior; }
            set 
            {
                Common.ConnectionOptionsBase.ParseConnectionPoolBehavior(value);
                SetValue(KeywordConstants.ConnectionPoolBehaviorKey, value);
                connectionPoolBehavior = value; 
            }
        }

        /// <summary>
        /// The bool is stored as "True" or "False" under "Connection Reset".
        /// </summary>
        [DisplayName(KeywordConstants.ConnectionResetKey), LocalizedCategory("Category_ConnectionPooling"), LocalizedDescription("Description_ConnectionReset")]
        public bool ConnectionReset
        {
            get { return connectionReset; }
            set 
            {
                SetValue(KeywordConstants.ConnectionResetKey, value);
                connectionReset = value; 
            }            
        }
        
        /// <summary>
        /// Zero is allowed and negative values throw. For example, -1 throws, while 0 is stored as
        /// "0".
        /// </summary>
        [DisplayName(KeywordConstants.ConnectionRetryCountKey), LocalizedCategory("Category_Failover"), LocalizedDescription("Description_ConnectionRetryCount")]
        public int ConnectionRetryCount
        {
            get { return connectionRetryCount; }
            set 
            {
                if (value < 0)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.ConnectionRetryCountKey);
                }
                SetValue(KeywordConstants.ConnectionRetryCountKey, value);
                connectionRetryCount = value; 
            }        
        }
        
        /// <summary>
        /// Same rule as the retry count: 0 and above are stored, and anything below 0 throws before
        /// the base or the field is touched.
        /// </summary>
        [DisplayName(KeywordConstants.ConnectionRetryDelayKey), LocalizedCategory("Category_Failover"), LocalizedDescription("Description_ConnectionRetryDelay")]
        public int ConnectionRetryDelay
        {
            get { return connectionRetryDelay; }
            set 
            {
                if (value < 0)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.ConnectionRetryDelayKey);
                }
                SetValue(KeywordConstants.ConnectionRetryDelayKey, value);
                connectionRetryDelay = value; 
            }        
        }
        
        /// <summary>
        /// Zero and above are accepted; a negative value throws InvalidConnectionOptionValue naming
        /// "Connection Timeout".
        /// </summary>
        [DisplayName(KeywordConstants.ConnectionTimeoutKey), LocalizedCategory("Category_ConnectionPooling"), LocalizedDescription("Description_ConnectionTimeout")]
        public int ConnectionTimeout
        {
            get { return connectionTimeout; }
            set 
            {
                if (value < 0)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.ConnectionTimeoutKey);
                }
                SetValue(KeywordConstants.ConnectionTimeoutKey, value);
                connectionTimeout = value; 
            }        
        }
        
        /// <summary>
        /// EnableTrace is an int, not a bool. Any value of 0 or more is accepted, and negatives
        /// throw.
        /// </summary>
        [DisplayName(KeywordConstants.EnableTraceKey), LocalizedCategory("Category_Tracing"), LocalizedDescription("Description_EnableTrace")]
        public int EnableTrace
        {
            get { return enableTrace; }
            set
            {
                if (value < 0)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.EnableTraceKey);
                }
                SetValue(KeywordConstants.EnableTraceKey, value);
                enableTrace = value; 
            }        
        }
       
        /// <summary>
        /// The bool is stored as "True" or "False" under "Enlist".
        /// </summary>
        [DisplayName(KeywordConstants.EnlistKey), LocalizedCategory("Category_Performance"), LocalizedDescription("Description_Enlist")]
        public bool Enlist
        {
            get { return enlist; }
            set 
            {
                SetValue(KeywordConstants.EnlistKey, value);
                enlist = value; 
            }        
        }
        
        /// <summary>
        /// Accepts 0 through ushort.MaxValue (65535) inclusive, so 65535 is stored and 65536 or -1
        /// throws. Both "connection lifetime" and "loadbalancetimeout" reach this setter.
        /// </summary>
        [DisplayName(KeywordConstants.LoadBalanceTimeoutKey), LocalizedCategory("Category_ConnectionPooling"), LocalizedDescription("Description_LoadBalanceTimeout")]
        public int LoadBalanceTimeout
        {
            get { return loadBalanceTimeout; }
            set 
            {
                if ((value < 0) || (value > ushort.MaxValue))
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.LoadBalanceTimeoutKey);
                }
                SetValue(KeywordConstants.LoadBalanceTimeoutKey, value);
                loadBalanceTimeout = value; 
            }        
        }
        
        /// <summary>
        /// The pool must allow at least one connection, so 0 and negatives throw. Each pool-size
        /// setter checks only its own value; neither compares MinPoolSize with MaxPoolSize.
        /// </summary>
        [DisplayName(KeywordConstants.MaxPoolSizeKey), LocalizedCategory("Category_ConnectionPooling"), LocalizedDescription("Description_MaxPoolSize")]
        public int MaxPoolSize
        {
            get { return maxPoolSize; }
            set 
            {
                if (value < 1)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.MaxPoolSizeKey);
                }
                SetValue(KeywordConstants.MaxPoolSizeKey, value);
                maxPoolSize = value; 
            }        
        }
        
        /// <summary>
        /// ParseMaxPoolSizeBehavior runs on every value, null included, before anything is stored.
        /// </summary>
        [TypeConverterAttribute (typeof(Common.MaxPoolSizeBehaviorConverter)), DisplayName(KeywordConstants.MaxPoolSizeBehaviorKey), LocalizedCategory("Category_ConnectionPooling"), LocalizedDescription("Description_MaxPoolSizeBehavior")]
        public string MaxPoolSizeBehavior
        {
            get { return maxPoolSizeBehavior; }
            set 
            {
                Common.ConnectionOptionsBase.ParseMaxPoolSizeBehavior (value);
                SetValue(KeywordConstants.MaxPoolSizeBehaviorKey, value);
                maxPoolSizeBehavior = value; 
            }        
        }
        
        /// <summary>
        /// Zero is accepted, and any negative value throws.
        /// </summary>
        [DisplayName(KeywordConstants.MaxStatementCacheSizeKey), LocalizedCategory("Category_Performance"), LocalizedDescription("Description_MaxStatementCacheSize")]
        public int MaxStatementCacheSize
        {
            get { return maxStatementCacheSize; }
            set 
            {
                if (value < 0)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.MaxStatementCacheSizeKey);
                }
                SetValue(KeywordConstants.MaxStatementCacheSizeKey, value);
                maxStatementCacheSize = value; 
            }        
        }
        
        /// <summary>
        /// Zero and above are accepted. Nothing here relates the value to MaxPoolSize.
        /// </summary>
        [DisplayName(KeywordConstants.MinPoolSizeKey), LocalizedCategory("Category_ConnectionPooling"), LocalizedDescription("Description_MinPoolSize")]
        public int MinPoolSize
        {
            get { return minPoolSize; }
            set 
            {
                if (value < 0)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.MinPoolSizeKey);
                }
                SetValue(KeywordConstants.MinPoolSizeKey, value);
                minPoolSize = value; 
            }        
        }
        
        /// <summary>
        /// Common.ConnectionOptionsBase.ParseParameterMode runs on every value, with no blank
        /// check, before anything is stored.
        /// </summary>
        [TypeConverterAttribute (typeof(Common.ParameterModeConverter)), DisplayName(KeywordConstants.ParameterModeKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_ParameterMode")]
        public string ParameterMode
        {
            get { return parameterMode; }
            set 
            {
                Common.ConnectionOptionsBase.ParseParameterMode (value);
                SetValue(KeywordConstants.ParameterModeKey, value);
                parameterMode = value; 
            }        
        }
        
        /// <summary>
        /// Null passes the length check. Otherwise at most 30 characters are allowed: a
        /// 30-character password is stored and a 31-character one throws.
        /// PasswordPropertyText(true) tells property grids to mask the value.
        /// </summary>
        [DisplayName(KeywordConstants.PasswordKey), PasswordPropertyText(true), LocalizedCategory("Category_Security"), LocalizedDescription("Description_Password")]
        public string Password
        {
            get { return password; }
            set 
            {
                if ((null != value) && (value.Length > 30))
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.PasswordKey);
                }
                SetValue(KeywordConstants.PasswordKey, value);
                password = value; 
            }        
        }
        
        /// <summary>
        /// The bool is stored as "True" or "False" under "Persist Security Info".
        /// </summary>
        [DisplayName(KeywordConstants.PersistSecurityInfoKey), LocalizedCategory("Category_Security"), LocalizedDescription("Description_PersistSecurityInfo")]
        public bool PersistSecurityInfo
        {
            get { return persistSecurityInfo; }
            set 
            {
                SetValue(KeywordConstants.PersistSecurityInfoKey, value);
                persistSecurityInfo = value; 
            }        
        }
        
        /// <summary>
        /// The default is true; the bool is stored as "True" or "False".
        /// </summary>
        [DisplayName(KeywordConstants.PoolingKey), LocalizedCategory("Category_ConnectionPooling"), LocalizedDescription("Description_Pooling")]
        public bool Pooling
        {
            get { return pooling; }
            set 
            {
                SetValue(KeywordConstants.PoolingKey, value);
                pooling = value; 
            }        
        }
        
        /// <summary>
        /// Zero and above are accepted, and any negative value throws.
        /// </summary>
        [DisplayName(KeywordConstants.SchemaCollectionTimeoutKey), LocalizedCategory("Category_SchemaInformation"), LocalizedDescription("Description_SchemaCollectionTimeout")]
        public int SchemaCollectionTimeout
        {
            get { return schemaCollectionTimeout; }
            set 
            {
                if (value < 0)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.SchemaCollectionTimeoutKey);
                }
                SetValue(KeywordConstants.SchemaCollectionTimeoutKey, value);
                schemaCollectionTimeout = value; 
            }        
        }
        
        /// <summary>
        /// Values for which IsEmptyTrim returns false are passed to
        /// Common.ConnectionOptionsBase.ParseSchemaOptions before storing. "metadata options" and
        /// "metadataoptions" also lead here.
        /// </summary>
        [DisplayName(KeywordConstants.SchemaOptionsKey), LocalizedCategory("Category_SchemaInformation"), LocalizedDescription("Description_SchemaOptions")]
        public string SchemaOptions
        {
            get { return schemaOptions; }
            set 
            {
                if (false == Common.ErrorFactory.IsEmptyTrim(value))
                {
                    Common.ConnectionOptionsBase.ParseSchemaOptions(value);
                }
                SetValue(KeywordConstants.SchemaOptionsKey, value);
                schemaOptions = value; 
            }        
        }
        
        /// <summary>
        /// -1 and above are accepted, so -1 is stored and -2 throws. Browsable(false) hides the
        /// property from property grids only.
        /// </summary>
        [Browsable(false), DisplayName(KeywordConstants.SocketReceiveBufferSizeKey), LocalizedCategory("Category_Performance")]
        public int SocketReceiveBufferSize
        {
            get { return socketReceiveBufferSize; }
            set 
            {
                if (value < -1)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.SocketReceiveBufferSizeKey);
                }
                SetValue(KeywordConstants.SocketReceiveBufferSizeKey, value);
                socketReceiveBufferSize = value; 
            }        
        }
        
        [Browsable(false), DisplayName(KeywordConstants.SocketReceiveBufferSizeKey), LocalizedCategory("Category_Performance")]
        public int SocketSendBufferSize
        {
            get { return socketSendBufferSize; }
            set 
            {
                // Same lower bound as the receive buffer: -1 is the smallest accepted value.
                if (value < -1)
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.SocketSendBufferSizeKey);
                }
                // The pair is stored under SocketSendBufferSizeKey, which is the canonical name
                // for this index.
                SetValue(KeywordConstants.SocketSendBufferSizeKey, value);
                socketSendBufferSize = value; 
            }        
        }
        
        /// <summary>
        /// Guarded like SchemaOptions: only values for which IsEmptyTrim returns false go through
        /// Common.ConnectionOptionsBase.ParseStatementCacheMode.
        /// </summary>
        [TypeConverterAttribute (typeof(Common.StatementCacheModeConverter)), DisplayName(KeywordConstants.StatementCacheModeKey), LocalizedCategory("Category_Performance"), LocalizedDescription("Description_StatementCacheMode")]
        public string StatementCacheMode
        {
            get { return statementCacheMode; }
            set 
            {
                if (false == Common.ErrorFactory.IsEmptyTrim(value))
                {
                    Common.ConnectionOptionsBase.ParseStatementCacheMode(value);
                }
                SetValue(KeywordConstants.StatementCacheModeKey, value);
                statementCacheMode = value; 
            }        
        }
        
        /// <summary>
        /// Hidden from property grids, but settable through the indexer; the bool is stored as
        /// "True" or "False".
        /// </summary>
        [Browsable(false), DisplayName(KeywordConstants.TcpNoDelayKey), LocalizedCategory("Category_Advanced"), LocalizedDescription("Description_TCPNoDelay")]
        public bool TCPNoDelay
        {
            get { return tcpNoDelay; }
            set 
            {
                SetValue(KeywordConstants.TcpNoDelayKey, value);
                tcpNoDelay = value; 
            }        
        }
        
        /// <summary>
        /// Accepts any string, including a path that does not exist; nothing here touches the file
        /// system.
        /// </summary>
        [DisplayName(KeywordConstants.TraceFileKey), LocalizedCategory("Category_Tracing"), LocalizedDescription("Description_TraceFile")]
        public string TraceFile
        {
            get { return traceFile; }
            set 
            {
                SetValue(KeywordConstants.TraceFileKey, value);
                traceFile = value; 
            }        
        }

        /// <summary>
        /// The bool is stored as "True" or "False" under "Use Current Schema".
        /// </summary>
        [DisplayName(KeywordConstants.UseCurrentSchemaKey), LocalizedCategory("Category_SchemaInformation"), LocalizedDescription("Description_UseCurrentSchema")]
        public bool UseCurrentSchema
        {
            get { return useCurrentSchema; }
            set 
            {
                SetValue(KeywordConstants.UseCurrentSchemaKey, value);
                useCurrentSchema = value; 
            }        
        }
        
        /// <summary>
        /// Same limit as Password: null passes, and more than 30 characters throws. "uid" and
        /// "userid" both reach this setter.
        /// </summary>
        [DisplayName(KeywordConstants.UserIdKey), LocalizedCategory("Category_Security"), LocalizedDescription("Description_UserID")]
        public string UserID
        {
            get { return userId; }
            set 
            {
                if ((null != value) && (value.Length > 30))
                {
                    throw Common.ErrorFactory.InvalidConnectionOptionValue(KeywordConstants.UserIdKey);
                }
                SetValue(KeywordConstants.UserIdKey, value);
                userId = value; 
            }        
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Writes through the base class indexer, not this class's override. The call is
        /// non-virtual, so it stores the pair directly instead of dispatching back into the typed
        /// setters, which would otherwise call SetValue again without end.
        /// </summary>
        private void SetValue(string keyword, string value)
        {
            if (null == keyword)
                throw Common.ErrorFactory.ArgumentNull();
            base[keyword] = value;
        }

        /// <summary>
        /// The cast to IFormatProvider picks the ToString(IFormatProvider) overload, since a bare
        /// null would match both that overload and ToString(string). A null provider means the
        /// current culture's number format is used; for example, 15 is stored as "15".
        /// </summary>
        private void SetValue(string keyword, int value)
        {
            base[keyword] = value.ToString((IFormatProvider)null);
        }

        private void SetValue(string keyword, bool value)
        {
            // bool.ToString ignores the provider, so true is always stored as "True" and false as
            // "False".
            base[keyword] = value.ToString(null);
        }

        /// <summary>
        /// Restores only the typed field to its default and leaves the base alone, so callers must
        /// remove the stored pair themselves, as Clear and Remove do. Each value here must match
        /// its field initializer above.
        /// </summary>
        private void Reset(ConnectionKeyword index)
        {
            switch(index)
            {
                case ConnectionKeyword.AlternateServers2:         
                    alternateServers = ConnectionOptions.DefaultValues.DefaultSchema;
                    break;     
                
                case ConnectionKeyword.ApplicationName2:          
                    appName = ConnectionOptions.DefaultValues.DefaultServerName;
                    break;
                
                case ConnectionKeyword.DatabaseName2:             
                    dbName = ConnectionOptions.DefaultValues.DefaultDsn;
                    break;
                
                case ConnectionKeyword.DbFileDirectoryPath2:      
                    dbFilePath = ConnectionOptions.DefaultValues.DefaultInitString;
                    break;
                
                case ConnectionKeyword.Encoding2:                
                    encoding = ConnectionOptions.DefaultValues.DefaultWorkArounds;
                    break;
                
                case ConnectionKeyword.Encrypt2:                  
                    encrypt = "IfNeeded";
                    break;
                
                case ConnectionKeyword.Encryption2:               
                    encryption = "Medium";
                    break;
                
                case ConnectionKeyword.EnableIpv6:               
                    enableIPV6 = true;
                    break;
                
                case ConnectionKeyword.Host2:                     
                    host = ConnectionOptions.DefaultValues.DefaultHostName;
                    break;
                
                case ConnectionKeyword.InitialCommandTimeout2:    
                    initCmdTimeout = 30;
                    break;
                
                case ConnectionKeyword.InitializationString2:     
                    initString = ConnectionOptions.DefaultValues.DefaultUserName;
                    break;
                
                case ConnectionKeyword.LoadBalancing2:            
                    loadBalancing = false;
                    break;
                
                case ConnectionKeyword.LongDataChunkSize2:        
                    longDataChunkSize = 1024;
                    break;
                
                case ConnectionKeyword.MaxLobSize:               
                    maxLOBSize = 65536;
                    break;
                
                case ConnectionKeyword.Port2:                     
                    port = 1583;
                    break;
                
                case ConnectionKeyword.PvTranslate:              
                    pvTranslate = "Auto";
                    break;
                
                case ConnectionKeyword.ServerDsn:                
                    serverDSN = "DEMODATA";
                    break;
                
                case ConnectionKeyword.Timestamp2:                
                    timestamp = "DateTime";
                    break;
                
                case ConnectionKeyword.TimeType2:                 
                    timeType = "DateTime";
                    break;
                
                case ConnectionKeyword.WorkArounds2:              
                    workArounds = 0;
                    break;
                
                case ConnectionKeyword.ConnectionPoolBehavior2:   
                    connectionPoolBehavior = "LeastRecentlyUsed";
                    break;

                case ConnectionKeyword.ConnectionReset2:          
                    connectionReset = false;
                    break;
                
                case ConnectionKeyword.ConnectionRetryCount2:    
                    connectionRetryCount = 0;
                    break;
                
                case ConnectionKeyword.ConnectionRetryDelay2:     
                    connectionRetryDelay = 3;
                    break;
                
                case ConnectionKeyword.ConnectionTimeout2:        
                    connectionTimeout = 15;
                    break;
                
                case ConnectionKeyword.EnableTrace2:              
                    enableTrace = 0;
                    break;
                
                case ConnectionKeyword.Enlist2:                   
                    enlist = false;
                    break;
                
                case ConnectionKeyword.LoadBalanceTimeout2:       
                    loadBalanceTimeout = 0;
                    break;
                
                case ConnectionKeyword.MaxPoolSize2:              
                    maxPoolSize = 100;
                    break;
                
                case ConnectionKeyword.MaxPoolSizeBehavior2:      
                    maxPoolSizeBehavior = "HardCap";
                    break;
                
                case ConnectionKeyword.MaxStatementCacheSize2:    
                    maxStatementCacheSize = 10;
                    break;
                
                case ConnectionKeyword.MinPoolSize2:              
                    minPoolSize = 0;
                    break;
                
                case ConnectionKeyword.ParameterMode2:            
                    parameterMode = "ANSI";
                    break;
                
                case ConnectionKeyword.Password2:                 
                    password = string.Empty;
                    break;

                case ConnectionKeyword.PersistSecurityInfo2:      
                    persistSecurityInfo = false;
                    break;

                case ConnectionKeyword.Pooling2:                  
                    pooling = true;
                    break;
                
                case ConnectionKeyword.SchemaCollectionTimeout2:  
                    schemaCollectionTimeout = 120;
                    break;
                
                case ConnectionKeyword.SchemaOptions2:            
                    schemaOptions = "0x00";
                    break;
                
                case ConnectionKeyword.SocketReceiveBufferSize2:  
                    socketReceiveBufferSize = 0;
                    break;
                
                case ConnectionKeyword.SocketSendBufferSize2:    
                    socketSendBufferSize = 0;
                    break;
                
                case ConnectionKeyword.StatementCacheMode2:       
                    statementCacheMode = "ExplicitOnly";
                    break;
                
                case ConnectionKeyword.TcpNoDelay:               
                    tcpNoDelay = true;
                    break;
                
                case ConnectionKeyword.UseCurrentSchema2:         
                    useCurrentSchema = false;
                    break;

                case ConnectionKeyword.TraceFile2:                
                    traceFile = string.Empty;
                    break;
                
                case ConnectionKeyword.UserId:                   
                    userId = string.Empty;
                    break;
                
                // Clear passes only indices 0 to 44, and Remove only indices from s_keywords, so
                // this is reached only if a ConnectionKeyword value has no case.
                default:
                    throw Common.ErrorFactory.KeywordNotSupported();
            }
        }

        /// <summary>
        /// Reads each option through its public getter and returns it boxed as a string, an int or
        /// a bool. The indexer getter, TryGetValue and Values all rely on it, so each index needs a
        /// case here.
        /// </summary>
        private object GetAt(ConnectionKeyword index)
        {
            switch(index)
            {
                case ConnectionKeyword.AlternateServers2:         
                    return AlternateServers;
                
                case ConnectionKeyword.ApplicationName2:         
                    return ApplicationName;
                
                case ConnectionKeyword.DatabaseName2:            
                    return DatabaseName;
                
                case ConnectionKeyword.DbFileDirectoryPath2:    
                    return DbFileDirectoryPath;
                
                case ConnectionKeyword.Encoding2:                
                    return Encoding;
                
                case ConnectionKeyword.Encrypt2:                 
                    return Encrypt;
                
                case ConnectionKeyword.Encryption2:              
                    return Encryption;
                
                case ConnectionKeyword.EnableIpv6:             
                    return EnableIPV6;
                
                case ConnectionKeyword.Host2:                   
                    return Host;
                
                case ConnectionKeyword.InitialCommandTimeout2:   
                    return InitialCommandTimeout;
                
                case ConnectionKeyword.InitializationString2:    
                    return InitializationString;
                
                case ConnectionKeyword.LoadBalancing2:           
                    return LoadBalancing;
                
                case ConnectionKeyword.LongDataChunkSize2:       
                    return LongDataChunkSize;
                
                case ConnectionKeyword.MaxLobSize:              
                    return MaxLOBSize;

                case ConnectionKeyword.Port2:                    
                    return Port;

                case ConnectionKeyword.PvTranslate:             
                    return PVTranslate;
                
                case ConnectionKeyword.ServerDsn:              
                    return ServerDSN;
                
                case ConnectionKeyword.Timestamp2:              
                    return Timestamp;
                
                case ConnectionKeyword.TimeType2:               
                    return TimeType;
                
                case ConnectionKeyword.WorkArounds2:            
                    return WorkArounds;
                
                case ConnectionKeyword.ConnectionPoolBehavior2:  
                    return ConnectionPoolBehavior;
                
                case ConnectionKeyword.ConnectionReset2:         
                    return ConnectionReset;
                
                case ConnectionKeyword.ConnectionRetryCount2:   
                    return ConnectionRetryCount;
                
                case ConnectionKeyword.ConnectionRetryDelay2:   
                    return ConnectionRetryDelay;
                
                case ConnectionKeyword.ConnectionTimeout2:      
                    return ConnectionTimeout;
                
                case ConnectionKeyword.EnableTrace2:            
                    return EnableTrace;
                
                case ConnectionKeyword.Enlist2:                 
                    return Enlist;

                case ConnectionKeyword.LoadBalanceTimeout2:      
                    return LoadBalanceTimeout;
                
                case ConnectionKeyword.MaxPoolSize2:           
                    return MaxPoolSize;
                
                case ConnectionKeyword.MaxPoolSizeBehavior2:     
                    return MaxPoolSizeBehavior;
                
                case ConnectionKeyword.MaxStatementCacheSize2:  
                    return MaxStatementCacheSize;
                
                case ConnectionKeyword.MinPoolSize2:             
                    return MinPoolSize;
                
                case ConnectionKeyword.ParameterMode2:           
                    return ParameterMode;
                
                case ConnectionKeyword.Password2:                
                    return Password;
                
                case ConnectionKeyword.PersistSecurityInfo2:     
                    return PersistSecurityInfo;
                
                case ConnectionKeyword.Pooling2:                 
                    return Pooling;
                
                case ConnectionKeyword.SchemaCollectionTimeout2: 
                    return SchemaCollectionTimeout;
                
                case ConnectionKeyword.SchemaOptions2:           
                    return SchemaOptions;
                
                case ConnectionKeyword.SocketReceiveBufferSize2: 
                    return SocketReceiveBufferSize;
                
                case ConnectionKeyword.SocketSendBufferSize2:    
                    return SocketSendBufferSize;
                
                case ConnectionKeyword.StatementCacheMode2:      
                    return StatementCacheMode;
                
                case ConnectionKeyword.TcpNoDelay:              
                    return TCPNoDelay;
                
                case ConnectionKeyword.UseCurrentSchema2:        
                    return UseCurrentSchema;
                
                case ConnectionKeyword.TraceFile2:               
                    return TraceFile;
                
                case ConnectionKeyword.UserId:                  
                    return UserID;
                
                default:
                    // An index without a case throws KeywordNotSupported rather than returning
                    // null.
                    throw Common.ErrorFactory.KeywordNotSupported();
            }
        }

        /// <summary>
        /// Turns any accepted spelling into its index, so callers never deal with aliases.
        /// </summary>
        private ConnectionKeyword GetIndex(string keyword)
        {
            // A null keyword throws ArgumentNull here, before the dictionary is queried.
            if (null == keyword)
                throw Common.ErrorFactory.ArgumentNull();

            ConnectionKeyword index;
            // Any spelling missing from s_keywords, for example a misspelt or foreign keyword,
            // throws KeywordNotSupported, which is how the indexer rejects unknown options.
            if (!s_keywords.TryGetValue(keyword, out index))
                throw Common.ErrorFactory.KeywordNotSupported();

            return index;
        }

        /// <summary>
        /// Canonical keyword names. They must be compile-time constants because the property
        /// DisplayName attributes use them. The same strings fill s_validKeywords, serve as keys in
        /// the base, and are therefore the names written into ConnectionString. They must stay
        /// unique under case-insensitive comparison, or the static constructor's Add throws.
        /// </summary>
        internal sealed class KeywordConstants
        {
            internal const string AlternateServersKey = "Alternate Servers";
            internal const string ApplicationNameKey = "Application Name";
            internal const string DatabaseNameKey = "Database Name";
            internal const string DbFileDirectoryPathKey = "Db File Directory Path";
            internal const string EncodingKey = "Encoding";
            internal const string EncryptKey = "Encrypt";
            internal const string EncryptionKey = "Encryption";
            internal const string EnableIpv6Key = "Enable IPV6";
            internal const string HostKey = "Host";
            internal const string InitialCommandTimeoutKey = "Initial Command Timeout";
            internal const string InitializationStringKey = "Initialization String";
            internal const string LoadBalancingKey = "Load Balancing";
            internal const string PortKey = "Port";
            internal const string PvTranslateKey = "PVTranslate";
            internal const string ServerDsnKey = "Server DSN";
            internal const string TimestampKey = "Timestamp";
            internal const string TimeTypeKey = "TimeType";
            internal const string WorkAroundsKey = "Work Arounds";
            internal const string ConnectionPoolBehaviorKey = "Connection Pool Behavior";
            internal const string ConnectionResetKey = "Connection Reset";
            internal const string ConnectionRetryCountKey = "Connection Retry Count";
            internal const string ConnectionRetryDelayKey = "Connection Retry Delay";
            internal const string ConnectionTimeoutKey = "Connection Timeout";
            internal const string EnableTraceKey = "Enable Trace";
            internal const string EnlistKey = "Enlist";
            internal const string LoadBalanceTimeoutKey = "Load Balance Timeout";
            internal const string LongDataChunkSizeKey = "Long Data Chunk Size";
            internal const string MaxLobSizeKey = "Max LOB Size";
            internal const string MaxPoolSizeKey = "Max Pool Size";
            internal const string MaxPoolSizeBehaviorKey = "Max Pool Size Behavior";
            internal const string MaxStatementCacheSizeKey = "Max Statement Cache Size";
            internal const string MinPoolSizeKey = "Min Pool Size";
            internal const string ParameterModeKey = "Parameter Mode";
            internal const string PasswordKey = "Password";
            internal const string PersistSecurityInfoKey = "Persist Security Info";
            internal const string PoolingKey = "Pooling";
            internal const string SchemaCollectionTimeoutKey = "Schema Collection Timeout";
            internal const string SchemaOptionsKey = "Schema Options";
            internal const string SocketReceiveBufferSizeKey = "Socket Receive Buffer Size";
            internal const string SocketSendBufferSizeKey = "Socket Send Buffer Size";
            internal const string StatementCacheModeKey = "Statement Cache Mode";
            internal const string TcpNoDelayKey = "TCP No Delay";
            internal const string TraceFileKey = "Trace File";
            internal const string UseCurrentSchemaKey = "Use Current Schema";
            internal const string UserIdKey = "User ID";
        }

        /// <summary>
        /// Each numeric value is a slot in s_validKeywords and the selector for Reset, GetAt and
        /// the indexer switch. The values must cover 0 to 44 exactly once. Declaration order does
        /// not matter, which is why LongDataChunkSize2 and MaxLobSize can sit among the lower
        /// numbers.
        /// </summary>
        private enum ConnectionKeyword
        {
            AlternateServers2 = 0,       // Failover
            ApplicationName2 = 1,        // Standard
            DatabaseName2 = 2,           // Standard
            DbFileDirectoryPath2 = 3,    // Advanced
            Encoding2 = 4,               // Advanced
            Encrypt2 = 5,                // Security
            Encryption2 = 6,             // Security
            EnableIpv6 = 7,              // Advanced
            Host2 = 8,                   // Standard
            InitialCommandTimeout2 = 9,  // Advanced
            InitializationString2 = 10,  // Advanced
            LoadBalancing2 = 11,         // Failover
            LongDataChunkSize2 = 26,     // Advanced
            MaxLobSize = 27,             // Advanced
            Port2 = 12,                  // Standard
            PvTranslate = 13,            // Advanced
            ServerDsn = 14,              // Standard
            Timestamp2 = 15,             // Advanced
            TimeType2 = 16,              // Advanced
            WorkArounds2 = 17,           // Advanced
            ConnectionPoolBehavior2 = 18,// Pooling
            ConnectionReset2 = 19,       // -
            ConnectionRetryCount2 = 20,  // Failover
            ConnectionRetryDelay2 = 21,  // Failover
            ConnectionTimeout2 = 22,     // Pooling
            EnableTrace2 = 23,           // Tracing
            Enlist2 = 24,                // Performance
            LoadBalanceTimeout2 = 25,    // Pooling
            MaxPoolSize2 = 28,           // Pooling
            MaxPoolSizeBehavior2 = 29,   // Pooling
            MaxStatementCacheSize2 = 30, // Performance
            MinPoolSize2 = 31,           // Pooling
            ParameterMode2 = 32,         // Advanced
            Password2 = 33,              // Security
            PersistSecurityInfo2 = 34,   // Security
            Pooling2 = 35,               // Pooling
            SchemaCollectionTimeout2 = 36,//Schema Information
            SchemaOptions2 = 37,         // Schema Information
            SocketReceiveBufferSize2 = 38, // Performance
            SocketSendBufferSize2 = 39,    // Performance
            StatementCacheMode2 = 40,      // Performance
            TcpNoDelay = 41,               // Advanced
            TraceFile2 = 42,               // Tracing
            UseCurrentSchema2 = 43,        // Schema Info
            UserId = 44,                   // Security
            /// <summary>
            /// Equals the count of real keywords, matching the static KeywordCount field. It is not
            /// an index, so it has no slot, name, default or case.
            /// </summary>
            KeywordCount = 45
        }//enum

        #endregion
    }
}
