using System;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// <p>
	/// LnaConnectData represents the database server end of a connection. The
	/// information here the server data source, the server type, and the databases's
	/// global name, instance name, and relational database information. All but the
	/// server data source is used with AppServer. The .NET classes use only the 
	/// ServerDSN field.
	/// 
	/// Version $Revision:   1.3.1.0  $ 
	/// </p>	
	/// </summary>
	internal class LnaConnectData
	{
		#region Fields

		internal const string footprint = "$Revision:   1.3.1.0  $";

		#region private fields

		private String m_serverdsn = String.Empty;
		private LnaServerType m_serverType = LnaServerType.Default;
		private String m_globalName = String.Empty;
		private String m_instanceName = String.Empty;
		private String m_rdbDatabase = String.Empty;

		#endregion

		#endregion

		#region Internals

		internal LnaConnectData (String serverdsn, String serverType)
		{
			if (serverType == null || serverType == String.Empty)
			{
				m_serverType = LnaServerType.Default;
			}
			else if (String.Compare ("DEDICATED", serverType, true) == 0)
			{
				m_serverType = LnaServerType.Dedicated;
			}
			else if (String.Compare ("SHARED", serverType, true) == 0)
			{
				m_serverType = LnaServerType.Shared;
			}
			else
			{
				throw PsqlException.create(PsqlExceptionReason.BAD_SERVER_TYPE);
			}

			if (serverdsn == null)
			{
				m_serverdsn = "DEMODATA";
			}
			else
			{
				m_serverdsn = serverdsn;
			}
		}

		#endregion

		#region Properties

		internal String ServerDSN
		{
			get
			{
				return this.m_serverdsn;
			}
		}

		internal LnaServerType ServerType
		{
			get
			{
				return this.m_serverType;
			}
		}

		internal String GlobalName
		{
			get
			{
				return this.m_globalName;
			}
		}

		internal String InstanceName
		{
			get
			{
				return this.m_instanceName;
			}
		}

		internal String RdbDatabase
		{
			get
			{
				return this.m_rdbDatabase;
			}
		}

		#endregion

		#region Methods

		public override String ToString ()
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder ();
			buf.Append ("(CONNECT_DATA=");
			if (m_serverdsn != String.Empty)
			{
				buf.AppendFormat ("(ServerDSN={0})", this.m_serverdsn);
			}
			if (m_globalName != String.Empty)
			{
				buf.AppendFormat ("(GLOBAL_NAME={0})", this.m_globalName);
			}
			if (m_instanceName != String.Empty)
			{
				buf.AppendFormat ("(INSTANCE_NAME={0})", this.m_instanceName);
			}
			if (m_rdbDatabase != String.Empty)
			{
				buf.AppendFormat ("(RDB_DATABASE={0})", this.m_rdbDatabase);
			}
			if (m_serverType != LnaServerType.Default)
			{
				buf.AppendFormat ("(SERVER={0})", (m_serverType == LnaServerType.Dedicated) ? "DEDICATED" : "SHARED");
			}
			buf.Append (")");
			return buf.ToString ();
		}
		#endregion
	}
}
