namespace Caldevan.Data.SqlClient.Lna
{
	
	/// <summary>
	/// Class which houses the connection options the  Caldevan.Data.SqlClient.Lna.LnaConnection
	/// object.
	/// </summary>
    internal class ConnectionOptions
    {
		/// <summary>
		/// Each setter sends the option to the connection first and only then stores it. If
		/// SetConnOpt throws, the cached value keeps its old setting.
		/// </summary>
		private LnaConnection m_lnaConn;
		
		/// <summary> Access Mode of the connection option </summary>
		virtual public int AccessMode
		{
			get
			{
				return m_accessMode;
			}
			
			set
			{
				m_lnaConn.SetConnOpt(LnaConstants.SQL_MODE, value);
				m_accessMode = value;
			}
			
		}
		/// <summary> AutoCommit connection option.</summary>
		virtual public int AutoCommit
		{
			get
			{
				return m_autoCommit;
			}
			
			set
			{
				m_lnaConn.SetConnOpt(LnaConstants.SQL_AUTO_COMMIT, value);
				m_autoCommit = value;
			}
			
		}
		/// <summary> Database name, the same as the current qualifier</summary>
		virtual public string Database
		{
			// The getter copies the current qualifier into m_databaseName, so Database always
			// follows CurrentQualifier.
			get
			{
				m_databaseName = m_currentQualifier;
				return m_databaseName;
			}
		}
		/// <summary> Name of the default qualifier.</summary>
		virtual public System.String CurrentQualifier
		{
			get
			{
				return m_currentQualifier;
			}
			
			set
			{
				m_lnaConn.SetConnOpt(LnaConstants.SQL_CURRENT_QUALIFIER, value);
				m_currentQualifier = value;
			}
			
		}
		/// <summary> Login timeout for the current connection</summary>
		virtual public int LoginTimeout
		{
			get
			{
				return m_loginTimeout;
			}
			
			set
			{
				m_lnaConn.SetConnOpt(LnaConstants.SQL_LOGIN_TIMEOUT, value);
				m_loginTimeout = value;
			}
			
		}
		/// <summary> Packet size of the network buffer used by the bridge.</summary>
		virtual public int PacketSize
		{
			get
			{
				return m_packetSize;
			}
			
			set
			{
				m_lnaConn.SetConnOpt(LnaConstants.SQL_PACKET_SIZE, value);
				m_packetSize = value;
			}
			
		}
		/// <summary> Transaction Isolation level</summary>
		virtual public int TxnIsolation
		{
			get
			{
				return m_txnIsolation;
			}
			
			set
			{
				m_lnaConn.SetConnOpt(LnaConstants.SQL_TXN_ISOLATION, value);
				m_txnIsolation = value;
			}
			
		}
		/// <summary>
		/// Returns the value of the cursor option as currently
		/// reported by the connection.
		/// </summary>
		virtual public int Cursors
		{
			// Unlike the other options, Cursors is queried from the connection on every read. The
			// cached m_cursors is written but never returned.
			get
			{
				return m_lnaConn.GetConnOpt(LnaConstants.SQL_CURSOR_TYPE);
			}
			
			set
			{
				m_lnaConn.SetConnOpt(LnaConstants.SQL_CURSOR_TYPE, value);
				m_cursors = value;
			}
			
		}
		
		private int m_accessMode;
		private int m_autoCommit;
		private System.String m_currentQualifier;
		private string m_databaseName;
		private int m_loginTimeout;
		private int m_packetSize;
		private int m_txnIsolation;
		private int m_cursors;
		/// <summary>
		/// Constructor which populates the basic ctor params
		/// </summary>
		/// <param> lnaConn The LnaConnection object to which the options pertain
		/// </param>
		public ConnectionOptions(LnaConnection lnaConn)
			: base()
		{
			m_lnaConn = lnaConn;
		}
		
		/// <summary>
		/// Reads the initial option values in a fixed order: two Int32 values, the qualifier
		/// string, then three Int32 values.
		/// </summary>
		public void  ReadFrom(LnaResponse res)
		{
			m_accessMode = res.ReadInt32();
			m_autoCommit = res.ReadInt32();
			m_currentQualifier = res.ReadString(res.Encoding);
			// This replaces the process-wide string encoding that other readers, such as
			// ConnectionInfo.ReadFrom, use. It affects every later read of that kind, not just
			// this connection.
			LnaConstants.LNA_STR_ENCODING = res.Encoding;
			m_loginTimeout = res.ReadInt32();
			m_packetSize = res.ReadInt32();
			m_txnIsolation = res.ReadInt32();
			// Keeps the database name in step with the qualifier that was just read.
			m_databaseName = m_currentQualifier;
		}
	}
}
