using System;
using System.Data;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
    public sealed partial class PsqlConnection
    {
        /// <summary>
        /// Takes a server session from the pool (or opens one when pooling is off) and reports the
        /// change to Open. The options are verified once per connection string.
        /// </summary>
        public override void Open()
        {
            int encodedTraceStart = 0;
            if (TraceLog.TraceLevel > 0)
                encodedTraceStart = TraceLog.LogEnter("Connection::Open", this);

            try
            {
                if (serverConnection != null)
                    throw CommonHelper.ConnectionAlreadyOpen();
                if (connectionOptions == null)
                    throw CommonHelper.ConnectionStringNotInitialized();
                if (!optionsVerified)
                {
                    connectionOptions.DemandPermission();
                    optionsVerified = true;
                }
                try
                {
                    serverConnection = (ServerConnection)connectionFactory.AcquireWithCredential(this, connectionOptions, false, credential);
                }
                catch (Exception)
                {
                    connectionFactory.Counters.FailedConnectCounter.IncrementCounter();
                    throw;
                }
                OnStateChange(PooledConnection.ClosedStateChange);
            }
            finally
            {
                if (TraceLog.TraceLevel > 0)
                    TraceLog.LogExit("Connection::Open", this, null, encodedTraceStart);
            }
        }

        /// <summary>
        /// The database in use while open, else the one the connection string names.
        /// </summary>
        public override string Database
        {
            get
            {
                if (serverConnection != null)
                    return serverConnection.Database;
                if (connectionOptions == null)
                    return string.Empty;
                return string.IsNullOrEmpty(connectionOptions.ServerDsn) ? (connectionOptions.DatabaseName ?? string.Empty) : connectionOptions.ServerDsn;
            }
        }

        /// <summary>
        /// Version text of the server; the connection must be open.
        /// </summary>
        public override string ServerVersion
        {
            get { return Session.ServerVersion; }
        }

        /// <summary>
        /// The server the connection is open to, else the host the connection string names.
        /// </summary>
        public string Host
        {
            get
            {
                if (serverConnection != null)
                    return serverConnection.DataSource;
                return (connectionOptions == null) ? string.Empty : (connectionOptions.Host ?? string.Empty);
            }
        }

        /// <summary>
        /// Port of the server the connection is open to, else the one the connection string names.
        /// </summary>
        public int Port
        {
            get
            {
                if (serverConnection != null)
                    return serverConnection.Port;
                return (connectionOptions == null) ? PsqlConnectionOptions.Defaults.DefaultPort : connectionOptions.Port;
            }
        }

        /// <summary>
        /// The PVTranslate setting of the connection string (Auto or Nothing).
        /// </summary>
        public string PvTranslate
        {
            get
            {
                return (connectionOptions == null) ? PsqlConnectionOptions.Defaults.DefaultPVTranslate : connectionOptions.PVTranslate.ToString();
            }
        }

        /// <summary>
        /// Called with an error the connection could not recover from. A broken link (3113) leaves
        /// the session unusable: it is doomed, so the pool closes it, and the connection is closed.
        /// </summary>
        internal void OnError(PsqlException exception)
        {
            if (exception.Number == 3113 && serverConnection != null)
            {
                serverConnection.IsDoomed = true;
                Close();
            }
        }

        /// <summary>
        /// Called by a command whose execution failed: the failure is counted, then handled like
        /// any error on the connection.
        /// </summary>
        internal void HandleCommandException(PsqlException exception)
        {
            connectionFactory.Counters.FailedCommandCounter.IncrementCounter();
            OnError(exception);
        }
    }
}
