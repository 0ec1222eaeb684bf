using System;
using System.Text;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// <p>
	/// LnaAddress contains the protocol, port and host data to connect to a service.
	/// TCP is currently the only supported protocol. Port and host identify the
	/// target end point.
	/// 
	/// Version $Revision:   1.3.1.0  $ 
	/// </p>	
	/// </summary>
	internal class LnaAddress
	{
		#region Fields

		internal const string footprint = "$Revision:   1.3.1.0  $";
		private LnaProtocol m_protocol = LnaProtocol.None;
		private int m_port = 1583;
		private String m_host = String.Empty;

		#endregion

		#region Internals

		internal LnaAddress (String host, String port)
		{
			m_host = (host == null) ? "localhost" : host;
			m_port = (port == null) ? 1583 : Int32.Parse (port);
			this.m_protocol = LnaProtocol.TCP;
		}

		#endregion

		#region Properties

		internal int Port
		{
			get
			{
				return this.m_port;
			}
			set
			{
				this.m_port = value;
			}
		}

		internal String Host
		{
			get
			{
				return this.m_host;
			}
			set
			{
				this.m_host = value;
			}
		}

		internal LnaProtocol Protocol
		{
			get
			{
				return m_protocol;
			}
		}

		#endregion

		#region Methods
		
		public override String ToString ()
		{
			StringBuilder buf = new StringBuilder ();
			if (m_protocol == LnaProtocol.TCP)
			{
				buf.AppendFormat ("(ADDRESS=(PROTOCOL=tcp)(PORT={0})(HOST={1}))", m_port, m_host);
			}
			return buf.ToString ();
		}

		#endregion
	}
}
