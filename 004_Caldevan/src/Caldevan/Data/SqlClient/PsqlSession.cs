using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Net;

using Caldevan.Data.SqlClient.Lna;
using MiviTra.Common;
using MiviTra.Parser;
using System.Data;
using System.Data.Common;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
  // PsqlSession
  sealed class PsqlSession : CommonSession
  {
    internal const string footprint = "$Revision:   1.31.1.6  $";

    LnaSocketSession m_sess;
    LnaEnvironment m_env;
    public LnaConnection m_conn;
    public int ts_as_string;
    
    PsqlCursor m_cursor;

    private PsqlColumnInfoCache m_columnCache = new PsqlColumnInfoCache();

    public System.Transactions.IsolationLevel m_level = System.Transactions.IsolationLevel.ReadCommitted;
    
    PsqlTransactionState m_transactionState;
    WeakReference m_transaction;

    bool m_successfulSend;
    bool m_fresh;

    PsqlEscapeTranslator m_escapeTranslator;

    // Current state of a transaction on the server.  m_txnActive is true if there is an
    // immediate or concurrent transaction on the server.  This is set to false when a
    // transaction manually ends as opposed to autocommit.
    public bool m_txnActive;

    short m_connectionCharSet;
    Encoding m_connectionEncoding;

    List<PsqlCommand> m_preparedCommands;

    short m_databaseCharSet;

    string m_serverVersion;
    int m_serverMajorVersionNumber;
    decimal tsid;

    string m_serverVersionNormalized;

    string m_databaseName;
    string m_defaultSchema;

    public LnaStatement m_stmt;
    public ResultCache m_cache;
    private int m_numConnectRetry = 0;
    private int m_numTriedConnect = 0;

    internal int m_altServerIndex;


    public const int WTS_CURRENT_SESSION = -1;
    internal const int WA_ENABLE_ALL_BULK_READERS = 0x00000200;
    private const short VER_SUITE_SINGLEUSERTS = 0x00000100;//single user server is detected

    private static LnaCID m_cid;
    private static int m_seed;

    private const string CON_CLIENTVERSION = "ClientVersion";
    private const string CON_CLNTHOSTNAME  = "ClntHostName";
    private const string CON_CLNTIP        = "ClntIP";
    private const string CON_CLNTUSERNAME  = "ClntUserName";

    private string m_userID   = String.Empty;
    private string m_password = String.Empty;

    private string m_serverName = String.Empty;
    private string m_serverdsn  = String.Empty;
    
    private string m_lnanamesFile = String.Empty;

    private string m_con_clientversion = "3.0.0.0";

    /// <summary>
    /// m_seed is shared by every session in the process. getFirstServer uses it to rotate the
    /// starting alternate server when load balancing is on.
    /// </summary>
    static PsqlSession()
    {
      m_cid = new LnaCID();
      m_seed = 0;   
    }

    internal PsqlSession(PsqlConnectionOptions options, int sessionId)
      : base(PsqlSessionFactory.SingletonInstance, options, sessionId)
    { }

    /// <summary>
    /// Connect to the database
    /// </summary>
    protected override void Connect()
    {
      // On any failure, the partly opened session, connection and statement are released before
      // the original exception is rethrown. Errors raised during that cleanup are swallowed so
      // they cannot hide the real cause.
      try
      {
        m_connectionEncoding = Encoding;
        MakeConnection();
        SetCaldevanVersionInfo();
        // m_fresh makes the next Activate run the activation operations even when ConnectionReset
        // is off.
        m_fresh = true;
      }
      catch (Exception)
      {
        // Cleanup
        try
        {
          Disconnect();
        }
        catch (Exception) {   }
        throw;
      }
    }

    /// <summary>
    /// Releases resources associated with the network communications with the server
    /// </summary>
    protected override void Disconnect()
    {
      // Closes dependents before the objects they run on: cache, statement, connection, then
      // socket session. Each field is nulled, so a second call does nothing.
      if (m_cache != null)
      {
        m_cache.Close();
        m_cache = null;
      }
      if (m_stmt != null)
      {
        m_stmt.Close();
        m_stmt = null;
      }
      if (m_conn != null)
      {
        m_conn.Close();
        m_conn = null;
      }
      if (m_sess != null)
      {
        m_sess.Close();
        m_sess = null;
      }
    }

    /// <summary>
    /// The object describing the connection options for the session
    /// </summary>
    internal PsqlConnectionOptions Options
    {
      get { return m_options as PsqlConnectionOptions; }
    }

    // Host name that connection is open to
    internal string Host
    {
      // Valid only while m_altServerIndex is inside AlternateServers. getFirstServer and
      // getNextServer keep it in that range.
      get { return Options.AlternateServers[m_altServerIndex].Host; }
    }

    /// <summary>
    /// Returns the version of the connection. 
    /// This is not the data provider's version.
    /// </summary>
    internal override string ServerVersion
    {
      get { return m_serverVersion; }
    }

    internal SQLDialect ParserDialect
    {
      get
      {
        return SQLDialect.Ansi;
      }
    }

    #region Connection APIs

    /// <summary>
    /// This layout is passed by reference to the native GetVersionEx. Field order and sizes must
    /// not change. dwOSVersionInfoSize must hold Marshal.SizeOf of the struct before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct OSVERSIONINFOEX
    {
      // The OSVersionInfoSize field must be set to Marshal.SizeOf(T)
      public int dwOSVersionInfoSize;
      public int dwMajorVersion;
      public int dwMinorVersion;
      public int dwBuildNumber;
      public int dwPlatformId;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string szCSDVersion;
      public UInt16 wServicePackMajor;
      public UInt16 wServicePackMinor;
      public UInt16 wSuiteMask;
      public byte wProductType;
      public byte wReserved;
    }

    /// <summary>
    /// Finds the terminal session id that MakeConnection appends to the client IP. tsid is forced
    /// to 0 on OS version 5.1 and on single-user terminal servers. Otherwise it is written only
    /// when the reported id is above 0, so a session id of 0 leaves it unchanged.
    /// </summary>
    internal void SetTSID()
    {
      IntPtr retInt        = IntPtr.Zero;
      uint   bytesReturned = 0;
      Boolean isWindowsEmbedded = false;
      // Major version 6 and up clears the embedded flag. Version 5.1 returns at once. Anything
      // else counts as embedded, which turns off the single-user shortcut below.
      if (System.Environment.OSVersion.Version.Major >= 6)
      {
        isWindowsEmbedded = false;//On Vista, Windows Server 2008, wtsapi32.dll's function WTSQuerySessionInformation() works best.
      }
      else if ((System.Environment.OSVersion.Version.Major == 5) &&
               (System.Environment.OSVersion.Version.Minor == 1))
      {
        tsid = 0;
        return; 
      }
      else
      {
        isWindowsEmbedded = true;//WE WES 2008 & 2009, wtsapi32.dll's function WTSQuerySessionInformation() deadlocks in some environments, wFapi.dll works best.
      }
      IntPtr moduleHandle = LoadLibrary(@"Kernel32.dll");
      IntPtr hlib         = LoadLibrary("wfapi.dll");
      string isLibLoaded  = hlib.ToString();
      // IntPtr.ToString prints the handle in decimal. A failed LoadLibrary returns zero, which
      // prints as "0".
      if ( ! isLibLoaded.StartsWith("0")) {
        IntPtr ptr          = GetProcAddress(hlib, "WFQuerySessionInformationA");
        IntPtr freeMemPtr   = GetProcAddress(hlib, "WFFreeMemory");
        WFQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId, out retInt, out bytesReturned);
        int sessionId = Marshal.ReadInt32(retInt);

        if (sessionId > 0)
        {
          this.tsid = (decimal)sessionId;
        }
        // The buffer filled by WFQuerySessionInformation must go back through WFFreeMemory, and
        // only once.
        if (retInt != IntPtr.Zero)
        {
          WFFreeMemory(retInt);
          retInt = IntPtr.Zero;
        }
      }
      else
      {
        IntPtr hlib1         = LoadLibrary("wtsapi32.dll");
        try {
          isLibLoaded = hlib1.ToString();
          if ( ! isLibLoaded.StartsWith("0") ) 
          {
            IntPtr ptr        = IntPtr.Zero;
            IntPtr freeMemPtr = IntPtr.Zero;
            // Checks on using RDP as the Server 2003 or and older 
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            ptr = GetProcAddress(moduleHandle, "GetVersionEx");
            osVersionInfo.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(osVersionInfo);
            GetVersionEx(ref osVersionInfo);
            
            // Keeps only bit 0x100 of the suite mask. When that bit is set and the system is not
            // embedded, the session query is skipped and tsid is 0.
            int suiteMask  = (int)osVersionInfo.wSuiteMask & PsqlSession.VER_SUITE_SINGLEUSERTS;
            if ( suiteMask == PsqlSession.VER_SUITE_SINGLEUSERTS && ! isWindowsEmbedded )
            {
              tsid = 0;
            } 
            else 
            {
              ptr        = GetProcAddress(hlib1, "WTSQuerySessionInformationA");
              freeMemPtr = GetProcAddress(hlib1, "WTSFreeMemory");
              WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId, out retInt, out bytesReturned);
              int sessionId = Marshal.ReadInt32(retInt);

              if (sessionId > 0)
              {
                this.tsid = (decimal)sessionId;
              }
              if (retInt != IntPtr.Zero)
              {
                WTSFreeMemory(retInt);
                retInt = IntPtr.Zero;
              }
            }
          }
        } catch (Exception ) {
          // Any failure in this branch leaves tsid as it was, so the connect goes on without a
          // session suffix.
          ; 
        }
      }
    }
    /// <summary>
    /// Performs the actual work of connecting to the database.
    /// If the connection fails then the next alternate server is tried, waiting between full rounds of retries.
    /// </summary>
    void MakeConnection()
    {
      // Each pass rebuilds the connection string from scratch. On failure it asks getNextServer
      // whether to try again, and it rethrows the last exception once getNextServer returns false.
      Exception lastEx;

      // Picks the first server that the connection string and socket URL below use, and resets the
      // count of servers tried in this round.
      getFirstServer();
      while (true)
      {
        PsqlErrorCollection errors = null;

        try
        {
          string connectionString = "";

          // An ambient System.Transactions transaction cannot be joined when Enlist is set, so
          // opening under one throws.
          if (Options.Enlist)
          {
            if (System.Transactions.Transaction.Current != null)
              throw CEM.NotSupported();
            else
              PsqlException.create(PsqlExceptionReason.DTC_NOT_SUPPORTED);
          }

          // A ServerDSN is sent both as ServerDSN and as DBQ. For example, ServerDSN "Demo" gives
          // "ServerDSN =Demo;DBQ =Demo". Without one, DBQ carries DatabaseName.
          if (Options.ServerDSN.Length != 0) 
          {
            connectionString  = "ServerDSN =" + Options.ServerDSN;
            connectionString += ";DBQ ="      + Options.ServerDSN;

          }
          else {
            connectionString  += "DBQ =" + Options.DatabaseName;
          }

          connectionString += ";Server =" + Host;

          // Default client host name is set to client machines hosts name
          string clienthostname  = Dns.GetHostName();

          // Credentials are added only for a non-empty user ID. A password without a user ID is
          // never sent.
          if (m_options.UserID != "")
          {
            connectionString += ";UID =" + m_options.UserID;

          if (m_options.Password != "")
            connectionString += ";PWD =" + m_options.Password;
        }
          connectionString += ";ClientVersion=" + m_con_clientversion;
          connectionString += ";ClntHostName="  + clienthostname;

          // PPS 21102 - Allow client IP address to be sent to the server. Use the host name to obtain
          //             a list of IP addresses for the client and send the first.
          //
          IPHostEntry tmpIPAddresses = Dns.GetHostEntry(clienthostname);

          IPAddress[] tmpAddressList = tmpIPAddresses.AddressList;
          SetTSID();
          if (tmpAddressList.Length > 1)
          {
            int index = 0;
            for (int i = 0; i < tmpAddressList.Length; i++ )
            {
              if ( ! (tmpAddressList[i]. IsIPv6LinkLocal || tmpAddressList[i].ToString().Contains(":")))
              {
                index = i;
                break;
              }
            }
            connectionString += ";ClntIP=" + tmpAddressList[index].ToString();
          }
          else
          {
            connectionString += ";ClntIP="+ tmpAddressList[0].ToString();
          }
          // PPS 21102 - end
          if ( tsid > 0 )
          {
            connectionString += ":$" + tsid;
          }
          connectionString += ";ClntUserName=" + Environment.UserName;
          m_connectionEncoding = Encoding;
          // With PVTranslate Auto, the client asks for UTF-8. The encoding the server reports
          // after connecting then replaces m_connectionEncoding.
          if (Options.PVTranslate == PsqlPVTranslate.Auto)
          {
            // we need to do this or the LNA doesn't do the right thing for password encoding
            connectionString += ";PvTranslate=auto;PVClientEncoding=UTF-8";
          }

          LnaUrl url = new LnaUrl(Host, Port, m_connectionEncoding);
          
          // The socket session must be opened and handshaken before the environment is built on it
          // and the connection string, credentials included, is sent.
          m_sess = new LnaSocketSession(url, Encrypt, Encryption, TimeStampType, TimeType, Options.TCPNoDelay,
                                        false, Options.SocketReceiveBufferSize, Options.SocketSendBufferSize);
          m_sess.Open();
          m_sess.Handshake(null);

          m_env = new LnaEnvironment(m_sess);
          m_env.Encoding = url.Encoding;

          m_conn = m_env.Connect(connectionString);

          if (PsqlPVTranslate.Auto == PVTranslate)
          {
            m_connectionEncoding = m_conn.ConnInfo.m_encoding;
          }
          // Use our idea of the database name so that it matches the case used by the user
          m_databaseName = m_conn.ConnOpts.Database;
        }
        catch (Exception e)
        {
          lastEx = e;

          if (getNextServer())
          {
            // Another pass, with the index getNextServer has just moved to.
            continue;
          }

          if (errors == null)
            errors = new PsqlErrorCollection();

          errors.Add(new PsqlError(lastEx));
          throw;
        }

        break;
      }

    }

      internal Boolean getFirstServer()
      {

        // Load balancing spreads sessions round-robin by the shared seed. For example, 3 servers
        // and seed 4 give index 1, and the next session starts at index 2. With one server or
        // balancing off, index 0 is always first.
        if (Options.AlternateServers.Length > 1 && LoadBalancing)
        {
          this.m_altServerIndex = m_seed % Options.AlternateServers.Length;
          m_seed++;
        }
        else
        {
          this.m_altServerIndex = 0;
        }
        this.m_numTriedConnect = 0;
        return true;
      }

      /// <summary>
      /// Advances to the next alternate server and wraps past the end to 0. After every server has
      /// been tried once in a round, it sleeps ConnectionRetryDelay seconds and starts a new round.
      /// It returns false once ConnectionRetryCount rounds are used up. m_numConnectRetry is never
      /// reset within a session.
      /// </summary>
      internal Boolean getNextServer()
      {
        m_altServerIndex += 1;
        m_numTriedConnect += 1;

        if (m_altServerIndex == Options.AlternateServers.Length)
        {
          m_altServerIndex = 0;
        }

        if (m_numTriedConnect == Options.AlternateServers.Length)
        {
          if (m_numConnectRetry < ConnectionRetryCount)
          {
            m_numConnectRetry += 1;
            m_numTriedConnect  = 0;
            // Blocks the calling thread. For example, a delay of 5 sleeps 5000 ms.
            Thread.Sleep(ConnectionRetryDelay * 1000);
          }
          else
          {
            return false;
          }
        }
          return true;
      }    /// <summary>
    /// Gets the ServerPort from the connection options.
    /// </summary>
    internal int Port
    {
      get { return Options.AlternateServers[m_altServerIndex].Port; }
    }

    /// <summary>
    /// Gets the ServerDSN name from the connection options
    /// </summary>
    internal string ServerDSN
    {
      get { return Options.ServerDSN; }
    }

    /// <summary>
    /// Gets the encrypt flag from the connection options
    /// </summary>
    internal PsqlEncrypt Encrypt
    {
      get { return Options.Encrypt; }
    }

    /// <summary>
    /// Gets the encryption level from the connection options
    /// </summary>
    internal PsqlEncryption Encryption
    {
      get { return Options.Encryption; }
    }

    /// <summary>
    /// Gets the timestamp type from the connection options.
    /// </summary>
    internal PsqlTimestampType TimeStampType 
    {
      get { return Options.TimestampType; }
    }

    /// <summary>
    /// Gets the time type from the connection options.
    /// </summary>
    internal PsqlTimeType  TimeType
    {
      get { return Options.TimeType; }
    }

    internal PsqlPVTranslate PVTranslate
    {
      get { return Options.PVTranslate; }
    }

    /// <summary>
    /// Returns the session's selected database.
    /// </summary>
    internal string Database
    {
      get { return m_databaseName; }
    }

    /// <summary>
    /// Returns number of connection retry
    /// </summary>

    internal int ConnectionRetryCount
    {
      get { return Options.ConnectionRetryCount; }
    }

    /// <summary>
    /// Seconds. getNextServer multiplies it by 1000 for Thread.Sleep.
    /// </summary>
    internal int ConnectionRetryDelay
    {
      get { return Options.ConnectionRetryDelay; }
    }

    /// <summary>
    /// It's used for detecting if load balacing is enabled or not.
    /// </summary>
    
    internal Boolean LoadBalancing
    {
      get { return Options.LoadBalancing; }
    }
    /// <summary>
    /// Returns the session's default schema name (aka owner name).
    /// </summary>
    internal string DefaultSchema
    {
      get
      {
        // Returns the first column of the first row of psp_tables, or an empty string when there
        // are no rows. The result is not stored in m_defaultSchema, so the query runs on every
        // read until ChangeDatabase or Reconnect sets the field.
        if (m_defaultSchema == null)
        {
          try
          {
            DbCommand cmd = OwningConnection.CreateCommand();
            cmd.CommandText = "call psp_tables(,,)";
            DbDataReader reader = cmd.ExecuteReader();
            int rec = 0;
            string tmpdefault  = "";
            for (; reader.Read() && rec < 1; rec++)
            {
              tmpdefault = reader.GetString(0);
            }
            reader.Close();
            cmd.Dispose();
            return tmpdefault;
          }
          catch
          {
            throw;
          }
        }
        else
        {
          return m_defaultSchema;
        }
      }
    }
    
    /// <summary>
    /// Executes non-query command.  It is used for internal library queries.
    /// </summary>
    /// <param name="commandText">Query text</param>
    internal int ExecuteNonQuery(string commandText)
    {
      // A non-cached cursor is held while the command runs and is handed back in finally even if
      // execution throws. Both use the connection timeout.
      PsqlCursor tmp = GetCursor(commandText, m_options.ConnectionTimeout, CommonStatementCachePriority.DoNotCache);
      tmp.Timeout = m_options.ConnectionTimeout;
      int abc;

      try
      {
        DbCommand cmd = OwningConnection.CreateCommand();
        cmd.CommandText = commandText;

        abc = cmd.ExecuteNonQuery();
        cmd.Dispose();
      }
      finally
      {
        // COMMAND_OPTIMIZATION
        tmp.NeedsCursorCancel = false;
        ReleaseCursor(tmp);
      }
      return abc;
    }
     
    #endregion

    #region Connection Events

    internal override void SendEventInfoMessage(string message)
    {
      PsqlConnection connection = OwningConnection;
      if (connection != null)
      {
        // For now we are faking the error number and class
        PsqlInfoMessageEventArgs args = new PsqlInfoMessageEventArgs(message, 0, 0);
        connection.SendInfoMessageEvent(args);
      }
    }
    #endregion // Connection Events

    #region Session Properties

    internal override string ServerVersionNormalized
    {
      get { return m_serverVersionNormalized; }
    }

    #endregion // Session Properties

    #region Activation

    internal override void Activate(Transaction transaction)
    {
      // Cleared on each activation. Reconnect is allowed only while no send has succeeded on this
      // activation.
      m_successfulSend = false;

      PsqlConnection connection = OwningConnection;
      // The owner is supposed to always be set at this point.  If the connection has to be
      // recycled, there should have been no Transaction set too.

      if (connection.StatisticsEnabled)
      {
        Statistics = connection.Statistics;
        m_sess.Statistics = connection.Statistics;
      }

      // Activation operations run only on a freshly connected session or when ConnectionReset is
      // requested.
      if (m_fresh || this.Options.ConnectionReset)
      {
        try
        {
          ActivateOperations();
        }
        catch (PsqlException e)
        {
          // Error 3113 is treated as a stale connection. Reconnect opens a new connection and
          // activates it again. Any other error, or a failed reconnect, is rethrown.
          if ((e.Number == 3113) && Reconnect())
          {
            // The connection was stale; reconnecting activated it again.
          }
          else
          {
            throw;
          }
        }

        m_fresh = false;
      }
    }

    internal override void Deactivate()
    {
        // Prepared commands are released before the session goes back to the pool, so none is
        // re-executed on a later server connection.
        ClearPreparedCommands();
        
        Statistics = null;
        if (m_sess != null)
          m_sess.Statistics = null;
    }

    public DbTransaction BeginTransaction(
        PsqlConnection connection, System.Data.IsolationLevel level)
    {
      // Any failure while creating the transaction leads to one reconnect and one more attempt. If
      // the reconnect fails, the original exception is rethrown.
      try {
        return new PsqlTransaction(connection, level);
      }
      catch{
        if (Reconnect()) { return new PsqlTransaction(connection, level); }
        else throw ;
      }
    }

    // Reconnect when the connection has timed out or is stale or just locked, and is being reused.
    // If the connection is in a DTC transaction, we cannot reconnect, because the other thread may
    // have completed it.
    internal bool Reconnect()
    {
      // Cached cursor, column cache and default schema belong to the old server connection, so
      // they are dropped first. A failed or skipped reconnect marks the session doomed. Connect
      // errors are swallowed, and the caller sees only the returned flag.
      m_cursor = null;
      m_columnCache = new PsqlColumnInfoCache();
      m_defaultSchema = null;

      bool reconnected = false;
      if (!HasEnlistedTransaction && !m_successfulSend)
      {
        // Reconnect
        try
        {
          Connect();
          // Recursively activate again; not interested in checking error again.
          Activate(null);
          reconnected = true;
        } 
        catch (Exception) 
        { }
      }

      if (!reconnected) 
        IsDoomed = true;

      return reconnected;
    }

    #endregion
    
    #region Prepared Statements
    
    // These two methods are used to track prepared commands across sessions
    // so that if the session is doomed, the prepared commands can be flushed.
    // This is required because connection is not noticed to be bad until
    // connection pool is used to get another connection, which may be leading to
    // attempting to re-executed a prepared statement on a new server connection
    // where it won't work.  This is just to track the current prepared statement
    // so that it is unprepared if the connection is bad.  It is not anything that
    // goes on the wire.
    internal void AddPreparedCommand(PsqlCommand command)
    {
      // Created lazily, because most sessions never prepare a command.
      if (m_preparedCommands == null)
        m_preparedCommands = new List<PsqlCommand>(5);

      m_preparedCommands.Add(command);
    }
    
    // Removed a prepared command -- called from PsqlCommand.Unprepare()
    internal void RemovePreparedCommand(PsqlCommand command)
    {
      if (m_preparedCommands != null && m_preparedCommands.Count > 0)
      {
        // Just perform a linear scan for now since the list will typically be small
        for (int i=0; i<m_preparedCommands.Count; i++)
        {
          // Matches by reference and removes only the first occurrence.
          if (m_preparedCommands[i] == command)
          {
            m_preparedCommands.RemoveAt(i);
            return;
          }
        }
      }
    }

    internal void ClearPreparedCommands()
    {
      if (m_preparedCommands != null && m_preparedCommands.Count > 0)
      {
        // A failed release dooms the session, but the loop goes on with the remaining commands for
        // catchable exceptions. A non-catchable one is rethrown before Clear, which leaves the
        // list intact.
        foreach (PsqlCommand cmd in m_preparedCommands)
        {
          try
          {
            cmd.ReleasePrepareCursor(false, false);
          }
          catch (Exception e)
          {
            IsDoomed = true;
            if (!CEM.IsCatchableExceptionType(e))
              throw;
          }
        }
        m_preparedCommands.Clear();
      }
    }

    #endregion

    #region Cursor Management
    
    internal override CommonStatement CreateStatement()
    {
      return new PsqlCursor(this);
    }

    internal PsqlCursor GetCursor(string nativeCommandText, int timeout, CommonStatementCachePriority priority)
    {
      // Command text and timeout are written on every call, because a newly created cursor has
      // neither.
      PsqlCursor cursor = StatementCache.GetStatement(nativeCommandText, priority) as PsqlCursor;
      
      // If the cursor is newly created, then it did not have its command text set
      cursor.NativeCommandText = nativeCommandText;
      cursor.Timeout = timeout;

      return cursor;
    }
        
    internal PsqlCursor GetCursor()
    {
      PsqlCursor cursor;
      // Only one cursor is cached. Clearing the slot when it is handed out keeps two callers from
      // sharing it.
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
      // COMMAND_OPTIMIZATION
      if (cursor.PrimaryCursor)
      {
        cursor.CancelCursor();
        m_cursor = cursor;
      }
      else
      {
        // Close it, because it is a secondary cursor
        cursor.CloseCursorHandle();
      }
    }

    #endregion

    #region Transaction Management
    
    internal void CommitTransaction()
    {
      m_conn.Transact(0);
      // Autocommit is turned back on after commit or rollback, so later statements no longer run
      // inside a manual transaction.
      StopManualTransactionMode();
    }

    internal void RollbackTransaction()
    {
      m_conn.Transact(1);
      StopManualTransactionMode();
    }

    #endregion

    #region Connection Operations
        
    #region Connection Ownership

    internal PsqlConnection OwningConnection
    {
      get
      {
        object owner = Owner;
        if (owner is PsqlConnection)
        {
          PsqlConnection connection = (PsqlConnection)owner;
          return connection;
        }
        return null;
      }
    }

    #endregion

    #region Connection APIs

    private void executeSimpleFunction(short functionCode)
    {
      m_conn.SetConnOpt(functionCode, "1");
    }

    #endregion

    #region Operations

    /// <summary>
    /// Operations that must be performed after connection activation.
    /// </summary>
    private void ActivateOperations()
    {
      // PR 6641 - do not standard query processing in manual commit mode.
      StopManualTransactionModeIfNeeded();
    }


    #endregion

    internal void CancelExecute()
    {
    }

    #endregion

    #region Transaction Mode

    internal void StopManualTransactionModeIfNeeded()
    {
      if (m_transactionState == PsqlTransactionState.ManualCommit)
      {
        StopManualTransactionMode();
      }
    }

    internal void StopManualTransactionMode()
    {
      m_conn.SetConnOpt((short)LnaConstants.SQL_ATTR_AUTOCOMMIT,
                       LnaConstants.SQL_AUTOCOMMIT_ON) ;
      m_txnActive = false;
    }

    #endregion

    internal override string GetDefaultSchema() { return null; }

    // Property to track the transaction associated with the current session, if there is one.
    internal PsqlTransaction Transaction
    {
      get
      {
        // The session holds only a weak reference to the transaction.
        // Doubly defensive programming again, just making sure the transaction is the one that
        // owns this connection.  It's hardly necessary.
        if (m_transaction != null && m_transaction.IsAlive)
        {
          if (((PsqlTransaction)m_transaction.Target).Connection != null)
            return (PsqlTransaction)m_transaction.Target;
          else
            m_transaction.Target = null;
        }
        return null;
      }

      set
      {
        // The WeakReference object is reused and only its target is replaced.
        if (m_transaction == null)
          m_transaction = new WeakReference(value);
        else
          m_transaction.Target = value;
      }
    }

    /// <summary>
    /// Changes the connection's active database
    /// </summary>
    /// <param name="dbName">The name of the new active database</param>
    internal void ChangeDatabase(string dbName)
    {
      // Null, empty and whitespace-only names are rejected before anything is sent.
      if (dbName == null || dbName.Trim().Length == 0)
        throw CEM.EmptyDatabaseName();

      while (true)
      {
        try
        {
          ExecuteNonQuery("use " + dbName);
        }
        catch (PsqlException e)
        {
          // For a previously opened session, the first call to use() can be problematic
          // due to a connection stale problem.  We should only be calling use or setting
          // escape functions on a connection if it is not a freshly acquired session.
          if ((e.Number == 3113) && Reconnect())
          {
            // Retry on the reconnected session.
            continue;
          }
          else
          {
            throw;
          }
        }
        break;
      }

      // Stored only after the server accepted the switch. The default schema is cleared because it
      // depends on the database.
      m_databaseName = dbName;
      m_defaultSchema = null;
    }

    internal PsqlColumnInfoCache ColumnInfoCache
    {
      get { return m_columnCache; }
    }

    internal short CurrentCharset
    {
      get { return m_connectionCharSet; }
    }

    internal Encoding Encoding
    {
      get
      {
        int windowsCodePage;
        // An encoding name that .NET cannot resolve falls back to the system ANSI code page. For
        // example, "utf-8" resolves to code page 65001.
        if (Options.Encoding != "")
        {
          try
          {
            windowsCodePage = Encoding.GetEncoding(Options.Encoding).CodePage;
          } 
          catch 
          {
            // If not valid, use the default system windows code page
            windowsCodePage = Encoding.Default.WindowsCodePage; ;
          }
        }
        else
        {
          // Get the encoding from the .NET runtime
          windowsCodePage = Encoding.Default.WindowsCodePage;
        }
        
       return Encoding.GetEncoding(windowsCodePage);  
      }
    }


    internal PsqlEscapeTranslator GetEscapeTranslator()
    {
      // One translator per session. Reset on reuse means only one caller may use it at a time.
      if (m_escapeTranslator == null)
      {
        m_escapeTranslator = new PsqlEscapeTranslator(this);
      }
      else
      {
        // Reuse it
        m_escapeTranslator.Reset();
      }
      return m_escapeTranslator;
    }

    internal bool JapaneseCharsetAsUTF8
    {
      get
      {
        // True only when the database charset is 830 or 832 and the connection charset is 871.
        if ((m_databaseCharSet == 830 || 
             m_databaseCharSet == 832) &&
            m_connectionCharSet == 871)
          return true;
        else
          return false;
      }
    }

    internal int ServerMajorVersionNumber
    {
      get { return m_serverMajorVersionNumber; }
    }

    internal void StartManualTransactionMode(bool serialize)
    {
      m_conn.SetConnOpt((short)LnaConstants.SQL_ATTR_AUTOCOMMIT,
                        LnaConstants.SQL_AUTOCOMMIT_OFF) ;
      // Set only after autocommit is successfully turned off.
      m_txnActive = true;
    }

  #region Caldevan Specific Methods

    /// <summary>
    /// Reads the server version from the connection info and parses its major version number.
    /// The version number will look something like the following:
    /// "8.17.355".  This displays version 8, sub-version 17 and build 355.
    /// </summary>
    private void SetCaldevanVersionInfo()
    {
      // The major version is the text before the first dot, so "8.17.355" gives 8. A version
      // string with no dot makes Substring throw, which fails Connect.
      m_serverVersion = m_conn.ConnInfo.m_dbmsVersion;
      m_serverVersionNormalized = m_serverVersion;
      m_serverMajorVersionNumber = int.Parse(m_serverVersion.Substring(0, m_serverVersion.IndexOf('.')), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Track session statistics in the connection.  
    /// This is pertinent only if the connection has statistics enabled.
    /// </summary>
    internal override CommonStatistics Statistics
    {
      get { return (PsqlStatistics)base.Statistics; }
      set 
      {
        // The socket session gets the same statistics object. A non-null value must be a
        // PsqlStatistics, or the cast throws.
        base.Statistics = value;
        if (m_sess != null)
        {
          m_sess.Statistics = (PsqlStatistics)value;
        }
      }
    }
  #endregion Caldevan Specific Methods Regions

    #region WinAPI types

    /// <summary>
    /// Passed to native code by ordinal, so the order must match the native enumeration. Do not
    /// insert or reorder members.
    /// </summary>
    public enum WTS_INFO_CLASS
    {
      WTSInitialProgram,
      WTSApplicationName,
      WTSWorkingDirectory,
      WTSOEMId,
      WTSSessionId,
      WTSUserName,
      WTSWinStationName,
      WTSDomainName,
      WTSConnectState,
      WTSClientBuildNumber,
      WTSClientName,
      WTSClientDirectory,
      WTSClientProductId,
      WTSClientHardwareId,
      WTSClientAddress,
      WTSClientDisplay,
      WTSClientProtocolType,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WTS_CLIENT_ADDRESS
    {
      public uint AddressFamily;
      /// <summary>
      /// Fixed at 20 bytes to match the native inline array.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
      public byte[] Address;
    }

    [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
    internal static extern IntPtr LoadLibrary(String dllname);

    [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
    internal static extern IntPtr GetProcAddress( IntPtr hModule, string procName );

    [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
    public static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);

    [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
    public static extern bool GetVersionEx([In, Out] OSVERSIONINFOEX osvi);


    /// <summary>
    /// The returned buffer belongs to the native library and must be released with WTSFreeMemory.
    /// </summary>
    [DllImport("wtsapi32.dll", SetLastError = true)]
    public static extern bool WTSQuerySessionInformation(
        IntPtr hServer,
        Int32 sessionId,
        WTS_INFO_CLASS wtsInfoClass,
        out IntPtr ppBuffer,
        out uint pBytesReturned);


    [DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = false)]
    public static extern void WTSFreeMemory(IntPtr memory);

    [DllImport("wfapi.dll", EntryPoint = "WFQuerySessionInformationA", SetLastError = true)]
    public static extern bool WFQuerySessionInformation(
        IntPtr hServer,
        Int32 sessionId,
        WTS_INFO_CLASS wtsInfoClass,
        out IntPtr ppBuffer,
        out uint pBytesReturned);

    [DllImport("wfapi.dll", EntryPoint = "WFFreeMemory", SetLastError = false)]
    public static extern void WFFreeMemory(IntPtr memory);

    #endregion

  }
}
