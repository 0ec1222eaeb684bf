/*
 * Represents one provider connection. It keeps parsed ConnectionOptions obtained from the shared
 * ConnectionFactory and, while open, a ServerConnection whose presence alone decides State.
 * ChangeDatabase, GetSchema and BeginDbTransaction reach the server through Session, which throws
 * when closed, and they lock the ServerConnection so calls on one connection run one at a time.
 * FlushSession also locks but does nothing when closed. Close closes open readers and session
 * settings, hands the ServerConnection back to the factory, counts the close and raises a state
 * change. When tracing is on, most public operations are wrapped in DiagnosticTrace enter and exit
 * calls.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Security;
using System.Threading;

using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
/// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/class[@name="PsqlConnection"]/overview/*'/>
public sealed partial class PsqlConnection : DbConnection, ICloneable 
  {
  internal const string RevisionTag = "$Revision$";

  /// <summary>
  /// Close increments this atomically each time an open connection closes. It is read through
  /// CloseCount.
  /// </summary>
  private int closeCount;
  internal readonly int instanceId;
  static private int instanceCounter;
  private readonly ConnectionFactory connectionFactory;
  private ServerConnection serverConnection;
  private ConnectionOptions connectionOptions;
  /// <summary>
  /// This is reset to false whenever ConnectionString is assigned.
  /// </summary>
  private bool optionsVerified;
  private bool skipLicenseCheck;

  private bool statisticsEnabled;

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/class[@name="PsqlConnection"]/construct[@name="2"]/*'/>
  public event PsqlInfoMessageEventHandler InfoMessage 
    {
    add {
      Events.AddHandler(EventInfoMessage, value);
      }
    remove {
      Events.RemoveHandler(EventInfoMessage, value);
      }
    }

  private SessionBindingDefault statistics = null;
  private PsqlCredential credential;
  private static readonly object EventInfoMessage = new object();
  private bool isClosing = false;

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/class[@name="PsqlConnection"]/construct[@name="1"]/*'/>
  public PsqlConnection()
    : base()
    {
    // Each instance takes the next value of the shared static counter. Because Interlocked makes
    // the increment atomic, ids stay distinct and start at 1 even when instances are created on
    // several threads.
    instanceId = Interlocked.Increment(ref instanceCounter);
    connectionFactory = Caldevan.Data.SqlClient.ConnectionFactory.Instance;

    // No finalizer runs for this object.
    GC.SuppressFinalize(this);
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/construct[@name="3"]/*'/>
  public PsqlConnection(string connectionString) : this(connectionString, null)
    {
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/construct[@name="4"]/*'/>
  public PsqlConnection(string connectionString, PsqlCredential credential) : this()
    {
    // The credential is stored before ConnectionString is assigned, because the ConnectionString
    // setter passes the current credential to the factory. A null credential leaves the field
    // unset.
    if (credential != null)
      {
      Credential = credential;
      }

    ConnectionString = connectionString;
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/construct[@name="5"]/*'/>
  internal PsqlConnection(PsqlConnection connection)
    : this()
    {
    // The clone shares the same options object instead of parsing the string again. It copies no
    // ServerConnection, so it starts Closed.
    connectionOptions = connection.connectionOptions;
    connectionFactory = Caldevan.Data.SqlClient.ConnectionFactory.Instance;

    if (connection.credential != null)
      {
      // The password is copied into a new SecureString and made read-only, so the clone holds its
      // own copy.
      SecureString connPassword = connection.credential.Password.Copy();
      connPassword.MakeReadOnly();
      credential = new PsqlCredential(connection.credential.UserId, connPassword);
      }
    }
    
  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/prop[@name="2"]/*'/>
  override public string ConnectionString 
    {
    get {
      // Returns an empty string when no options are set, including after Dispose.
      return (connectionOptions == null) ? string.Empty : connectionOptions.GetConnectionString(false);
      }
    set	{ 
      // Changing the string while open throws. An empty value clears the options, and any other
      // value is parsed by the factory with the current credential.
      if (serverConnection != null)
        throw DataAccess.Common.ErrorFactory.InvalidConnectionState("ConnectionString", ConnectionState.Open);
      
      if (DataAccess.Common.ErrorFactory.IsEmpty(value))
        connectionOptions = null;
      else
        connectionOptions = (ConnectionOptions) connectionFactory.GetConnectionOptions(value, credential);
      // Every newly assigned string counts as unverified.
      optionsVerified = false;
      }
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/prop[@name="3"]/*'/>
  override public ConnectionState State
    {
    get {
      // Only Open and Closed are ever reported.
      return (serverConnection == null) ? ConnectionState.Closed : ConnectionState.Open;
      }
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/prop[@name="4"]/*'/>
  override public string DataSource 
    {
    get	{ 
      return Host; 
      }
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="1"]/*'/>
  new public PsqlCommand CreateCommand()
    {
    // Produces the same command as CreateDbCommand, but without the trace calls.
    PsqlCommand command = new PsqlCommand();
    command.Connection = this;
    return command;
    }	

  
  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="2"]/*'/>
  override public void Close()
    {
    int _Id = 0;
    if (DiagnosticTrace.TraceLevel > 0)
      _Id = DiagnosticTrace.TraceEnter("Connection::Close", this);

    try {
      // When already closed, only the trace calls run, so calling Close again has no effect.
      if (serverConnection != null)
        {
        // The steps run in order: readers are closed first, then the session settings are closed
        // and set to null, and only then does the ServerConnection go back to the factory.
        serverConnection.CloseReaders();

        if (Session.Settings != null)
          {
          Session.Settings.CloseConnection();
          Session.Settings = null;
          }

        connectionFactory.ReleaseConnection(serverConnection);
        // Clearing this field is what makes State report Closed and Session throw from here on.
        serverConnection = null;

        Interlocked.Increment(ref closeCount);
        OnStateChange(PooledConnection.ClosingArgs);
        }
      }
    finally {
      if (DiagnosticTrace.TraceLevel > 0)
        DiagnosticTrace.TraceExit("Connection::Close", this, null, _Id);
      }
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="3"]/*'/>
  override protected void Dispose(bool disposing)
    {
    if (disposing)
      {
      // Close runs first, so the ServerConnection is released before the options and credential
      // are dropped.
      Close();

      connectionOptions = null;
      credential = null;
      }
    
    base.Dispose(disposing);
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="4"]/*'/>
  override public void ChangeDatabase(string value)
    {
    int _Id = 0;
    if (DiagnosticTrace.TraceLevel > 0)
      _Id = DiagnosticTrace.TraceEnter("Connection::ChangeDatabase", this, value);

    // Session throws ConnectionClosed if the connection is not open. The lock keeps other calls on
    // this ServerConnection out while the database changes.
    ServerConnection session = Session;
    lock (session)
      session.ChangeDatabase(value);

      if (DiagnosticTrace.TraceLevel > 0)
        DiagnosticTrace.TraceExit("Connection::ChangeDatabase", this, null, _Id);
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="5"]/*'/>
  override public DataTable GetSchema()
    {
    return GetSchema(DbMetaDataCollectionNames.MetaDataCollections, null);
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="6"]/*'/>
  override public DataTable GetSchema(string collectionName)
    {
    return GetSchema(collectionName, null);
    }	

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="7"]/*'/>
  override public DataTable GetSchema(string collectionName, string[] restrictionValues)
    {
    int _Id = 0;
    if (DiagnosticTrace.TraceLevel > 0)
      {
      _Id = DiagnosticTrace.TraceEnter("Connection::GetSchema", this, collectionName, restrictionValues);
      // Tracing is suppressed while the schema is read and resumed in finally. The call therefore
      // shows up as this one enter and exit pair plus the table dump. If the read throws, the exit
      // trace and the dump get a null table.
      DiagnosticTrace.SuppressTracing();
	  }

    DataTable dataTable = null;
    try {
      ServerConnection session = Session;
      lock (session)
        dataTable = session.GetSchemaTable(this, collectionName, restrictionValues);
      }
    finally {
      if (DiagnosticTrace.TraceLevel > 0)
        {
        DiagnosticTrace.ResumeTracing();
        DiagnosticTrace.TraceExit("Connection::GetSchema", this, dataTable, _Id);
        DiagnosticTrace.WriteDataTable(dataTable);
        }
      }

    return dataTable;
    }	

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="8"]/*'/>
  object ICloneable.Clone()
    {
    int _Id = 0;
    if (DiagnosticTrace.TraceLevel > 0)
      _Id = DiagnosticTrace.TraceEnter("Connection::Clone", this);

    PsqlConnection clone = null;
    try {
      // This method is reachable only through an ICloneable cast. The copy constructor does all
      // the work.
      clone = new PsqlConnection(this);
      }
    finally {
      if (DiagnosticTrace.TraceLevel > 0)
        DiagnosticTrace.TraceExit("Connection::Clone", this, clone, _Id);
      }

    return clone;
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="9"]/*'/>
  override public void EnlistTransaction(System.Transactions.Transaction transaction)
    {
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="10"]/*'/>
  override protected DbCommand CreateDbCommand()
    {
    int _Id = 0;
    if (DiagnosticTrace.TraceLevel > 0)
      _Id = DiagnosticTrace.TraceEnter("Connection::CreateCommand", this);

    PsqlCommand command = null;
    try {
      command = new PsqlCommand();
      command.Connection = this;
      }
    finally {
      if (DiagnosticTrace.TraceLevel > 0)
        DiagnosticTrace.TraceExit("Connection::CreateCommand", this, command, _Id);
      }

    return command;
    }	

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="11"]/*'/>
  new public PsqlTransaction BeginTransaction()
    {
    // base.BeginTransaction calls BeginDbTransaction below, and the cast relies on the session
    // returning a PsqlTransaction.
    return (PsqlTransaction) base.BeginTransaction(IsolationLevel.Unspecified);
    }
  
  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="12"]/*'/>
  new public PsqlTransaction BeginTransaction(IsolationLevel level)
    {
    return (PsqlTransaction) base.BeginTransaction(level);
    }



  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/method[@name="13"]/*'/>
  override protected DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
    int _Id = 0;
    if (DiagnosticTrace.TraceLevel > 0)
      _Id = DiagnosticTrace.TraceEnter("Connection::BeginTransaction", this);

    DbTransaction transaction = null;
    try {
      ServerConnection session = Session;
      lock (session)
        transaction = session.BeginTransaction(this, isolationLevel);
      }
    finally {
      if (DiagnosticTrace.TraceLevel > 0)
        DiagnosticTrace.TraceExit("Connection::BeginTransaction", this, transaction, _Id);
      }

    return transaction;
    }
 

  internal bool TryHandleException(PsqlException exception)
    {
    bool processed = false;

    // Only error number 3113 on an open connection triggers Reconnect. If Reconnect fails, or for
    // any other error, HandleException is called instead. The method returns true only when
    // Reconnect succeeded.
    if (exception.Number == 3113)
      {
      if (serverConnection != null)
        processed = serverConnection.Reconnect();
      }

    if (!processed)
      HandleException(exception);


    return processed;
    }

  /// <summary>
  /// Clear all pools for all cached modules.
  /// </summary>
  public static void ClearAllPools()
    {
    Caldevan.Data.SqlClient.ConnectionFactory.Instance.ClearAllPools();
    }

  /// <summary>
  /// Clear the pool for a given connection object.
  /// </summary>
  public static void ClearPool(PsqlConnection connection)
    {
    // A connection with no options, for example one never given a string, leaves every pool
    // untouched.
    ConnectionOptions connectionOptions = (ConnectionOptions) connection.ConnectionOptions;
    if (connectionOptions != null)
      Caldevan.Data.SqlClient.ConnectionFactory.Instance.ClearPool(connectionOptions);
    }

  internal int CloseCount
    {
    get {
      return closeCount;
      }
    }

  internal ConnectionOptions ConnectionOptions
    {
    get {
      return connectionOptions;
      }
    }

  // Internal access to the connection wrapper obj.
  internal ServerConnection Session
    {
    get	{ 
      // This is the single guard used by server operations: a closed connection throws
      // ConnectionClosed here.
      if (serverConnection == null)
        throw DataAccess.Common.ErrorFactory.ConnectionClosed();
      return serverConnection; 
      }
    }
   
  internal void FlushSession()
    {
    // Unlike Session, this skips a closed connection instead of throwing.
    if (serverConnection != null)
      {
      lock (serverConnection)
        {
        serverConnection.EndTransactionRequest();
        }
      }
    }

  internal int EnableTrace { get; }

  internal string TraceFile { get; }

  internal ConnectionPoolBase ConnectionFactory
    {
    get	{ 
      return connectionFactory; 
      }
    }

  internal bool SkipLicCheck
    {
    get {
      return skipLicenseCheck;
      }
    set {
      skipLicenseCheck = true;
      }
    }
  
  internal void OnInfoMessage(PsqlInfoMessageEventArgs e)
    {
    // The handler is null when nothing is subscribed through InfoMessage, and then no event is
    // raised.
    PsqlInfoMessageEventHandler handler = (PsqlInfoMessageEventHandler)Events[EventInfoMessage];
    if (handler != null) 
      {
      handler(this, e);
      }
    }

  internal PsqlTransaction Transaction { get; }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/prop[@name="1"]/*'/>
  public int SessionID
    {
    get {
      // Returns 0 while closed. An open connection reports the ordinal of its ServerConnection,
      // which the cast requires to be a PooledConnection.
      return serverConnection == null ? 0 : ((PooledConnection) serverConnection).ordinal;
      }
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlConnection.xml' path='docs/prop[@name="7"]/*'/>
  public bool StatisticsEnabled
    {
    get {
      return statisticsEnabled;
      }
    }

  /// <summary>
  /// Method for resetting the connection statistics.
  /// </summary>
  public void ResetStatistics()
    {
    // Does nothing while no statistics object exists.
    if (statistics != null)
      statistics.Reset();
    }

  /// <summary>
  /// Method to get the connection statistics
  /// </summary>
  public IDictionary RetrieveStatistics() 
    {
    // Without a statistics object, a fresh SessionBindingDefault is built for this call only and
    // not kept. serverConnection is null while the connection is closed.
    if (statistics == null)
      return (new SessionBindingDefault()).GetStatistics(serverConnection);
    else
      return statistics.GetStatistics(serverConnection);
    }

  internal SessionBindingDefault Statistics
    {
    get {
      return statistics;
      }
    }

  override protected DbProviderFactory DbProviderFactory
    {
    get { return PsqlFactory.Instance; }
    }

  /// <summary>
  /// Gets the credential used to authenticate the connection.
  /// </summary>
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public PsqlCredential Credential
        {
        get {
            PsqlCredential credential = this.credential;
            return credential;
            }
        // There is no state check here. A new credential affects the options only at the next
        // ConnectionString assignment, which passes it to the factory.
        set {
            this.credential = value;
            }
        }


    } // class PsqlConnection
} // namespace Caldevan.Data.SqlClient
