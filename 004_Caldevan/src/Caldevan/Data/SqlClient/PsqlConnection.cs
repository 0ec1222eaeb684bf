/*
 * Implements an ADO.NET DbConnection for a Psql server, together with the parsed connection-string
 * options it runs on. Setting ConnectionString asks the shared ConnectionFactory to parse the
 * text, along with any credential already set, into a PsqlConnectionOptions. That class's static
 * constructor registers the accepted keywords and aliases, and its parse helpers turn option text
 * into enum values. A non-null serverConnection field is what makes the connection Open; Close
 * hands that session back to the factory and clears it. Calls that work on the session lock the
 * session object, and most public calls write TraceLog enter/exit records when tracing is on.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Threading;
using System.Security.Permissions;
using System.Security;
using Core.Common;
using MiviTra.License;

namespace Caldevan.Data.SqlClient
{
    public sealed partial class PsqlConnection : DbConnection, ICloneable
    {

        internal const string RevisionTag = "$Revision$";

        /// <summary>
        /// Counts real closes only, meaning calls that found a session and returned it to the
        /// factory; it is incremented with Interlocked so concurrent readers see a consistent
        /// value.
        /// </summary>
        private int      closeCount;
        private readonly ConnectionFactory    connectionFactory;
        private ServerConnection             serverConnection;
        /// <summary>
        /// Assigned from the static connectionCount by Interlocked.Increment, so each instance gets
        /// a distinct number starting at 1, even when instances are created on several threads.
        /// </summary>
        internal readonly int instanceId;

        private static int connectionCount;

        internal int CloseCount
        {
            get { return closeCount; }
        }

        internal PsqlConnectionOptions ConnectionOptions
        {
            get { return connectionOptions; }
        }

        /// <summary>
        /// Gate for every operation that needs a live session. On a closed connection it throws the
        /// CommonHelper.BadConnection error instead of returning null, so ChangeDatabase, GetSchema
        /// and BeginDbTransaction fail fast when nothing is open.
        /// </summary>
        internal ServerConnection Session
        {
            get
            {
                if (serverConnection == null) throw CommonHelper.BadConnection();
                return serverConnection;
            }
        }

        /// <summary>
        /// Does nothing when closed. Otherwise it ends transaction mode while holding the same
        /// session lock that the other session-bound calls take, so it cannot interleave with them.
        /// </summary>
        internal void ResetSession()
        {
            if (serverConnection != null)
            {
                lock (serverConnection)
                {
                    serverConnection.EndTransactionMode();
                }
            }
        }

        #region ICONNECTIONDIAGNOSTICS
        internal int EnableTrace { get; }

        internal string TraceFile { get; }
        #endregion

        internal ConnectionPool ConnectionFactory
        {
            get { return connectionFactory; }
        }

        internal bool SkipLicCheck
        {
            get { return skipLicCheck; }
            set { this.skipLicCheck = true; }
        }

        private PsqlConnectionOptions connectionOptions;
        private bool optionsVerified;
        private bool skipLicCheck;
        private bool statisticsEnabled;
        private LoginContext statistics;
        private static readonly object infoMessageEvent = new object();

        /// <summary>
        /// Looks up the subscribers stored under the static infoMessageEvent key in the component's
        /// Events list. The lookup is null when nobody has subscribed; otherwise the handlers run
        /// synchronously on the calling thread with this connection as sender.
        /// </summary>
        internal void OnInfoMessage(PsqlInfoMessageEventArgs obj)
        {
            PsqlInfoMessageEventHandler handler = (PsqlInfoMessageEventHandler)(Events[infoMessageEvent]);
            if (null != handler)
                handler(this, obj);
        }

        internal PsqlTransaction Transaction
        {
            // Null when closed; otherwise whatever transaction the session currently reports.
            get { return (serverConnection == null) ? null : serverConnection.CurrentTransaction; }
        }

        public int SessionID
        {
            // Returns the session's Id while open and 0 once closed or before the first open.
            get
            {
                if (serverConnection != null)
                    return serverConnection.Id;
                return 0;
            }
        }

        public bool StatisticsEnabled
        {
            get { return statisticsEnabled; }
            // Counting starts when the connection next opens (Activate hands the statistics to the session).
            set
            {
                // The LoginContext is created lazily on the first enable. Disabling later keeps
                // the object, so counts gathered so far survive until ResetStatistics.
                if (value && statistics == null)
                    statistics = new LoginContext();
                statisticsEnabled = value;
            }
        }

        public void ResetStatistics()
        {
            // A no-op if statistics were never enabled, because no LoginContext exists yet.
            if (statistics != null)
                statistics.Reset();
        }

        public IDictionary RetrieveStatistics()
        {
            // When statistics were never enabled, a throwaway LoginContext produces the result, so
            // the caller still gets a dictionary built against the current session, which may be
            // null.
            if (statistics == null)
                return new LoginContext().GetStatistics(serverConnection);
            else
                return statistics.GetStatistics(serverConnection);
        }

        internal LoginContext Statistics
        {
            get { return statistics; }
        }

        public event PsqlInfoMessageEventHandler InfoMessage
        {
            // Handlers go into the component's shared Events list under the static key that
            // OnInfoMessage reads from.
            add { Events.AddHandler(infoMessageEvent, value); }
            remove { Events.RemoveHandler(infoMessageEvent, value); }
        }

        public PsqlConnection()
        {
            // Interlocked keeps the static counter consistent when connections are constructed
            // concurrently.
            instanceId = Interlocked.Increment(ref connectionCount);
            connectionFactory = global::Caldevan.Data.SqlClient.ConnectionFactory.Instance;
            // The instance is removed from the finalizer queue, so releasing the session depends
            // on Close or Dispose being called.
            GC.SuppressFinalize(this);
        }

        public PsqlConnection(string connectionString)
            : this(connectionString, null)
        {

        }

        public PsqlConnection(string connectionString, PsqlCredential credential)
            : this()
        {
            // The credential is stored before ConnectionString is assigned because the
            // ConnectionString setter passes the current credential to the factory's parser.
            if (credential != null)
            {
                this.credential = credential;
            }
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Backs ICloneable.Clone. The clone shares the same PsqlConnectionOptions object and gets
        /// its own read-only copy of the password in a new PsqlCredential. No session is copied, so
        /// the clone always starts Closed.
        /// </summary>
        internal PsqlConnection(PsqlConnection connection)
            : this()
        {
            connectionOptions = connection.connectionOptions;
            connectionFactory = global::Caldevan.Data.SqlClient.ConnectionFactory.Instance;
            if (connection.credential != null)
            {
                SecureString password = connection.credential.Password.Copy();
                password.MakeReadOnly();
                credential = new PsqlCredential(connection.credential.UserId, password);
            }
        }

        protected override DbProviderFactory DbProviderFactory
        {
            get { return PsqlFactory.Instance; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PsqlCredential Credential
        {
            get { return credential; }
            // Assigning a credential does not re-parse the options; it only affects the next
            // ConnectionString assignment.
            set { credential = value; }
        }

        private PsqlCredential credential;
        private bool disposed;

        public override string ConnectionString
        {
            // Yields an empty string when no options are set, which is the case after construction
            // without a string, after assigning null or empty text, and after Dispose.
            get { return (this.connectionOptions == null) ? string.Empty : this.connectionOptions.GetConnectionString(false); }
            set
            {
                // The string may only change while Closed. The error reports Open, the only other
                // state this class exposes.
                if (this.State != ConnectionState.Closed)
                    throw CommonHelper.OpenConnectionPropertySet("ConnectionString", ConnectionState.Open);
                // Null or empty text clears the options instead of parsing; any other text is
                // parsed by the factory with the credential held at that moment.
                if (CommonHelper.IsNullOrEmpty(value))
                {
                    this.connectionOptions = null;
                }
                else
                {
                    this.connectionOptions = (PsqlConnectionOptions)this.connectionFactory.CreateConnectionOptions(value, this.credential);
                }
                // New or cleared options always start unverified.
                this.optionsVerified = false;
            }
        }

        public override ConnectionState State
        {
            // Only two states are ever reported: Open exactly while a session is held, Closed
            // otherwise.
            get
            {
                if (serverConnection != null)
                    return ConnectionState.Open;
                return ConnectionState.Closed;
            }
        }

        public override string DataSource
        {
            get { return Host; }
        }

        /// <summary>
        /// Typed public helper that binds the new command to this connection. Unlike
        /// CreateDbCommand, it writes no trace records.
        /// </summary>
        public PsqlCommand CreateCommand()
        {
            return new PsqlCommand { Connection = this };
        }

        /// <summary>
        /// Safe to call repeatedly: when no session is held, only the trace records are written.
        /// </summary>
        public override void Close()
        {
            int encodedTraceStart = 0;
            if (TraceLog.TraceLevel > 0)
                encodedTraceStart = TraceLog.LogEnter("Connection::Close", this);

            try
            {
                // Order matters: open readers are closed first, then the session channel is closed
                // and detached, and only then is the session returned to the factory. The field is
                // cleared before the state-change event, so handlers already see State as Closed.
                if (serverConnection != null)
                {
                    serverConnection.CloseReaders();
                    if (Session.sessionChannel != null)
                    {
                        Session.sessionChannel.Close();
                        Session.sessionChannel = null;
                    }
                    connectionFactory.ReturnConnection(serverConnection);
                    serverConnection = null;
                    Interlocked.Increment(ref closeCount);
                    OnStateChange(PooledConnection.OpenedStateChange);
                }
            }
            finally
            {
                // Runs in finally so the exit record pairs with its enter record even when closing
                // throws.
                if (TraceLog.TraceLevel > 0)
                    TraceLog.LogExit("Connection::Close", this, null, encodedTraceStart);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Closing first returns any session to the factory; then options and credential are
            // dropped, so ConnectionString reads empty afterwards.
            if (disposing)
            {
                this.Close();
                connectionOptions = null;
                credential = null;
            }
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string value)
        {
            int encodedTraceStart = 0;
            if (TraceLog.TraceLevel > 0)
                encodedTraceStart = TraceLog.LogEnter("Connection::ChangeDatabase", this, value);

            // Reading Session throws on a closed connection before any lock is taken.
            ServerConnection session = Session;
            lock (session)
            {
                session.UseDatabase(value);
            }
            if (TraceLog.TraceLevel > 0)
                TraceLog.LogExit("Connection::ChangeDatabase", this, null, encodedTraceStart);
        }

        /// <summary>
        /// With no argument, the MetaDataCollections collection is returned, listing what the other
        /// overloads accept.
        /// </summary>
        public override DataTable GetSchema()
        {
            return GetSchema(DbMetaDataCollectionNames.MetaDataCollections, null);
        }

        public override DataTable GetSchema(string collectionName)
        {
            return GetSchema(collectionName, null);
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            int encodedTraceStart = 0;
            if (TraceLog.TraceLevel > 0)
            {
                // Tracing is suppressed while the schema is built, so nested work does not add
                // records between this call's enter and exit.
                encodedTraceStart = TraceLog.LogEnter("Connection::GetSchema", this, collectionName, restrictionValues);
                TraceLog.BeginSuppressTrace();
            }
            DataTable schemaDataTable = null;
            try
            {
                ServerConnection session = Session;
                lock (session)
                {
                    schemaDataTable = session.GetSchemaTable(this, collectionName, restrictionValues);
                }
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                {
                    // Suppression ends before the exit record so that record and the schema table
                    // dump are written. Both run in finally, even when GetSchema throws.
                    TraceLog.EndSuppressTrace();
                    TraceLog.LogExit("Connection::GetSchema", this, schemaDataTable, encodedTraceStart);
                    TraceLog.LogSchemaTable(schemaDataTable);
                }
            }
            return schemaDataTable;
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            // Uses the same enter/exit tracing pattern as the other public calls; the exit record
            // carries the new connection, or null if construction threw.
            int encodedTraceStart = 0;
            if (TraceLog.TraceLevel > 0)
                encodedTraceStart = TraceLog.LogEnter("Connection::Clone", this);

            PsqlConnection connection = null;
            try
            {
                connection = new PsqlConnection(this);
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                    TraceLog.LogExit("Connection::Clone", this, connection, encodedTraceStart);
            }
            return connection;
        }

        #endregion

        public override void EnlistTransaction(System.Transactions.Transaction transaction)
        {
            return;
        }
        #region DefaultDbImplementations
        /// <summary>
        /// Reached through DbConnection.CreateCommand; this path writes trace records and binds the
        /// command to this connection.
        /// </summary>
        protected override DbCommand CreateDbCommand()
        {
            int encodedTraceStart = 0;
            if (TraceLog.TraceLevel > 0)
                encodedTraceStart = TraceLog.LogEnter("Connection::CreateCommand", this);

            PsqlCommand command = null;
            try
            {
                command = new PsqlCommand();
                command.Connection = this;
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                    TraceLog.LogExit("Connection::CreateCommand", this, command, encodedTraceStart);
            }
            return command;
        }

        public new PsqlTransaction BeginTransaction()
        {
            // Unspecified is forwarded and left for the session to interpret.
            return (PsqlTransaction)BeginTransaction(IsolationLevel.Unspecified);
        }

        public new PsqlTransaction BeginTransaction(IsolationLevel level)
        {
            // The base class routes this to BeginDbTransaction below, so both typed overloads
            // share its tracing and locking.
            return (PsqlTransaction)base.BeginTransaction(level);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            int encodedTraceStart = 0;
            if (TraceLog.TraceLevel > 0)
                encodedTraceStart = TraceLog.LogEnter("Connection::BeginTransaction", this);

            DbTransaction transaction = null;
            try
            {
                // Fails on a closed connection through Session, before tracing records a result.
                ServerConnection session = Session;
                lock (session)
                {
                    transaction = session.BeginTransaction(this, isolationLevel);
                }
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                    TraceLog.LogExit("Connection::BeginTransaction", this, transaction, encodedTraceStart);
            }
            return transaction;
        }
        #endregion

        /// <summary>
        /// Reconnecting is attempted only for exception number 3113 while a session exists. If that
        /// is not the case, or Reconnect returns false, OnError is raised with the exception, and
        /// the return value tells the caller whether to retry.
        /// </summary>
        internal bool TryRecover(PsqlException pe)
        {
            bool recovered = false;
            if (pe.Number == 3113 && serverConnection != null)
                recovered = serverConnection.Reconnect();

            if (!recovered)
                this.OnError(pe);

            return recovered;
        }

        public static void SetOEMLicenseInfo(string licFileName, string licFilePassword)
        {
            // The calling assembly is passed along, so the license is tied to the code that calls
            // this method rather than to this library.
            LicenseValidator.SetOemLicense(licFileName, licFilePassword, Assembly.GetCallingAssembly());
        }

        public static void ClearAllPools()
        {
            global::Caldevan.Data.SqlClient.ConnectionFactory.Instance.ClearAllPools();
        }

        /// <summary>
        /// Does nothing for a connection without options, for example one whose ConnectionString
        /// was never set. Otherwise the pool for that option set is cleared.
        /// </summary>
        public static void ClearPool(PsqlConnection connection)
        {
            ConnectionOptionsBase connectionOptions = connection.ConnectionOptions;
            if (connectionOptions != null)
            {
                global::Caldevan.Data.SqlClient.ConnectionFactory.Instance.ClearPool(connectionOptions);
            }
        }
    }

    internal sealed partial class PsqlConnectionOptions : ConnectionOptionsBase
    {
        internal const string RevisionTag = "$Revision$";

        private ServerEndpoint[] alternateServers;
        private string databaseName;
        private bool isDsnEncrypted;
        private string dbFileDirectoryPath;
        private string encoding;
        private PsqlEncrypt encrypt;
        private PsqlEncryption encryption;
        private bool enableIpv6;
        private CommonParameterMode parameterMode;
        private bool loadBalancing;
        private string host;
        private int port;
        private int longDataChunkSize;
        private string initializationString;
        private PsqlTimestampType timestampType;
        private IntervalKind referenceTimeType;
        private PsqlPVTranslate pvTranslate;
        private int maxLobSize;

        /// <summary>
        /// Registers each canonical keyword once, then maps alternate spellings onto them. For
        /// example "server", "servername" and "server name" all resolve to "host", and "dbq" and
        /// "database" resolve to "database name".
        /// </summary>
        static PsqlConnectionOptions()
        {
            // Static default held by the base options class, set here before any keywords are
            // registered.
            defaultSchemaOptions = "0x00";
            RegisterKeyword("alternate servers");
            RegisterKeyword("database name");
            RegisterKeyword("db file directory path");
            RegisterKeyword("encoding");
            RegisterKeyword("encrypt");
            RegisterKeyword("encryption");
            RegisterKeyword("enableipv6");
            RegisterKeyword("host");
            RegisterKeyword("initialization string");
            RegisterKeyword("load balancing");
            RegisterKeyword("port");
            RegisterKeyword("server dsn");
            RegisterKeyword("timestamp");
            RegisterKeyword("Time Type");
            RegisterKeyword("PVTranslate");
            RegisterKeyword("work arounds");
            RegisterKeyword("long data chunk size");
            RegisterKeyword("max lob size");

            ConnectionOptionsBase.RegisterAlias("alternateservers", "alternate servers");
            ConnectionOptionsBase.RegisterAlias("server", "host");
            ConnectionOptionsBase.RegisterAlias("initializationstring", "initialization string");
            ConnectionOptionsBase.RegisterAlias("loadbalancing", "load balancing");
            ConnectionOptionsBase.RegisterAlias("serverdsn", "server dsn");
            ConnectionOptionsBase.RegisterAlias("servername", "host");
            ConnectionOptionsBase.RegisterAlias("server name", "host");
            ConnectionOptionsBase.RegisterAlias("databasename", "database name");
            ConnectionOptionsBase.RegisterAlias("database", "database name");
            ConnectionOptionsBase.RegisterAlias("dbq", "database name");
            ConnectionOptionsBase.RegisterAlias("dbfiledirectorypath", "db file directory path");
            ConnectionOptionsBase.RegisterAlias("timetype", "Time Type");
            ConnectionOptionsBase.RegisterAlias("time type", "Time Type");
            ConnectionOptionsBase.RegisterAlias("TimeType", "Time Type");
            ConnectionOptionsBase.RegisterAlias("pvtranslate", "PVTranslate");
            ConnectionOptionsBase.RegisterAlias("workarounds", "work arounds");
            ConnectionOptionsBase.RegisterAlias("Long Data Chunk Size", "long data chunk size");
            ConnectionOptionsBase.RegisterAlias("LongDataChunkSize", "long data chunk size");
            ConnectionOptionsBase.RegisterAlias("longdatachunksize", "long data chunk size");
            ConnectionOptionsBase.RegisterAlias("LDCS", "long data chunk size");
            ConnectionOptionsBase.RegisterAlias("ldcs", "long data chunk size");
            ConnectionOptionsBase.RegisterAlias("maxlobsize", "max lob size");
            ConnectionOptionsBase.RegisterAlias("Max LOB Size", "max lob size");
            ConnectionOptionsBase.RegisterAlias("MaxLOBSize", "max lob size");
            ConnectionOptionsBase.RegisterAlias("enable ipv6", "enableipv6");

        }

        internal PsqlConnectionOptions() { }
        /// <summary>
        /// The base constructor parses the string first, then LoadSettings fills the typed fields
        /// from it.
        /// </summary>
        internal PsqlConnectionOptions(string cs)
            : base(cs)
        {
            LoadSettings();
        }

        /// <summary>
        /// Same order as the constructor: the base parse runs before LoadSettings, so the typed
        /// fields always match the latest string.
        /// </summary>
        internal override void ApplyConnectionString(string cs, CommonCredential c)
        {
            base.ApplyConnectionString(cs, c);
            LoadSettings();
        }

        protected override bool IsHiddenKey(String cs)
        {
            // Exactly these three keywords, compared case-sensitively, report true; every other
            // key reports false.
            if (cs == "use current schema" || cs == "default schema restriction" || cs == "service principal name")
                return true;
            return false;
        }

        internal static PsqlTimestampType ParseTimestampType(string key, string s)
        {
            // The exact default text skips the parse. Other spellings go through Enum.Parse with
            // case ignored, so "datetime" also yields DateTime, and a name the enum lacks throws
            // ArgumentException, which becomes the invalid-option error for this key.
            if (s == "DateTime")
                return PsqlTimestampType.DateTime;
            try
            {
                return (PsqlTimestampType)Enum.Parse(typeof(PsqlTimestampType), s, true);
            }
            catch (ArgumentException)
            {
                throw CommonHelper.InvalidConnectionOptionValue(key);
            }
        }

        internal static PsqlPVTranslate ParsePVTranslate(string key, string s)
        {
            // Only Auto and Nothing are accepted, case-insensitively after the exact-match fast
            // path; for example "auto" gives Auto and "NOTHING" gives Nothing. Any other text
            // throws the invalid-option error.
            if (s == "Auto") return PsqlPVTranslate.Auto;

            PsqlPVTranslate pv;
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) pv = PsqlPVTranslate.Auto;
            else if (s.Equals(PsqlPVTranslate.Nothing.ToString(), StringComparison.OrdinalIgnoreCase)) pv = PsqlPVTranslate.Nothing;
            else throw CommonHelper.InvalidConnectionOptionValue(key);
            return pv;
        }

        /// <summary>
        /// Despite the name, this parses a time-type value by case-sensitive substring search.
        /// "DateTime" is checked first, so "System.DateTime" gives DateTime, "System.TimeSpan"
        /// gives TimeSpan, and text containing both gives DateTime. Text containing neither throws
        /// the invalid-option error.
        /// </summary>
        internal static IntervalKind RegisterAlias(string key, string s)
        {
            if (s == "DateTime")
                return IntervalKind.DateTime;

            try
            {
                if (s.Contains("DateTime"))
                    return IntervalKind.DateTime;
                else if (s.Contains("TimeSpan"))
                    return IntervalKind.TimeSpan;
                else
                    throw CommonHelper.InvalidConnectionOptionValue(key);
            }
            catch (ArgumentException)
            {
                throw CommonHelper.InvalidConnectionOptionValue(key);
            }
        }

        /// <summary>
        /// Parses the encrypt option without ever throwing. "never" gives Never and "ALWAYS" gives
        /// Always, while unknown text such as "sometimes" silently falls back to IfNeeded.
        /// </summary>
        internal static PsqlEncrypt ParseParameterMode(string s)
        {
            PsqlEncrypt e = PsqlEncrypt.IfNeeded;

            if (s == "IfNeeded")
                return e;

            if (s.Equals(PsqlEncrypt.Always.ToString(), StringComparison.OrdinalIgnoreCase))
                e = PsqlEncrypt.Always;
            if (s.Equals(PsqlEncrypt.Never.ToString(), StringComparison.OrdinalIgnoreCase))
                e = PsqlEncrypt.Never;
            return e;

        }

        /// <summary>
        /// Same lenient pattern as ParseParameterMode: "low" gives Low and "HIGH" gives High, and
        /// anything unrecognized stays Medium instead of raising an error.
        /// </summary>
        internal static PsqlEncryption ParseEncryption(string s)
        {
            PsqlEncryption e = PsqlEncryption.Medium;

            if (s == "Medium")
                return e;

            if (s.Equals(PsqlEncryption.Low.ToString(), StringComparison.OrdinalIgnoreCase))
                e = PsqlEncryption.Low;
            if (s.Equals(PsqlEncryption.High.ToString(), StringComparison.OrdinalIgnoreCase))
                e = PsqlEncryption.High;
            return e;
        }

        internal PsqlTimestampType TimestampType
        {
            get { return timestampType; }
            private set { timestampType = value; }
        }

        internal IntervalKind ReferenceTimeType
        {
            get { return referenceTimeType; }
            set { referenceTimeType = value; }
        }

        internal PsqlPVTranslate PVTranslate
        {
            get { return pvTranslate; }
            private set { pvTranslate = value; }
        }

        internal override bool IsDsnEncrypted
        {
            get { return isDsnEncrypted; }
        }

        internal ServerEndpoint[] AlternateServers
        {
            get { return alternateServers; }
            private set { alternateServers = value; }
        }

        internal string DatabaseName
        {
            get { return databaseName; }
            private set { databaseName = value; }
        }

        internal bool EnableIpv6
        {
            get { return enableIpv6; }
            private set { enableIpv6 = value; }
        }

        internal int Port
        {
            get { return port; }
            private set { port = value; }
        }

        internal PsqlEncrypt Encrypt
        {
            get { return encrypt; }
            private set { encrypt = value; }
        }

        internal PsqlEncryption Encryption
        {
            get { return encryption; }
            private set { encryption = value; }
        }

        protected internal override PermissionSet GetPermissionSet()
        {
            // Starts from an empty permission set and adds a single PsqlPermission built from
            // these options.
            PermissionSet demand = new PermissionSet(PermissionState.None);
            demand.AddPermission(new PsqlPermission(this));
            return demand;
        }

        /// <summary>
        /// The string defaults "IfNeeded", "Medium", "DateTime" and "Auto" are exactly the texts
        /// the parse helpers short-circuit on, so applying a default never reaches the slower
        /// comparison paths.
        /// </summary>
        internal sealed class Defaults
        {
            internal static string DefaultServerName;
            internal static string DefaultDatabaseName;
            internal static string DefaultDsn;
            internal static string DefaultEncoding;
            internal static string DefaultAlternateServers;
            internal const string DefaultEncrypt = "IfNeeded";
            internal const string DefaultEncryption = "Medium";
            internal const bool DefaultEnlist = false;
            internal const bool DefaultUseCache = true;
            internal static string DefaultInitializationString;
            internal static string DefaultLoadBalancing;
            internal const bool DefaultSkipLicCheck = false;
            internal const int DefaultPort = 1583;
            internal const string DefaultSessionId = "0x00";
            internal const string DefaultDemoDatabase = "DEMODATA";
            internal const string DefaultTimestampType = "DateTime";
            internal const string DefaultTimeType = "DateTime";
            internal const string DefaultPVTranslate = "Auto";
            internal const int DefaultWorkArounds = 0;
            internal const int DefaultLongDataChunkSize = 1024;
            internal const int DefaultMaxLobSize = 65536;
        }

        /// <summary>
        /// Canonical keyword spellings; most of them match the names registered in the static
        /// constructor, which is where aliases are mapped onto them.
        /// </summary>
        internal sealed class Keywords
        {
            internal const string AlternateServers = "alternate servers";
            internal const string DatabaseName = "database name";
            internal const string DbFileDirectoryPath = "db file directory path";
            internal const string Encoding = "encoding";
            internal const string Encrypt = "encrypt";
            internal const string Encryption = "encryption";
            internal const string Enlist = "enlist";
            internal const string EnableIpv6 = "enableipv6";
            internal const string HostKey = "host";
            internal const string InitializationString = "initialization string";
            internal const string LoadBalancing = "load balancing";
            internal const string Port = "port";
            internal const string ServerDsn = "server dsn";
            internal const string Timestamp = "timestamp";
            internal const string TimeType = "Time Type";
            internal const string PVTranslate = "PVTranslate";
            internal const string WorkArounds = "work arounds";
            internal const string LongDataChunkSize = "long data chunk size";
            internal const string MaxLobSize = "max lob size";
        }
    }
}
