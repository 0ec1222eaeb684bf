using System;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// <p>
	/// LnaConnectDescriptor contains all the necessary information to connect to a
	/// database server. It is specifically made up of the protocol, hostname, port
	/// number, and data source name.
	/// 
	/// Version $Revision:   1.3.1.0  $ 
	/// </p>	
	/// </summary>
	internal class LnaConnectDescriptor
	{
		#region Fields

		internal const string footprint = "$Revision:   1.3.1.0  $";

		#region private fields
		private LnaAddress m_address;
		private LnaConnectData m_connectData;

		#endregion

		#endregion

		#region Internals

		internal LnaConnectDescriptor ()
		{
			m_address = new LnaAddress (null, null);
			m_connectData = new LnaConnectData (null, null);
		}

		internal LnaConnectDescriptor (String host, String port, String serverdsn, String serverType)
		{
			m_address = new LnaAddress (host, port);
			m_connectData = new LnaConnectData (serverdsn, serverType);
		}

		internal LnaConnectDescriptor (LnaAddress address, LnaConnectData connectData)
		{
			m_address = address;
			m_connectData = connectData;
		}

		#endregion

		#region Properties

		internal LnaAddress Address
		{
			get
			{
				return this.m_address;
			}
		}

		internal LnaConnectData ConnectData
		{
			get
			{
				return this.m_connectData;
			}
			set
			{
				this.m_connectData = value;
			}
		}

		#region Methods

		internal string GetConnectString( LnaCID cid )
		{
			return "(DESCRIPTION="+ m_address + m_connectData + cid + ")";
		}

		#endregion

		#endregion
	}
}
