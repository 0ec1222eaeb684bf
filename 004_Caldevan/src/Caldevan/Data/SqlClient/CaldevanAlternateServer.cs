using System;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// This class is used only when there is an alternateservers connection string attribute.
	/// 
	/// A CaldevanAlternateServer object holds one Host,Port pair. It defines a server to be used
	/// if the original Host,Port does not work.
	/// </summary>
	internal class CaldevanAlternateServer 
	{
		private string m_host;
		private int m_port;

		internal CaldevanAlternateServer (String host, String portStr)
		{
			// Missing attributes fall back to localhost and port 1583.
			if (host == null)
				m_host = "localhost";
			else
				m_host = host;

			if (portStr == null)
				m_port = 1583;
			else
				m_port = Int32.Parse (portStr);
		}

		internal string Host
		{
			get {return m_host;}
		}

		internal int Port
		{
			get {return m_port;}
		}
	}
}
