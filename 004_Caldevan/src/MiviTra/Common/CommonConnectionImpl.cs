/*
 * Base class for provider connections. It holds the parsed options and the connection state, and
 * coordinates licensing, pooling, performance counters and tracing; the do* methods of subclasses
 * do the protocol work. Setting ConnectionString either reuses cached settings from a static
 * history keyed by the exact string, or parses defaults and then the string itself. Open checks
 * the string, unlocks the license, consults the pool, calls doOpen, builds a password-free string,
 * switches the state to Open, caches the settings and runs doPostOpen. closeConnection undoes
 * this: it closes readers, rolls back the current transaction, calls doClose, returns the session
 * to the pool and sets the state to Closed. Entry points lock on the instance.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.IO;
using System.Net;

using System.Net.Sockets;
using System.Security.Principal;
using System.EnterpriseServices;
using System.Threading;
using MiviTra.License;

namespace MiviTra.Common
{
	// Abstract Class: CommonConnectionImpl
	//
    
	internal abstract class CommonConnectionImpl
	{
		internal const string footprint = "$Revision:   1.37  $";

		/// <summary>
		/// These defaults are loaded before the provider's defaults and the user's string, so any
		/// later value replaces them. Pooling, Connection Reset and Max Number of Pools are read
		/// with bool.Parse or int.Parse, so they must hold valid literals.
		/// </summary>
		private const string COMMON_DEFAULT_OPTIONS = "MS Pooling=true;Pooling=true;Max Number of Pools=100;Max Pool Size=100;Min Pool Size=0;Connection Lifetime=0;Connection Reset=false;Connection Timeout=15;Enlist=false;Persist Security Info=false";

        // ADO.NET connection options: 
        internal const string CON_USER_ID = "User ID";
        internal const string CON_UID = "UID";
        internal const string CON_PASSWORD = "Password";
        internal const string CON_PWD = "PWD";
        internal const string CON_HOST = "Host";
        internal const string CON_PORT = "Port";
        internal const string CON_SERVER = "Server";
        internal const string CON_POOLING = "Pooling";
        internal const string CON_MSPOOLING = "MS Pooling";
        internal const string CON_MAX_NUMBER_OF_POOLS = "Max Number of Pools";
        internal const string CON_MAX_POOL_SIZE = "Max Pool Size";
        internal const string CON_MIN_POOL_SIZE = "Min Pool Size";
        internal const string CON_CONNECTION_LIFETIME = "Connection Lifetime";
        internal const string CON_CONNECTION_RESET = "Connection Reset";
		internal const string CON_CONNECTION_TIMEOUT = "Connection Timeout";
		internal const string CON_LICENSE_PATH = "License Path";
        internal const string CON_ENLIST = "Enlist";
        internal const string CON_PERSIST_SECURITY_INFO = "Persist Security Info";

        /// <summary>
        /// This and the two static fields below are shared by every connection in the process.
        /// m_serverLicense is also overwritten by the license unlock in Open and by cached
        /// connection info.
        /// </summary>
        protected static int m_currentVersionNumber = LicFile.CurrentVersionNumber;
        protected static bool m_serverLicense = true; // T2/T3 does not need a license string, so set to true.
        protected static LicProviderType m_licenseProviderType = LicProviderType.Unknown;

        // must be overridden in all derived classes:
        protected static string m_defaultOptions = null;

        // some fields must be static
        protected static Hashtable m_infoHistory = new Hashtable();

		protected IDbConnection m_connection;
		/// <summary>
		/// Readers registered through addReader; closeConnection empties this list.
		/// </summary>
		protected ArrayList m_readerList;
		/// <summary>
		/// The transaction from BeginTransaction, rolled back by closeConnection if it is still
		/// set.
		/// </summary>
		protected CommonTransactionImpl m_transactionImpl;

		// pooling fields
		private static CommonPoolManager m_poolManager;
		protected CommonSession m_session;

		// connection reset
		protected bool m_fConnectionReset;

		// common fields
		protected bool m_fPooling = true;
		protected ConnectionState m_state = ConnectionState.Closed;
		protected string m_sConnString = string.Empty;
		/// <summary>
		/// Null until secureConnString runs. Until then, ConnectionStringNP returns the full
		/// string, password included.
		/// </summary>
		protected string m_sConnStringNP;
		protected int m_connectionTimeout = 15;

		// options
		protected CommonConnectOptionCollection m_options;
		/// <summary>
		/// Options used when the connection string is set to null or empty.
		/// </summary>
		protected static CommonConnectOptionCollection m_options0;

		// logon
        protected static string m_providerName;
		/// <summary>
		/// Cached Windows logon name; it is cleared on close, so the next read looks up the
		/// identity again.
		/// </summary>
		protected string m_logonName;

        // connection info:
        protected CommonConnectionInfo m_info;
        //
        // internal fields
        //

        protected bool m_enlist;

        internal string ConnectionString
		{
			get
			{
				return m_sConnString;
			}
			set
			{
				// The lock keeps option parsing from interleaving with Open, Close or the option
				// getters.
				lock (this) { setConnectionString(value); }
			}
		}

		internal string ConnectionStringNP
		{
			get
			{
				if (m_sConnStringNP == null) return m_sConnString;
				return m_sConnStringNP;
			}
		}

		internal int ConnectionTimeout
		{
			get { return m_connectionTimeout; }
		}

		internal string Database
		{
			get { return doGetDatabase(); }
		}

		internal IDbConnection Connection
		{
			get { return m_connection; }
			set { m_connection = value; }
		}

		internal string DatabaseCharacterSetName
		{
			get
			{
				// Returns an empty string while the connection is closed, without calling the
				// subclass.
				if (m_state != ConnectionState.Closed) return doGetDatabaseCharacterSetName();
                
				return "";
			}
		}

		internal CommonCommandImpl CreateCommand()
		{
			int startTime = 0;
			if (CommonTrace.EnableTrace > 0) startTime = CommonTrace.writeEnter("Connection::CreateCommand", this);

			CommonCommandImpl com;
			lock (this) { com = doCreateCommand(); }

			if (CommonTrace.EnableTrace > 0) CommonTrace.writeExit("Connection::CreateCommand", this, com, startTime);
			return com;
		}

		internal ConnectionState State
		{
			get { return m_state; }
		}

        /// <summary>
        /// Reads the Port option first; a port after ':' in Server then replaces it.
        /// "Server=db1:1521;Port=9000" gives 1521, and -1 means neither option supplied a port.
        /// Non-numeric text makes int.Parse throw.
        /// </summary>
        internal int Port
        {
            get
            {
                int port = -1;
                string s;
                lock (this)
                {
                    s = m_options.Get(CON_PORT);
                    if (s != null)
                        port = int.Parse(s);

                    s = m_options.Get(CON_SERVER);
                    if (s != null)
                    {
                        int i = s.IndexOf(':');
                        if (i != -1) port = int.Parse(s.Substring(i + 1));
                    }
                }
                return port;
            }
        }

        /// <summary>
        /// The Host option wins. Otherwise the result is the part of Server before ':', or the
        /// whole Server value, or an empty string when neither option is set. "Server=db1:1521"
        /// gives "db1".
        /// </summary>
        internal string Host
        {
            get
            {
                string host;
                string s = string.Empty;
                lock (this)
                {
                    host = m_options.Get(CON_HOST);
                    if (host != null) return host;

                    host = m_options.Get(CON_SERVER);
                    if (host != null)
                    {
                        int i = host.IndexOf(':');
                        if (i != -1) 
							s = host.Substring(0, i);
                        else return host;
                    }
                }
                return s;
            }
        }

		internal bool Enlist
		{
			get { return m_enlist; }
        }

        internal bool PersistSecurityInfo
        {
            get
            {               
                string s;
                lock (this)
                {
                    s = m_options.Get(CON_PERSIST_SECURITY_INFO);
                    if (s == null) return false;                    
                    // Defaults to false through the common defaults; bool.Parse throws on text
                    // other than true or false.
                    return bool.Parse(s);
                }
            }
        }

        internal string ProviderName
        {
            get 
            { 
                // Computed lazily from the license provider type's enum name and stored in a
                // static field, so every connection shares it.
                if (m_providerName == null)
                    m_providerName = m_licenseProviderType.ToString();
                return m_providerName;
            }
        }

		internal int EnableTrace
		{
			get 
			{ 
				// Returns 0 when the option is absent.
				string s = m_options.Get("Enable Trace");
				if (s == null)
					return 0;

				return int.Parse(s); 
			}
		}

		internal string TraceFile
		{
			get { return m_options.Get("Trace File"); }
		}

		// ADO.NET connection methods:
		internal void ChangeDatabase(string dbName)
		{
			int startTime = 0;
			if (CommonTrace.EnableTrace > 0) startTime = CommonTrace.writeEnter("Connection::ChangeDatabase", this, dbName);

			doChangeDatabase(dbName);

			if (CommonTrace.EnableTrace > 0) CommonTrace.writeExit("Connection::ChangeDatabase", this, null, startTime);
		}

		// Connection
		internal void Open()
		{
			lock (this)
			{
				int startTime = 0;
				// checkTracing runs for any non-zero trace level, but the enter and exit records
				// are written only when the level is positive.
				if (CommonTrace.EnableTrace != 0)
				{
					CommonTrace.checkTracing(this);
					if (CommonTrace.EnableTrace > 0)
					{
						startTime = CommonTrace.writeEnter("Connection::Open", this);
						CommonTrace.writeConnection(this);
					}
				}

				// Counters are set up before the try block, so even a failed first open can be
				// counted.
				CCM.createCounters(ProviderName);
				try
				{
					if (m_sConnString == null || m_sConnString == String.Empty)
						throw CEM.create(CEMR.CONSTR_NOT_INITIALIZED);

					if (m_state == ConnectionState.Open)
						throw CEM.create(CEMR.CONNECTION_ALREADY_OPEN);

                    // Wait to unlock license file longer than socket timeout
                    if (LicFile.Unlocked == false)
                        m_serverLicense = LicFile.UnlockProvider(
                            m_options.Get(CON_LICENSE_PATH),
                            m_currentVersionNumber,
                            m_licenseProviderType);

                    // The pool is consulted before doOpen; when pooling is off this call does
                    // nothing.
                    getPooledConnection();
					doOpen();

                    // The password-free string is built before the state changes and before
                    // caching, so the cached info stores it.
                    secureConnString();
					changeConnectionState(ConnectionState.Open);

                    saveConnectionInfo();

					doPostOpen();
				}
				catch
				{
					// Any failure adds to the failed-connect counter and rethrows the original
					// exception. The state changes to Open only after doOpen has succeeded.
					CCM.incrementCounter(CCM.TOTAL_FAILED_CONS);
					throw;
				}
				// Only a successful open counts toward CURRENT_CONS; closeConnection and
				// finalizeCleanup subtract one again.
				CCM.incrementCounter(CCM.CURRENT_CONS);
				if (CommonTrace.EnableTrace > 0) CommonTrace.writeExit("Connection::Open", this, null, startTime);
			} // lock(this) 
		}

		// Connection
		internal void Close()
		{
			lock (this)
			{
				int startTime = 0;
				if (CommonTrace.EnableTrace > 0) startTime = CommonTrace.writeEnter("Connection::Close", this);

				// Passing false keeps the connection string, so the same object can be opened
				// again.
				closeConnection(false);

				if (CommonTrace.EnableTrace > 0) CommonTrace.writeExit("Connection::Close", this, null, startTime);
			} // lock(this) 
		}

		// Connection
		internal CommonConnectionImpl Clone()
		{
			int startTime = 0;
			if (CommonTrace.EnableTrace > 0) startTime = CommonTrace.writeEnter("Connection::Clone", this);

			CommonConnectionImpl ci;
			lock (this) { ci = doClone(); }

			if (CommonTrace.EnableTrace > 0) CommonTrace.writeExit("Connection::Clone", this, ci, startTime);
			return ci;
		}

		// Connection
		internal CommonTransactionImpl BeginTransaction(IsolationLevel level)
		{
			int startTime = 0;
			if (CommonTrace.EnableTrace > 0) startTime = CommonTrace.writeEnter("Connection::BeginTransaction", this);

			CommonTransactionImpl trans;
			lock (this)
			{
				// Requires an open connection. The new transaction is stored so that a later close
				// rolls it back.
				checkConnection();

				trans = doBeginTransaction(level);
				m_transactionImpl = trans;
			}

			if (CommonTrace.EnableTrace > 0) CommonTrace.writeExit("Connection::BeginTransaction", this, trans, startTime);
			return trans;
		}

		internal void EnlistDistributedTransaction(ITransaction transact)
		{
			int startTime = 0;
			if (CommonTrace.EnableTrace > 0) startTime = CommonTrace.writeEnter("Connection::EnlistDistributedTransaction", this);

			lock (this)
			{
				checkConnection();

				// Distributed transactions need the server license flag.
				if (!m_serverLicense) throw CEM.create(CEMR.NO_DTC_LICENSE);

				// With no transaction given, the current COM+ context transaction is used. A
				// PlatformNotSupportedException from ContextUtil is mapped to the provider's
				// no-DTC-support error.
				if (transact == null)
				{
					try
					{
						if (ContextUtil.IsInTransaction)
							transact = (ITransaction)ContextUtil.Transaction;
						else
							throw CEM.create(CEMR.NO_DTC_TRANSACTION);
					}
					catch (PlatformNotSupportedException)
					{
						throw CEM.create(CEMR.NO_DTC_SUPPORT_PLATFORM);
					}
				}

				// Subclass result codes: 0 is success, -1 means no transaction and -2 means the
				// enlist failed.
				int rc = 0;
				try
				{
					rc = doEnlistDistributedTransaction(transact);
				}
				catch (FileNotFoundException)
				{
					// A missing file during enlistment is reported as a missing DTC installation.
					throw CEM.create(CEMR.NO_DTC_INSTALLATION);
				}

				if (rc == -1)
					throw CEM.create(CEMR.NO_DTC_TRANSACTION);

				if (rc == -2)
					throw CEM.create(CEMR.ENLIST_FAILED);
			} // lock(this) 

			if (CommonTrace.EnableTrace > 0) CommonTrace.writeExit("Connection::EnlistDistributedTransaction", this, null, startTime);
		}


		//
		// do functions
		//
		protected abstract CommonTransactionImpl doBeginTransaction(IsolationLevel level);

		/// <summary>
		/// A hook that runs after the state is Open and the connection info has been saved.
		/// </summary>
		protected virtual void doPostOpen()
		{
		}

		protected abstract CommonCommandImpl doCreateCommand();

		protected virtual int doEnlistDistributedTransaction(ITransaction transact) { return 0; }

		protected virtual string doGetDatabase() { return ""; }

		protected virtual string doGetDatabaseCharacterSetName() { return ""; }

		protected virtual void doChangeDatabase(string dbName)
		{
		}

		protected abstract void doOpen();

		protected abstract void doClose();

		protected abstract CommonConnectionImpl doClone();

		protected abstract void sendStateChangeEvent(ConnectionState oldState, ConnectionState newState);

		//
		// internal functions
		//
		internal void changeConnectionState(ConnectionState newState)
		{
			// Listeners are told only when the state actually changes.
			ConnectionState oldState = m_state;
			m_state = newState;

			if (oldState != newState)
				sendStateChangeEvent(oldState, newState);
		}

		internal void closeConnection(bool disposing)
		{
			// Closing an already closed connection does nothing, so there is no second decrement
			// of the counter.
			if (m_state == ConnectionState.Closed) return;

			// Loops until the list is empty. An open reader at index 0 is closed, and once it
			// reports closed, the next pass removes it.
			while (m_readerList != null && m_readerList.Count > 0)
			{
				CommonDataReaderImpl reader = (CommonDataReaderImpl)m_readerList[0];
				if (!reader.IsClosed)
					reader.Close();
				else
					m_readerList.Remove(reader);
			}

			// Pending work is rolled back before the subclass closes the link.
			if (m_transactionImpl != null) m_transactionImpl.Rollback();

			doClose();
			// The session goes back to the pool only after doClose.
			returnConnectionToPool();
			m_logonName = null;

			changeConnectionState(ConnectionState.Closed);

			// The connection string should be cleared when in the process of disposing.
			if (disposing)
				setConnectionString(String.Empty);

			// Pairs with the increment at the end of a successful Open.
			CCM.decrementCounter(CCM.CURRENT_CONS);
		}

		protected static CommonConnectOptionCollection createDefaultOptions()
		{
			// Common defaults first, then provider defaults; a load with null does nothing.
			CommonConnectOptionCollection opts = new CommonConnectOptionCollection();
			opts.load(COMMON_DEFAULT_OPTIONS);
			opts.load(m_defaultOptions);

			return opts;
		}

		protected virtual void setConnectionString(string connectionString)
		{
			// Any earlier password-free string is discarded, so it is rebuilt for the new string.
			m_sConnStringNP = null;

			if (connectionString == null || connectionString == string.Empty)
			{
				m_sConnString = string.Empty;
				m_options = m_options0;
				return;
			}
			
			m_sConnString = connectionString;

			getConnectionInfo();
			// On a cache hit, getConnectionInfo has already copied every setting, so parsing is
			// skipped.
			if (m_info != null)	return;

			m_options = createDefaultOptions();
			m_options.load(connectionString);

			string s = m_options.Get(CON_POOLING);
			// Pooling and Connection Reset always have values from the defaults, but bool.Parse
			// throws on malformed text.
			m_fPooling = bool.Parse(s);

			//
			// connection reset
			// 
			s = m_options.Get(CON_CONNECTION_RESET);
			m_fConnectionReset = bool.Parse(s);

			//
			// connection timeout
			// 
			s = m_options.Get(CON_CONNECTION_TIMEOUT);
			// Defaults to 15 when absent; after parsing the defaults, Connection Timeout is always
			// present.
			m_connectionTimeout = (s == null) ? 15 : int.Parse(s);

            s = m_options.Get(CON_ENLIST);
            m_enlist = (s == null) ? false : bool.Parse(s);
		}

        /// <summary>
        /// Removes password entries from the connection string unless Persist Security Info is
        /// true. "Server=h;User ID=u;Password=p" becomes "Server=h;User ID=u". Names are compared
        /// after trimming and lowering case, and "New Password" and "NPWD" are also dropped.
        /// </summary>
        private void secureConnString()
        {
            // get m_sConnStringNP from the connection info or cache
            if (m_info != null)
                m_sConnStringNP = m_info.ConnectionStringNP;
            // A value from the cached info is reused as is.
            if (m_sConnStringNP != null)
                return;

            if (PersistSecurityInfo)
                m_sConnStringNP = m_sConnString;
            else
            {
				StringBuilder csb = new StringBuilder(m_sConnString.Length);
				string[] pairs = m_sConnString.Split(new char[] { ';' });
                foreach (string pair in pairs)
                {
                    string[] kvs = pair.Split(new char[] { '=' });
                    if (kvs[0].Trim().ToLower() == "password" ||
                        kvs[0].Trim().ToLower() == "pwd")
                        continue;
                    if (kvs[0].Trim().ToLower() == "new password" ||
                        kvs[0].Trim().ToLower() == "npwd")
                        continue;

                    if (csb.Length > 0)
                        csb.Append(';');
                    csb.Append(pair);
                }
				m_sConnStringNP = csb.ToString();
			}
        }

		/// <summary>
		/// The list is created on first use.
		/// </summary>
		internal void addReader(CommonDataReaderImpl reader)
		{
			if (m_readerList == null)
				m_readerList = new ArrayList();

			m_readerList.Add(reader);
		}

		internal void removeReader(CommonDataReaderImpl reader)
		{
			m_readerList.Remove(reader);
		}

		//
		// some convenience functions
		//
		internal string UserID
		{
			get
			{
				// Prefers "User ID" over "UID" and returns an empty string when neither is set.
				string s = m_options.Get(CON_USER_ID);
				if (s == null)
				{
					s = m_options.Get(CON_UID);
					if (s == null) s = string.Empty;
				}
				return s;
			}
		}

		internal string Password
		{
			get
			{
				// Prefers "Password" over "PWD" and returns an empty string when neither is set.
				string s = m_options.Get(CON_PASSWORD);
				if (s == null)
				{
					s = m_options.Get(CON_PWD);
					if (s == null) s = string.Empty;
				}
				return s;
			}
		}

		internal string LogonName
		{
			get
			{
				// This may throw a security exception. 
				if (m_logonName == null)
					m_logonName = WindowsIdentity.GetCurrent().Name;
				return m_logonName;
			}
		}

		internal CommonTransactionImpl TransactionImpl
		{
			get { return m_transactionImpl; }
			set { m_transactionImpl = value; }
		}

		protected void checkConnection()
		{
			if (m_state != ConnectionState.Open)
				throw CEM.create(CEMR.BAD_CONNECTION);
		}

		internal CommonConnectOptionCollection Options
		{
			get { return m_options; }
		}

		// pooling methods:

		internal CommonSession Session
		{
			get { return m_session; }
			set { m_session = value; }
		}


		/// <summary>
		/// Runs doOpen, secureConnString, saveConnectionInfo and doClose in that order. It then
		/// returns whatever m_session holds and sets the field back to null, so this object keeps
		/// no reference to the session.
		/// </summary>
		internal virtual CommonSession openNewSession()
		{
			m_session = null;

			// create a connection
			doOpen();
			secureConnString();
			saveConnectionInfo();
			doClose();

			CommonSession temps = m_session;
			m_session = null;
			return temps;
		}

		// internal functions
		// get pooled connection
		private void getPooledConnection()
		{
			if (m_fPooling)
			{
				// The pool manager is static. The first pooling connection creates it from its own
				// Max Number of Pools, which must be 1 to 65535 or an ArgumentException is thrown;
				// later connections' values are ignored.
				lock (typeof(CommonPoolManager))
				{
					if (m_poolManager == null)
					{
						string s = m_options.Get(CON_MAX_NUMBER_OF_POOLS);
						int ivalue = int.Parse(s);
						if (ivalue < 1 || ivalue > 65535)
							throw new ArgumentException();

						m_poolManager = new CommonPoolManager(ivalue);
					}
				}

				m_poolManager.getPooledSession(this);
			}
		}

		// return pooled connection
		private void returnConnectionToPool()
		{
			// Runs only when pooling is on, so it relies on getPooledConnection having created the
			// manager.
			if (m_fPooling) m_poolManager.putSessionInPool(this);
		}

		/// <summary>
		/// Does nothing for a closed connection. Session cleanup errors are swallowed so the
		/// counter decrement still happens. The state itself is not changed.
		/// </summary>
		internal void finalizeCleanup()
		{
			if (m_state == ConnectionState.Closed)
				return;

			try
			{
				if (m_fPooling && m_session != null) m_session.finalizeCleanup();
			}
			catch (Exception)
			{
			}

			CCM.decrementCounter(CCM.CURRENT_CONS);
		}

        private void saveConnectionInfo()
        {
            // Caches nothing if info is already attached or the exact string is already cached.
            // With the base createConnectionInfo returning null, caching happens only in
            // subclasses that override it.
            if (m_info != null)
                return;

            if (m_infoHistory.ContainsKey(m_sConnString))
                return;

            m_info = createConnectionInfo();
            if (m_info == null)
                return;

            m_info.Options = m_options;
            m_info.ConnectionString = m_sConnString;
            m_info.ConnectionStringNP = m_sConnStringNP;
            m_info.Pooling = m_fPooling;
            m_info.ConnectionReset = m_fConnectionReset;
            m_info.ServerLicense = m_serverLicense;
            m_info.ConnectionTimeout = m_connectionTimeout;
            m_info.Enlist = m_enlist;

            // Writes are serialised on SyncRoot; the key is the exact connection string, password
            // included.
            lock (m_infoHistory.SyncRoot)
            {
                m_infoHistory[m_sConnString] = m_info;
            }
        }

        private void getConnectionInfo()
        {
            m_info = null;
            // Looks up the exact string. A hit copies every cached setting into this instance,
            // including the static license flag.
            if (m_infoHistory.Contains(m_sConnString))
            {
                m_info = (CommonConnectionInfo)m_infoHistory[m_sConnString];

                m_options = m_info.Options;
                m_sConnString = m_info.ConnectionString;
                m_fPooling = m_info.Pooling;
                m_fConnectionReset = m_info.ConnectionReset;
                m_serverLicense = m_info.ServerLicense;
                m_connectionTimeout = m_info.ConnectionTimeout;
                m_enlist = m_info.Enlist;
            }
        }

        protected virtual CommonConnectionInfo createConnectionInfo()
        {
            return null;
        }

		internal static TcpClient createTcpClient(string host, int port)
		{
			// A host that starts with a digit is first tried as an IP address. If it does not
			// parse, such as a name beginning with a digit, the constructor below connects by name
			// instead. Connection errors from Connect are not caught.
			if (char.IsDigit(host, 0))
			{
				try
				{
					IPAddress ipaddr1 = IPAddress.Parse(host);
					TcpClient result = new TcpClient();
					result.Connect(ipaddr1, port);
					return result;
				}
				catch (FormatException)
				{
				}
			}
			return new TcpClient(host, port);
		}
	}

	/// <summary>
	/// Holds the settings parsed for one connection string, so connections using the same string
	/// can skip parsing.
	/// </summary>
	internal class CommonConnectionInfo
	{
        internal const string footprint = "$Revision:   1.2  $";

        protected string m_connectString;
        protected CommonConnectOptionCollection m_options;
        protected string m_connectStringNP;
        protected bool m_pooling;        
        protected bool m_connectionReset;
        protected bool m_serverLicense;        
        protected int m_connectionTimeout;
        protected bool m_enlist;
        
        internal CommonConnectionInfo()
        {
        }

        internal string ConnectionString
        {
            get { return m_connectString; }
            set { m_connectString = value; }
        }

        internal CommonConnectOptionCollection Options
        {
            get { return m_options; }
            set { m_options = value; }
        }

        internal string ConnectionStringNP
        {
            get { return m_connectStringNP; }
            set { m_connectStringNP = value; }
        }

        internal bool Pooling
        {
            get { return m_pooling; }
            set { m_pooling = value; }
        }

        internal bool ConnectionReset
        {
            get { return m_connectionReset; }
            set { m_connectionReset = value; }
        }

        internal bool ServerLicense
        {
            get { return m_serverLicense; }
            set { m_serverLicense = value; }
        }

        internal int ConnectionTimeout
        {
            get { return m_connectionTimeout; }
            set { m_connectionTimeout = value; }
        }

        internal bool Enlist
        {
            get { return m_enlist; }
            set { m_enlist = value; }
        }
	}	
}
