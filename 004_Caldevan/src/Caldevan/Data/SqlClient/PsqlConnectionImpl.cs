/*
 * Implements the provider's connection. It turns connection-string keywords into user, password,
 * DSN, encryption and timeout settings, plus an array of servers, and then opens a socket session,
 * an environment and a connection object against one of those servers. setConnectionString runs
 * from the constructor before any open, because doOpen reads the m_altServers and
 * connectDescriptor it fills in. doOpen either adopts the objects held by a pooled session or
 * calls makeConnection, which walks the server list through getFirstServer and getNextServer with
 * retry delays. Transactions are driven by connection options on m_conn, and one primary cursor is
 * parked in m_cursor between executions by GetCursor and ReleaseCursor.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.EnterpriseServices;
using System.IO;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using Caldevan.Data.SqlClient.Lna;
using Caldevan.Data.SqlClient.Wire;
using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Connection implementation for the Caldevan provider. It resolves connection-string keywords,
    /// builds the alternate server list, opens or reuses a pooled session and drives transactions
    /// and cursors on the underlying connection.
    /// </summary>
    class PsqlConnectionImpl : CommonConnectionImpl
    {
        /// <summary>
        /// Runs once before any instance exists. It sets the shared default options, the license
        /// provider type and the trace file name. It then creates the shared m_cid and zeroes
        /// m_seed, the counter used to choose the starting server when load balancing.
        /// </summary>
        static PsqlConnectionImpl()
        {
            m_defaultOptions = DEFAULT_OPTIONS;
            m_licenseProviderType = MiviTra.License.LicProviderType.Caldevan;
            MiviTra.Common.CommonTrace.DefaultTraceFile = "CaldevanTrace.txt";
            m_options0 = createDefaultOptions(); // this call depends on the three assignments above
            m_cid = new LnaCID();
            m_seed = 0;
        }

        private const int c_defaultMaxPacketSize = 2000;

        // Default connection string settings.
        private const string DEFAULT_OPTIONS = "Enlist=false;";

        /// <summary>
        /// Keywords are read through m_options.Get. ServerDSN wins over the spaced Server DSN,
        /// which is used only when ServerDSN is absent.
        /// </summary>
        private const string CON_SERVERDSN = "ServerDSN";
        private const string CON_SERVERDSN2 = "Server DSN";					// alternative
        /// <summary>
        /// UID and PWD take precedence, and setConnectionString falls back to USER ID and PASSWORD
        /// only when they are null.
        /// </summary>
        private const string CON_UID = "UID";										// alternative
        private const string CON_PWD = "PWD";										// alternative
        /// <summary>
        /// Server, ServerName, Server Name and host all feed the first entry of m_altServers;
        /// setConnectionString applies the precedence between them.
        /// </summary>
        private const string CON_SERVER = "Server";
        private const string CON_HOST = "host";
        private const string CON_SERVER_NAME = "Server Name";						
        private const string CON_SERVER_NAME2 = "ServerName";						//  alternative
        private const string CON_DATA_SOURCE = "Data Source";
        private const string CON_SERVER_TYPE = "Server Type";
        /// <summary>
        /// Both encryption values are passed unchanged to LnaSocketSession in makeConnection.
        /// </summary>
        private const string CON_ENCRYPT = "encrypt";
        private const string CON_ENCRYPTION = "encryption";
        /// <summary>
        /// A value equal to string in any letter case sets both m_tsastring and ts_as_string.
        /// </summary>
        private const string TIMESTAMP_TYPE = "Timestamp";								// alternative
        private const string CON_ENCODING = "encoding";								// alternative
        /// <summary>
        /// When DBQ is given, it replaces the DSN in the connect descriptor and m_usedsn is set
        /// false.
        /// </summary>
        private const string CON_DBQ = "DBQ";										// alternative
        private const string CON_CLIENTVERSION = "ClientVersion";								// client software version
        private const string CON_CLNTHOSTNAME = "ClntHostName";
        private const string CON_CLNTIP = "ClntIP";
        private const string CON_CLNTUSERNAME = "ClntUserName";

        // LNA layer objects
        private PsqlCommunication m_comm;
        /// <summary>
        /// makeConnection builds the session, environment and connection in this order. A pooled
        /// PsqlSession carries the same three objects plus connectDescriptor, so doOpen can adopt
        /// them without a new handshake.
        /// </summary>
        private LnaSocketSession m_sess;
        private LnaEnvironment m_env;
        public LnaConnection m_conn;
        private LnaConnectDescriptor connectDescriptor;
        private Int32 m_serverMajorVersionNumber;
        private Int32 m_serverVersionNumber;
        private Boolean m_serverIsBigEndian;
        /// <summary>
        /// The statement and result cache are shared with data readers, which close and replace
        /// them; doClose closes both and sets them to null.
        /// </summary>
        public LnaStatement m_stmt;
        public ResultCache m_cache;
        /// <summary>
        /// These fields are static and shared by every instance. Each constructor and each
        /// load-balanced getFirstServer increments m_seed, which moves the starting server forward
        /// from one open to the next.
        /// </summary>
        private static LnaCID m_cid;
        private static int m_seed;

        /// <summary>
        /// Set to 1 together with m_tsastring when the Timestamp option is string.
        /// </summary>
        public int ts_as_string = 0;

        /// <summary>
        /// Holds the parked primary cursor. GetCursor takes it out and ReleaseCursor puts it back,
        /// so this field holds at most one cursor.
        /// </summary>
        private PsqlCursor m_cursor = null;
        /// <summary>
        /// Starts at ReadCommitted, so setIsolationLevel sends nothing until a different level is
        /// requested.
        /// </summary>
        private IsolationLevel m_level = IsolationLevel.ReadCommitted;
        private bool m_txnActive = false;

        // variables from Connection string
        private String      m_userID = String.Empty;
        private String      m_password = String.Empty;
        private String      m_serverName = String.Empty;
        private string      m_serverdsn = String.Empty;
        private string      m_lnanamesFile = String.Empty;
        /// <summary>
        /// Defaults to 15. It is replaced from the Connection Timeout option and applied as the
        /// cursor timeout in ExecuteNonQuery.
        /// </summary>
        private Int32       m_connectionTimeout = 15;
        private Int16       m_connectionCharSet = 0;
        private Encoding	m_connectionEncoding = null;
        private Int16       m_databaseCharSet = 0;
        // end variables from ConnStr

        // connection variables from the underlying libraries
		private PsqlColumnInfoCache m_columnCache;		// used for caching, any "static" column info
        private String		m_serverVersionInfo = null;
        private String		m_serverVersion = null;
        private String      m_encrypt = null;
        private String      m_encryption = null;
        private Boolean     m_tsastring = false;
        private Boolean     m_usedsn = false;
        private String      m_con_encoding = null;
        private String      m_con_dbq = null;
        // set ours to better check the Caldevan client version
        private String      m_con_clientversion = "2.10.1.4";

        /// <summary>
        /// Entry 0 is the server taken from the main keywords, and later entries come from
        /// Alternate Servers. m_altServerIndex selects the entry in use, and Host, Port and
        /// ServerName read through it.
        /// </summary>
        internal CaldevanAlternateServer[] m_altServers = null;
        internal int      m_altServerIndex = 0;
        /// <summary>
        /// m_numConnectRetry counts extra passes over the whole list and is not reset by
        /// getFirstServer, so the retry budget spans the life of the instance. m_numTriedConnect
        /// counts failed servers within one pass.
        /// </summary>
        private int       m_numConnectRetry = 0;
        private int       m_numTriedConnect = 0;
        /// <summary>
        /// doOpen sets this to false on the pooled path, and Reconnect reopens only while it is
        /// still false.
        /// </summary>
        private bool      m_successfulSend = false;

        /// <summary>
        /// The connection string is parsed here, before any open, so the server list and the
        /// descriptor are ready when doOpen runs; the constructor also bumps the shared m_seed.
        /// </summary>
        internal PsqlConnectionImpl(PsqlConnection connection, String connectionString)
        {
            m_connection = connection;
            setConnectionString(connectionString);
            m_seed++;
        }

        // Public properties.
        internal PsqlConnection Connection
        {
            get
            {
                return (PsqlConnection)m_connection;
            }
            set
            {
                m_connection = value;
            }
        }

        /// <summary>
        /// Indexes m_altServers with no null check, unlike AltServer, so it works only after a
        /// connection string has produced the array.
        /// </summary>
        internal int Port
        {
            get
            {
                return m_altServers[m_altServerIndex].Port;
            }
        }
        internal String Host
        {
            get
            {
                return m_altServers[m_altServerIndex].Host;
            }
        }

        /// <summary>
        /// Returns the current server's host, the same value as Host, not m_serverName.
        /// </summary>
        internal String ServerName
        {
            get
            {
                return m_altServers[m_altServerIndex].Host;
            }
        }

        internal String ServerDSN
        {
            get
            {
                return connectDescriptor.ConnectData.ServerDSN;
            }
        }
        /// <summary>
        /// Returns empty when the option is absent, which setConnectionString treats as having no
        /// alternates.
        /// </summary>
        internal String AlternateServers
        {
            get
            {
                String value = m_options.Get("Alternate Servers");
                if (value == null)
                    return String.Empty;
                return value;
            }
        }
        
        /// <summary>
        /// Int32.Parse throws on a non-numeric value. When the option is absent, getNextServer
        /// makes no extra passes over the server list.
        /// </summary>
        internal int ConnectionRetryCount
        {
            get
            {
                String value = m_options.Get("Connection Retry Count");
                if (value == null)
                    return 0;
                return Int32.Parse(value);
            }
        }

        /// <summary>
        /// The delay is in seconds: getNextServer multiplies it by 1000 for Thread.Sleep. It
        /// defaults to 3 when the option is absent.
        /// </summary>
        internal int ConnectionRetryDelay
        {
            get
            {
                String value = m_options.Get("Connection Retry Delay");
                if (value == null)
                    return 3;
                return Int32.Parse(value);
            }
        }

        /// <summary>
        /// Has effect only when there are at least two servers. Boolean.Parse accepts true or false
        /// in any letter case and throws on anything else.
        /// </summary>
        internal bool LoadBalancing
        {
            get
            {
                String value = m_options.Get("Load Balancing");
                if (value == null)
                    return false;
                return Boolean.Parse(value);
            }
        }

        CaldevanAlternateServer AltServer
        {
            get
            {
                if (m_altServers == null)
                    return null;
                return m_altServers[m_altServerIndex];
            }
        }

        internal Int32 ConnectionTimeout
        {
            get { return m_connectionTimeout; }
        }

        internal bool SuccessfulSend
        {
            get { return m_successfulSend; }
            set { m_successfulSend = value; }
        }

        /// <summary>
        /// Throws while the state is Closed instead of returning the stored value.
        /// </summary>
        internal String ServerVersionInfo
        {
            get
            {
                if (m_state == ConnectionState.Closed)
                    throw PsqlException.create(PsqlExceptionReason.CALDEVAN_NOT_CONNECTED);
                return m_serverVersionInfo;
            }
        }

        internal String ServerVersion
        {
            get
            {
                if (m_state == ConnectionState.Closed)
                    throw PsqlException.create(PsqlExceptionReason.CALDEVAN_NOT_CONNECTED);
                return m_serverVersion;
            }
        }

        internal Int32 ServerMajorVersionNumber
        {
            get { return m_serverMajorVersionNumber; }
        }

        internal Int32 ServerVersionNumber
        {
            get { return m_serverVersionNumber; }
        }

        internal Boolean ServerIsBigEndian
        {
            get { return m_serverIsBigEndian; }
        }

        // CommonConnectionImpl overrides
        protected override CommonTransactionImpl doBeginTransaction(IsolationLevel level)
        {
            // An IOException while creating the transaction gets one Reconnect attempt. If
            // Reconnect refuses or fails, the original exception is rethrown.
            PsqlTransaction t;
            try
            {
                t = new PsqlTransaction(Connection, level);
            }
            catch (IOException)
            {
                if (Reconnect())
                    t = new PsqlTransaction(Connection, level);
                else throw;
            }
            return t.TransactionImpl;
        }

        protected override CommonCommandImpl doCreateCommand()
        {
            // Creates the command with empty text, bound to this connection, and returns its
            // implementation object to the base class.
            PsqlCommand c = new PsqlCommand(String.Empty, Connection);
            return c.CommandImpl;
        }

        /// <summary>
        /// With load balancing on and more than one server, the start index is m_seed modulo the
        /// list length; for example, seed 7 over 3 servers starts at index 1. Otherwise it starts
        /// at 0. The method also resets the per-pass failure count and always returns true.
        /// </summary>
        internal bool getFirstServer()
        {
            if ((m_altServers.Length > 1) && LoadBalancing)
            {
                m_altServerIndex = m_seed % m_altServers.Length;
                m_seed++;
            }
            else
                m_altServerIndex = 0;
            m_numTriedConnect = 0;
            return true;
        }

        /// <summary>
        /// Advances round-robin, wrapping to 0 at the end of the list. When the failures in one
        /// pass reach the list length, it either sleeps and starts another pass, while
        /// m_numConnectRetry is below ConnectionRetryCount, or returns false. For example, two
        /// servers with a retry count of 1 allow four attempts before it returns false.
        /// </summary>
        internal bool getNextServer()
        {
            m_altServerIndex++;
            m_numTriedConnect++;
            if (m_altServerIndex == m_altServers.Length)
                m_altServerIndex = 0;
            if (m_numTriedConnect == m_altServers.Length)
                if (m_numConnectRetry < ConnectionRetryCount)
                {
                    m_numConnectRetry++;
                    m_numTriedConnect = 0;
                    System.Threading.Thread.Sleep(ConnectionRetryDelay * 1000);
                }
                else
                    return false;
            return true;
        }

        protected override void doOpen()
        {
            PsqlSession session = null;
            // A session is reused only when pooling is on and the base class already holds one.
            if (m_fPooling && m_session != null)
                session = (PsqlSession)m_session;

            // Uses the codepage of the encoding option when Encoding.GetEncoding accepts its name,
            // and otherwise falls back to the system default Windows codepage, including when no
            // option is given.
            Int32 codepage;
            if (m_con_encoding != null)
            {
                try
                {
                    codepage = Encoding.GetEncoding(m_con_encoding).CodePage;
                }
                catch
                {
                    codepage = Encoding.Default.WindowsCodePage;
                }
            }
            else
                codepage = Encoding.Default.WindowsCodePage; 
            
            // In the pooled path, the session's socket session, environment, connection and
            // descriptor are adopted as they are, and the encoding is pushed back onto the
            // session.
            if (session != null)
            {
                m_columnCache = new PsqlColumnInfoCache();
                m_connectionEncoding = Encoding.GetEncoding(codepage);
                m_connectionCharSet = 871; // hardcoded in 8.4
                m_databaseCharSet = m_connectionCharSet; // 8.6 and on, the SNA layer will handle EBCDIC to unicode, 8.4 and below, always UTF-8 on the wire
                session.ConnectionEncoding = m_connectionEncoding;
                m_successfulSend = false;
                m_sess = session.m_sess;
                m_env = session.m_env;
                m_conn = session.m_conn;
                connectDescriptor = session.connectDescriptor;

                // Only the descriptor's host and port are re-pointed at the chosen first server;
                // the adopted connection objects are not reopened here.
                getFirstServer();
                connectDescriptor.Address.Host = m_altServers[m_altServerIndex].Host;
                connectDescriptor.Address.Port = m_altServers[m_altServerIndex].Port;
            }
            else
            {
                m_columnCache = new PsqlColumnInfoCache();
                m_connectionEncoding = Encoding.GetEncoding(codepage);
                m_connectionCharSet = 871; // hardcoded in 8.4
                try
                {
                    // getFirstServer must run before the address is copied, so load balancing can
                    // pick the starting entry; makeConnection moves on from that index when a
                    // server fails.
                    getFirstServer();
                    connectDescriptor.Address.Host = m_altServers[m_altServerIndex].Host;
                    connectDescriptor.Address.Port = m_altServers[m_altServerIndex].Port;
                    makeConnection();
                    // The new session wraps the socket of the freshly opened socket session and
                    // holds the same objects, so a later pooled open can adopt them.
                    session = new PsqlSession(m_sess.m_socket);
                    m_databaseCharSet = m_connectionCharSet; // 8.6 and on, the SNA layer will handle EBCDIC to unicode, 8.4 and below, always UTF-8 on the wire
                    session.ConnectionEncoding = m_connectionEncoding;
                    session.m_sess = m_sess;
                    session.m_env = m_env;
                    session.m_conn = m_conn;
                    session.connectDescriptor = connectDescriptor;
                    m_session = session;
                }
                catch (PsqlException)
                {
                    throw;
                }
                catch (LnaException)
                {
                    // really shouldn't happen, LnaException subclasses PsqlException
                    throw;
                }
            }
            // In both paths, the server version is read from the connection's info.
            if (m_conn != null)
                m_serverVersion = m_conn.ConnInfo.m_dbmsVersion;

        }

        protected override void doPostOpen()
        {
            // check for enlistment in transactions
            String enlist = m_options.Get(CON_ENLIST);
            // A missing Enlist option counts as true, and Boolean.Parse throws on text other than
            // true or false.
            bool doEnlist = (enlist == null || Boolean.Parse(enlist));

            // Enlists only when ContextUtil reports that the caller is inside a transaction.
            if (doEnlist && ContextUtil.IsInTransaction)
            {
                EnlistDistributedTransaction((ITransaction)ContextUtil.Transaction);
            }
        }

        protected override void doClose()
        {
            // When pooling, the cursor handle is kept open and its number is stored on the
            // session; -1 means there was no cursor. Without pooling, the handle is closed here.
            short TerminateCursor = -1;
			// Close any active cursors
			if (m_cursor != null)
			{
                if (m_fPooling)
                    TerminateCursor = m_cursor.CursorHandle;
                else
                    m_cursor.CloseCursorHandle();
				m_cursor = null;
			}
            // close the communication client, or stick it in the session info for reuse
            if (m_fPooling)
            {
                // Builds a session carrying every connection attribute and the LNA objects, so the
                // next pooled open can restore them.
                if (m_session == null)
                {
                    // this should never happen in pooling
                    PsqlSession s = new PsqlSession(m_comm.TcpClient);
                    s.ColumnInfoCache = m_columnCache;
                    s.ConnectionCharSet = m_connectionCharSet;
                    s.ConnectionEncoding = m_connectionEncoding;
                    s.DatabaseCharSet = m_databaseCharSet;
                    s.ServerVersionInfo = m_serverVersionInfo;
                    s.ServerVersion = m_serverVersion;
                    s.ServerMajorVersionNumber = m_serverMajorVersionNumber;
                    s.ServerVersionNumber = m_serverVersionNumber;
                    s.ServerIsBigEndian = m_serverIsBigEndian;
                    // LNA SNA Layer stuff
                    s.m_sess = m_sess;
                    s.m_env = m_env;
                    s.m_conn = m_conn;
                    s.connectDescriptor = connectDescriptor;
                    s.CursorHandle = TerminateCursor;
                    m_session = s;
                }
                else
                {
                    // The pooled session already holds the LNA objects, so only the per-use
                    // statement and result cache are closed.
                    PsqlSession s = (PsqlSession)m_session;
                    s.CursorHandle = TerminateCursor;
                    if (m_cache != null)
                        m_cache.Close();
                    if (m_stmt != null)
                        m_stmt.Close();
                    m_cache = null;
                    m_stmt = null;
                }
			}
			else
			{
                if (m_cache != null)
                    m_cache.Close();
                if (m_stmt != null)
                    m_stmt.Close();
                m_cache = null;
                m_stmt = null;
				// The connection is closed before its socket session, the reverse of the order in
				// which makeConnection opened them.
				m_conn.Close();
				m_sess.Close();
			}
        }

        protected override CommonConnectionImpl doClone()
        {
            // The clone is a new connection built from the same connection string.
            PsqlConnection c = new PsqlConnection(m_sConnString);
            return c.ConnectionImpl;
        }

        protected override void sendStateChangeEvent(System.Data.ConnectionState oldState, System.Data.ConnectionState newState)
        {
            Connection.sendStateChangeEvent(oldState, newState);
        }

        /// <summary>
        /// Drops the references to the session, cursor, communication and column cache without
        /// closing them, so doOpen takes the makeConnection path. doOpen runs only while no send
        /// has succeeded, and any exception it throws is swallowed and reported as false.
        /// </summary>
        internal bool Reconnect()
        {
            // reset state
            m_session = null;
            m_cursor = null;
            m_comm = null;
            m_columnCache = null;

            bool reconnected = false;
            // reconnect if we HAVEN'T successfully sent any packets yet
            if (!m_successfulSend)
            {
                try
                {
                    doOpen();
                    reconnected = true;
                }
                catch (Exception)
                {
                }
            }
            return reconnected;
        }

        internal void sendInfoMessageEvent(PsqlInfoMessageEventArgs e)
        {
            Connection.sendInfoMessageEvent(e);
        }

        internal void stopManualTransactionMode()
		{
			// Sets option 102 to 1 to leave manual mode, while startManualTransactionMode sets it
			// to 0. m_txnActive records the last call for IsTransactionActive.
			m_conn.SetConnOpt(102, 1);
            m_txnActive = false;
        }

        internal void startManualTransactionMode()
		{
			m_conn.SetConnOpt(102, 0/*START_MANUAL_MODE*/);
			m_txnActive = true;
        }

        internal bool IsTransactionActive
        {
            get { return m_txnActive; }
        }

        internal void commitTransaction()
        {
            // Commit and rollback both go through executeSimpleFunction, which sets the function
            // code as a connection option with the value "1".
            executeSimpleFunction(0/*QUE_CODE_COMMIT*/);
        }

        internal void rollbackTransaction()
        {
            executeSimpleFunction(1/*QUE_CODE_ABORT*/);
		}

        
        /// <summary>
        /// Sets the level of isolation on the connection if it differs
        /// from the current setting.
        /// </summary>
        /// <param name="level"></param>
        /// <exception cref="PsqlException">
        /// Thrown if the level of isolation is not supported.
        /// </exception>
        internal void setIsolationLevel(System.Data.IsolationLevel level)
        {
            // Only ReadCommitted and Serializable are accepted, sent as option 108 with values 2
            // and 8. Any other level throws before m_level changes, so the recorded level stays as
            // it was.
            if (level != m_level)
            {
                String isolationLevel = null;
                switch (level)
                {
                    case IsolationLevel.ReadCommitted:
                        m_conn.SetConnOpt(108, 2);
                        break;
                    case IsolationLevel.Serializable:
                        m_conn.SetConnOpt(108, 8);
                        break;
                    default:
                        throw PsqlException.create(PsqlExceptionReason.CALDEVAN_BAD_ISOLATION_LEVEL);
                }
                m_level = level;
            }
        }

        /// <summary>
        /// Attempts to execte a non-query SQL command.
        /// </summary>
        /// <param name="commandText">
        /// A String containing the non-query SQL command.
        /// </param>
        internal Int32 ExecuteNonQuery(String commandText)
        {
            // Borrows the parked primary cursor or a new one and applies the connection timeout.
            // The finally block hands the cursor back even when Execute throws.
            PsqlCursor cursor = GetCursor();
            cursor.Timeout = m_connectionTimeout;
            Int32 result;
            try
            {
                result = cursor.Execute(commandText);
            }
            finally
            {
                cursor.NeedsCursorCancel = false;
                ReleaseCursor(cursor);
            }
            return result;
        }

        internal PsqlCommunication Communication
        {
            get { return m_comm; }
        }

        internal Int16 CurrentCharset
        {
            get { return m_connectionCharSet; }
        }

        internal Encoding Encoding
        {
            get { return m_connectionEncoding; }
        }

        internal Int16 DatabaseCharset
        {
            get { return m_databaseCharSet; }
        }

        /// <summary>
        /// True when the database charset and the connection charset hold the same number, which
        /// both paths of doOpen arrange.
        /// </summary>
        internal bool WireCSMatchesCaldevanCS
        {
            get { return m_databaseCharSet == m_connectionCharSet; }
        }

        internal bool JapaneseCharsetAsUTF8
        {
            // Any operation that crosses the client/server boundary
            // needs to know where EBCDIC->UNICODE transitions occur.
            // This simplifies the logic required.
            get { return ((m_databaseCharSet == 830 || m_databaseCharSet == 832) &&
                          (m_connectionCharSet == 871)); }
        }

        internal PsqlColumnInfoCache ColumnInfoCache
        {
            get { return m_columnCache; }
        }

        /// <summary>
        /// Hands out the parked cursor and clears m_cursor, so a second call gets a new cursor
        /// until the first one is released. Otherwise it opens a new handle.
        /// </summary>
        internal PsqlCursor GetCursor()
        {
            // if we have a current cursor, reuse it, else create new cursor and use it
            PsqlCursor cursor;
            if (m_cursor != null)
            {
                cursor = m_cursor;
                m_cursor = null;
            }
            else
            {
                cursor = new PsqlCursor(this);
                cursor.OpenCursorHandle();
            }
            return cursor;
        }

        internal void ReleaseCursor(PsqlCursor cursor)
        {
            // if we are closing a cursor that is the primary, just save it for the next execute
            // if it is not the primary, go ahead and just close it
			if (cursor.PrimaryCursor)
			{
				// A primary cursor is cancelled and parked, replacing any cursor already held in
				// m_cursor.
				cursor.CancelCursor();
				m_cursor = cursor;
			}
			else
				cursor.CloseCursorHandle();
        }

        /// <summary>
        /// Loops until a server accepts the connection. Each try builds a semicolon-separated
        /// connect string, opens and handshakes a socket session to the current host and port, and
        /// connects through a new environment. Any exception moves to the next server through
        /// getNextServer and tries again; when that returns false, the exception is rethrown.
        /// </summary>
        void makeConnection()
        {
            while (true)
            {

                PsqlErrorCollection errors = null;
                try
                {
                    // Build the string for the server
                    string s = "";
                    string host = m_altServers[m_altServerIndex].Host;
                    string server = ServerName;
                    int port = m_altServers[m_altServerIndex].Port;

                    // DBQ, can be a DSN
                    if (m_usedsn)
                        s = s + "ServerDSN =" + connectDescriptor.ConnectData.ServerDSN;
                    else
                        s = s + "DBQ =" + connectDescriptor.ConnectData.ServerDSN;

                    // Username and Password
                    if (UserID != "")
                    {
                        s = s + ";UID =" + UserID;
                        if (Password != "")
                            s = s + ";PWD =" + Password;
                    }

                    // add DBMS server and ports
                    s = s + ";Server =" + host;

                    // msg 81 layer
                    String _hostname = System.Net.Dns.GetHostName();
                    s = s + ";ClientVersion=" + m_con_clientversion;
                    s = s + ";ClntHostName=" + _hostname;
                    System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostByName(_hostname);
                    System.Net.IPAddress[] addrs = hostEntry.AddressList;
                    s = s + ";ClntIP=" + addrs[0].ToString();
                    s = s + ";ClntUserName=" + Environment.UserName;

                    // The URL carries the connection encoding, and the environment copies it from
                    // the URL, so the session and the environment use the same encoding.
                    LnaUrl url = new LnaUrl(host, port, m_connectionEncoding);
                    m_sess = new LnaSocketSession(url, m_encrypt, m_encryption, m_tsastring, false);
                    m_sess.Open();
                    m_sess.Handshake(null);

                    m_env = new LnaEnvironment(m_sess);
                    m_env.Encoding = url.Encoding;
                    m_conn = m_env.Connect(s);
                }
                catch (Exception e)
                {
                    if (getNextServer())
                    {
                        continue;
                    }

                    if (errors == null)
                        errors = new PsqlErrorCollection();
                    errors.Add(new PsqlError(e));

                    throw;
                }
                break;
            }
        }

        void executeSimpleFunction(short functionCode)
        {
            m_conn.SetConnOpt(functionCode, "1");
        }

        private String getPsqlVersionInfo()
        {
            string x = "asdf";
            return x;
        }

        internal void CancelExecute()
        {
        }
        
        /// <summary>
        /// Takes one of three paths. When the base class has a PsqlConnectionInfo, values are
        /// copied from it and only encoding, encryption, timestamp and timeout are re-read. An
        /// empty string resets to defaults with one empty server. Otherwise keywords are resolved
        /// by precedence and the server list is built. On any exception, the previous string is
        /// applied again and the exception is rethrown.
        /// </summary>
        protected override void setConnectionString(String connectionString)
        {
            String savedString = m_sConnString;
            try
            {
                // base class has weird constraints that call virtual functions before
                // the subclass constructors are completed

                base.setConnectionString(connectionString);

                if (m_info != null)
                {
                    PsqlConnectionInfo info = (PsqlConnectionInfo)m_info;
                    m_userID = info.UserID;
                    m_password = info.Password;
                    m_serverName = info.ServerName;
                    // not that it's needed
                    m_altServers = info.altServer;
                    m_altServerIndex = info.altServerIndex;
                    connectDescriptor = info.m_connectDescriptor;
                    m_con_encoding = m_options.Get(CON_ENCODING);
                    m_encrypt = m_options.Get(CON_ENCRYPT);
                    m_encryption = m_options.Get(CON_ENCRYPTION);
                    String infoTimestampType = m_options.Get(TIMESTAMP_TYPE);
                    if (infoTimestampType != null && infoTimestampType.ToUpper().Equals("string".ToUpper()))
                    {
                        m_tsastring = true;
                        ts_as_string = 1;
                    }
                    // Int32.Parse throws on a missing or non-numeric timeout, which leads to the
                    // restore in the catch block.
                    m_connectionTimeout = Int32.Parse(m_options.Get(CON_CONNECTION_TIMEOUT));
                    return;
                }

                if (connectionString == null || connectionString == String.Empty)
                {
                    m_userID = String.Empty;
                    m_password = String.Empty;
                    m_serverName = String.Empty;
                    m_lnanamesFile = String.Empty;
                    m_connectionTimeout = 15;
                    // With no connection string there is still one server entry, with a null host
                    // and port, so index 0 stays valid.
                    m_altServers = new CaldevanAlternateServer[1];
                    m_altServers[0] = new CaldevanAlternateServer(null,null);
                    connectDescriptor = new LnaConnectDescriptor();
                    return;
                }
                String host = m_options.Get(CON_HOST);                      // **
                // regular options
                String serverdsn = m_options.Get(CON_SERVERDSN);            // ** deprecate
                String ServerTypeString = m_options.Get(CON_SERVER_TYPE);   // DEPRECATED
                String server_name = m_options.Get(CON_SERVER_NAME);        // **
                String server = m_options.Get(CON_SERVER);
                String server_name2 = m_options.Get(CON_SERVER_NAME2);      // deprecate
                String data_source = m_options.Get(CON_DATA_SOURCE);        // **
                String port = m_options.Get(CON_PORT);                      // **  was CON_EP
                String uid = m_options.Get(CON_UID);
                String pwd = m_options.Get(CON_PWD);
                String serverdsn2 = m_options.Get(CON_SERVERDSN2);          // not documented, but acceptable
                String encrypt = m_options.Get(CON_ENCRYPT);
                String encryption = m_options.Get(CON_ENCRYPTION);
                String TimestampType = m_options.Get(TIMESTAMP_TYPE);
                String encoding = m_options.Get(CON_ENCODING);
                String dbq = m_options.Get(CON_DBQ);
                String clientversion = m_options.Get(CON_CLIENTVERSION);

                // check for consistency of conn str
                if ((server != null) && (server_name != null) && (data_source != null) && (data_source != null))
                    throw PsqlException.create(PsqlExceptionReason.CONFLICT_DATA_SOURCE);

                // any additions to the connection string should happen before this area
                // do the topDSN thing for backwards compatability
                if ((serverdsn2 != null) && (serverdsn == null))
                    serverdsn = serverdsn2;

                // do additional variable assignments
                if (server == null && server_name2 != null)
                    server = server_name2;

                // A Server given without Server Name or Data Source gets DEMODATA as the default
                // DSN when no ServerDSN is given.
                if ((server != null) && (server_name == null) && (data_source == null) && (data_source == null))
                    if (serverdsn == null)
                        serverdsn = "DEMODATA";

                // Server wins over Server Name, and ServerName is used only when Server is absent.
                if (server != null)
                    server_name = server;										// ... reload it with the old deprecated values functionally.

                // Data Source wins over ServerDSN, and after this step the two hold the same
                // value.
                if (data_source != null)
                    serverdsn = data_source;
                else if (serverdsn != null)
                    data_source = serverdsn;

                if (uid == null)
                    uid = m_options.Get("USER ID");

                if (pwd == null)
                    pwd = m_options.Get("PASSWORD");

                // new scheme using altservers
                //    first, extract any altservers from the parent
                //    then, extract them globally and assign them
                int  countaltServers = 0;
                String[] altserverStrings = null;
                m_altServerIndex = 0;

                // Server Name, or the Server value that replaced it, wins over host. When both are
                // absent, host and server_name are both null.
                if (server_name != null)
                    host = server_name;
                else
                    server_name = host;

                // Alternate Servers is a comma-separated list. Each entry is a semicolon-separated
                // set of key=value pairs, and only host and port are read. For example,
                // "host=a;port=1,host=b" adds two entries, the second with a null port.
                String serverstring = AlternateServers;
                if (serverstring != string.Empty)
                {
                    altserverStrings = serverstring.Split(',');
                    countaltServers = altserverStrings.Length;
                }
                
                m_altServers = new CaldevanAlternateServer[countaltServers+1]; // +1 for first server
                m_altServers[0] = new CaldevanAlternateServer(host, port);

                for (int index = 1; index <= countaltServers; index++)
                {
                    String[] args = altserverStrings[index-1].Split(';');
                    host = null;
                    port = null;
                    foreach (String arg in args)
                    {
                        // Empty pieces and pieces without '=' are skipped. Keys are trimmed and
                        // lower-cased before comparison, but values are kept as written, and any
                        // text after a second '=' is dropped.
                        if (arg.Trim() == string.Empty)
                            continue;
                        String[] keyValues = arg.Split('=');
                        if (keyValues.Length < 2)
                            continue;
                        String keyword = keyValues[0].Trim().ToLower();
                        if (keyword == CON_HOST)
                            host = keyValues[1];
                        else if (keyword == "port")
                            port = keyValues[1];
                    }
                    m_altServers[index] = new CaldevanAlternateServer(host, port);
                }

                // host is read again from entry 0, so the connect descriptor uses the primary
                // server and not the last alternate parsed.
                host = m_altServers[m_altServerIndex].Host;


                // verify specific parameters have valid values.
                m_userID = uid == null ? String.Empty : uid;
                m_password = pwd == null ? String.Empty : pwd;
                m_serverdsn = serverdsn;
                m_serverName = server_name;
                m_encrypt = encrypt;
                m_encryption = encryption;
                m_con_encoding = encoding;
                m_con_dbq = dbq;
                if (TimestampType != null && TimestampType.ToUpper().Equals("string".ToUpper()))
                {
                    m_tsastring = true;
                    ts_as_string = 1;
                }

                // DBQ wins over the DSN for the descriptor's database value and sets m_usedsn to
                // false.
                if (dbq != null)
                {
                    m_usedsn = false;
                    connectDescriptor = new LnaConnectDescriptor(host, port, dbq, ServerTypeString);
                }
                else
                    connectDescriptor = new LnaConnectDescriptor(host, port, serverdsn, ServerTypeString);

                String connTimeout = m_options.Get(CON_CONNECTION_TIMEOUT);
                m_connectionTimeout = Int32.Parse(connTimeout);
            }
            catch (Exception)
            {
                // restore the previous connection string if anything above failed
                setConnectionString(savedString);
                throw;
            }
        }

        /// <summary>
        /// Captures the parsed values, holding the same alternate-server array and descriptor
        /// objects, which the m_info path of setConnectionString copies back without reparsing.
        /// </summary>
        protected override CommonConnectionInfo createConnectionInfo()
        {
            PsqlConnectionInfo info = new PsqlConnectionInfo();
            info.UserID = m_userID;
            info.Password = m_password;
            info.ServerName = m_serverName;
            info.m_connectDescriptor = connectDescriptor;
            info.altServer = m_altServers;
            info.altServerIndex = m_altServerIndex;
            return info;
        }
    }

    /// <summary>
    /// Carries the values that createConnectionInfo fills in and that setConnectionString reads
    /// back when m_info is set.
    /// </summary>
    class PsqlConnectionInfo : CommonConnectionInfo
    {

        internal string Host 
        {
            get { return m_host; }
            set { m_host = value; }
        }

        internal int Port 
        {
            get { return m_port; }
            set { m_port = value; }
        }

        internal string UserID
        {
            get { return m_userID; }
            set { m_userID = value; }
        }

        internal string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        internal string ServerName
        {
            get { return m_serverName; }
            set { m_serverName = value; }
        }

        internal string ServerDSN
        {
            get { return m_serverDSN; }
            set { m_serverDSN = value; }
        }
        /// <summary>
        /// The connectDescriptor property and the public m_connectDescriptor field read and write
        /// the same value.
        /// </summary>
        internal LnaConnectDescriptor connectDescriptor 
        {
            get { return m_connectDescriptor; }
            set { m_connectDescriptor = value; }
        }
        internal CaldevanAlternateServer[] altServer
        {
            get { return m_altServers; }
            set { m_altServers = value; }
        }
        internal int altServerIndex
        {
            get { return m_altServerIndex; }
            set { m_altServerIndex = value; }
        }

		// Connection variables
		string m_host = String.Empty;
        string m_userID = String.Empty;
		string m_password = String.Empty;
		string m_serverName = String.Empty;
        string m_serverDSN = String.Empty;

        int m_port;
		public	LnaConnectDescriptor	m_connectDescriptor;

        CaldevanAlternateServer[] m_altServers;
        private int m_altServerIndex;

        public PsqlConnectionInfo()
        {
        }
        
    }
}
