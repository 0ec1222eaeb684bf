using System;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Opening the server session, handing it to and taking it back from an owner, reconnecting a
    /// broken link, and transactions.
    /// </summary>
    internal sealed partial class ServerConnection
    {
        private const String DefaultClientVersion = "3.0.0.0";

        /// <summary>
        /// Shared by all connections, so sessions spread over the servers when load balancing is on.
        /// </summary>
        private static int serverSeed;

        private int serverIndex;
        private int serversTried;
        private int serverPort;

        /// <summary>
        /// Set by a new server session, so the next activation brings it into a known state even
        /// without connection reset.
        /// </summary>
        private bool isFresh;

        /// <summary>
        /// Opens the server session; the pool counts the new connection once it is open.
        /// </summary>
        internal ServerConnection(PsqlConnectionOptions options, int id)
            : base(ConnectionFactory.Instance, options, id)
        {
            ConnectionId = id;
            Interlocked.Increment(ref instanceCount);
            isPooled = options.Pooling;
            clientVersion = DefaultClientVersion;
            Connect();
        }

        internal int Port
        {
            get { return serverPort; }
        }

        /// <summary>
        /// Opens the socket, exchanges the greeting and sends the connection string, waiting at most
        /// the connection timeout for each reply. On failure the
        /// partly opened session is closed; the next alternate server is tried while
        /// NextServer allows it, else the last error is thrown.
        /// </summary>
        private void Connect()
        {
            PsqlConnectionOptions options = ConnectionOptions;
            encoding = GetConnectionEncoding(options);
            FirstServer(options);
            while (true)
            {
                try
                {
                    SelectServer(options);
                    String connectionString = BuildConnectionString(options);
                    Connector.SessionSettings settings = new Connector.SessionSettings(serverName, serverPort, encoding);
                    int timeout = options.ConnectionTimeout * 1000;
                    lnaSession = new Connector.LnaSession(settings, options.Encrypt, options.Encryption, options.TimestampType,
                                                          options, options.Encrypt != PsqlEncrypt.Never, timeout, timeout);
                    lnaSession.Connection = this;
                    lnaSession.Connect();
                    lnaSession.QuoteIdentifier(null);

                    mixer = new Connector.ByteMixer(lnaSession);
                    mixer.Encoding = encoding;
                    Protocol = mixer.Connect(connectionString);
                    // The connection timeout bounds the login only; reads wait as long as a
                    // command's own timeout says.
                    SetReceiveTimeout(0);

                    serverVersion = Protocol.Header.TextField05;
                    String current = Protocol.Attributes.CurrentName;
                    database = String.IsNullOrEmpty(current) ? DefaultDatabaseName(options) : current;
                    dataSource = serverName;
                    currentSchema = null;
                    isFresh = true;
                    return;
                }
                catch (Exception)
                {
                    try
                    {
                        Reactivate();
                    }
                    catch (Exception)
                    {
                    }
                    if (NextServer(options))
                    {
                        continue;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Takes host and port of the server to try from the options' server list (entry 0 is the
        /// primary server).
        /// </summary>
        private void SelectServer(PsqlConnectionOptions options)
        {
            ServerEndpoint server = options.AlternateServers[serverIndex];
            serverName = server.Host;
            serverPort = server.Port;
            serverAddress = serverName + ":" + serverPort;
        }

        /// <summary>
        /// With load balancing and alternate servers, each new session starts one server further
        /// on; otherwise it starts at the primary server.
        /// </summary>
        private void FirstServer(PsqlConnectionOptions options)
        {
            int count = options.AlternateServers.Length;
            if (count > 1 && options.LoadBalancing)
            {
                serverIndex = (Interlocked.Increment(ref serverSeed) - 1) % count;
            }
            else
            {
                serverIndex = 0;
            }
            serversTried = 0;
            retryCount = 0;
        }

        /// <summary>
        /// Moves on to the next server, wrapping round. After every server has been tried, it
        /// waits the retry delay and starts another round while retries are left; false when none
        /// are.
        /// </summary>
        private bool NextServer(PsqlConnectionOptions options)
        {
            int count = options.AlternateServers.Length;
            serverIndex = (serverIndex + 1) % count;
            serversTried++;
            if (serversTried == count)
            {
                if (retryCount >= options.ConnectionRetryCount)
                {
                    return false;
                }
                retryCount++;
                serversTried = 0;
                Thread.Sleep(options.ConnectionRetryDelay * 1000);
            }
            return true;
        }

        /// <summary>
        /// The encoding the options name; a name .NET does not know, or none, gives the machine's
        /// default code page.
        /// </summary>
        private static Encoding GetConnectionEncoding(PsqlConnectionOptions options)
        {
            int codePage = Encoding.Default.WindowsCodePage;
            if (!String.IsNullOrEmpty(options.Encoding))
            {
                try
                {
                    codePage = Encoding.GetEncoding(options.Encoding).CodePage;
                }
                catch (ArgumentException)
                {
                }
                catch (NotSupportedException)
                {
                }
            }
            return Encoding.GetEncoding(codePage);
        }

        private static String DefaultDatabaseName(PsqlConnectionOptions options)
        {
            return String.IsNullOrEmpty(options.ServerDsn) ? options.DatabaseName : options.ServerDsn;
        }

        /// <summary>
        /// The connection string the server reads at connect: the DSN (sent as ServerDSN and DBQ)
        /// or the database name, the server, the user and password when a user is given, and who
        /// the client is.
        /// </summary>
        private String BuildConnectionString(PsqlConnectionOptions options)
        {
            StringBuilder text = new StringBuilder();
            if (!String.IsNullOrEmpty(options.ServerDsn))
            {
                text.Append("ServerDSN =").Append(options.ServerDsn);
                text.Append(";DBQ =").Append(options.ServerDsn);
            }
            else
            {
                text.Append("DBQ =").Append(options.DatabaseName);
            }
            text.Append(";Server =").Append(serverName);

            userName = options.UserId;
            if (!String.IsNullOrEmpty(userName))
            {
                text.Append(";UID =").Append(userName);
                String password = GetPassword(options.Password);
                if (!String.IsNullOrEmpty(password))
                {
                    text.Append(";PWD =").Append(password);
                }
            }

            clientHostName = Dns.GetHostName();
            text.Append(";").Append(ClientVersionKey).Append("=").Append(clientVersion);
            text.Append(";").Append(ClientHostNameKey).Append("=").Append(clientHostName);

            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostEntry(clientHostName).AddressList;
            }
            catch (SocketException)
            {
                addresses = new IPAddress[0];
            }
            DetectTerminalSession();
            // The first IPv4 address is preferred; with a single address that one is sent.
            clientAddress = null;
            foreach (IPAddress address in addresses)
            {
                if (!address.IsIPv6LinkLocal && !address.ToString().Contains(":"))
                {
                    clientAddress = address.ToString();
                    break;
                }
            }
            if (clientAddress == null && addresses.Length > 0)
            {
                clientAddress = addresses[0].ToString();
            }
            if (clientAddress != null)
            {
                text.Append(";").Append(ClientIpKey).Append("=").Append(clientAddress);
                if (terminalSessionId > 0)
                {
                    text.Append(":$").Append(terminalSessionId);
                }
            }
            text.Append(";").Append(ClientUserNameKey).Append("=").Append(Environment.UserName);
            text.Append(";").Append(ExecDescKey).Append("=").Append(clientIdentity.ToString());

            if (options.PVTranslate == PsqlPVTranslate.Auto)
            {
                text.Append(";PvTranslate=auto;PVClientEncoding=UTF-8");
            }
            return text.ToString();
        }

        private static String GetPassword(SecureString password)
        {
            if (password == null || password.Length == 0)
            {
                return null;
            }
            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
        }

        /// <summary>
        /// Runs each time an owner takes the connection: statistics follow the owner, and a new
        /// session (or any session with connection reset) leaves manual transaction mode. A broken
        /// link found here is reconnected once.
        /// </summary>
        internal override void Activate()
        {
            PsqlConnection owner = Owner as PsqlConnection;
            if (owner != null && owner.StatisticsEnabled)
            {
                Statistics = owner.Statistics;
                lnaSession.Statistics = owner.Statistics;
            }
            if (isFresh || ConnectionOptions.ConnectionReset)
            {
                try
                {
                    if (IsAwaitingResponse)
                    {
                        ClearPendingState();
                    }
                }
                catch (PsqlException e)
                {
                    if (!(e.Number == 3113 && Reconnect()))
                    {
                        throw;
                    }
                }
                isFresh = false;
            }
        }

        /// <summary>
        /// Runs when the owner gives the connection back: a transaction left open is rolled back,
        /// the owner's commands are forgotten and statistics stop.
        /// </summary>
        protected override void Deactivate()
        {
            try
            {
                if (IsAwaitingResponse && Protocol != null)
                {
                    EndTransactionMode();
                }
            }
            catch (PsqlException)
            {
                IsDoomed = true;
            }
            if (commands != null)
            {
                commands.Clear();
            }
            cachedCommand = null;
            Statistics = null;
            if (lnaSession != null)
            {
                lnaSession.Statistics = null;
            }
        }

        /// <summary>
        /// The server takes part in no distributed transaction; enlisting in one is refused.
        /// </summary>
        internal override void EnlistTransaction(System.Transactions.Transaction transaction)
        {
            if (transaction == null)
            {
                SetEnlistedTransaction(null);
                return;
            }
            throw Core.Common.CommonHelper.NewNotSupportedException();
        }

        internal override void ChangeDatabase(string value)
        {
            UseDatabase(value);
        }

        /// <summary>
        /// Runs an internal statement (such as "use") on a statement handle of its own, freed
        /// afterwards; returns the rows affected.
        /// </summary>
        internal int ExecuteInternal(string commandText)
        {
            Connector.Cursor statement = Protocol.AllocateCursor();
            try
            {
                return statement.ExecuteDirect(commandText, new Connector.ParameterValueList(), new Connector.DeletionSet(),
                                               new Connector.ParameterInfoList(), false);
            }
            finally
            {
                statement.Close();
            }
        }

        /// <summary>
        /// Replaces a broken server session with a new one on the same options; false when that
        /// fails.
        /// </summary>
        internal bool ReplaceSession()
        {
            try
            {
                Reactivate();
                Connect();
                return true;
            }
            catch (Exception e)
            {
                if (!Core.Common.CommonHelper.IsRecoverable(e))
                {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// After a broken link, opens a new server session and activates it again. Not done inside
        /// an enlisted transaction; a connection that cannot reconnect is doomed.
        /// </summary>
        internal bool Reconnect()
        {
            cachedCommand = null;
            currentSchema = null;
            bool reconnected = false;
            if (EnlistedTransaction == null && ReplaceSession())
            {
                try
                {
                    Activate();
                    reconnected = true;
                }
                catch (PsqlException)
                {
                }
            }
            if (!reconnected)
            {
                IsDoomed = true;
            }
            return reconnected;
        }

        /// <summary>
        /// Starts a transaction on the owner; when the link turns out broken it is reconnected once
        /// and tried again. The transaction is remembered as the connection's current one.
        /// </summary>
        internal DbTransaction BeginTransaction(PsqlConnection connection, System.Data.IsolationLevel level)
        {
            PsqlTransaction transaction;
            try
            {
                transaction = new PsqlTransaction(connection, level);
            }
            catch (PsqlException e)
            {
                if (!(e.Number == 3113 && Reconnect()))
                {
                    throw;
                }
                transaction = new PsqlTransaction(connection, level);
            }
            if (level == System.Data.IsolationLevel.Serializable)
            {
                isolationMode = IsolationLevel2.Serializable;
                TransactionIsolation = System.Transactions.IsolationLevel.Serializable;
            }
            else
            {
                isolationMode = IsolationLevel2.ReadCommitted;
                TransactionIsolation = System.Transactions.IsolationLevel.ReadCommitted;
            }
            CurrentTransaction = transaction;
            return transaction;
        }

        /// <summary>
        /// Ends the connection's part in a finished transaction: no isolation level is in force any
        /// more, and messages the server sent meanwhile go to the owner's InfoMessage handlers.
        /// </summary>
        internal void CompleteTransaction()
        {
            isolationMode = IsolationLevel2.ReadUncommitted;
            TransactionIsolation = System.Transactions.IsolationLevel.Unspecified;
            if (pendingMessages == null || pendingMessages.Count == 0)
            {
                return;
            }
            PsqlInfoMessageEventArgs[] messages = pendingMessages.ToArray();
            pendingMessages.Clear();
            PsqlConnection owner = Owner as PsqlConnection;
            if (owner != null)
            {
                foreach (PsqlInfoMessageEventArgs message in messages)
                {
                    owner.OnInfoMessage(message);
                }
            }
        }
    }
}
