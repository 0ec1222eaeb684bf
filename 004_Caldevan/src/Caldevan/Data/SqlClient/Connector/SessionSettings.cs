/*
 * Server name, port and text encoding for a session. The setters are private, so only the class
 * itself can change them.
 */
namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class SessionSettings
	{
		private string serverName;

		private int port;

		private int timeout;

		private System.Text.Encoding encoding;

		internal string ServerName
		{
			get
			{
				return serverName;
			}
			private set
			{
				serverName = value;
			}
		}

		internal int Port
		{
			get
			{
				return port;
			}
			private set
			{
				port = value;
			}
		}

		internal System.Text.Encoding Encoding
		{
			get
			{
				return encoding;
			}
			private set
			{
				encoding = value;
			}
		}
	}
}
