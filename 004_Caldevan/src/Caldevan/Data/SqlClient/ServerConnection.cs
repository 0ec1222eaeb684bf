/*
 * Represents one pooled server connection. It owns the socket session, the protocol session and a
 * cursor channel, and Reactivate tears all three down. It tracks the commands registered on it and
 * hands out a single cached CommandState. It holds the current PsqlTransaction only through a weak
 * reference. SetRequestPending and ClearPendingState flip protocol attribute 102 together with
 * IsAwaitingResponse, and the transaction and reset helpers route through ClearPendingState.
 * DetectTerminalSession uses Win32 calls to find a terminal-services session id, and UseDatabase
 * switches databases, retrying on one server error.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    ///
    /// This manages a connection to Caldevan SQL.
    /// </summary>
    /// <exclude />

    internal sealed partial class ServerConnection : Core.Common.PooledConnection
    {
        internal const String RevisionTag = "$Revision$";
        public const int CurrentSessionId = -1;

        private ColumnInfoCollection columns;
        private Connector.LnaSession lnaSession;
        private Connector.ByteMixer mixer;
        public Connector.Session Protocol;
        public int ConnectionId;
        private CommandState cachedCommand;
        private IsolationLevel2 isolationMode;
        /// <summary>
        /// Held weakly so this connection does not keep a PsqlTransaction alive. CurrentTransaction
        /// both reads and clears it.
        /// </summary>
        private WeakReference transactionRef;
        private bool isPooled;
        private bool isCloned;
        internal const int DefaultBufferSize = 512;
        private ProviderWrapper wrapper;
        public System.Transactions.IsolationLevel TransactionIsolation;
        /// <summary>
        /// Set by SetRequestPending and cleared by ClearPendingState, which also write attribute
        /// 102 as 0 and 1 respectively.
        /// </summary>
        public bool IsAwaitingResponse;
        private String serverName;
        private String userName;
        private String serverAddress;
        private String clientHostName;
        private String clientAddress;
        private Int16 serverLevel;
        private Encoding encoding;
        private List<PsqlCommand> commands;
        private Int16 protocolVersion;
        private String serverVersion;
        private int protocolFlags;
        private int serverFlags;
        private String clientVersion;
        /// <summary>
        /// Only DetectTerminalSession writes this, and only with 0 or a positive session number. A
        /// non-positive query result leaves the earlier value in place.
        /// </summary>
        private decimal terminalSessionId;
        /// <summary>
        /// Equal to the 0x100 suite bit that DetectTerminalSession tests in SuiteMask.
        /// </summary>
        private const Int16 SingleUserTerminalSuite = 256;
        private String dataSource;
        private String database;
        private const String ClientVersionKey = "ClientVersion";
        private const String ClientHostNameKey = "ClntHostName";
        private const String ClientIpKey = "ClntIP";
        private const String ClientUserNameKey = "ClntUserName";
        private const String AddressListKey = "AddressList";
        private const String ExecDescKey = "ExecDesc";
        internal int retryCount;
        private String currentSchema;
        public Connector.Cursor sessionChannel;
        private int requestCount;
        private int responseCount;
        /// <summary>
        /// Shared by every instance and created once in the static constructor.
        /// </summary>
        private static Connector.ClientIdentity clientIdentity;
        private static int instanceCount;
        private List<PsqlInfoMessageEventArgs> pendingMessages;

        /// <summary>
        /// DetectTerminalSession uses this to probe whether an optional library is present. A zero
        /// handle means the library did not load.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr LoadLibrary(string dllname);//Windows NT/Windows2000/XP: Kernel32.dll

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string procname);

        [DllImport("kernel32.dll")]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
        public static extern bool GetVersionEx([In, Out] OsVersionInfo osVersionInfo);

        [DllImport("kernel32.dll")]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
	    public static extern bool GetVersionEx(ref OsVersionInfo osVersionInfo);

        /// <summary>
        /// Called with a zero server handle and session id -1, meaning the local server and the
        /// current session. The returned buffer must be released with WTSFreeMemory.
        /// </summary>
        [DllImport( "wtsapi32.dll", SetLastError=true ) ]
        static extern public bool WTSQuerySessionInformation( System.IntPtr hServer, Int32 sessionId, WtsInfoClass wtsClass,
            out IntPtr ppBuffer, out uint pBytesReturned );

        [DllImport("wtsapi32.dll", SetLastError= false, ExactSpelling = true)]
        static extern public void WTSFreeMemory(IntPtr pMemory);

        static ServerConnection() {
            clientIdentity = new Connector.ClientIdentity();
            instanceCount = 0;
        }

        /// <summary>
        /// Closes readers, then flushes and drops the cursor channel and the protocol session, and
        /// then disconnects the socket session. Each field is set to null once it is released, so a
        /// second call finds nothing left to do.
        /// </summary>
        protected override void Reactivate() {
            this.CloseReaders();
            if( sessionChannel != null ) {
                this.sessionChannel.Flush();
                this.sessionChannel = null;
            }

            if (Protocol != null )
            {
                this.Protocol.Flush();
                this.Protocol = null;
            }
            if (lnaSession != null)
            {
                lnaSession.Disconnect();
                lnaSession = null;
            }
        }

        internal PsqlConnectionOptions ConnectionOptions {
            get { return poolKey as PsqlConnectionOptions; }
        }

        internal override String ServerVersion {
            get { return serverVersion; }
        }

        /// <summary>
        /// Chooses a path by platform and version. Non-NT platforms and version 5.1 store 0 and
        /// return at once. Version 6 and later set bCitrix to false, and every other NT version
        /// sets it to true. If wfapi.dll loads, the session id is queried directly. Otherwise
        /// wtsapi32.dll is used, and a single-user terminal suite with bCitrix false yields 0.
        /// </summary>
        internal void DetectTerminalSession() {
            IntPtr lpBuffer2 = IntPtr.Zero;
            UInt32 bytes;
            bool bCitrix = false;
            // Terminal services exist only on Windows; elsewhere there is no session id to send.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) { terminalSessionId = 0; return; }
            if(Environment.OSVersion.Version.Major >= 6 ){
                bCitrix = false;
            }else if(Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1 ){
                //TerminalServices is not working on XP don't even try
                terminalSessionId = 0;
                return;
            }else{
                bCitrix = true;
            }

            // checking services
            IntPtr h = LoadLibrary("Kernel32.dll");
            IntPtr hin = LoadLibrary("wfapi.dll");

            int sessid;

            // A zero handle would print as "0", so this branch runs only when wfapi.dll loaded.
            if (!hin.ToString().StartsWith("0"))
            {//not null

                Core.Common.TraceLog.WriteMessage("Citrix Terminal Services", new object[0]);

                IntPtr f1 = GetProcAddress(hin, "WFQuerySessionInformationA");
                IntPtr f2 = GetProcAddress(hin, "WFFreeMemory");

                WTSQuerySessionInformation( System.IntPtr.Zero, -1,
                    ServerConnection.WtsInfoClass.SessionInfoQuery, out lpBuffer2, out bytes );

                // The buffer holds an 8-byte or 4-byte value depending on the reported size. For
                // example, bytes == 8 reads an Int64 and truncates it to int, while any other size
                // reads an Int32.
                if (lpBuffer2 == IntPtr.Zero) {
                    sessid = 0;
                } else if (bytes == 8) {
                    sessid = (int) Marshal.ReadInt64(lpBuffer2);
                } else {
                    sessid = Marshal.ReadInt32(lpBuffer2);
                }
                // Only a positive id is stored, so session 0 or a failed read keeps the previous
                // terminalSessionId.
                if(sessid > 0){
                    terminalSessionId = sessid;
                }

                if (lpBuffer2 != IntPtr.Zero) {
                    ServerConnection.WTSFreeMemory(lpBuffer2);
                    lpBuffer2 = IntPtr.Zero;
                }
            } else {
                        Core.Common.TraceLog.WriteMessage("Windows Terminal Services", new object[0]);
                        IntPtr hwtsd = LoadLibrary("wtsapi32.dll");

                        try {
                            if (!hwtsd.ToString().StartsWith("0")) {//not null
                                OsVersionInfo osver=new OsVersionInfo() ;

                                IntPtr f1 = GetProcAddress(h, "GetVersionEx");
                                // GetVersionEx needs the structure size filled in before the call,
                                // so that it can tell which layout it was given.
                                osver.SizeOfStructure = System.Runtime.InteropServices.Marshal.SizeOf(osver);
                                ServerConnection.GetVersionEx( ref osver);
                                // For example, on version 6 or later bCitrix is false, so a
                                // SuiteMask with the 0x100 bit set stores 0 and skips the session
                                // query.
                                if( ( osver.SuiteMask & 0x0000100) == 0x0000100 && !bCitrix ){
                                    terminalSessionId = 0;
                                }else {

                                    IntPtr f3 = GetProcAddress(hwtsd, "WTSQuerySessionInformationA");
                                    IntPtr f4 = GetProcAddress(hwtsd, "WTSFreeMemory");

                                    WTSQuerySessionInformation( System.IntPtr.Zero, -1,
                                        ServerConnection.WtsInfoClass.SessionInfoQuery, out lpBuffer2, out bytes );
                                    if( bytes == 8 ) {
                                        sessid = (int) Marshal.ReadInt64( lpBuffer2 );
                                    }else {
                                        sessid = (int) Marshal.ReadInt32( lpBuffer2 );
                                    }

                                    if ( sessid > 0 ) {
                                        terminalSessionId = sessid;
                                    }

                                    if( lpBuffer2 != IntPtr.Zero ) {
                                        ServerConnection.WTSFreeMemory( lpBuffer2 );
                                        lpBuffer2 = IntPtr.Zero;
                                    }
                                }
                            }
                        }
                        catch (Exception) {
                        }
            }
            Core.Common.TraceLog.WriteMessage("tsid" + terminalSessionId, new object[0]);
        }

        internal String Database {
            get { return database; }
        }

        internal override String DataSource {
            get { return dataSource; }
        }

        /// <summary>
        /// The list is created on first use, with room for 5 commands.
        /// </summary>
        internal void RegisterCommand(PsqlCommand pvi_PreparedStatement) {
            if (commands == null) {
                commands = new List<PsqlCommand>(5);
            }
            commands.Add(  pvi_PreparedStatement );
        }

        /// <summary>
        /// Removes only the first entry equal to the argument and then stops. It does nothing when
        /// the list is absent, empty or lacks the command.
        /// </summary>
        internal void UnregisterCommand(PsqlCommand pvi_PreparedStatement) {
            if( commands == null || commands.Count == 0 ) {
                return;
            }

            for (int i = 0; i < commands.Count ; i++) {
                if (commands[i] == pvi_PreparedStatement) {
                    commands.RemoveAt(i);
                    return;
                }
            }
        }

        internal override Core.Common.CachedStatement CreateStatement() {
            return new CommandState(this, null);
        }

        /// <summary>
        /// Hands out the stored command at most once: the field is cleared when taken, so the next
        /// call builds a new CommandState unless one is stored again.
        /// </summary>
        internal CommandState GetCachedCommand() {

            CommandState pc_Statement= null;
            if (cachedCommand != null) {
                pc_Statement = cachedCommand;
                cachedCommand = null;
            }

            if (pc_Statement == null) {
                pc_Statement = new CommandState(this, null);
            }

            return pc_Statement;
        }

        /// <summary>
        /// Resets only the fetch offset; the statement is not placed back in cachedCommand.
        /// </summary>
        internal void ReleaseCommand(CommandState pvi_Statement) {
            pvi_Statement.ResetFetchOffset();
        }

        /// <summary>
        /// The two methods differ in the value sent to Transact: 0 here and 1 in
        /// EndTransactionMode. Only EndTransactionMode also drops the weakly held transaction.
        /// </summary>
        internal void ResetTransactionMode() {
            this.Protocol.Transact( 0 );
            this.ClearPendingState();
        }

        internal void EndTransactionMode() {
            this.Protocol.Transact( 1 );
            this.ClearPendingState();
            if (transactionRef != null) {
                transactionRef.Target = null;
            }
        }

        private void SendCleanup(short pvi_b) {
            this.Protocol.SetAttribute(pvi_b, "1");
        }

        private void Reset() {
            this.ResetIfReady();
        }

        internal void OnIdle() {
        }

        /// <summary>
        /// Has an effect only when isolationMode is ReadCommitted; any other mode leaves the
        /// pending state unchanged.
        /// </summary>
        internal void ResetIfReady() {
            if (isolationMode == IsolationLevel2.ReadCommitted ) {
                this.ClearPendingState();
            }
        }

        /// <summary>
        /// Counterpart of SetRequestPending: writes 1 to attribute 102 and clears
        /// IsAwaitingResponse.
        /// </summary>
        internal void ClearPendingState() {
            this.Protocol.SetAttribute ( 102, 1 );
            IsAwaitingResponse = false;
        }

        internal override String GetDatabase() {
            return null;
        }

        /// <summary>
        /// Returns the transaction only while it is still alive and its Connection is not null. A
        /// transaction whose Connection is null is unhooked here, so later reads return null
        /// without another check.
        /// </summary>
        internal PsqlTransaction CurrentTransaction {
            get {
                if ( this.transactionRef != null && this.transactionRef.IsAlive ) {
                     if ( ( (PsqlTransaction)transactionRef.Target).Connection != null) {
                        return (PsqlTransaction)transactionRef.Target;
                     }
                     else {
                        transactionRef.Target = null;
                     }
                }
                return null;
            }
            // Reuses the existing WeakReference by replacing its Target, and allocates one only on
            // the first set.
            set {
                if ( transactionRef != null) {
                    transactionRef.Target = value;
                    return;
                }
                transactionRef= new WeakReference(value);
            }
        }

        /// <summary>
        /// Rejects null or all-blank names before sending "use &lt;name&gt;". After an error 3113,
        /// ReplaceSession is called, and the statement is retried for as long as it returns true.
        /// Any other error, or a false result, is rethrown, leaving database unchanged.
        /// </summary>
        internal void UseDatabase(string pvi_strUse) {
            if ( pvi_strUse == null || pvi_strUse.Trim().Length == 0 ) {
                throw Core.Common.CommonHelper.EmptyDatabaseName();
            }
            for(;;) {
                try {
                    this.ExecuteInternal( "use " + pvi_strUse );
                }
                catch( PsqlException exc ) {
                    // Error 3113 is retried in a loop as long as ReplaceSession() returns true; any other
                    // error, or a false result, rethrows.
                    if( exc.Number == 3113 && this.ReplaceSession() ) {
                        continue;
                    }
                    throw;
                }
                break;
            }
            // Runs only after the statement succeeded. The cached schema is cleared because it
            // belonged to the previous database.
            database = pvi_strUse;
            currentSchema = null;
        }

        internal ColumnInfoCollection Columns {
            get { return columns; }
        }

        internal Int16 ServerLevel {
            get { return serverLevel; }
        }

        /// <summary>
        /// A single wrapper is reused per connection; later calls reset it through Reset() instead of
        /// allocating a new one.
        /// </summary>
        internal ProviderWrapper GetOrCreateReader() {
            if( wrapper == null ) {
                wrapper = new ProviderWrapper( this );
            }else {
                wrapper.Reset();
            }
            return wrapper;
        }

        /// <summary>
        /// True only for protocolVersion 830 or 832 together with serverLevel 871. For example, 832
        /// with 871 is true, while 831 with 871 or 830 with 870 is false.
        /// </summary>
        internal bool IsLegacyServer {
            get {
                return (( protocolVersion == 830 ||  protocolVersion == 832 ) && serverLevel == 871 );
            }
        }

        internal int ProtocolFlags {
            get { return protocolFlags; }
        }

        internal int ServerFlags {
            get { return serverFlags; }
        }

        /// <summary>
        /// Writes 0 to attribute 102 and marks a response as awaited, whatever the argument's
        /// value.
        /// </summary>
        internal void SetRequestPending(bool pvi_b) {
            this.Protocol.SetAttribute ( 102, 0 );
            IsAwaitingResponse = true;
        }

        /// <summary>
        /// Takes seconds and sets milliseconds on the socket, adding 10 seconds of margin. For
        /// example, 30 becomes (30+10)*1000 = 40000 ms. A value of 0 stays 0, which
        /// Socket.ReceiveTimeout treats as no timeout.
        /// </summary>
        internal void SetReceiveTimeout(int pvi_Timeout)
        {
            lnaSession.Client.ReceiveTimeout = ((0 == pvi_Timeout) ? pvi_Timeout : pvi_Timeout+10)*1000;
        }

        /// <summary>
        /// Values are assigned by position from 0, so SessionInfoQuery is 4 and DefaultOptions is
        /// 16. Reordering the members would change the number passed to WTSQuerySessionInformation.
        /// </summary>
        public enum WtsInfoClass
        {
            Slot0,
            Slot1,
            Slot2,
            Slot3,
            SessionInfoQuery,
            Slot5,
            Slot6,
            Slot7,
            Slot8,
            Slot9,
            Slot10,
            Slot11,
            Slot12,
            Slot13,
            Slot14,
            Slot15,
            DefaultOptions
        }

        /// <summary>
        /// Sequential layout with a 128-character inline ServicePackText, matching the buffer
        /// GetVersionEx fills. The size field must be set from Marshal.SizeOf before each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OsVersionInfo
        {
            public int SizeOfStructure ;
            public int MajorVersion ;
            public int MinorVersion ;
            public int BuildNumber ;
            public int PlatformId ;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
            public string ServicePackText ;
            public UInt16 ServicePackMajor;
            public UInt16 ServicePackMinor;
            public UInt16 SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }

        /// <summary>
        /// A 4-byte Length followed by Data, which is marshalled as an inline array of exactly 20
        /// bytes.
        /// </summary>
        public struct SessionInfoBuffer
        {
            public UInt32 Length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] Data;
        }
    }
}
