namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Server address and connection encoding of a session.
	/// </summary>
	internal partial class SessionSettings
	{
		internal SessionSettings(string serverName, int port, System.Text.Encoding encoding)
		{
			ServerName = serverName;
			Port = port;
			timeout = 15000;
			// Without an encoding the protocol's ASCII encoding is used.
			Encoding = (encoding == null) ? ProtocolConstants.AsciiEncoding : encoding;
		}

		internal int Timeout
		{
			get
			{
				return timeout;
			}
		}
	}
}
