/*
 * Builds the text description sent when a connection is opened. ServerAddress fills in a host, a
 * port and a protocol, using defaults for blank input. ConnectData turns a service type into an
 * LnaMode and keeps a database name. ClientIdentity captures the program, the machine and the
 * user. ConnectionDescriptor holds an address and connect data, and its Describe method puts their
 * string forms and a ClientIdentity into one (DESCRIPTION=...) string. Bad service types and
 * unparsable ports fail while the parts are constructed, before any description exists.
 */
namespace Caldevan.Data.SqlClient.Connector
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text;
    using Core.Common;
    #endregion

    #region ServerAddress
    /// <summary>
    /// 
    /// </summary>
    internal class ServerAddress
    {
        #region Variable Initialization
        /// <summary>
        /// 
        /// </summary>
        private string _hostName;

        /// <summary>
        /// 
        /// </summary>
        private int _port;

        /// <summary>
        /// 
        /// </summary>
        private SocketProtocol _protocol;
        #endregion

        #region Property accessors
        /// <summary>
        /// 
        /// </summary>
        internal string Name
        {
            get
            {
                return _hostName;
            }
            // This setter skips the defaulting done in the constructor, so a null or empty name
            // assigned here is stored as is.
            set
            {
                _hostName = value;
            }
        }

        internal int Port
        {
            get
            {
                return _port;
            }
            // Unlike the constructor, this setter takes any int as is, with no default and no
            // parsing.
            set
            {
                _port = value;
            }
        }

        internal SocketProtocol Protocol
        {
            get
            {
                return _protocol;
            }
            private set
            {
                _protocol = value;
            }
        }


        #endregion

        #region Constructor
        internal ServerAddress(string hostName, string portnum)
        {
            // A null, empty or whitespace-only host becomes "localhost"; any other text is kept
            // exactly as given, including surrounding spaces.
            Name = string.IsNullOrEmpty(hostName) || CommonHelpers.IsNullOrWhitespace(hostName) ? "localhost" : hostName;
            // A null, empty or whitespace-only port gives the default 1583; otherwise int.Parse
            // runs, so "1600" gives 1600, while "abc" throws FormatException and a number beyond
            // the int range throws OverflowException.
            Port = string.IsNullOrEmpty(portnum) || CommonHelpers.IsNullOrWhitespace(portnum) ? 1583 : int.Parse(portnum);
            // The protocol is fixed here, and because the setter is private no other class can
            // change it afterwards.
            Protocol = SocketProtocol.TCPIP;
        }
        #endregion
    }
    #endregion

    #region ResultQueue
    /// <summary>
    /// 
    /// </summary>
    internal class ResultQueue
    {
        #region Variable Initialization
        private bool _clientIdSpecified;

        private bool _nullClientIdSpecified;

        private List<object> _clientProperties;

        private bool _useClientIdFacility;
        #endregion

        #region Property accessors

        internal bool ClientIdSpecified
        {
            get
            {
                return _clientIdSpecified;
            }
            private set
            {
                _clientIdSpecified = value;
            }
        }
        internal List<object> ClientProperties
        {
            get
            {
                return _clientProperties;
            }
            private set
            {
                _clientProperties = value;
            }
        }
        #endregion
    }
    #endregion

    #region ClientIdentity
    /// <summary>
    /// Identity of the client program, host and user sent in the connection description.
    /// </summary>
    internal class ClientIdentity
    {
        #region Variable Initialization
        private string _programName;

        private string _hostname;

        private string _username;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ClientIdentity()
        {
            // The program name comes from the entry assembly when there is one;
            // Assembly.GetEntryAssembly can return null, for example when managed code is started
            // from an unmanaged host.
            string entryAssemblyName = null;
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                entryAssemblyName = entryAssembly.GetName().Name;
            }
            // A missing or empty assembly name falls back to the application domain's friendly
            // name, and to an empty string if no domain is available.
            if (entryAssemblyName == null || entryAssemblyName == string.Empty)
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                if (currentDomain != null)
                {
                    entryAssemblyName = currentDomain.FriendlyName;
                }
                else
                {
                    entryAssemblyName = string.Empty;
                }
            }

            _programName = entryAssemblyName;
            // The host and user are read once, here, from Environment, so later changes are not
            // seen by ToString.
            _hostname = Environment.MachineName;
            _username = Environment.UserName;
        }
        #endregion

        #region Method member

        /// <summary>
        /// Returns a string representation of the ClientIdentity 
        /// for use in the connection description.
        /// </summary>
        /// 
        public override string ToString()
        {
            // Values are inserted without escaping; with program App, host H1 and user bob the
            // result is (CID=(PROGRAM=App)(HOST=H1)(USER=bob)).
            return string.Format("(CID=(PROGRAM={0})(HOST={1})(USER={2}))", 
                                _programName, 
                                _hostname, 
                                _username);
        }
        #endregion Method member
    }
    #endregion

    #region ConnectData
    /// <summary>
    /// 
    /// </summary>
    internal class ConnectData
    {
        #region Variable initialization
        /// <summary>
        /// Version control.
        /// </summary>
        internal const string RevisionTag = "$Revision$";

        /// <summary>
        /// The VDM name.
        /// </summary>
        private string _vdm = string.Empty;

        /// <summary>
        /// Server type.
        /// </summary>
        private LnaMode _serverType = LnaMode.Safe;

        /// <summary>
        /// 
        /// </summary>
        private string _globalName = string.Empty;

        /// <summary>
        /// 
        /// </summary>
        private string _instanceName = string.Empty;

        /// <summary>
        /// 
        /// </summary>
        private string _database = string.Empty;

        #endregion

        #region Property accessors
        /// <summary>
        /// 
        /// </summary>
        internal string VirtualDatabaseName
        {
            get
            {
                return _vdm;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal LnaMode ServerType
        {
            get
            {
                return _serverType;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal string GlobalDatabaseName
        {
            get
            {
                return _globalName;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal string InstanceName
        {
            get
            {
                return _instanceName;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal string Database
        {
            get
            {
                return _database;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="vdm"></param>
        /// <param name="servicetype"></param>
        internal ConnectData(string vdm,
                                   string servicetype)
        {
            // Service type matching ignores case: null keeps LnaMode.Safe, "dedicated" gives Fast,
            // "Shared" gives Standard, and any other text, even an empty string, throws a
            // BAD_SERVER_TYPE exception before vdm is looked at.
            if (servicetype == null)
            {
                _serverType = LnaMode.Safe;
            }
            else if (string.Compare("DEDICATED", servicetype, true) == 0)
            {
                _serverType = LnaMode.Fast;
            }
            else if (string.Compare("SHARED", servicetype, true) == 0)
            {
                _serverType = LnaMode.Standard;
            }
            else
            {
                throw PsqlException.CreateReasonException(PsqlExceptionReason.BAD_SERVER_TYPE);
            }

            // Only null is replaced by DEMODATA; an empty string is kept, and ToString then leaves
            // out the ServerDSN part.
            if (vdm == null)
            {
                _vdm = "DEMODATA";
            }
            else
            {
                _vdm = vdm;
            }
        }
        #endregion

        #region Method member

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder connectionInfo = new StringBuilder();
            connectionInfo.Append("(CONNECT_DATA=");
            // Parts are written in a fixed order, and each one is skipped when its field is empty;
            // _globalName, _instanceName and _database start empty, so they are left out while
            // they hold that initial value.
            if (_vdm != string.Empty)
            {
                connectionInfo.AppendFormat("(ServerDSN={0})", _vdm);
            }
            if (_globalName != string.Empty)
            {
                connectionInfo.AppendFormat("(GLOBAL_NAME={0})", _globalName);
            }
            if (_instanceName != string.Empty)
            {
                connectionInfo.AppendFormat("(INSTANCE_NAME={0})", _instanceName);
            }
            if (_database != string.Empty)
            {
                connectionInfo.AppendFormat("(RDB_DATABASE={0})", _database);
            }
            // Safe writes no SERVER part; Fast maps back to DEDICATED and any other mode to
            // SHARED, so ConnectData(null, "shared") gives
            // (CONNECT_DATA=(ServerDSN=DEMODATA)(SERVER=SHARED)).
            if (_serverType != LnaMode.Safe)
            {
                connectionInfo.AppendFormat("(SERVER={0})", (_serverType == LnaMode.Fast) ? "DEDICATED" : "SHARED");
            }
            connectionInfo.Append(")");
            return connectionInfo.ToString();
        }
        #endregion Method member

    }
    #endregion

    #region ConnectionDescriptor
    /// <summary>
    /// This class encapsulates the connection specification sent
    /// whenever a connection to the server is established.
    /// </summary>
    internal class ConnectionDescriptor
    {
        #region Variable initialization
        /// <summary>
        /// Version control.
        /// </summary>
        internal const string RevisionTag = "$Revision$";

        /// <summary>
        /// 
        /// </summary>
        private ServerAddress _lnahost;

        /// <summary>
        /// 
        /// </summary>
        private ConnectData _lnaconnectionInfo;
        #endregion

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        internal ConnectionDescriptor()
        {
            // Both parts receive nulls, so the result is localhost on port 1583 with database
            // DEMODATA and LnaMode.Safe.
            _lnahost = new ServerAddress(null, null);
            _lnaconnectionInfo = new ConnectData(null, null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hostString"></param>
        /// <param name="portString"></param>
        /// <param name="vdm"></param>
        /// <param name="serviceType"></param>
        internal ConnectionDescriptor(string hostString,
                                         string portString,
                                         string vdm,
                                         string serviceType)
        {
            // Any parse or service-type exception from the parts passes straight out of this
            // constructor, and no descriptor is created.
            _lnahost = new ServerAddress(hostString, portString);
            _lnaconnectionInfo = new ConnectData(vdm, serviceType);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lnahost"></param>
        /// <param name="lnaconnectionInfo"></param>
        internal ConnectionDescriptor(ServerAddress lnahost,
                                                  ConnectData lnaconnectionInfo)
        {
            // The given objects are stored by reference without null checks; in Describe,
            // string.Format writes a null part as an empty string.
            _lnahost = lnahost;
            _lnaconnectionInfo = lnaconnectionInfo;
        }
        #endregion

        #region Property accessors
        /// <summary>
        /// 
        /// </summary>
        internal ServerAddress LHostSpecification
        {
            get
            {
                return _lnahost;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal ConnectData LConnectionInfo
        {
            get
            {
                return _lnaconnectionInfo;
            }
            set
            {
                // Replacing the connect data here changes what the next Describe call produces.
                _lnaconnectionInfo = value;
            }
        }
        #endregion

        #region Method member
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        internal string Describe(ClientIdentity clientId)
        {
            // Each argument is formatted through its ToString, so the result is (DESCRIPTION=
            // followed directly by the address, the connect data and the client identity, with no
            // separators, then a closing parenthesis.
            return string.Format("(DESCRIPTION={0}{1}{2})", _lnahost, _lnaconnectionInfo, clientId);
        }
        #endregion Method member
    }
    #endregion ConnectionDescriptor
}
