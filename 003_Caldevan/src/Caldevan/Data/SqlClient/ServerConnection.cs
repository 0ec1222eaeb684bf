/*
 * Represents one pooled connection to the server. It owns the session, codec and protocol objects
 * and tracks registered commands and one cached command session. It also holds the current
 * transaction through a weak reference and records the current database. Transaction boundaries
 * and resets go out as short request codes through Protocol. SendSessionReset clears NeedsSync and
 * SendAutoCommit sets it. OnRelease closes readers, then flushes and drops Settings and Protocol
 * and stops the session, in that order. Windows API imports for library loading, version data and
 * terminal session queries are declared here too.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
	internal sealed partial class ServerConnection : DataAccess.Common.PooledConnection
	{
		internal const string RevisionTag = "$Revision$";
		public const int NoTimeout = -1;
		private ColumnGroupCollection columnGroups;
		private Caldevan.Data.SqlClient.Protocol.LnaSession session;
		private Caldevan.Data.SqlClient.Protocol.ParityCodec codec;
		public Caldevan.Data.SqlClient.Protocol.ServerSession Protocol;
		public int StateCode;
		private CommandSession cachedSession;
		private TransactionMode transactionMode;
		private System.WeakReference transactionRef;
		private bool stateFlag;
		private bool modeFlag;
		internal const int DefaultBufferSize = 512;
		private StatusView statusView;
		public System.Transactions.IsolationLevel TransactionIsolation;
		/// <summary>
		/// Set by SendAutoCommit and cleared by SendSessionReset.
		/// </summary>
		public bool NeedsSync;
		private string hostName;
		private string serverName;
		private string clientName;
		private string applicationName;
		private string workstationId;
		private short errorNumber;
		private System.Text.Encoding encoding;
		/// <summary>
		/// Created on the first RegisterCommand call, with room for 5 entries.
		/// </summary>
		private System.Collections.Generic.List<PsqlCommand> commands;
		private short lastStatus;
		private string connectionKey;
		private int connectionState;
		private int busyCount;
		private string serverVersionText;
		private decimal serverVersion;
		private const short BlockSize = 256;
		private string defaultDatabaseName;
		private string currentDatabase;
		private const string ClientVersionKey = "ClientVersion";
		private const string ClientHostNameKey = "ClntHostName";
		private const string ClientIpKey = "ClntIP";
		private const string ClientUserNameKey = "ClntUserName";
		private const string AddressListKey = "AddressList";
		private const string ExecDescKey = "ExecDesc";
		internal int pendingFlag;
		private string databaseCache;
		public Caldevan.Data.SqlClient.Protocol.CursorRequest Settings;
		private int sequenceNumber;
		private int requestCount;

		/// <summary>
		/// Passed as the info-class argument of WTSQuerySessionInformation, so the members are
		/// mapped by their values 0 through 16.
		/// </summary>
		public enum SessionInfoKind
		{
			SessionField0,
			SessionField1,
			SessionField2,
			SessionField3,
			SessionField4,
			SessionField5,
			SessionField6,
			SessionField7,
			SessionField8,
			SessionField9,
			SessionField10,
			SessionField11,
			SessionField12,
			SessionField13,
			SessionField14,
			SessionField15,
			SessionField16,
		}


		[DllImport("kernel32.dll")]
		internal static extern IntPtr LoadLibrary(string fileName);

		[DllImport("kernel32.dll")]
		internal static extern IntPtr GetProcAddress(IntPtr module,
			string procName);

		/// <summary>
		/// Sequential layout: the Size field is followed by Bytes, marshalled as a fixed 20-byte
		/// inline array.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ByteBlock
		{
			public uint Size;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public byte[] Bytes;
		}

		/// <summary>
		/// Marshalled by position to GetVersionEx, so the field order and sizes must stay as
		/// declared; ServicePackName is a 128-character inline string.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct VersionData
		{
			public int MajorVersion;
			public int MinorVersion;
			public int BuildNumber;
			public int PlatformId;
			public int ServicePackText;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string ServicePackName;
			public UInt16 ServicePackMajor;
			public UInt16 ServicePackMinor;
			public UInt16 SuiteMask;
			public byte ProductType;
			public byte Reserved;
		}

		[DllImport("kernel32.dll")]
		public static extern bool GetVersionEx(ref VersionData versionInfo);

		[DllImport("kernel32.dll")]
		public static extern
			bool GetVersionEx([In][Out] VersionData versionInfo);

		/// <summary>
		/// The buffer this returns must be released with WTSFreeMemory. SetLastError lets
		/// Marshal.GetLastWin32Error report why a call failed.
		/// </summary>
		[DllImport("wtsapi32.dll", SetLastError = true)]
		public static extern bool WTSQuerySessionInformation(IntPtr cnn,
			int sessinid,
			SessionInfoKind infoclass,
			out IntPtr buffer,
			out uint buffercount);

		[DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = false)]
		public static extern void WTSFreeMemory(IntPtr memory);

		static private Caldevan.Data.SqlClient.Protocol.ClientIdentity clientIdentity;
		static int instanceCount = 0;
		private System.Collections.Generic.List<PsqlInfoMessageEventArgs> infoMessages;

		/// <summary>
		/// Creates one ClientIdentity that all connections share.
		/// </summary>
		static ServerConnection()
		{
			ServerConnection.clientIdentity
				= new Caldevan.Data.SqlClient.Protocol.ClientIdentity();
		}

        /// <summary>
        /// Each member is set to null after it is shut down, so a second call skips the flush and
        /// stop steps.
        /// </summary>
        protected override void OnRelease()
        {
            this.CloseReaders();

            if (Settings != null)
            {
                Settings.Flush();
                Settings = null;
            }
            if (Protocol != null)
            {
                Protocol.Flush();
                Protocol = null;
            }
            if (session != null)
            {
                session.Stop();
                session = null;
            }
        }

		/// <summary>
		/// Null when options is not a ConnectionOptions.
		/// </summary>
		internal ConnectionOptions ConnectionStringBuilder
		{
			get
			{
				return options as ConnectionOptions;
			}
		}

		internal override string ConnectionStringObjectString
		{
			get
			{
                return connectionKey;
			}
		}
		
		internal void Release2()
		{
		}

		/// <summary>
		/// Returns the database last set by ChangeDatabase, not defaultDatabaseName.
		/// </summary>
		internal string DefaultDatabase
		{
			get
			{
				return currentDatabase;
			}
		}

		internal override string DefaultDatabaseName
		{
			get
			{
				return defaultDatabaseName;
			}
		}

		internal void RegisterCommand(PsqlCommand c)
		{
			if (commands == null)
			{
				commands = new System.Collections.Generic.List<PsqlCommand>(5);
			}
			commands.Add(c);
		}

		/// <summary>
		/// Removes only the first reference-equal entry; a command that was never registered is
		/// ignored.
		/// </summary>
		internal void UnregisterCommand(PsqlCommand c)
		{
			if (commands != null && commands.Count != 0)
			{
				for (int i = 0; i < commands.Count; ++i)
				{
					if (commands[i] ==
						c)
					{
						commands.RemoveAt(i);
						return;
					}
				}
			}
		}

		internal override DataAccess.Common.CursorBase CreateStatement()
		{
			return new CommandSession(this, null);
		}

		/// <summary>
		/// The cached session is cleared as it is handed out, so it is not given from the cache
		/// twice; otherwise a new session is built.
		/// </summary>
		internal CommandSession RentSession()
		{
			CommandSession csCt;

			if (cachedSession != null)
			{
				csCt = cachedSession;
				cachedSession = null;
			}
			else
			{
				csCt = new CommandSession(this, null);
			}

			return csCt;
		}

		internal void ReturnSession(CommandSession o)
		{
			o.j();
		}

		/// <summary>
		/// Begin and end differ only in the code passed to Protocol.b, 0 or 1. Both then send a
		/// session reset, and ending also clears the tracked transaction.
		/// </summary>
		internal void BeginTransactionRequest()
		{
			Protocol.b((short)0);
			SendSessionReset();
		}

		internal void EndTransactionRequest()
		{
			Protocol.b((short)1);
			SendSessionReset();
			if (transactionRef != null)
				transactionRef.Target = null;
		}

		private void MaintainTransact(short t)
		{
			Protocol.a(t, "1");
		}

		internal void Touch()
		{
		}

		private void MaintainBegintxn()
		{
			RollbackIfPending();
		}

		/// <summary>
		/// Only distributed mode sends a reset; every other mode does nothing.
		/// </summary>
		internal void RollbackIfPending()
		{
			if (transactionMode == TransactionMode.Distributed)
			{
				SendSessionReset();
			}
		}

		/// <summary>
		/// Sends code 102 with argument 1 and clears NeedsSync; SendAutoCommit sends 102 with 0 and
		/// sets the flag.
		/// </summary>
		internal void SendSessionReset()
		{
			Protocol.a((short)102, 1);
			NeedsSync = false;
		}

		internal override string GetDatabaseName()
		{
			return null;
		}

		/// <summary>
		/// Returns the tracked transaction only while it is alive and still has a Connection. One
		/// whose Connection is null is dropped from the weak reference when read. The setter reuses
		/// the WeakReference once it exists.
		/// </summary>
		internal PsqlTransaction CurrentTransaction
		{
			get
			{
				if (transactionRef != null && transactionRef.IsAlive)
				{
					if (((PsqlTransaction)transactionRef.Target).Connection != null)
					{
						return (PsqlTransaction)transactionRef.Target;
					}
					else
					{
						transactionRef.Target = null;
					}
				}
				return null;
			}
			set
			{
				if (transactionRef != null)
				{
					transactionRef.Target = value;
				}
				else
				{
					transactionRef = new System.WeakReference(value);
				}
			}
		}

		/// <summary>
		/// Blank or null names are rejected before anything is sent. On error 3113 the use
		/// statement is retried whenever ConnectIfNeeded returns true; other errors, or a false
		/// return, are rethrown. currentDatabase and the cached database value change only after
		/// success.
		/// </summary>
		internal void ChangeDatabase(string databasename)
		{
			if (databasename == null || databasename.Trim().Length == 0)
			{
				throw DataAccess.Common.ErrorFactory.p();
			}
			while (true)
			{
				try
				{
					this.ExecuteNonQuery("use " + QuoteDatabaseName(databasename));
				}
				catch (PsqlException exc)
				{
					if (exc.Number == 3113 && ConnectIfNeeded())
						continue;
					throw;
				}
				finally
				{
				}
				break;
			}
			currentDatabase = databasename;
			databaseCache = null;
		}

		/// <summary>
		/// Trims the name, doubles any embedded double quote and wraps the result in double quotes,
		/// so my"db becomes "my""db".
		/// </summary>
		private static string QuoteDatabaseName(string databasename)
		{
			return "\"" + databasename.Trim().Replace("\"", "\"\"") + "\"";
		}

		internal ColumnGroupCollection ConnectionHandle
		{
			get
			{
				return columnGroups;
			}
		}

		internal short ErrorNumber
		{
			get
			{
				return errorNumber;
			}
		}

		/// <summary>
		/// Builds the view once and refreshes that same instance on later calls, so every holder
		/// sees the latest state.
		/// </summary>
		internal StatusView GetStatusSnapshot()
		{
			if (statusView == null)
			{
				statusView = new StatusView(this);
			}
			else
			{
				statusView.a();
			}
			return statusView;
		}

		internal bool IsDuplicateCursorError
		{
			get
			{
				bool isDuplicate;
				if ((lastStatus == 830 || lastStatus == 832) && errorNumber == 871)
				{
					isDuplicate = true;
				}
				else
				{
					isDuplicate = false;
				}
				return isDuplicate;
			}
		}

		internal int ConnectionState
		{
			get
			{
				return connectionState;
			}
		}

		internal int BusyCount
		{
			get
			{
				return busyCount;
			}
		}

		internal void SendAutoCommit(bool enabled)
		{
			Protocol.a((short)102, 0);
			NeedsSync = true;
		}

		/// <summary>
		/// Converts seconds to milliseconds with a 10-second margin: 30 gives 40000, and 0 stays 0.
		/// </summary>
		internal void SetReceiveTimeout(int atcommandExecutionTimeout)
		{
			session.Client.ReceiveTimeout = (atcommandExecutionTimeout == 0 ?
				atcommandExecutionTimeout : atcommandExecutionTimeout + 10) * 1000;
		}

	}
}
